/*
 * Adds one flag, hasEntry, to SOLNOTECBaseDevice. It defaults to false and is only stored, and the
 * open/close/stop device class derives from this type.
 */
using Crestron.DeviceDrivers.SDK.Vaulting;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Enums;
using Crestron.DeviceDrivers.SDK.Attributes;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECEntryDevice : SOLNOTECBaseDevice
    {
        private bool _hasEntry;

        public bool hasEntry
        {
            get
            {
                return _hasEntry;
            }
            set
            {
                _hasEntry = value;
            }
        }
    }
}
