using System;
using Crestron.SimplSharp;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Base for devices that move between open, closed and a stopped middle position, with optional
	/// tilt, presets and hold. Every action here is an empty virtual, so a subclass that overrides
	/// none of them accepts every call and does nothing.
	/// </summary>
	public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
	{
		/// <summary>
		/// Defaults to 10 for both directions until a caller sets a measured time; the unit is
		/// whatever the caller uses for these values.
		/// </summary>
		private long m_openTime = 10;
		private long m_closeTime = 10;
		/// <summary>
		/// These capability flags are only stored here; no method in this class reads them, so a
		/// subclass or caller must check them before calling the matching action.
		/// </summary>
		private bool m_hasNothing;
		private bool m_hasSetPosition;
		private bool m_hasOpenTilt;
		private bool m_hasCloseTilt;
		private bool m_hasStopTilt;
		private bool m_hasSetTiltPosition;
		private bool m_hasPreset;
		private bool m_hasHold;
		/// <summary>
		/// Tilt bounds, step and current value are plain ints with no clamping here, so keeping
		/// tiltCurrent between minTilt and maxTilt is up to whoever sets them.
		/// </summary>
		private int m_minTilt;
		private int m_maxTilt;
		private int m_tiltStep;
		private int m_tiltCurrent;

		public SOLNOTECTriStateDevice()
		{

		}

		#region Events

		#endregion

		#region Properties

		/// <summary>
		/// The estimated time it takes to open off 100%
		/// </summary>
		public long openTime
		{
			get { return m_openTime; }
			set { m_openTime = value; }
		}

		/// <summary>
		/// The estimated time it takes to close off 0%
		/// </summary>
		public long closeTime
		{
			get { return m_closeTime; }
			set { m_closeTime = value; }
		}

		/// <summary>
		/// The device is useless
		/// </summary>
		public bool hasNothing
		{
			get { return m_hasNothing; }
			set { m_hasNothing = value; }
		}

		/// <summary>
		/// The feedback device can be set / goto a position
		/// </summary>
		public bool hasSetPosition
		{
			get { return m_hasSetPosition; }
			set { m_hasSetPosition = value; }
		}

		/// <summary>
		/// The device has open tilt
		/// </summary>
		public bool hasOpenTilt
		{
			get { return m_hasOpenTilt; }
			set { m_hasOpenTilt = value; }
		}

		/// <summary>
		/// The device has close tilt
		/// </summary>
		public bool hasCloseTilt
		{
			get { return m_hasCloseTilt; }
			set { m_hasCloseTilt = value; }
		}

		/// <summary>
		/// The device has stop tilt
		/// </summary>
		public bool hasStopTilt
		{
			get { return m_hasStopTilt; }
			set { m_hasStopTilt = value; }
		}

		/// <summary>
		/// The device has set tilt position
		/// </summary>
		public bool hasSetTiltPosition
		{
			get { return m_hasSetTiltPosition; }
			set { m_hasSetTiltPosition = value; }
		}

		/// <summary>
		/// The device supports presets
		/// </summary>
		public bool hasPreset
		{
			get { return m_hasPreset; }
			set { m_hasPreset = value; }
		}

		/// <summary>
		/// The device has hold commands
		/// </summary>
		public bool hasHold
		{
			get { return m_hasHold; }
			set { m_hasHold = value; }
		}

		/// <summary>
		/// The furthest close tilt value
		/// </summary>
		public int minTilt
		{
			get { return m_minTilt; }
			set { m_minTilt = value; }
		}

		/// <summary>
		/// The furthest open tilt value
		/// </summary>
		public int maxTilt
		{
			get { return m_maxTilt; }
			set { m_maxTilt = value; }
		}

		/// <summary>
		/// The amount of percentage the device will increase tilt by
		/// </summary>
		public int tiltStep
		{
			get { return m_tiltStep; }
			set { m_tiltStep = value; }
		}

		/// <summary>
		/// The current tilt value of the device
		/// </summary>
		public int tiltCurrent
		{
			get { return m_tiltCurrent; }
			set { m_tiltCurrent = value; }
		}

		#endregion

		#region Private Declarations

		#endregion

		#region Public Methods

		/// <summary>
		/// Action to retract a device
		/// </summary>
		public virtual void setRetract()
		{

		}

		/// <summary>
		/// Action to extend a device
		/// </summary>
		public virtual void setExtend()
		{

		}

		/// <summary>
		/// Action to open a device
		/// </summary>
		public virtual void setOpen()
		{
		}

		/// <summary>
		/// Action to opening a device
		/// </summary>
		public virtual void setOpening()
		{
		}

		/// <summary>
		/// Action to close a device
		/// </summary>
		public virtual void setClosing()
		{
		}

		/// <summary>
		/// Action to close a device
		/// </summary>
		public virtual void setClose()
		{
		}

		/// <summary>
		/// Action to stop a device
		/// </summary>
		public virtual void setStop()
		{
		}

		/// <summary>
		/// Action to position a device
		/// </summary>
		/// <param name="position"></param>
		public virtual void setPosition(int position)
		{
		}

		/// <summary>
		/// Action to open the tilt of a device
		/// </summary>
		public virtual void setTiltOpen()
		{
			// set open tilt
		}

		/// <summary>
		/// Action to close the tilt of a device
		/// </summary>
		public virtual void setTiltClose()
		{
			// set close tilt
		}

		/// <summary>
		/// Action to stop the tilt of a device
		/// </summary>
		public virtual void setTiltStop()
		{
			// set tilt stop
		}

		/// <summary>
		/// Action to position the tilt of a device
		/// </summary>
		/// <param name="position"></param>
		public virtual void setTiltPosition(int position)
		{
			// set tilt position
		}

		/// <summary>
		/// Action to set the preset of a device
		/// </summary>
		/// <param name="preset"></param>
		public virtual void setPreset(int preset)
		{
			// set preset
		}

		/// <summary>
		/// Action to set the preset of a device
		/// </summary>
		/// <param name="preset"></param>
		public virtual void setPreset(string preset)
		{
			// set preset
		}

		/// <summary>
		/// Action to recall a preset of a device
		/// </summary>
		public virtual void setRecall()
		{
			// set recall
		}

		/// <summary>
		/// Action to store a preset of a device
		/// </summary>
		public virtual void setStore()
		{
			// set store
		}

		#endregion

		#region Public Custom Methods

		#endregion

		#region Private Methods

		#endregion

		#region Destructor

		#endregion
	}
}
