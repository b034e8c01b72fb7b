/*
 * Builds one on/off control out of four child extensions (a list button, a relay, an auto-close
 * timer and a feedback receiver) and drives their shared lifecycle. The constructor hands each
 * child its own ID range, and the establish, retrieve and UI methods mostly forward to the
 * children in a fixed order. Link wires their callbacks together. A press on the list button
 * toggles the relay, and relay state changes come back through handleRelayStateChanged, which
 * refreshes the list button and the auto-close control and raises onStateChanged. The auto-close
 * child can switch the relay on and, when its timer expires, off again. Incoming feedback sets the
 * relay and, in feedback-only mode, may start that timer.
 */
using System;
using System.Linq;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
	public partial class CPLLCSDKExtensionUIToggle : CPLLCSDKExtensionUIBase
	{
        /// <summary>
        /// Raised last in handleRelayStateChanged, with the icon and feedback text that the relay
        /// reported.
        /// </summary>
        public System.Action<string, string> onStateChanged;
        /// <summary>
        /// Reached from relay presses and from auto-close presses and value changes, once Link has
        /// wired it.
        /// </summary>
        public System.Action onButtonPressed;

        /// <summary>
        /// Type name handed to every child at construction; the Name setter replaces it.
        /// </summary>
        private string _relayType { get; set; }

        private CPLLCSDKUIXButton _on { get; set; }
        private CPLLCSDKUIXButton _off { get; set; }
        /// <summary>
        /// Descriptor for the list button made in the constructor: inactive, with navigation "tg"
        /// plus the first ID in three digits.
        /// </summary>
        private CPLLCSDKUIXButton _but { get; set; }

        private int _id { get; set; }
        /// <summary>
        /// When false, the list button's wiring, attributes and UI updates are skipped, and the
        /// attribute labels refer to the room tile instead.
        /// </summary>
        private bool _isList { get; set; }

        /// <summary>
        /// Read from the "Auto Enabled" attribute; it decides whether createUI adds the auto-close
        /// markup and whether the auto-close control is shown.
        /// </summary>
        private bool _useAuto { get; set; }
        /// <summary>
        /// Read from the "Only Display Feedback" attribute; it is passed to the relay and allows an
        /// on-feedback to start the auto-close timer.
        /// </summary>
        private bool _useFeedback { get; set; }

        /// <summary>
        /// Copied from the relay at the end of every relay state change.
        /// </summary>
        public bool Value { get; set; }
        public bool FeedbackOnly { get; set; }

        private string _uiPage { get; set; }
        private string _uiSubTitle { get; set; }
        private bool _hasPage { get; set; }

        /// <summary>
        /// Write-only: stores the page, derives the subtitle property key that countdown text is
        /// written to, and passes the page on to the relay. Until it is set, countdown ticks update
        /// only the list button.
        /// </summary>
        public string uiPage
        {
            set
            {
                _uiPage = value;
                _uiSubTitle = CPLLCSDKUIX.uiPageSubTitle(value);
                _hasPage = true;
                _relay.uiPage = value;
            }
        }


        private const string UIX = "CPLLCSDKXUIToggle";

        /// <summary>
        /// Renames the relay, auto-close and feedback children but not the list button;
        /// retrieveAttributes later renames them again after the button text.
        /// </summary>
        public string Name
        {
            get { return _relayType; }
            set
            {
                _relayType = value;
                _relay.Name = value;
                _autoOff.Name = value;
                _feedback.Name = value;
            }
        }
        public CPLLCSDKExtensionUIButton Button { get; set; }
        private CPLLCSDKExtensionUIRelay _relay { get; set; }
        private CPLLCSDKExtensionUIAutoClose _autoOff { get; set; }
        private CPLLCSDKExtensionUIFeedback _feedback { get; set; }
        public int totalIDs { get; set; } = 6;
        /// <summary>
        /// Each child starts its IDs just after the previous child's range. For example, with id 10
        /// and a button that reports 2 IDs, the relay starts at 12. _id keeps the first value,
        /// which the navigation name and attribute keys use.
        /// </summary>
        public CPLLCSDKExtensionUIToggle(ICPLLCOwner owner, string relayType, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false)
        {
            _owner = owner;
            _relayType = relayType;
            _on = on;
            _off = off;
            _id = id;
            _isList = isList;

            _but = new CPLLCSDKUIXButton { active = false, navigation = $"tg{_id:000}" };

            Button = new CPLLCSDKExtensionUIButton(_owner, _relayType, _but, id);
            id += Button.totalIDs;
            _relay = new CPLLCSDKExtensionUIRelay(_owner, _relayType, _on, _off, id);
            id += _relay.totalIDs;
            _autoOff = new CPLLCSDKExtensionUIAutoClose(_owner, _relayType, _on, _off, id, true);
            id += _autoOff.totalIDs;
            _feedback = new CPLLCSDKExtensionUIFeedback(_owner, _relayType, _on, _off, id);
            id += _feedback.totalIDs;
        }

        /// <summary>
        /// Disposes the children in construction order; the null-conditional calls also cover
        /// children that were never built.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] Dispose");
            Button?.Dispose();
            _relay?.Dispose();
            _autoOff?.Dispose();
            _feedback?.Dispose();
        }

        /// <summary>
        /// Set by a relay press and cleared by an auto-close press or when the relay turns off;
        /// while it is set, an on-feedback does not start the timer.
        /// </summary>
        private bool _lastPressed { get; set; }
        /// <summary>
        /// Child events get onConsole, onException and onButtonPressed added by their current
        /// delegate value here, so handlers must be attached to them before Link runs. Later
        /// subscribers are still reached where a lambda invokes the field at run time. In testing
        /// mode, console output from the children is forwarded too.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] Link");

            if (_isList)
            {
                if (isTesting) { Button.onConsole += onConsole; }
                Button.onException += onException;
                Button.onButtonPressed += () =>
                {
                    onConsole?.Invoke($"{UIX}[{_relayType}] button clicked");
                    // The button only asks for a toggle; the relay decides the new state and
                    // reports it through onStateChanged.
                    _relay.handleToggle();
                };
            }

            if (isTesting) { _relay.onConsole += onConsole; }
            _relay.onException += onException;
            _relay.onButtonPressed += onButtonPressed;
            // A press on the relay marks the next "on" feedback as its result, so that feedback
            // does not start the timer.
            _relay.onButtonPressed += () => { _lastPressed = true; };
            _relay.onStateChanged += handleRelayStateChanged;
            _relay.Link(isTesting);

            if (isTesting) { _autoOff.onConsole += onConsole; }
            _autoOff.onException += onException;
            // Switching on through auto-close sets the relay without the feedback flag and starts
            // the countdown at once. It then clears _lastPressed, so a later on-feedback is free
            // to start the timer.
            _autoOff.onButtonPressed += () =>
            {
                onConsole?.Invoke($"{UIX}[{_relayType}] auto onButtonPressed");
                onButtonPressed?.Invoke();
                _relay.setRelay(true, false);
                _autoOff?.startTimer();
                _lastPressed = false;
            };
            // Value changes of the auto-close child are also reported as a press.
            _autoOff.onValueChanged += onButtonPressed;
            _autoOff.onTimerStarted += () =>
            {
                onConsole?.Invoke($"{UIX}[{_relayType}] auto onTimerStarted");
            };
            // On expiry the relay is switched off. If the relay reports that change,
            // handleRelayStateChanged cancels the countdown and re-enables the auto-close control.
            _autoOff.onTimerExpiration += () =>
            {
                onConsole?.Invoke($"{UIX}[{_relayType}] auto onTimerExpiration");
                if (_relay != null)
                    _relay.setRelay(false, false);
            };
            // Each tick writes the tick text into the list button label (text Fan and tick s give
            // "Fan (s)") and into the page subtitle property. The batch groups both changes into
            // one update.
            _autoOff.onCountDown += (s) => {
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    if (_isList)
                        Button?.initializeUI(Button.Value.uiText + " (" + s + ")");
                    if (_hasPage)
                        ((SOLNOTECProperty<string>)_owner.Properties[_uiSubTitle]).Value = s;
                }
            };
            _autoOff?.Link(isTesting);



            if (isTesting) { _feedback.onConsole += onConsole; }
            _feedback.onException += onException;
            // Feedback always sets the relay with the feedback flag. In feedback-only mode, an on
            // report that no relay press came before starts the auto-close timer, so the countdown
            // also covers an on state that came from outside.
            _feedback.onFeedbackReceived += (bool s) =>
            {
                onConsole?.Invoke($"{UIX}[{_relayType}] feedback onFeedbackReceived");
                _relay.setRelay(s, true);
                if (_useFeedback)
                {
                    if (s)
                    {
                        if (!_lastPressed)
                        {
                            _autoOff?.startTimer();
                        }
                    }
                }
            };
            _feedback?.Link(isTesting);
        }

        /// <summary>
        /// Creates the subtitle property, keyed from the list button's navigation name, before the
        /// children create their own properties.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] establishProperties");
            var pageSubTitle = CPLLCSDKUIX.uiPageSubTitle(Button.Value.navigation);
            _owner.Properties[pageSubTitle] = new SOLNOTECProperty<string>(_owner.Entity, pageSubTitle);
            if (_isList)
                Button?.establishProperties();
            _relay?.establishProperties();
            _autoOff?.establishProperties(600L);
            _feedback?.establishProperties();
        }
        /// <summary>
        /// Attribute keys use the first ID in three digits. For example, ID 7 gives rl007C, rl007A
        /// and rl007F for clickable, auto and feedback-only.
        /// </summary>
        private string getClick()
        {
            return $"rl{_id:000}C";
        }
        private string getAuto()
        {
            return $"rl{_id:000}A";
        }
        private string getFeed()
        {
            return $"rl{_id:000}F";
        }
        /// <summary>
        /// All three flags default to false. List mode prefixes the labels with the type name, and
        /// tile mode uses fixed labels. The feedback child adds no attributes here.
        /// </summary>
        public override void establishAttributes()
        {
            const string _textC = "Descriptive button text.  If button is not being used, leave blank";
            const string _clickB = "If checked, pressing the list button will toggle the state.  If unchecked, an additional page would  be displayed with discreet buttons to set state by pressing the \"...\" in the upper right handle corner. If this is unchedked and Only Display Tile is unchecked, Only Display Tile will be ignored. ";
            const string _clickT = "If checked, pressing the room tile will toggle the state.  If unchecked, an additional page would  be displayed with discreet buttons to set state by pressing the \"...\" in the upper right handle corner. If this is unchedked and Only Display Tile is unchecked, Only Display Tile will be ignored. ";
            const string _auto = "If checked, auto termination timer will be available";
            const string _feed = "If checked, feedback shown would only come from the feedback Actions.  If unchecked, feedback displayed would be based on the last button pushed or sequence option executed.";
            onConsole?.Invoke($"{UIX}[{_relayType}] establishAttributes");

            if (_isList)
            {
                Button?.establishAttributes(_relayType + " Description", _textC, "", false);
            }
            if (_isList)
            {
                _owner.nd.addBoolean(getClick(), _relayType + " Button Clickable", _clickB, false, true, false);
                _owner.nd.addBoolean(getAuto(), _relayType + " Auto Enabled", _auto, false, true, false);
                _owner.nd.addBoolean(getFeed(), _relayType + " Only Display Feedback", _feed, false, true, false);
            }
            else
            {
                _owner.nd.addBoolean(getClick(), "Tile Clickable", _clickT, false, true, false);
                _owner.nd.addBoolean(getAuto(), "Auto Enabled", _auto, false, true, false);
                _owner.nd.addBoolean(getFeed(), "Only Display Feedback ", _feed, false, true, false);
            }

            _relay?.establishAttributes(true);
            _autoOff?.establishAttributes();
        }

        /// <summary>
        /// The list button reads its own attributes first, so its text and icon exist before they
        /// are used below. Clickable true makes the button act; false makes it navigate to the
        /// detail page, so exactly one of hasAction and hasNavigation is set.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] retrieveAttributes {_isList}");
            if (_isList)
                Button?.retrieveAttributes();

            Button.Value.hasAction = _owner.nd.getBool(getClick());
            Button.Value.hasNavigation = !Button.Value.hasAction;
            _useAuto = _owner.nd.getBool(getAuto());
            _useFeedback = _owner.nd.getBool(getFeed());
            _relay?.setFeedback(_useFeedback);
            _relay?.retrieveAttributes();
            _autoOff?.retrieveAttributes();

            // The relay's icon is copied onto the button even outside list mode, because the
            // Button object always exists.
            Button.Value.icon = _relay?.getIcon();
            if (_isList) Button?.initializeUI();

            // The children end up named after the button text, replacing the name from the
            // constructor or the Name setter.
            _relay.Name = Button.Value.uiText;
            _autoOff.Name = Button.Value.uiText;
            _feedback.Name = Button.Value.uiText;
        }

        public override void establishActions()
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] establishActions {_isList}");
            if (_isList)
                Button?.establishActions(false, false);
            _relay?.establishActions();
            _autoOff?.establishActions();
            _feedback?.establishActions();
        }

        private bool _eventsExist { get; set; }
        /// <summary>
        /// Only the relay is asked to define events.
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke($"{UIX}{_relayType}] establishEvents");
            _relay?.establishEvents();
        }
        /// <summary>
        /// Relay markup always comes first; auto-close markup is appended only when the auto
        /// attribute was enabled.
        /// </summary>
        public override string createUI(int indent)
        {
            onConsole?.Invoke($"{UIX}{_relayType}] createUI {indent}");
            var domUI = _relay?.createUI(indent);
            domUI += _useAuto ? _autoOff?.createUI(indent, true) : "";
            return domUI;
        }
        /// <summary>
        /// Example: text Fan and value On give "Fan (On)".
        /// </summary>
        private string getButtonText(string value)
        {
            return Button.Value.uiText + " (" + value + ")";
        }
        /// <summary>
        /// Setting _isInitialized stops updateUI from initializing again.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] initializeUI {_on.text}:{_off.text}");
            if (_isList)
                Button?.initializeUI(getButtonText(_relay?.getFB()),_relay?.getIcon());
            _relay?.initializeUI();
            _autoOff?.initializeUI();
            _feedback?.initializeUI();
            _isInitialized = true;
        }

        /// <summary>
        /// On the first call it initializes lazily, then redraws the relay and auto-close children.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] updateUI {Value}");
            if (!_isInitialized)
                initializeUI();

            _relay?.updateUI();
            _autoOff?.updateUI();
        }

        /// <summary>
        /// Runs on every relay state change. Inside one batched update it refreshes the list button
        /// text and icon and redraws the relay. The auto-close control is shown only when enabled
        /// and is usable only while the relay is off. Any countdown is cancelled once the relay is
        /// off. Value is copied before onStateChanged, so handlers read the new state.
        /// </summary>
        void handleRelayStateChanged(string icon, string feedback)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] onStateChanged");
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                if (_isList) Button?.initializeUI(getButtonText(feedback), icon);
                _relay.updateUI();

                _autoOff?.updateUI(_useAuto, !_relay.Value);
                if (!_relay.Value)
                    _autoOff?.cancelTimer();
            }
            // Once the relay is off, a later "on" feedback that no press asked for may start the
            // timer again.
            if (!_relay.Value) _lastPressed = false;
            Value = _relay.Value;
            onStateChanged?.Invoke(icon, feedback);
        }
    }
}
