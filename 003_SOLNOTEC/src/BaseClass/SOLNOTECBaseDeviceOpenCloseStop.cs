/*
 * Holds the settings for a device that opens, closes and stops: a numeric range (min, max, step,
 * units), the icon, text and UI layout names for open, close and stop, a toggle text, two auto-off
 * layout names, and open and close transition values. Every property just stores and returns its
 * backing field with no validation. Nothing keeps min below max or step above zero, so callers
 * must keep the range consistent themselves. The class adds no methods, so any members the four
 * listed interfaces require come from these properties or from the base classes.
 */
using Crestron.DeviceDrivers.SDK.Vaulting;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Enums;
using Crestron.DeviceDrivers.SDK.Attributes;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECEntryDevice, ICPLLCOnOffToggle, ICPLLCTransition, ICPLLCOpenCloseStopToggle, ICPLLCAutoOff
    {
		/// <summary>
		/// _min starts at 0. With _max at 120 and _step at 1, the default range is 0 to 120 in
		/// steps of 1, which is 121 values.
		/// </summary>
		private long _min;
		public long min
		{
			get
			{
				return _min;
			}
			set
			{
				_min = value;
			}
		}

		private long _max = 120;
		public long max
		{
			get
			{
				return _max;
			}
            set
			{
				_max = value;
			}
		}

		private long _step = 1;
		public long step
		{
			get
			{
				return _step;
			}
            set
			{
				_step = value;
			}
		}

		/// <summary>
		/// units is a long, not a string, and defaults to 0.
		/// </summary>
		private long _units;
		public long units
		{
			get
			{
				return _units;
			}
            set
			{
				_units = value;
			}
		}

		/// <summary>
		/// Open and close icons both default to "NA", while the stop icon defaults to "Pause".
		/// </summary>
		private string _iconOpen = "NA";
		public string iconOpen
		{
			get
			{
				return _iconOpen;
			}
            set
			{
				_iconOpen = value;
			}
		}

		private string _textOpen = "Small OpenUpperIcon 1";
		public string textOpen
		{
			get
			{
				return _textOpen;
			}
            set
			{
				_textOpen = value;
			}
		}

		/// <summary>
		/// uiOpen and uiOpenFeedback default to the same layout name, and only uiOpening defaults
		/// to a different one. Close follows the same pattern.
		/// </summary>
		private string _uiOpen = "MomentaryPress8x2";
		public string uiOpen
		{
			get
			{
				return _uiOpen;
			}
            set
			{
				_uiOpen = value;
			}
		}

		private string _uiOpenFeedback = "MomentaryPress8x2";
		public string uiOpenFeedback
		{
			get
			{
				return _uiOpenFeedback;
			}
            set
			{
				_uiOpenFeedback = value;
			}
		}

		private string _uiOpening = "OpenFeedback8x2";
		public string uiOpening
		{
			get
			{
				return _uiOpening;
			}
            set
			{
				_uiOpening = value;
			}
		}


        /// <summary>
        /// Toggle has only a text property here, with no icon or UI layout of its own.
        /// </summary>
        private string _textToggle = "OpenUpperIcon 1";
		public string textToggle
		{
			get
			{
				return _textToggle;
			}
            set
			{
				_textToggle = value;
			}
		}

        private string _iconClose = "NA";
		public string iconClose
		{
			get
			{
				return _iconClose;
			}
            set
			{
				_iconClose = value;
			}
		}

		private string _textClose = "Small CloseUpper 1";
		public string textClose
		{
			get
			{
				return _textClose;
			}
            set
			{
				_textClose = value;
			}
		}

		private string _uiClose = "MomentaryPress8x2";
		public string uiClose
		{
			get
			{
				return _uiClose;
			}
            set
			{
				_uiClose = value;
			}
		}

		private string _uiCloseFeedback = "MomentaryPress8x2";
		public string uiCloseFeedback
		{
			get
			{
				return _uiCloseFeedback;
			}
            set
			{
				_uiCloseFeedback = value;
			}
		}

        private string _uiClosing = "CloseFeedback8x2";
		public string uiClosing
		{
			get
			{
				return _uiClosing;
			}
            set
			{
				_uiClosing = value;
			}
		}

        private string _iconStop = "Pause";
		public string iconStop
		{
			get
			{
				return _iconStop;
			}
            set
			{
				_iconStop = value;
			}
		}

		private string _textStop = "Small Pause";
		public string textStop
		{
			get
			{
				return _textStop;
			}
            set
			{
				_textStop = value;
			}
		}

		private string _uiStop = "MomentaryPress8x2";
		public string uiStop
		{
			get
			{
				return _uiStop;
			}
            set
			{
				_uiStop = value;
			}
		}

		private string _uiStopFeedback = "MomentaryPress8x2";
		public string uiStopFeedback
		{
			get
			{
				return _uiStopFeedback;
			}
            set
			{
				_uiStopFeedback = value;
			}
		}

		/// <summary>
		/// The minutes and seconds selectors default to the same layout name. Changing one does not
		/// change the other.
		/// </summary>
		private string _uiAutoMinutes = "BtnListSelect2x2";
		public string uiAutoMinutes
		{
			get
			{
				return _uiAutoMinutes;
			}
            set
			{
				_uiAutoMinutes = value;
			}
		}

		private string _uiAutoSeconds = "BtnListSelect2x2";
		public string uiAutoSeconds
		{
			get
			{
				return _uiAutoSeconds;
			}
            set
			{
				_uiAutoSeconds = value;
			}
		}

		/// <summary>
		/// hasFields defaults to false, unlike hasTransition, which defaults to true.
		/// </summary>
		private bool _hasFields;
		public bool hasFields
		{
			get
			{
				return _hasFields;
			}
            set
			{
				_hasFields = value;
			}
		}

		/// <summary>
		/// Open and close transitions both default to 5 and are set separately. The code does not
		/// say what unit they use.
		/// </summary>
		private long _transitionOpen = 5;
		public long transitionOpen
		{
			get
			{
				return _transitionOpen;
			}
			set
			{
				_transitionOpen = value;
			}
		}

		private long _transitionClose = 5;

		public long transitionClose
		{
			get
			{
				return _transitionClose;
			}
			set
			{
				_transitionClose = value;
			}
		}
		
		/// <summary>
		/// hasTransition starts true, so transitions count as supported unless a caller turns them
		/// off.
		/// </summary>
		private bool _hasTransition = true;

		public bool hasTransition
		{
			get
			{
				return _hasTransition;
			}
			set
			{
				_hasTransition = value;
			}
		}
    }
}
