/*
 * Declares a switched-outlet device whose on and off hooks do nothing until a subclass overrides
 * them.
 */
namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECOutletDevice : SOLNOTECBaseDevice
	{
		public SOLNOTECOutletDevice()
		{
		
		}

		public virtual void setOn() { }
		public virtual void setOff() { }
	}
}
