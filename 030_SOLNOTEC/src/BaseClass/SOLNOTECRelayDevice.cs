using System;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// SOLNOTEC Relay Device
	/// Controls [open/close] states
	/// </summary>
	public class SOLNOTECRelayDevice : SOLNOTECBaseDevice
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
		/// Flag for automatic switching from on to off.
		/// </summary>
		private bool _hasAuto;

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
		/// UI Title String
		/// As seen in TSDK-1335
		/// </summary>
		private string _uiTitle = "CLOSURE";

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
		private string _licenseURL;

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
		/// Creates a new instance of the <see cref="SOLNOTECRelayDevice"/> class.
		/// </summary>
		public SOLNOTECRelayDevice()
		{
		}

		/// <summary>
		/// Open[on] Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setOpen()
		{
		}

		/// <summary>
		/// Close[off] Function .. either momentary or latching off timer.
		/// </summary>
		public virtual void setClose()
		{
		}
	}
}
