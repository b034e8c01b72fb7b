using System;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// SOLNOTEC Tristate Device
	/// Controls [open/close/stop] states
	/// </summary>
	public class SOLNOTECTriStateDevice : SOLNOTECBaseDevice
	{
		/// <summary>
		/// Flag for minutes
		/// </summary>
		private bool _isMinutes = true;

		/// <summary>
		/// Minimum Time value
		/// </summary>
		private long _min;

		/// <summary>
		/// Maximum Time value
		/// </summary>
		private long _max = 120;

		/// <summary>
		/// Step Value [X]
		/// </summary>
		private long _step = 1;

		/// <summary>
		/// Flag for switches that have directional transition timeouts
		/// </summary>
		private bool _hasTransition = true;

		/// <summary>
		/// transition timeout for up or extension
		/// </summary>
		private long _openTime = 10;

		/// <summary>
		/// transistion timeout for down or retraction
		/// </summary>
		private long _closeTime = 10;

		/// <summary>
		/// Flag for automatic switching from open to close.
		/// </summary>
		private bool _hasAuto = true;

		/// <summary>
		/// Flag for a STOP button
		/// </summary>
		private bool _hasStop = false;

		/// <summary>
		/// String for cover type [blind, curtain, fabric, space, window, unknown]
		/// </summary>
		private string _coverType = "blind";

		/// <summary>
		/// String for the open[on] icon
		/// as defined in TSDK-1330
		/// </summary>
		private string _iconOpen = "arrow-up";

		/// <summary>
		/// String for the open[on] text
		/// as defined in TSDK-1330
		/// </summary>
		private string _textOpen = "Up";

		/// <summary>
		/// Open [on] Action String for the UI
		/// as defined in TSDK-1330
		/// </summary>
		private string _uiOpen = "Open";

		/// <summary>
		/// Opening Action String for the UI
		/// as defined in TSDK-1330
		/// </summary>
		private string _uiOpening = "Up";

		/// <summary>
		/// Closing Action String for the UI
		/// as defined in TSDK-1330
		/// </summary>
		private string _uiClosing = "Down";

		/// <summary>
		/// String for the close[off] icon
		/// as defined in TSDK-1330
		/// </summary>
		private string _iconClose = "arrow-down";

		/// <summary>
		/// String for the close[off] text
		/// as defined in TSDK-1330
		/// </summary>
		private string _textClose = "Down";

		/// <summary>
		/// Close Action String for the UI
		/// as defined in TDSK-1337
		/// </summary>
		private string _uiClose = "Close";

		/// <summary>
		/// String for the stop icon
		/// as defined in TSDK-1330
		/// </summary>
		private string _iconStop = "stop";

		/// <summary>
		/// String for the stop text
		/// as defined in TSDK-1330
		/// </summary>
		private string _textStop;

		/// <summary>
		/// Stop Action String for the UI
		/// as defined in TDSK-1337
		/// </summary>
		private string _uiStop = "Stop";

		/// <summary>
		/// UI Title String
		/// As seen in TSDK-1335
		/// </summary>
		private string _uiTitle = "SHADES";

		/// <summary>
		/// Automatic Minutes String for the UI
		/// as defined in TSDK-1334
		/// </summary>
		private string _uiAutoMinutes = "AUTO";

		/// <summary>
		/// Automatic Seconds String for the UI
		/// as defined in TSDK-1334
		/// </summary>
		private string _uiAutoSeconds = "SEC";

		/// <summary>
		/// License url string
		/// </summary>
		private string _licenseURL = "www.integrator.example";

		/// <summary>
		/// Gets or sets a value indicating whether [has transition].
		/// </summary>
		public bool hasTransition { get { return _hasTransition; } set { _hasTransition = value; } }

		/// <summary>
		/// Gets or sets the open time.
		/// </summary>
		public long openTime { get { return _openTime; } set { _openTime = value; } }

		/// <summary>
		/// Gets or sets the close time.
		/// </summary>
		public long closeTime { get { return _closeTime; } set { _closeTime = value; } }

		/// <summary>
		/// Gets or sets the isMinutes value.
		/// </summary>
		public bool isMinutes { get { return _isMinutes; } set { _isMinutes = value; } }

		/// <summary>
		/// Gets or sets the min value.
		/// </summary>
		public long min { get { return _min; } set { _min = value; } }

		/// <summary>
		/// Gets or sets the max value.
		/// </summary>
		public long max { get { return _max; } set { _max = value; } }

		/// <summary>
		/// Gets or sets the step value.
		/// </summary>
		public long step { get { return _step; } set { _step = value; } }

		/// <summary>
		/// Gets or sets the hasAuto.
		/// </summary>
		public bool hasAuto { get { return _hasAuto; } set { _hasAuto = value; } }

		/// <summary>
		/// Gets or sets the hasStop.
		/// </summary>
		public bool hasStop { get { return _hasStop; } set { _hasStop = value; } }

		/// <summary>
		/// Gets or sets the coverType value that governs what icons are applied to state change.
		/// </summary>
		public string coverType { get { return _coverType; } set { _coverType = value; } }

		/// <summary>
		/// Gets or sets the iconOpen value that determines what GLYPH icon is applied to the open state change.
		/// </summary>
		public string iconOpen { get { return _iconOpen; } set { _iconOpen = value; } }

		/// <summary>
		/// Gets or sets the textOpen value that determines what localized Text is applied to the open state change.
		/// </summary>
		public string textOpen { get { return _textOpen; } set { _textOpen = value; } }

		/// <summary>
		/// Gets or sets the UI Open string.
		/// </summary>
		public string uiOpen { get { return _uiOpen; } set { _uiOpen = value; } }

		/// <summary>
		/// Gets or sets the UI Opening string.
		/// </summary>
		public string uiOpening { get { return _uiOpening; } set { _uiOpening = value; } }

		/// <summary>
		/// Gets or sets the UI Closing string.
		/// </summary>
		public string uiClosing { get { return _uiClosing; } set { _uiClosing = value; } }

		/// <summary>
		/// Gets or sets the iconClose value that determines what GLYPH icon is applied to the close state change.
		/// </summary>
		public string iconClose { get { return _iconClose; } set { _iconClose = value; } }

		/// <summary>
		/// Gets or sets the textClose value that determines what localized Text is applied to the close state change.
		/// </summary>
		public string textClose { get { return _textClose; } set { _textClose = value; } }

		/// <summary>
		/// Gets or sets the UI Close string.
		/// </summary>
		public string uiClose { get { return _uiClose; } set { _uiClose = value; } }

		/// <summary>
		/// Gets or sets the iconStop value that determines what GLYPH icon is applied to the stop state change.
		/// </summary>
		public string iconStop { get { return _iconStop; } set { _iconStop = value; } }

		/// <summary>
		/// Gets or sets the textStop value that determines what localized Text is applied to the stop state change.
		/// </summary>
		public string textStop { get { return _textStop; } set { _textStop = value; } }

		/// <summary>
		/// Gets or sets the UI Stop string.
		/// </summary>
		public string uiStop { get { return _uiStop; } set { _uiStop = value; } }

		/// <summary>
		/// Gets or sets the UI Title string.
		/// </summary>
		public string uiTitle { get { return _uiTitle; } set { _uiTitle = value; } }

		/// <summary>
		/// Gets or sets the UI Automatic Minutes string.
		/// </summary>
		public string uiAutoMinutes { get { return _uiAutoMinutes; } set { _uiAutoMinutes = value; } }

		/// <summary>
		/// Gets or sets the UI Automatic Seconds string.
		/// </summary>
		public string uiAutoSeconds { get { return _uiAutoSeconds; } set { _uiAutoSeconds = value; } }

		/// <summary>
		/// Gets or sets the licenseURL value
		/// </summary>
		public string licenseURL { get { return _licenseURL; } set { _licenseURL = value; } }
		/// <summary>
		/// Creates a new instance of the <see cref="SOLNOTECTriStateDevice"/> class.
		/// </summary>
		public SOLNOTECTriStateDevice()
		{
		}

		/// <summary>
		/// Retract Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setRetract()
		{
		}

		/// <summary>
		/// Extend Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setExtend()
		{
		}

		/// <summary>
		/// Open[on] Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setOpen()
		{
		}

		/// <summary>
		/// Opening[up] Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setOpening()
		{
		}

		/// <summary>
		/// Closing[down] Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setClosing()
		{
		}

		/// <summary>
		/// Close[off] Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setClose()
		{
		}

		/// <summary>
		/// Stop Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setStop()
		{
		}

		/// <summary>
		/// Position Function .. either momentary pulses or lift/tilt end targets
		/// </summary>
		/// <param name="position">int position indicator eg 0-100</param>
		public virtual void setPosition(int position)
		{
		}

		/// <summary>
		/// Preset call Function .. expects an integer value
		/// </summary>
		/// <param name="preset">int presetIndex</param>
		public virtual void setPreset(int preset)
		{
		}

		/// <summary>
		/// Preset call Function .. expects a string value
		/// </summary>
		/// <param name="preset">string presetName</param>
		public virtual void setPreset(string preset)
		{
		}

		/// <summary>
		/// Recall Function
		/// </summary>
		public virtual void setRecall()
		{
		}

		/// <summary>
		/// Store[Record] Function
		/// </summary>
		public virtual void setStore()
		{
		}
	}
}
