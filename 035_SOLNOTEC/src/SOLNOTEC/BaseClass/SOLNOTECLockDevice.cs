/*
 * Extends the tri-state open/close/stop device with a lock status that is stored and returned
 * exactly as set.
 */
using Crestron.SimplSharp;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECLockDevice : SOLNOTECTriStateDevice
	{ 
		SOLNOTECLockStatus _lockStatus;

		public SOLNOTECLockDevice()
		{
		}

		public SOLNOTECLockStatus Status
		{
			get { return this._lockStatus; }
			set { _lockStatus = value; }
		}

	}
}
