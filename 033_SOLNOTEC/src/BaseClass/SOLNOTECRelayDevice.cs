/*
 * Declares a relay device whose open and close hooks do nothing unless overridden.
 */
namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECRelayDevice : SOLNOTECBaseDevice
	{
		public SOLNOTECRelayDevice()
		{
		
		}

		public virtual void setOpen() { }
		public virtual void setClose() { }
	}
}
