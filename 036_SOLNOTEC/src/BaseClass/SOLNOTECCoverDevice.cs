/*
 * Adds a settable cover category to the tri-state device base.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECCoverDevice : SOLNOTECTriStateDevice
    {
        public SOLNOTECCoverCat Category { get; set; }
    }
}
