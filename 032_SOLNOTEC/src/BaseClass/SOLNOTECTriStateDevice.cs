/*
 * Holds the settings of a device with open, close and stop commands: timing values, a numeric
 * range, feature flags and the display strings for its controls. Each setting is a plain get/set
 * property over a private field with a default. The command methods are virtual and empty, so
 * calling them on this class changes no state; a subclass gives them behaviour by overriding. No
 * property checks its input, so a value such as min above max is stored as given.
 */
namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Extends SOLNOTECBaseDevice with cover-style settings; the constructor does nothing beyond
    /// the base constructor.
    /// </summary>
    public class SOLNOTECTriStateDevice : SOLNOTECBaseDevice
    {
        #region Implementation
        /// <summary>
        /// Transition defaults to on, with open and close times of 10 each; whether that count
        /// means minutes or seconds depends on _isMinutes below.
        /// </summary>
        private bool _hasTransition = true;
        private long _openTime = 10;
        private long _closeTime = 10;
        /// <summary>
        /// When true, the time values are read as minutes, matching the uiAutoMinutes label; when
        /// false, as seconds with uiAutoSeconds.
        /// </summary>
        private bool _isMinutes = true;
        /// <summary>
        /// Default range for an adjustable value is 0 to 120 in steps of 1, which gives 121
        /// selectable values; nothing here clamps a value to this range.
        /// </summary>
        private long _min = 0L;
        private long _max = 120L;
        private long _step = 1L;
        /// <summary>
        /// Auto mode is offered by default.
        /// </summary>
        private bool _hasAuto = true;
        #endregion Implementation
        #region Declarations
        public SOLNOTECTriStateDevice():base() { }
        public bool hasTransition { get => _hasTransition; set => _hasTransition = value; }
        public long openTime { get => _openTime; set => _openTime = value; }
        public long closeTime { get => _closeTime; set => _closeTime = value; }
        public bool isMinutes { get => _isMinutes; set => _isMinutes = value; }
        public long min { get => _min; set => _min = value; }
        public long max { get => _max; set => _max = value; }
        public long step { get => _step; set => _step = value; }
        public bool hasAuto { get => _hasAuto; set => _hasAuto = value; }
        /// <summary>
        /// Default labels describe an up/down cover: "Up" and "Down" for the commands, "Open" and
        /// "Closed" for the settled state, and "Opening" and "Closing" while it moves.
        /// </summary>
        private string _coverType = "shdTypeCurtain";
        private string _iconOpen = "shdIconUp";
        private string _textOpen = "Up";
        private string _uiOpen = "Up";
        private string _uiOpenFeedback = "Open";
        private string _uiOpening = "Opening";
        private string _uiClosing = "Closing";
        private string _iconClose = "shdIconDown";
        private string _textClose = "Down";
        private string _uiClose = "Down";
        private string _uiCloseFeedback = "Closed";
        private string _iconStop = "shdIconStop";
        private string _textStop = "Stop";
        private string _uiStop = "Stop";
        private string _uiTitle = "Window Covering";
        private string _uiAutoMinutes = "Minutes";
        private string _uiAutoSeconds = "Seconds";
        public string coverType { get => _coverType; set => _coverType = value; }
        public string iconOpen { get => _iconOpen; set => _iconOpen = value; }
        public string textOpen { get => _textOpen; set => _textOpen = value; }
        public string uiOpen { get => _uiOpen; set => _uiOpen = value; }
        public string uiOpenFeedback { get => _uiOpenFeedback; set => _uiOpenFeedback = value; }
        public string uiOpening { get => _uiOpening; set => _uiOpening = value; }
        public string uiClosing { get => _uiClosing; set => _uiClosing = value; }
        public string iconClose { get => _iconClose; set => _iconClose = value; }
        public string textClose { get => _textClose; set => _textClose = value; }
        public string uiClose { get => _uiClose; set => _uiClose = value; }
        public string uiCloseFeedback { get => _uiCloseFeedback; set => _uiCloseFeedback = value; }
        public string iconStop { get => _iconStop; set => _iconStop = value; }
        public string textStop { get => _textStop; set => _textStop = value; }
        public string uiStop { get => _uiStop; set => _uiStop = value; }
        public string uiTitle { get => _uiTitle; set => _uiTitle = value; }
        public string uiAutoMinutes { get => _uiAutoMinutes; set => _uiAutoMinutes = value; }
        public string uiAutoSeconds { get => _uiAutoSeconds; set => _uiAutoSeconds = value; }
        /// <summary>
        /// Capability flags: by default only open and close are offered, while stop, position and
        /// every tilt command are off; hasNothing starts false.
        /// </summary>
        private bool _hasNothing = false;
        private bool _hasOpen = true;
        private bool _hasClose = true;
        private bool _hasStop = false;
        private bool _hasSetPosition = false;
        private bool _hasOpenTilt = false;
        private bool _hasCloseTilt = false;
        private bool _hasStopTilt = false;
        private bool _hasSetTiltPosition = false;
        /// <summary>
        /// Asks for a stop prompt by default; isMoving starts false and only changes when a caller
        /// sets it.
        /// </summary>
        private bool _promptStop = true;
        private bool _isMoving = false;
        public bool hasNothing { get => _hasNothing; set => _hasNothing = value; }
        public bool hasOpen { get => _hasOpen; set => _hasOpen = value; }
        public bool hasClose { get => _hasClose; set => _hasClose = value; }
        public bool hasStop { get => _hasStop; set => _hasStop = value; }
        public bool hasSetPosition { get => _hasSetPosition; set => _hasSetPosition = value; }
        public bool hasOpenTilt { get => _hasOpenTilt; set => _hasOpenTilt = value; }
        public bool hasCloseTilt { get => _hasCloseTilt; set => _hasCloseTilt = value; }
        public bool hasStopTilt { get => _hasStopTilt; set => _hasStopTilt = value; }
        public bool hasSetTiltPosition { get => _hasSetTiltPosition; set => _hasSetTiltPosition = value; }
        public bool promptStop { get => _promptStop; set => _promptStop = value; }
        public bool isMoving { get => _isMoving; set => _isMoving = value; }
        /// <summary>
        /// Each command method below does nothing in this class, so a caller on a plain instance
        /// gets no effect and no error.
        /// </summary>
        public virtual void setRetract()
        {
        }
        public virtual void setExtend()
        {
        }
        public virtual void setOpen()
        {
        }
        public virtual void setOpening()
        {
        }
        public virtual void setClosing()
        {
        }
        public virtual void setClose()
        {
        }
        public virtual void setStop()
        {
        }
        /// <summary>
        /// Takes the target position as an int with no range check here; a subclass decides what
        /// min, max and step mean for it.
        /// </summary>
        public virtual void setPosition(int position)
        {
        }
        public virtual void setTiltOpen()
        {
        }
        public virtual void setTiltClose()
        {
        }
        public virtual void setTiltStop()
        {
        }
        public virtual void setTiltPosition(int position)
        {
        }
        /// <summary>
        /// Presets can be chosen by number or by string through separate overloads; both do nothing
        /// here.
        /// </summary>
        public virtual void setPreset(int preset)
        {
        }
        public virtual void setPreset(string preset)
        {
        }
        public virtual void setRecall()
        {
        }
        public virtual void setStore()
        {
        }
        #endregion Declarations
    }
}
