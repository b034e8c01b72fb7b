/*
 * Adds press and release support to the open/close/stop device base. Press is on by default,
 * release is off, and both handlers do nothing unless overridden.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECButtonDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        public bool hasPress { get; set; } = true;
        public bool hasRelease { get; set; }

        public string pressIcon { get; set; }
        public string pressText { get; set; }
        public string pressUI { get; set; }
        public string pressFeedback { get; set; }

        public virtual void setPress() { }
        public virtual void setRelease() { }
    }
}
