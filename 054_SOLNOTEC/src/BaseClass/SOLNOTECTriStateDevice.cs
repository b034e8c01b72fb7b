/*
 * Holds the settings and one state flag for a device with open, close and stop actions, as plain
 * get/set pairs with defaults and no checks. These cover travel times, a time range, labels and
 * icons for each of the three buttons, the in-progress labels, and the flags for what the screen
 * shows. Many members repeat those of the relay device class, but are declared again here rather
 * than inherited from it. A default changed in one class therefore does not reach the other. Every
 * action method is an empty virtual method, and nothing here ever sets isMoving.
 */
using Crestron.SimplSharp;
using SOLNOTEC.PIN;
using SOLNOTEC.Media;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECTriStateDevice : SOLNOTEC.BaseClass.SOLNOTECBaseDevice
    {
        #region Properties
        private bool _hasTransition = true;
        public bool hasTransition
        {
            get { return this._hasTransition; }
            set { this._hasTransition = value; }
        }

        /// <summary>
        /// openTime and closeTime both default to 10. Neither is checked against zero or negative
        /// values, and no unit is applied to them here.
        /// </summary>
        private long _openTime = 10;
        public long openTime
        {
            get { return this._openTime; }
            set { this._openTime = value; }
        }

        private long _closeTime = 10;
        public long closeTime
        {
            get { return this._closeTime; }
            set { this._closeTime = value; }
        }

        private bool _isMinutes = true;
        public bool isMinutes
        {
            get { return this._isMinutes; }
            set { this._isMinutes = value; }
        }

        /// <summary>
        /// min, max and step repeat the relay class defaults of 0, 120 and 1, again with no check
        /// that min ≤ max or that step &gt; 0.
        /// </summary>
        private long _min = 0;
        public long min
        {
            get { return this._min; }
            set { this._min = value; }
        }

        private long _max = 120;
        public long max
        {
            get { return this._max; }
            set { this._max = value; }
        }

        private long _step = 1;
        public long step
        {
            get { return this._step; }
            set { this._step = value; }
        }

        /// <summary>
        /// hasAuto defaults to true here, whereas the relay class defaults it to false.
        /// </summary>
        private bool _hasAuto = true;
        public bool hasAuto
        {
            get { return this._hasAuto; }
            set { this._hasAuto = value; }
        }

        /// <summary>
        /// hasStop defaults to false even though the stop text, icon and uiStop are defined below.
        /// Those values are kept whatever this flag holds.
        /// </summary>
        private bool _hasStop = false;
        public bool hasStop
        {
            get { return this._hasStop; }
            set { this._hasStop = value; }
        }




        /* UI */
        private string _coverType = "reveal";
        public string coverType
        {
            get { return this._coverType; }
            set { this._coverType = value; }
        }

        private string _iconOpen = "caretUp";
        public string iconOpen
        {
            get { return this._iconOpen; }
            set { this._iconOpen = value; }
        }

        private string _textOpen = "Raise";
        public string textOpen
        {
            get { return this._textOpen; }
            set { this._textOpen = value; }
        }

        /// <summary>
        /// uiOpen, uiClose and uiStop hold "900", "901" and "902" as strings. Nothing here parses
        /// or compares them.
        /// </summary>
        private string _uiOpen = "900";
        public string uiOpen
        {
            get { return this._uiOpen; }
            set { this._uiOpen = value; }
        }

        /// <summary>
        /// uiOpening and uiClosing hold the in-progress labels, separate from textOpen and
        /// textClose. Changing one pair leaves the other as it was.
        /// </summary>
        private string _uiOpening = "Raising";
        public string uiOpening
        {
            get { return this._uiOpening; }
            set { this._uiOpening = value; }
        }

        private string _uiClosing = "Lowering";
        public string uiClosing
        {
            get { return this._uiClosing; }
            set { this._uiClosing = value; }
        }

        private string _iconClose = "caretDown";
        public string iconClose
        {
            get { return this._iconClose; }
            set { this._iconClose = value; }
        }

        private string _textClose = "Lower";
        public string textClose
        {
            get { return this._textClose; }
            set { this._textClose = value; }
        }

        private string _uiClose = "901";
        public string uiClose
        {
            get { return this._uiClose; }
            set { this._uiClose = value; }
        }

        private string _iconStop = "circleFull";
        public string iconStop
        {
            get { return this._iconStop; }
            set { this._iconStop = value; }
        }

        private string _textStop = "Stop";
        public string textStop
        {
            get { return this._textStop; }
            set { this._textStop = value; }
        }

        private string _uiStop = "902";
        public string uiStop
        {
            get { return this._uiStop; }
            set { this._uiStop = value; }
        }

        private string _uiTitle = "Shade Title";
        public string uiTitle
        {
            get { return this._uiTitle; }
            set { this._uiTitle = value; }
        }

        private string _uiAutoMinutes = "Running Time";
        public string uiAutoMinutes
        {
            get { return this._uiAutoMinutes; }
            set { this._uiAutoMinutes = value; }
        }

        private string _uiAutoSeconds = "(seconds)";
        public string uiAutoSeconds
        {
            get { return this._uiAutoSeconds; }
            set { this._uiAutoSeconds = value; }
        }




        /* UI Visibility */
        private bool _hasScreen = true;
        /// <summary>
        /// As in the relay class, the has* flags default to true and the def* flags to false, apart
        /// from defRoom, which is true.
        /// </summary>
        public bool hasScreen
        {
            get { return this._hasScreen; }
            set { this._hasScreen = value; }
        }

        private bool _hasPin = true;
        public bool hasPin
        {
            get { return this._hasPin; }
            set { this._hasPin = value; }
        }

        private bool _hasTileOnly = true;
        public bool hasTileOnly
        {
            get { return this._hasTileOnly; }
            set { this._hasTileOnly = value; }
        }

        private bool _hasClick = true;
        public bool hasClick
        {
            get { return this._hasClick; }
            set { this._hasClick = value; }
        }

        private bool _defHome = false;
        public bool defHome
        {
            get { return this._defHome; }
            set { this._defHome = value; }
        }

        private bool _defRoom = true;
        public bool defRoom
        {
            get { return this._defRoom; }
            set { this._defRoom = value; }
        }

        private bool _defClick = false;
        public bool defClick
        {
            get { return this._defClick; }
            set { this._defClick = value; }
        }

        private bool _defFeedback = false;
        public bool defFeedback
        {
            get { return this._defFeedback; }
            set { this._defFeedback = value; }
        }

        private bool _defTileOnly = false;
        public bool defTileOnly
        {
            get { return this._defTileOnly; }
            set { this._defTileOnly = value; }
        }

        /// <summary>
        /// isMoving starts false and changes only through its setter. Nothing in this class sets
        /// it, so it holds whatever a caller or subclass last stored.
        /// </summary>
        private bool _isMoving = false;
        public bool isMoving
        {
            get { return this._isMoving; }
            set { this._isMoving = value; }
        }





        #endregion
        /// <summary>
        /// Field initializers run before the base constructor, and this constructor adds nothing.
        /// </summary>
        public SOLNOTECTriStateDevice() : base() { }

        #region Actions
        /// <summary>
        /// Every action below has an empty body, so each call on this class does nothing. A
        /// subclass chooses which ones to override.
        /// </summary>
        public virtual void setRetract() { }
        public virtual void setExtend() { }
        public virtual void setOpen() { }
        public virtual void setOpening() { }
        public virtual void setClosing() { }
        public virtual void setClose() { }
        public virtual void setStop() { }
        public virtual void setPosition(int position) { }
        /// <summary>
        /// setPreset has an int overload and a string overload. A subclass that overrides only one
        /// leaves the other doing nothing, and which overload runs depends on the argument's
        /// compile-time type.
        /// </summary>
        public virtual void setPreset(int preset) { }
        public virtual void setPreset(string preset) { }
        public virtual void setRecall() { }
        public virtual void setStore() { }
        #endregion
    }
}
