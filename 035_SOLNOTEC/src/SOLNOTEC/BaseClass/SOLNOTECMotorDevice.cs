/*
 * Holds the state of a motorised device: position, preset number and name, ramp, and movement
 * flags. Every property is a plain stored value. The commands for opening, closing, stopping,
 * positioning and presets are empty virtual methods, so a subclass overrides them to act and to
 * update these fields.
 */
using System;
using Crestron.SimplSharp;


namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECMotorDevice : SOLNOTECBaseDevice
	{

		#region Memebers
		private Int16 _position;
		private Int32 _preset;
		private String _presetName;
		private Int32 _ramp;
		/// <summary>
		/// The five movement flags are independent booleans. Nothing here keeps them consistent, so
		/// isOpened and isClosing can both be true.
		/// </summary>
		private Boolean _isOpened;
		private Boolean _isOpening;
		private Boolean _isClosing;
		private Boolean _isClosed;
		private Boolean _isMoving;
		private Boolean _motorType;
		#endregion

		#region CONSTRUCTORS
		public SOLNOTECMotorDevice()
		{
		}
		#endregion


		#region METHODS

		public Int16 Position
		{
			get { return this._position; }
			set { _position = value; }
		}

		public Int32 Preset
		{
			get { return this._preset; }
			set { _preset = value; }
		}

		public String PresetName
		{
			get { return this._presetName; }
			set { _presetName = value; }
		}

		/// <summary>
		/// Stored only. None of the command methods here take or use it.
		/// </summary>
		public Int32 Ramp
		{
			get { return this._ramp; }
			set { _ramp = value; }
		}

		public Boolean isOpened
		{
			get { return this._isOpened; }
			set { _isOpened = value; }
		}

		public Boolean isOpening
		{
			get { return this._isOpening; }
			set { _isOpening = value; }
		}

		public Boolean isClosing
		{
			get { return this._isClosing; }
			set { _isClosing = value; }
		}

		public Boolean isClosed
		{
			get { return this._isClosed; }
			set { _isClosed = value; }
		}

		public Boolean isMoving
		{
			get { return this._isMoving; }
			set { _isMoving = value; }
		}

		public Boolean motorType
		{
			get { return this._motorType; }
			set { _motorType = value; }
		}

		//Object Methods

		#region CALLS

		#region RELAY

		public virtual void setRetract()
		{
		}
		public virtual void setExtend()
		{
		}

		public virtual void setOpen()
		{
		}
		public virtual void setClose()
		{
		}
		public virtual void setStop()
		{
		}
		
		public virtual void setPosition(Int32 position)
		{
		}

		public virtual void setPreset(Int32 preset)
		{
		}
		/// <summary>
		/// Lets a preset be chosen by name as well as by number. Both overloads are empty in this
		/// class.
		/// </summary>
		public virtual void setPreset(String preset)
		{
		}
		public virtual void setRecall()
		{
		}
		public virtual void setStore()
		{
		}

		#endregion
		

		#endregion
	
	#endregion

	}
}
