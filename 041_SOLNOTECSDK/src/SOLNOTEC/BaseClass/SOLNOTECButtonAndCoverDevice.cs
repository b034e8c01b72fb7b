/*
 * Two small device types: a button device with press and release flags (press on by default),
 * press text and icon, and empty virtual press and release hooks; and a cover device that adds a
 * category to the open/close/stop base.
 */
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECButtonDevice : SOLNOTECBaseDevice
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
    public class SOLNOTECCoverDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        public SOLNOTECCoverCat Category { get; set; }
    }
}
