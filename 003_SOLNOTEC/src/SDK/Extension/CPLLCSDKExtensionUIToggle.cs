using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Composite toggle that wires a button, prompts, relay, auto-close and feedback extension to
    /// one device; the relay holds the on/off state and the others react to its events.
    /// </summary>
    public class CPLLCSDKExtensionUIToggle : CPLLCSDKExtensionUIBase
    {
        #region Constants
        /// <summary>
        /// Number of ids reserved from the constructor's starting id; keep it in step with the id
        /// increments in the constructor.
        /// </summary>
        public const int totalIDs = 6;
        #endregion
        
        #region Events
        public Action<string, string> onStateChanged;
        public Action onButtonPressed;
        #endregion
        
        #region Variables
        private CPLLCSDKUIXButton _CPLLCSDKUIXButtonON;
        private CPLLCSDKUIXButton _CPLLCSDKUIXButtonOFF;
        private CPLLCSDKUIXButton _CPLLCSDKUIXButtonY;
        private string _uiBody;
        private string _uiPageSubTitle;
        private bool _hasUIPage;
        private CPLLCSDKExtensionUIButton _CPLLCSDKExtensionUIButton;
        private CPLLCSDKExtensionUIPrompts _CPLLCSDKExtensionUIPrompts;
        private CPLLCSDKExtensionUIRelay _CPLLCSDKExtensionUIRelay;
        private CPLLCSDKExtensionUIAutoClose _CPLLCSDKExtensionUIAutoClose;
        private CPLLCSDKExtensionUIFeedback _CPLLCSDKExtensionUIFeedback;
        private bool _isIgnore;
        private bool _isForceOpen;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Ids are handed out by offset from the given id: button at id, prompts and relay at id+1,
        /// auto-close at id+3, feedback at id+5. Moving an increment shifts every later extension's
        /// id.
        /// </summary>
        public CPLLCSDKExtensionUIToggle(
            ICPLLCOwner owner
            , SOLNOTECBaseDevice device
            , CPLLCSDKUIXButton on
            , CPLLCSDKUIXButton off
            , int id
            , bool isList = false
            )
            : base()
        {
            this.owner = owner;
            this.device = device;
            this.coverType = this.device.coverType;

            this._CPLLCSDKUIXButtonON = on;
            this._CPLLCSDKUIXButtonOFF = off;
            idStart = id;
            uiList = isList;

            // The navigation target is formatted from name as it stands when the constructor runs;
            // the Name setter formats it again from the name given.
            this._CPLLCSDKUIXButtonY = new CPLLCSDKUIXButton
            {
                active = false
                , navigation = String.Format("{0}Page", name)
            };

            this.Button = new CPLLCSDKExtensionUIButton(
                owner: this.owner
                , device: this.device
                , label: this._CPLLCSDKUIXButtonY
                , id: id
                );

            // From here the id is advanced past the button's slot before the next extensions are
            // built.
            id += 1;

            this._CPLLCSDKExtensionUIPrompts = new CPLLCSDKExtensionUIPrompts(
                owner: this.owner
                , device: this.device
                , firstID: id
                , useState: false
                );

            this._CPLLCSDKExtensionUIRelay = new CPLLCSDKExtensionUIRelay(
                owner: this.owner
                , device: this.device
                , offLabel: this._CPLLCSDKUIXButtonON
                , onLabel: this._CPLLCSDKUIXButtonOFF
                , id: id
                , isRequest: false
                , isIgnore: false
                );

            id += 2;

            this._CPLLCSDKExtensionUIAutoClose = new CPLLCSDKExtensionUIAutoClose(
                owner: this.owner
                , device: this.device
                , offLabel: this._CPLLCSDKUIXButtonON
                , onLabel: this._CPLLCSDKUIXButtonOFF
                , id: id
                , isForceOpen: true
                );

            id += 2;

            this._CPLLCSDKExtensionUIFeedback = new CPLLCSDKExtensionUIFeedback(
                owner: this.owner
                , device: this.device
                , offLabel: this._CPLLCSDKUIXButtonON
                , onLabel: this._CPLLCSDKUIXButtonOFF
                , id: id
                );
        }
        #endregion
        
        #region Accessors
        private CPLLCSDKUIXButton _button_on { get => this._CPLLCSDKUIXButtonON; set => this._CPLLCSDKUIXButtonON = value; }
        private CPLLCSDKUIXButton _button_off { get => this._CPLLCSDKUIXButtonOFF; set => this._CPLLCSDKUIXButtonOFF = value; }
        private CPLLCSDKUIXButton _button_y { get => this._CPLLCSDKUIXButtonY; set => this._CPLLCSDKUIXButtonY = value; }
        private string _uiPageBody { get => this._uiBody; set => this._uiBody = value; }
        private string _uiPageSubTitleTmp { get => this._uiPageSubTitle; set => this._uiPageSubTitle = value; }
        /// <summary>
        /// Flag indicating whether the UI page is resolved or not
        /// </summary>
        private bool _uiPageResolved { get => this._hasUIPage; set => this._hasUIPage = value; }
        /// <summary>
        /// Setter for UI Page [SET ONLY].
        /// </summary>
        /// <value>
        /// Page name.
        /// </value>
        public string uiPage
        {
            // Also marks the page as resolved, which lets the countdown handler write into the
            // page subtitle property. Until this is set, countdowns only update the button label.
            set
            {
                this._uiPageBody = value;
                this._uiPageSubTitleTmp = CPLLCSDKUIX.uiPageSubTitle(value);
                this._uiPageResolved = true;
                // Update the UI Page for the relay extension
                this._CPLLCSDKExtensionUIRelay.uiPage = value;
            }
        }
        /// <summary>
        /// Accessor for Digital Value.
        /// </summary>
        /// <value>
        /// Boolean.
        /// </value>
        public bool Value
        {
            // The relay extension owns the state; this class keeps no copy of its own.
            get => this._CPLLCSDKExtensionUIRelay.Value;
            set => this._CPLLCSDKExtensionUIRelay.Value = value;
        }

        /// <summary>
        /// The relay, auto-close and feedback extensions follow a rename and the button's navigation
        /// is formatted again from it; the button and prompts keep their own names.
        /// </summary>
        public override string Name
        {
            get => this.name;
            set
            {
                this.name = value;
                this.Button.Value.navigation = String.Format("{0}Page", value);

                // Set name
                this._CPLLCSDKExtensionUIRelay.Name = value;
                this._CPLLCSDKExtensionUIAutoClose.Name = value;
                this._CPLLCSDKExtensionUIFeedback.Name = value;
            }
        }

        /// <summary>
        /// Accessor for Extension Element.
        /// </summary>
        /// <value>
        /// Local object.
        /// </value>
        public CPLLCSDKExtensionUIButton Button { get => this._CPLLCSDKExtensionUIButton; set => this._CPLLCSDKExtensionUIButton = value; }

        // Backing member variables
        private CPLLCSDKExtensionUIPrompts _extensionPrompts { get => this._CPLLCSDKExtensionUIPrompts; set => this._CPLLCSDKExtensionUIPrompts = value; }
        private CPLLCSDKExtensionUIRelay _extensionRelay { get => _CPLLCSDKExtensionUIRelay; set => _CPLLCSDKExtensionUIRelay = value; }
        private CPLLCSDKExtensionUIAutoClose _extensionAutoClose { get => _CPLLCSDKExtensionUIAutoClose; set => this._CPLLCSDKExtensionUIAutoClose = value; }
        private CPLLCSDKExtensionUIFeedback _extensionFeedback { get => _CPLLCSDKExtensionUIFeedback; set => this._CPLLCSDKExtensionUIFeedback = value; }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <returns>
        /// The label.
        /// </returns>
        public string getLabel() {
            return this._CPLLCSDKExtensionUIRelay.getLabel();
        }

        /// <summary>
        /// Gets the feedback label.
        /// </summary>
        /// <returns>
        /// The corresponding label.
        /// </returns>
        public string getFB() {
            return this._CPLLCSDKExtensionUIRelay.getFB();
        }

        public string getIcon() {
            return this._CPLLCSDKExtensionUIRelay.getIcon();
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Each child is disposed with a null check, so this runs even if construction stopped part
        /// way.
        /// </summary>
        public override void Dispose()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {this.name} ðŸ…³ðŸ…¸ðŸ†‚ðŸ…¿ðŸ…¾ðŸ†‚ðŸ…´ð™³âš¡.ï¸ï¸");
            this.Button?.Dispose();
            this._extensionPrompts?.Dispose();
            this._extensionRelay?.Dispose();
            this._extensionAutoClose?.Dispose();
            this._extensionFeedback?.Dispose();
        }

        #region UI
        private bool _isBusy { get => this._isForceOpen; set => this._isForceOpen = value; }
        /// <summary>
        /// Handlers are attached with +=, so calling Link more than once attaches each one again
        /// and events fire once per call. The button is wired only when caramelized.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {this.name} ðŸ…»ðŸ…¸ðŸ…½ðŸ…ºâš¡.ï¸ï¸");

            if (this.caramelized)
            {
                if (isTesting) this.Button.onConsole += this.onConsole;
                this.Button.onException += this.onException;
                this.Button.onButtonPressed += this._handleOnButtonPressed;
            }

            // Prompts UI link
            if (isTesting) this._extensionPrompts.onConsole += this.onConsole;
            this._extensionPrompts.onException += this.onException;

            // Relay UI link
            if (isTesting) this._extensionRelay.onConsole += this.onConsole;
            this._extensionRelay.onException += this.onException;
            this._extensionRelay.onButtonPressed += this._handleExtensionRelayOnButtonPressed;
            this._extensionRelay.onStateChanged += this._handleExtensionRelayOnStateChanged;
            this._extensionRelay.Link(isTesting);

            // Auto Close UI link
            if (isTesting) this._extensionAutoClose.onConsole += this.onConsole;
            this._extensionAutoClose.onException += this.onException;
            this._extensionAutoClose.onButtonPressed += this._handleExtensionAutoCloseOnButtonPressed;
            // This adds the delegate onButtonPressed holds right now. Handlers attached to
            // onButtonPressed after Link are not reached through the auto-close value change.
            this._extensionAutoClose.onValueChanged += this.onButtonPressed;
            this._extensionAutoClose.onTimerStarted += this._handleExtensionAutoCloseOnTimerStarted;
            this._extensionAutoClose.onTimerExpiration += this._handleExtensionAutoCloseOnTimerExpiration;
            this._extensionAutoClose.onCountDown += this._handleExtensionAutoCloseOnCountDown;
            // The lines above already use the auto-close extension without a null check, so this
            // ?. does not guard a null extension.
            this._extensionAutoClose?.Link(isTesting);

            // Feedback UI link
            if (isTesting) this._extensionFeedback.onConsole += this.onConsole;
            this._extensionFeedback.onException += this.onException;
            this._extensionFeedback.onFeedbackReceived += this._handleExtensionFeedbackOnFeedbackReceived;
            this._extensionFeedback?.Link(isTesting);
        }

        /// <summary>
        /// Nothing is set up when the device has no UI. The feedback extension has no attribute
        /// step here.
        /// </summary>
        public override void establishAttributes()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}.hasUI({device.hasUi}) â˜ï¸ï¸");

            if (!this.device.hasUi) return;

            if (this.caramelized)
                this.Button?.establishAttributes(
                    uiText: $"{this.name}-Label"
                    , icon: "blank"
                );

            this._extensionPrompts.establishAttributes();
            this._extensionRelay?.establishAttributes();
            this._extensionAutoClose?.establishAttributes();
        }

        /// <summary>
        /// Unlike establishAttributes, this does not check hasUi, and it reads Button.Value whether
        /// or not caramelized.
        /// </summary>
        public override void retrieveAttributes()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}.caramelized({this.caramelized}) â˜ï¸ï¸");

            if (this.caramelized)
                this.Button.retrieveAttributes();

            this._extensionPrompts.retrieveAttributes();
            this._extensionRelay.retrieveAttributes();
            this._extensionAutoClose.retrieveAttributes();

            // hasAction is now resolved
            this.Button.Value.hasAction = this.device.hasClick;
            // Exactly one of action or navigation is set: a clickable device acts on press,
            // otherwise the button navigates to the page.
            this.Button.Value.hasNavigation = !this.Button.Value.hasAction;

            // icon is now resolved
            this.Button.Value.icon = this._extensionRelay.getIcon();

            // Initialize UI
            if (!this.caramelized) return;
            // When not caramelized the method returns before this point, so the children keep the
            // names given through Name.
            this.Button.initializeUI();

            // Set properties
            this._extensionRelay.Name = this.Button.Value.uiText;
            // The children are renamed to the resolved button text so their labels match the
            // button.
            this._extensionAutoClose.Name = this.Button.Value.uiText;
            this._extensionFeedback.Name = this.Button.Value.uiText;
        }
        
        public override void establishProperties()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {this.name} ðŸ…¿ðŸ†ðŸ…¾ðŸ…¿ðŸ…´ðŸ†ðŸ†ƒðŸ…¸ðŸ…´ðŸ†‚âš¡.ï¸ï¸");

            // The property name is derived from the button's navigation target. The countdown
            // handler writes to a property name derived the same way from uiPage, so both only
            // match when uiPage equals that navigation value.
            string pageSubTitle = CPLLCSDKUIX.uiPageSubTitle(Button.Value.navigation);
            this.owner.Properties[pageSubTitle] = new SOLNOTECProperty<string>(
                    owner: this.owner
                    , name: pageSubTitle
                    , isLogged: false
                );

            if (this.caramelized)
                this.Button?.establishProperties();

            this._extensionRelay?.establishProperties();
            // The auto-close extension receives 600 here; change it only together with that
            // extension's meaning for it.
            this._extensionAutoClose?.establishProperties(600);
            this._extensionFeedback?.establishProperties();
        }
        
        public override void establishActions()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}.caramelized({this.caramelized}) ðŸ…°ðŸ…²ðŸ†ƒðŸ…¸ðŸ…¾ðŸ…½ðŸ†‚âš¡.ï¸ï¸");

            // Button extension actions
            if (this.caramelized)
                this.Button?.establishActions();

            // Relay extension actions
            this._extensionRelay?.establishActions();

            // AutoClose extension actions
            this._extensionAutoClose?.establishActions();

            // Feedback extension actions
            this._extensionFeedback?.establishActions();

        }
        
        /// <summary>
        /// Directly sets the feedback value.
        /// <param name="state">
        /// Boolean
        /// </param>
        /// </summary>
        public void setValue(bool state)
        {
            // Setting false cancels any running auto-close countdown; setting true does not start
            // one.
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {this.name}.state({state}) âš™ï¸ï¸");

            this._extensionRelay?.setValue(state);
            if (!state) this._extensionAutoClose?.cancelTimer();
        }

        private bool _isForceClose { get => this._isIgnore; set => this._isIgnore = value; }
        /// <summary>
        /// Establishes the feedback and event callbacks for this class.
        /// </summary>
        public override void establishEvents()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}.ðŸ…´ðŸ†…ðŸ…´ðŸ…½ðŸ†ƒðŸ†‚âš¡.ï¸ï¸");

            // Only the relay needs event setup; the other children are wired in Link.
            this._extensionRelay?.establishEvents();
        }

        /// <summary>
        /// Creates the UI Elements.
        /// <param name="indent">
        /// Indentation level.
        /// </param>
        /// </summary>
        /// <returns>
        /// String in SMW format, terminated with a new line.
        /// </returns>
        public override string createUI(int indent)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}.indent({indent}).hasAuto({device.hasAuto}) ðŸ†„ðŸ…¸ âš¡.ï¸ï¸");
            
            // If the relay is null, string concatenation treats the missing part as empty and only
            // the auto-close markup is returned.
            return this._extensionRelay?.createUI(indent) +
                this._extensionAutoClose?.createUI(
                    indent
                    , false
                );
        }

        /// <summary>
        /// Formats a label appended to the button text.
        /// </summary>
        private string _formatLabel(string value)
        {
            // Builds "<button text>-<value>s", for example "Fan-30s" for a value of "30".
            return $"{this.Button.Value.uiText}-{value}s";
        }

        /// <summary>
        /// Initializes the UI Elements.
        /// </summary>
        public override void initializeUI()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {this.name} ðŸ…°ðŸ†„ðŸ†ƒðŸ…¾ðŸ…²ðŸ…»ðŸ…¾ðŸ†‚ðŸ…´ð™³({this._button_on.text}) [{this._button_off.text}]. ðŸ…¸ðŸ…½ðŸ…¸ðŸ†ƒ ðŸ†„ðŸ…¸ âš¡.ï¸ï¸");

            if (this.caramelized)
                this.Button?.initializeUI(
                    uiText: this._formatLabel(this._extensionRelay?.getFB())
                    , icon: this._extensionRelay?.getIcon()
                    );

            this._extensionRelay?.initializeUI();
            this._extensionAutoClose?.initializeUI();
            this._extensionFeedback?.initializeUI();

            this.isInitialized = true;
        }

        /// <summary>
        /// Updates the UI Elements.
        /// </summary>
        /// <param name="visible">
        /// Shows the element. Default is true.
        /// </param>
        /// <param name="enabled">
        /// Enables the element. Default is true.
        /// </param>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {this.name}.{this.Value} ðŸ†„ðŸ†ƒðŸ…¸ðŸ…¾ ðŸ†„ðŸ…¿ðŸ…³âš¡.ï¸ï¸");

            // updateUI may be called before initializeUI; it initializes once on first use.
            if (!this.isInitialized) this.initializeUI();

            this._extensionRelay?.updateUI(
                visible: true
                , enabled: true
            );

            // The auto-close control is shown only for devices with auto support, but it stays
            // enabled here; the relay state handler disables it while the relay is on.
            this._extensionAutoClose?.updateUI(
                visible: this.device.hasAuto
                , enabled: true
            );
        }

        /// <summary>
        /// Resets the Ui.
        /// </summary>
        public void resetUi()
        {
            this.onStateChanged?.Invoke(
                this._extensionRelay?.getIcon()
                , this._extensionRelay?.getFB()
            );
        }
        #endregion

        // Button_ pressed
        private void _handleOnButtonPressed()
        {
            // A press on the composite button flips the relay; state changes then arrive through
            // the relay's own events.
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name} ðŸ…±ðŸ†„ðŸ†ƒðŸ†ƒðŸ…¾ðŸ…½âš¡.ï¸ï¸");

            // Toggle Feedback
            this._extensionRelay.handleToggle();
        }

        private void _handleExtensionRelayOnButtonPressed()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {this.name} ðŸ…±ðŸ†„ðŸ†ƒðŸ†ƒðŸ…¾ðŸ…½ âš¡.ï¸ï¸");
            this.onButtonPressed?.Invoke();
            // A manual relay press sets the ignore flag, which stops the state and feedback
            // handlers from starting the auto-close timer until the relay turns off or the
            // auto-close button clears it.
            this._isForceClose = true;

            // Cancel Autoclose Timer
            this._extensionAutoClose?.cancelTimer();
        }

        /// <summary>
        /// Runs on every relay state change: it publishes icon and label, locks the auto-close
        /// control while on, and may start the countdown.
        /// </summary>
        private void _handleExtensionRelayOnStateChanged()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}. caramelized:{this.caramelized} hasAuto:{this.device.hasAuto} value:{this._extensionRelay.Value} isIgnore:{this._isIgnore} isWaiting:{this._extensionRelay.isWaiting} âš¡.ï¸ï¸");

            this.onStateChanged?.Invoke(
                this._extensionRelay?.getIcon()
                , this._extensionRelay?.getFB()
            );

            // The auto-close control can be used only while the relay is off.
            this._extensionAutoClose?.updateUI(visible: this.device.hasAuto, enabled: !this._extensionRelay.Value);

            // Once the relay is off (not merely waiting for feedback after a press), a later
            // on-transition may start the countdown again.
            if (!this._extensionRelay.Value && !this._extensionRelay.isWaiting) this._isForceClose = false;

            // The countdown starts only when the relay is on, not after a manual press, not while
            // a request is pending, and not for devices that force feedback.
            if (
                this._extensionRelay.Value &&
                !this._isIgnore &&
                !this._extensionRelay.isWaiting &&
                !this.device.forceFeedback
                )
                this._extensionAutoClose?.startTimer();
        }

        ///<Summary>
        /// Callback for when the AutoClose button is pressed
        ///</Summary>
        private void _handleExtensionAutoCloseOnButtonPressed()
        {
            // Pressing auto-close requests the relay on and clears the ignore flag so later
            // feedback can start the timer.
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}. ðŸ…±ðŸ†„ðŸ†ƒðŸ†ƒðŸ…¾ðŸ…½ âš¡.ï¸ï¸");

            // Propagate buttonPressed to extension
            this.onButtonPressed?.Invoke();

            // Request relay
            this._extensionRelay.setRelay(true, false);
            
            // Start AutoClose Timer
            if (!this._extensionRelay.isWaiting) this._extensionAutoClose?.startTimer();
            // Cleared after the timer attempt, so it applies to later state changes and feedback.
            this._isForceClose = false;
        }

        ///<Summary>
        /// Callback for when the Autoclose timer is started
        ///</Summary>
        private void _handleExtensionAutoCloseOnTimerStarted()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}. ðŸ†‚ðŸ†ƒðŸ…°ðŸ†ðŸ†ƒâš¡.ï¸ï¸");
        }

        /// <summary>
        /// Callback for when the timer expire
        /// </summary>
        private void _handleExtensionAutoCloseOnTimerExpiration()
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}. ðŸ†ƒðŸ…¸ðŸ…¼ðŸ…´ðŸ…¾ðŸ†„ðŸ†ƒâš¡.ï¸ï¸");

            // Release the relay once the timer has expired
            this._extensionRelay?.setRelay(false, false);
        }

        /// <summary>
        /// Callback when a counter event is triggered.
        /// </summary>
        /// <remarks>
        /// - Sends counter value to the UI page.
        /// </remarks>
        private void _handleExtensionAutoCloseOnCountDown(string countDown)
        {
            // The batch publishes the label and subtitle changes together rather than one at a
            // time.
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                if (this.caramelized)
                {
                    // The countdown is appended to the button's resolved text, producing e.g.
                    // "Fan-30s"; initializeUI writes only the label property, so uiText keeps
                    // that text from tick to tick.
                    this.Button?.initializeUI(uiText: $"{this.Button.Value.uiText}-{countDown}s");
                    // Written only after uiPage has been set; before that the subtitle property
                    // name is not known.
                    if (this._uiPageResolved)
                        this.owner.Properties[this._uiPageSubTitleTmp].Value = countDown;
                }
                else
                {
                    // These fixed names must match the property names the relay and feedback
                    // extensions register; a mismatch throws or writes to the wrong property.
                    this.owner.Properties["pr_relay_label"].Value = countDown;
                    this.owner.Properties["prFeedbackLabel"].Value = countDown;
                }
            }
        }

        /// <summary>
        /// Callback for when feedback is received.
        /// </summary>
        private void _handleExtensionFeedbackOnFeedbackReceived(
            Boolean value
        )
        {
            this.onConsole?.Invoke($"ðŸ†‚ðŸ…¸ðŸ…¼ðŸ…¿ðŸ…»ðŸ…´ ðŸ†ƒðŸ…¾ðŸ…¶ðŸ…¶ðŸ…»ðŸ…´: {name}. ðŸ†‚ðŸ†ƒðŸ…°ðŸ†ƒðŸ†„ðŸ†‚ðŸ…²ðŸ…·ðŸ…°ðŸ…½ðŸ…¶ðŸ…´ð™³âš¡.ï¸ï¸");

            // Feedback always drives the relay, even in feedback-only mode; only the auto-close
            // reaction below is skipped.
            this._extensionRelay.setRelay(value, true);

            if (this.device.useOnlyFeedback) {
                return;
            }

            // An on report starts the countdown unless a manual relay press set the ignore flag.
            // An off report does not cancel it here.
            if (
                value &&
                !this._isIgnore
                ) this._extensionAutoClose?.startTimer();
        }
        #endregion
    }
}
