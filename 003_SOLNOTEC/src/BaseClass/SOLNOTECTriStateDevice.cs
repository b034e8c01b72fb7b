using System.Linq;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Shade-style device. position uses the 0.0 to 1.0 range, and positionScale converts it to
	/// device units. The has* flags say which controls apply. Every command does nothing here until
	/// a subclass overrides it.
	/// </summary>
	public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
	{
		/// <summary>Internal value used for double.</summary>
		private double _position;

		/// <summary>Internal value used for SOLNOTECScale.</summary>
		private SOLNOTECScale _positionScale = new SOLNOTECScale();

		/// <summary>Internal value used for bool.</summary>
		private bool _hasPosition;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasTilt;

		/// <summary>Internal value used for double.</summary>
		private double _tilt;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasOpenTilt;

		/// <summary>Internal value used for bool.</summary>
		private bool _hasCloseTilt;

		/// <summary>
		/// Current position of the device.
		///</summary>

		public double position { get => _position; set => _position = value; }

		/// <summary>
		/// Scale from Crestron (0.0 - 1.0) and device position.
		///</summary>

		public SOLNOTECScale positionScale { get => _positionScale; set => _positionScale = value; }

		/// <summary>
		/// Device has a position value (attribute, recomendation to use if true)
		///</summary>

		public bool hasPosition { get => _hasPosition; set => _hasPosition = value; }

		/// <summary>
		/// Device has tilt/angle (attribute, recomendation to use if true)
		///</summary>

		public bool hasTilt { get => _hasTilt; set => _hasTilt = value; }

		/// <summary>
		///Current tilt/angle value
		///</summary>

		public double tilt { get => _tilt; set => _tilt = value; }

		/// <summary>
		/// True if tilt open is supported
		///</summary>

		public bool hasOpenTilt { get => _hasOpenTilt; set => _hasOpenTilt = value; }

		/// <summary>
		/// True if tilt close is supported
		///</summary>

		public bool hasCloseTilt { get => _hasCloseTilt; set => _hasCloseTilt = value; }

		/// <summary>
		/// Open the device
		/// </summary>

		public virtual void setOpen()
		{
		}

		/// <summary>
		/// Close the device
		/// </summary>

		public virtual void setClose()
		{
		}

		/// <summary>
		/// Stop (while in motion) the device
		/// </summary>

		public virtual void setStop()
		{
		}

		/// <summary>
		/// Move to a position 0.0 - 1.0
		/// </summary>
		/// <param name="value">Crestron 0.0 - 1.0 value/position</param>

		public virtual void setPosition(double value)
		{
		}

		/// <summary>
		/// Tilt open
		/// </summary>

		public virtual void setTiltOpen()
		{
		}

		/// <summary>
		/// Tilt close
		/// </summary>

		public virtual void setTiltClose()
		{
		}

		/// <summary>
		/// Tilt to a given position (0.0 - 1.0)
		/// </summary>
		/// <param name="value"></param>

		public virtual void setTiltPosition(double value)
		{
		}
	}
}
