/*
 * Holds the state of a motorised device, such as a cover or actuator. It has a short position and
 * flags for opened, opening, closing, closed and moving, and all of them start at zero or false.
 * Each flag is set on its own, and nothing keeps them consistent with each other. The movement
 * commands are empty virtual hooks for subclasses to implement.
 */
namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECMotorDevice : SOLNOTECBaseDevice
	{
		private short position = 0;
		private bool opened = false;
		private bool opening = false;
		private bool closing = false;
		private bool closed = false;
		private bool moving = false;
		private bool _motorType = false;

		public SOLNOTECMotorDevice()
		{
		
		}

		public short Position
		{
			get { return position; }
			set { position = value; }
		}

		public bool isOpened
		{
			get { return opened; }
			set { opened = value; }
		}
		public bool isOpening
		{
			get { return opening; }
			set { opening = value; }
		}
		public bool isClosing
		{
			get { return closing; }
			set { closing = value; }
		}
		public bool isClosed
		{
			get { return closed; }
			set { closed = value; }
		}
		public bool isMoving
		{
			get { return moving; }
			set { moving = value; }
		}

		/// <summary>
		/// The meaning of true is left to subclasses.
		/// </summary>
		public bool motorType
		{
			get { return _motorType; }
			set { _motorType = value; }
		}

		public virtual void setRetract() { }
		public virtual void setExtend() { }

		public virtual void setOpen() { }
		public virtual void setClose() { }
		public virtual void setStop() { }

		/// <summary>
		/// Takes an int, while Position is a short. This base version neither stores nor
		/// range-checks the value.
		/// </summary>
		public virtual void setPosition(int position) { }
	}
}
