/*
 * Adds empty virtual setOpen and setClose commands. Subclasses override them, and on this class
 * they do nothing.
 */
using Crestron.SimplSharp;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECRelayDevice : SOLNOTECBaseDeviceOpenCloseStop
	{
		public SOLNOTECRelayDevice()
		{
		}

		public virtual void setOpen()
		{
		}

		public virtual void setClose()
		{
		}

	}
}
