/*
 * Holds configuration for devices as plain properties with fixed defaults, plus a helper that
 * reads typed values from a string-keyed object dictionary. SOLNOTECBase carries identity,
 * capability flags and polling settings. SOLNOTECBaseDevice adds prompt, default, capability and
 * timing values. SOLNOTECBaseDeviceOpenCloseStop and SOLNOTECButtonDevice each extend that with
 * settings for covers or for buttons. SOLNOTECBaseActions is a separate holder of callback
 * delegates that a base instance references through Keeper. No setter here validates, converts or
 * notifies, so every value read back is exactly the last one assigned, or the field's initializer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SOLNOTEC.BaseClass
{
    //preference properties
    public class SOLNOTECBase
    {
        //local events
        public Action<string> onConsole;
        /// <summary>
        /// Like onConsole, this delegate is null until a handler is assigned, so any invocation
        /// must check for null first or use the null-conditional form.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Starts null, so a new instance has no actions object until one is assigned. The setter
        /// only swaps the reference: replacing an existing keeper neither disposes it nor moves its
        /// delegates across.
        /// </summary>
        SOLNOTECBaseActions _Keeper = null;
        public SOLNOTECBaseActions Keeper
        {
            get { return _Keeper; }
            set { _Keeper = value; }
        }

        /// <summary>
        /// The identity strings start as empty strings rather than null, so reading them before
        /// assignment gives "". The setters still accept null, so code that later reads them cannot
        /// rely on non-null.
        /// </summary>
        string _ID = string.Empty;
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        string _Name = string.Empty;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        string _Address = string.Empty;
        public string Address
        {
            get { return _Address; }
            set { _Address = value; }
        }


        string _URL = string.Empty;
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }

        string _Manufacturer = string.Empty;
        public string Manufacturer
        {
            get { return _Manufacturer; }
            set { _Manufacturer = value; }
        }

        string _Model = string.Empty;
        public string Model
        {
            get { return _Model; }
            set { _Model = value; }
        }

        string _SerialNumber = string.Empty;
        public string SerialNumber
        {
            get { return _SerialNumber; }
            set { _SerialNumber = value; }
        }

        string _IPAddress = string.Empty;
        public string IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; }
        }


        /// <summary>
        /// No setter or method in these classes sets this flag, so it only changes when a caller
        /// assigns it, and it stays true until a caller clears it.
        /// </summary>
        bool _hasChanged = false;
        public bool hasChanged
        {
            get { return _hasChanged; }
            set { _hasChanged = value; }
        }

        bool _isOn = false;
        public bool isOn
        {
            get { return _isOn; }
            set { _isOn = value; }
        }

        /// <summary>
        /// Unlike most flags here, this one starts true, so a fresh instance counts as available
        /// until a caller sets it false.
        /// </summary>
        bool _isAvailable = true;
        public bool isAvailable
        {
            get { return _isAvailable; }
            set { _isAvailable = value; }
        }

        bool _isTesting = false;
        public bool isTesting
        {
            get { return _isTesting; }
            set { _isTesting = value; }
        }

        bool _isExtension = false;
        public bool isExtension
        {
            get { return _isExtension; }
            set { _isExtension = value; }
        }

        bool _isSerial = false;
        public bool isSerial
        {
            get { return _isSerial; }
            set { _isSerial = value; }
        }

        bool _isDevice = false;
        public bool isDevice
        {
            get { return _isDevice; }
            set { _isDevice = value; }
        }

        /// <summary>
        /// hasActions, hasEvents and useSaveState all default to true; the other feature flags in
        /// this class default to false.
        /// </summary>
        bool _hasActions = true;
        public bool hasActions
        {
            get { return _hasActions; }
            set { _hasActions = value; }
        }

        bool _hasEvents = true;
        public bool hasEvents
        {
            get { return _hasEvents; }
            set { _hasEvents = value; }
        }

        bool _useSaveState = true;
        public bool useSaveState
        {
            get { return _useSaveState; }
            set { _useSaveState = value; }
        }

        bool _hasPolling = false;
        public bool hasPolling
        {
            get { return _hasPolling; }
            set { _hasPolling = value; }
        }

        /// <summary>
        /// Stored separately from hasPolling and not checked against it, so hasPolling can be true
        /// while this stays at 0, or the reverse; negative values are kept as given.
        /// </summary>
        int _pollingSeconds = 0;
        public int pollingSeconds
        {
            get { return _pollingSeconds; }
            set { _pollingSeconds = value; }
        }

        bool _isWildcard = false;
        public bool isWildcard
        {
            get { return _isWildcard; }
            set { _isWildcard = value; }
        }

        bool _doRemove = false;
        public bool doRemove
        {
            get { return _doRemove; }
            set { _doRemove = value; }
        }

        string _licenseKey = string.Empty;
        public string licenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }

        string _debugPrefix = string.Empty;
        public string debugPrefix
        {
            get { return _debugPrefix; }
            set { _debugPrefix = value; }
        }


        /// <summary>
        /// The literal "default" is the initial value here and for every ui-style string in the
        /// open/close/stop subclass, so comparisons against it should use that exact text.
        /// </summary>
        string _ui = "default";
        public string ui
        {
            get { return _ui; }
            set { _ui = value; }
        }

        bool _hasUi = true;
        public bool hasUi
        {
            get { return _hasUi; }
            set { _hasUi = value; }
        }

        /// <summary>
        /// Plain int with no bounds, initially 0; nothing in these classes updates it.
        /// </summary>
        int _lastTrigger = 0;
        public int lastTrigger
        {
            get { return _lastTrigger; }
            set { _lastTrigger = value; }
        }

        bool _hasMultiState = false;
        public bool hasMultiState
        {
            get { return _hasMultiState; }
            set { _hasMultiState = value; }
        }
        /// <summary>
        /// Empty in the base, so calling it on a type that does not override it does nothing
        /// regardless of hasPolling or pollingSeconds.
        /// </summary>
        public virtual void pollingUpdate() { }
        /// <summary>
        /// Plain key lookup using the dictionary's own comparer: a null key throws
        /// ArgumentNullException, and calling it with a null dictionary throws
        /// NullReferenceException.
        /// </summary>
        public static bool hasParameter(Dictionary<string, object> dictionary, string key)
        {
            return dictionary.ContainsKey(key);
        }
        /// <summary>
        /// Returns default(T) in two cases, a missing key or a null stored value. Both look the
        /// same to the caller as 0, false or null, so an absent entry cannot be told from a stored
        /// zero.
        /// </summary>
        public static T getValue<T>(Dictionary<string, object> dictionary, string key)
        {
            T returnValue = default(T);
            if (!hasParameter(dictionary, key))
            {
                return returnValue;
            }
            // Reaching here means the key exists; the value may still be null, which is handled
            // next.
            object value = dictionary[key];
            if (value != null)
            {
                // The invariant culture keeps string parsing independent of the machine's locale.
                // For example, a stored "12.5" read as double gives 12.5 even where the local
                // culture uses a comma separator. A stored "abc" read as int throws
                // FormatException. A long too large for int throws OverflowException. Requesting a
                // Nullable type throws InvalidCastException.
                returnValue = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            return returnValue;
        }
    }

    //core actions
    public class SOLNOTECBaseActions : IDisposable
    {
        /// <summary>
        /// Every delegate here is null until assigned, so each invocation needs a null check.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onBegin;
        public Action onEnd;
        /// <summary>
        /// onAdd and onUpdate take the device the event concerns; the other callbacks carry at most
        /// a message string.
        /// </summary>
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;
        public Action onInvalidIP;
        public Action onInvalidLogin;
        public Action<string> onError;



        /// <summary>
        /// Virtual with an empty body, so disposing a plain instance releases nothing. Overrides
        /// hold any real cleanup, and the delegate fields are left assigned.
        /// </summary>
        public virtual void Dispose()
        {

        }
    }

    /// <summary>
    /// The prompt, def, has and force groups and the pin values are independent flags. For example,
    /// forcePin can be true while hasPin is false, and onlyPin does not alter either.
    /// </summary>
    public class SOLNOTECBaseDevice : SOLNOTECBase
    {
        //preference
        bool _promptScreen = true;
        /// <summary>
        /// promptScreen, promptPin, promptTileOnly and promptClick start true; every later prompt
        /// flag starts false.
        /// </summary>
        public bool promptScreen
        {
            get => _promptScreen;
            set
            {
                _promptScreen = value;
            }
        }

        bool _promptPin = true;
        public bool promptPin
        {
            get => _promptPin;
            set
            {
                _promptPin = value;
            }
        }

        bool _promptTileOnly = true;
        public bool promptTileOnly
        {
            get => _promptTileOnly;
            set
            {
                _promptTileOnly = value;
            }
        }

        bool _promptClick = true;
        public bool promptClick
        {
            get => _promptClick;
            set
            {
                _promptClick = value;
            }
        }

        bool _promptFeedback = false;
        public bool promptFeedback
        {
            get => _promptFeedback;
            set
            {
                _promptFeedback = value;
            }
        }

        bool _promptFields = false;
        public bool promptFields
        {
            get => _promptFields;
            set
            {
                _promptFields = value;
            }
        }

        bool _promptAuto = false;
        public bool promptAuto
        {
            get => _promptAuto;
            set
            {
                _promptAuto = value;
            }
        }

        bool _promptStop = false;
        public bool promptStop
        {
            get => _promptStop;
            set
            {
                _promptStop = value;
            }
        }

        bool _promptPolling = false;
        public bool promptPolling
        {
            get => _promptPolling;
            set
            {
                _promptPolling = value;
            }
        }

        bool _promptIcons = false;
        public bool promptIcons
        {
            get => _promptIcons;
            set
            {
                _promptIcons = value;
            }
        }

        bool _promptTransition = false;
        public bool promptTransition
        {
            get => _promptTransition;
            set
            {
                _promptTransition = value;
            }
        }

        //extended defaults
        bool _defHome = false;
        /// <summary>
        /// Among the def values, defRoom, defClick and defTileOnly start true. defAuto is a string
        /// rather than a bool, so its unset state is an empty string.
        /// </summary>
        public bool defHome
        {
            get => _defHome;
            set
            {
                _defHome = value;
            }

        }

        bool _defRoom = true;
        public bool defRoom
        {
            get => _defRoom;
            set
            {
                _defRoom = value;
            }
        }

        bool _defClick = true;
        public bool defClick
        {
            get => _defClick;
            set
            {
                _defClick = value;
            }
        }

        bool _defFeedback = false;
        public bool defFeedback
        {
            get => _defFeedback;
            set
            {
                _defFeedback = value;
            }
        }

        bool _defTileOnly = true;
        public bool defTileOnly
        {
            get => _defTileOnly;
            set
            {
                _defTileOnly = value;
            }
        }

        string _defAuto = "";
        public string defAuto
        {
            get => _defAuto;
            set
            {
                _defAuto = value;
            }
        }

        bool _defStop = false;
        public bool defStop
        {
            get => _defStop;
            set
            {
                _defStop = value;
            }
        }


        //extended properties
        bool _hasHome = false;
        public bool hasHome
        {
            get => _hasHome;
            set
            {
                _hasHome = value;
            }
        }

        /// <summary>
        /// hasRoom is the only has-flag in this class that starts true.
        /// </summary>
        bool _hasRoom = true;
        public bool hasRoom
        {
            get => _hasRoom;
            set
            {
                _hasRoom = value;
            }
        }

        bool _hasPin = false;
        public bool hasPin
        {
            get => _hasPin;
            set
            {
                _hasPin = value;
            }
        }

        bool _hasClick = false;
        public bool hasClick
        {
            get => _hasClick;
            set
            {
                _hasClick = value;
            }
        }

        bool _hasTileOnly = false;
        public bool hasTileOnly
        {
            get => _hasTileOnly;
            set
            {
                _hasTileOnly = value;
            }
        }

        bool _hasAuto = false;
        public bool hasAuto
        {
            get => _hasAuto;
            set
            {
                _hasAuto = value;
            }
        }

        bool _useOnlyFeedback = false;
        public bool useOnlyFeedback
        {
            get => _useOnlyFeedback;
            set
            {
                _useOnlyFeedback = value;
            }
        }

        bool _hasOpen = false;
        public bool hasOpen
        {
            get => _hasOpen;
            set
            {
                _hasOpen = value;
            }
        }

        bool _hasClose = false;
        public bool hasClose
        {
            get => _hasClose;
            set
            {
                _hasClose = value;
            }
        }

        bool _hasStop = false;
        public bool hasStop
        {
            get => _hasStop;
            set
            {
                _hasStop = value;
            }
        }

        /// <summary>
        /// The force flags start false and are stored alongside the matching has and prompt flags
        /// without any link to them.
        /// </summary>
        bool _forceStop = false;
        public bool forceStop
        {
            get => _forceStop;
            set
            {
                _forceStop = value;
            }
        }

        bool _forcePin = false;
        public bool forcePin
        {
            get => _forcePin;
            set
            {
                _forcePin = value;
            }
        }

        bool _forceFeedback = false;
        public bool forceFeedback
        {
            get => _forceFeedback;
            set
            {
                _forceFeedback = value;
            }
        }


        //auto close
        long _autoClose = 5;
        /// <summary>
        /// Starts at 5. No range is enforced, so zero or negative values are stored unchanged.
        /// </summary>
        public long autoClose
        {
            get => _autoClose;
            set
            {
                _autoClose = value;
            }
        }

        //pin expire
        long _pinExpire = 10;
        /// <summary>
        /// Starts at 10 and, like autoClose, is stored as given with no bounds or unit applied
        /// here.
        /// </summary>
        public long pinExpire
        {
            get => _pinExpire;
            set
            {
                _pinExpire = value;
            }
        }

        bool _onlyPin = false;
        public bool onlyPin
        {
            get => _onlyPin;
            set
            {
                _onlyPin = value;
            }
        }
    }

    /// <summary>
    /// Builds on SOLNOTECBaseDevice with a numeric range, display text, icons and ui strings for
    /// open, close and stop actions.
    /// </summary>
    public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECBaseDevice
    {
        //fields
        bool _isMinutes = true;
        public bool isMinutes
        {
            get => _isMinutes;
            set
            {
                _isMinutes = value;
            }
        }

        /// <summary>
        /// min, max and step default to 0, 120 and 1. Nothing checks that min does not exceed max
        /// or that step is positive, so a step of 0 or an inverted range is kept as set.
        /// </summary>
        long _min = 0;
        public long min
        {
            get => _min;
            set
            {
                _min = value;
            }
        }

        long _max = 120;
        public long max
        {
            get => _max;
            set
            {
                _max = value;
            }
        }

        long _step = 1;
        public long step
        {
            get => _step;
            set
            {
                _step = value;
            }
        }

        /// <summary>
        /// Hides no base member; SOLNOTECButtonDevice declares its own coverType with a different
        /// default, "button".
        /// </summary>
        string _coverType = "door";
        public string coverType
        {
            get => _coverType;
            set
            {
                _coverType = value;
            }
        }

        //ui 
        string _iconOpen = "OpenLeft";
        /// <summary>
        /// Open, close and stop each get an icon name and a label, plus ui strings that all start
        /// as "default"; open and close also have a separate feedback ui string.
        /// </summary>
        public string iconOpen
        {
            get => _iconOpen;
            set
            {
                _iconOpen = value;
            }
        }

        string _textOpen = "Open";
        public string textOpen
        {
            get => _textOpen;
            set
            {
                _textOpen = value;
            }
        }

        string _uiOpen = "default";
        public string uiOpen
        {
            get => _uiOpen;
            set
            {
                _uiOpen = value;
            }
        }

        string _uiOpenFeedback = "default";
        public string uiOpenFeedback
        {
            get => _uiOpenFeedback;
            set
            {
                _uiOpenFeedback = value;
            }
        }

        /// <summary>
        /// A single label used for both directions, independent of textOpen and textClose.
        /// </summary>
        string _textToggle = "Open/Close";
        public string textToggle
        {
            get => _textToggle;
            set
            {
                _textToggle = value;
            }
        }

        string _iconClose = "CloseRight";
        public string iconClose
        {
            get => _iconClose;
            set
            {
                _iconClose = value;
            }
        }

        string _textClose = "Close";
        public string textClose
        {
            get => _textClose;
            set
            {
                _textClose = value;
            }
        }

        string _uiClose = "default";
        public string uiClose
        {
            get => _uiClose;
            set
            {
                _uiClose = value;
            }
        }

        string _uiCloseFeedback = "default";
        public string uiCloseFeedback
        {
            get => _uiCloseFeedback;
            set
            {
                _uiCloseFeedback = value;
            }
        }




        string _iconStop = "Pause";
        public string iconStop
        {
            get => _iconStop;
            set
            {
                _iconStop = value;
            }
        }


        string _textStop = "Stop";
        public string textStop
        {
            get => _textStop;
            set
            {
                _textStop = value;
            }
        }

        string _uiStop = "default";
        public string uiStop
        {
            get => _uiStop;
            set
            {
                _uiStop = value;
            }
        }

        string _uiTitle = "default";
        public string uiTitle
        {
            get => _uiTitle;
            set
            {
                _uiTitle = value;
            }
        }

        string _uiAutoMinutes = "default";
        public string uiAutoMinutes
        {
            get => _uiAutoMinutes;
            set
            {
                _uiAutoMinutes = value;
            }
        }

        string _uiAutoSeconds = "default";
        public string uiAutoSeconds
        {
            get => _uiAutoSeconds;
            set
            {
                _uiAutoSeconds = value;
            }
        }

        /// <summary>
        /// Separate from promptFields in the base device; the two flags are not linked.
        /// </summary>
        bool _hasFields = false;
        public bool hasFields
        {
            get => _hasFields;
            set
            {
                _hasFields = value;
            }
        }

        //transitions
        long _transitonOpen = 5;
        /// <summary>
        /// Both transition values start at 5 and are stored independently.
        /// </summary>
        public long transitonOpen
        {
            get => _transitonOpen;
            set
            {
                _transitonOpen = value;
            }
        }


        long _transitionClose = 5;
        public long transitionClose
        {
            get => _transitionClose;
            set
            {
                _transitionClose = value;
            }
        }
    }

    /// <summary>
    /// Derives from SOLNOTECBaseDevice directly, so it has none of the open/close/stop range, text
    /// or transition members. It declares its own coverType, which is reachable only through a
    /// reference typed as this class.
    /// </summary>
    public class SOLNOTECButtonDevice : SOLNOTECBaseDevice
    {
        string _coverType = "button";
        public string coverType
        {
            get => _coverType;
            set
            {
                _coverType = value;
            }
        }

        bool _hasPress = true;
        public bool hasPress
        {
            get => _hasPress;
            set
            {
                _hasPress = value;
            }
        }

        /// <summary>
        /// hasPress starts true and hasRelease false, but neither flag is checked before setPress
        /// or setRelease can be called.
        /// </summary>
        bool _hasRelease = false;
        public bool hasRelease
        {
            get => _hasRelease;
            set
            {
                _hasRelease = value;
            }
        }

        /// <summary>
        /// The press strings have no initializer, so they are null until assigned, unlike the empty
        /// or "default" strings elsewhere.
        /// </summary>
        string _pressIcon;
        public string pressIcon
        {
            get => _pressIcon;
            set
            {
                _pressIcon = value;
            }
        }

        string _pressText;
        public string pressText
        {
            get => _pressText;
            set
            {
                _pressText = value;
            }
        }

        string _pressUI;
        public string pressUI
        {
            get => _pressUI;
            set
            {
                _pressUI = value;
            }
        }

        string _pressFeedback;
        public string pressFeedback
        {
            get => _pressFeedback;
            set
            {
                _pressFeedback = value;
            }
        }

        /// <summary>
        /// Both methods are empty here; calling them on this class has no effect until a subclass
        /// overrides them.
        /// </summary>
        public virtual void setPress() { }
        public virtual void setRelease() { }
    }
}
