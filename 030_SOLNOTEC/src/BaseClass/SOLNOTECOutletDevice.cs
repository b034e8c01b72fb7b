using SOLNOTEC.BaseClass;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// SOLNOTEC Generic Outlet[open/close] Class
	/// </summary>
	public class SOLNOTECOutletDevice : SOLNOTECRelayDevice
	{
		/// <summary>
		/// Creates a new instance of the <see cref="SOLNOTECOutletDevice"/> class.
		/// </summary>
		public SOLNOTECOutletDevice()
		{
		}

		/// <summary>
		/// Specialized setOn method that maps to setClose.
		/// </summary>
		public virtual void setOn()
		{
			// On maps to the relay close action, so a subclass that overrides setClose changes
			// what setOn does.
			setClose();
		}

		/// <summary>
		/// Specialized setOff method that maps to setOpen.
		/// </summary>
		public virtual void setOff()
		{
			// Off maps to the relay open action; keep this pairing in step with setOn.
			setOpen();
		}
	}
}
