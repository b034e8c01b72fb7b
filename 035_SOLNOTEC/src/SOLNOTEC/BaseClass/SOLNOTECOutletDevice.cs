/*
 * Maps on to setClose and off to setOpen. Because those relay methods are virtual, a subclass that
 * overrides them changes what on and off do.
 */
using Crestron.SimplSharp;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECOutletDevice : SOLNOTECRelayDevice
	{
		public SOLNOTECOutletDevice()
		{

		}

		public virtual void setOn()
		{
			this.setClose();
		}
		public virtual void setOff()
		{
			this.setOpen();
		}
	}
}
