/*
 * Holds the settings of a two-state relay device as plain get/set pairs, each with a default: time
 * range values, labels and icons for the open and close buttons, and flags for what the screen
 * shows. No setter checks its value or updates another member, so every value is kept exactly as
 * given. setOpen and setClose are empty virtual methods, so this class sends no command by itself.
 * A subclass has to override them to do anything.
 */
using Crestron.SimplSharp;
using SOLNOTEC.PIN;
using SOLNOTEC.Media;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECRelayDevice : SOLNOTEC.BaseClass.SOLNOTECBaseDevice
    {
        #region Properties

        private bool _isMinutes = true;
        public bool isMinutes
        {
            get { return this._isMinutes; }
            set { this._isMinutes = value; }
        }

        /// <summary>
        /// min, max and step default to 0, 120 and 1 and are stored without checks. Nothing keeps
        /// min at or below max, or step above zero, so code that walks this range must check it
        /// first.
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
        /// hasAuto defaults to false here, while the tri-state device class defaults the same flag
        /// to true.
        /// </summary>
        private bool _hasAuto = false;
        public bool hasAuto
        {
            get { return this._hasAuto; }
            set { this._hasAuto = value; }
        }




        /* UI */
        private string _coverType = "toggle-relay";
        public string coverType
        {
            get { return this._coverType; }
            set { this._coverType = value; }
        }

        private string _iconOpen = "boltFull";
        public string iconOpen
        {
            get { return this._iconOpen; }
            set { this._iconOpen = value; }
        }

        private string _textOpen = "Open";
        public string textOpen
        {
            get { return this._textOpen; }
            set { this._textOpen = value; }
        }

        /// <summary>
        /// uiOpen and uiClose hold "900" and "901" as text, not as numbers. They are returned
        /// unchanged, and nothing here parses them.
        /// </summary>
        private string _uiOpen = "900";
        public string uiOpen
        {
            get { return this._uiOpen; }
            set { this._uiOpen = value; }
        }

        private string _iconClose = "boltNone";
        public string iconClose
        {
            get { return this._iconClose; }
            set { this._iconClose = value; }
        }

        private string _textClose = "Close";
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

        private string _uiTitle = "Relay Title";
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
        /// The has* flags all default to true. The def* flags default to false, except defRoom,
        /// which defaults to true. Each is an independent bool, and setting one never changes
        /// another.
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

        #endregion
        /// <summary>
        /// The field initializers above run first and the base constructor runs after them. This
        /// constructor sets nothing more.
        /// </summary>
        public SOLNOTECRelayDevice() : base() { }

        #region Actions
        /// <summary>
        /// Both actions have empty bodies, so calling them on this class itself changes no state
        /// and has no effect. A subclass must override them to act.
        /// </summary>
        public virtual void setOpen() { }
        public virtual void setClose() { }
        #endregion
    }
}
