using System.Linq;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Relay contacts: setClose lets current pass (load on) and setOpen stops it (load off).
	/// Subclasses override these two, and setOn and setOff route through them.
	/// </summary>
	public class SOLNOTECRelayDevice : SOLNOTECBaseDeviceOpenCloseStop
	{
		/// <summary>Internal value used for bool</summary>

		private bool _isReadOnly;

		/// <summary>
		/// Device is a monitoring / sensor device
		///</summary>

		public virtual bool isReadOnly { get => _isReadOnly; set => _isReadOnly = value; }

		/// <summary>
		/// Adds or sends to the child a command to open (prevent the current from
		/// passing through its contacts).
		/// This is an abstract call for children to manage communications to a Crestron
		/// symbol component or RS232 driver directly.
		/// </summary>

		public virtual void setOpen()
		{
		}

		/// <summary>
		/// Adds or sends to the child a command to close (allow the current to pass
		/// through its contacts).
		/// This is an abstract call for children to manage communications to a Crestron
		/// symbol component or RS232 driver directly.
		/// </summary>

		public virtual void setClose()
		{
		}

		/// <summary>
		/// This command turns on the load controlled by this instance of the driver.
		/// This adds or sends to the child a command to ON (Close relay contacts until turned off)
		/// This is an abstract call for children to manage communications to a Crestron
		/// symbol component or RS232 driver directly.
		/// </summary>

		public virtual void setOn()
		{
			// The log line is written before the command so a failing child still leaves a trace.
			onConsole?.Invoke($"{Name}.setOn()");
			// On maps to a closed contact; overriding setClose is enough to change what on does.
			setClose();
		}

		/// <summary>
		/// This command turns off the load controlled by this instance of the driver.
		/// This adds or sends to the child a command to OFF (Open relay contacts until turned on)
		/// This is an abstract call for children to manage communications to a Crestron
		/// symbol component or RS232 driver directly.
		/// </summary>

		public virtual void setOff()
		{
			// The log line is written before the command so a failing child still leaves a trace.
			onConsole?.Invoke($"{Name}.setOff()");
			// Off maps to an open contact; overriding setOpen is enough to change what off does.
			setOpen();
		}
	}
}
