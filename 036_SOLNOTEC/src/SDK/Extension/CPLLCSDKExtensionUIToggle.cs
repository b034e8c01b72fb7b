/*
 * Combines a relay, an auto-off timer, a feedback input, a prompts object and a list button into
 * one on/off control. The constructor builds these parts from a single starting id. The host then
 * calls the establish, retrieve, Link and UI steps, and each step passes the call on to the parts.
 * Link wires their events together: button and relay presses toggle the relay, and relay state
 * changes publish the icon and feedback text and may start the timer. Timer expiry and received
 * feedback set the relay. A shared _lastPressed flag stops a manual press from restarting the
 * timer until the relay turns off again.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIToggle : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIToggle";

        public const int totalIDs = 6;                              // total Ids used for UI (button, toggleslider, timer, feedback)

        /// <summary>
        /// Receives the relay's icon and feedback text on every relay state change, and again from
        /// resetUi.
        /// </summary>
        public Action<string, string> onStateChanged;
        /// <summary>
        /// Raised first in the relay-press and auto-button handlers, before the timer or relay is
        /// touched.
        /// </summary>
        public Action onButtonPressed;

        /// <summary>
        /// Help text given to the list button's description attribute in establishAttributes.
        /// </summary>
        private const string cText = "Descriptive button text.  If button is not being used, leave blank";

        // CPLLCSDKUIXButton objects
        // when toggle is on -  icon, feedback and behavior while toggle is on
        private CPLLCSDKUIXButton _on { get; set; }

        // when toggle is off -  icon, feedback and behavior while toggle is off
        private CPLLCSDKUIXButton _off { get; set; }

        // when button is used - icon and behavior of the button
        private CPLLCSDKUIXButton _but { get; set; }

        // information for UI page
        private string _uiPage { get; set; }
        private string _uiSubTitle { get; set; }
        private bool _hasPage { get; set; }
        /// <summary>
        /// Write-only. It stores the page, derives the subtitle property key that the countdown
        /// handler writes to, and sets _hasPage so that handler uses it. The relay gets the same
        /// page.
        /// </summary>
        public string uiPage {  set { _uiPage = value; _uiSubTitle = CPLLCSDKUIX.uiPageSubTitle(value); _hasPage = true; _relay.uiPage = value; } }

        // Current value of relay
        public bool Value { get { return _relay.Value; } set { _relay.Value = value; } }

        /// <summary>
        /// Returns _type, which the constructor seeds from the device's coverType. Setting it
        /// renames the relay, timer and feedback, but not the button or prompts.
        /// </summary>
        public override string Name 
        { 
            get { return _type; } 
            set 
            {
                _type = value;
                _relay.Name = value;
                _autoOff.Name = value;
                _feedback.Name = value;
            } 
        }

        // Button object 
        public CPLLCSDKExtensionUIButton Button { get; set; }  // optional button (e.g. envelope icon)

        // Extension objects
        private CPLLCSDKExtensionUIPrompts _prompts { get; set; }           // user definable button text string
        private CPLLCSDKExtensionUIRelay _relay { get; set; }               // relay utilized by button and auto timer
        private CPLLCSDKExtensionUIAutoClose _autoOff { get; set; }         // automatic turn off for the relay
        private CPLLCSDKExtensionUIFeedback _feedback { get; set; }         // feedback for relay

        /// <summary>
        /// These three getters only forward to the relay; the toggle keeps no display text of its
        /// own.
        /// </summary>
        public string getLabel()
        {
            return _relay.getLabel();
        }
        public string getFB()
        {
            return _relay.getFB();
        }
        public string getIcon()
        {
            return _relay.getIcon();
        }

        /// <summary>
        /// The parts take ids from the incoming id. With id 10 the button gets 10 and navigation
        /// "tg010", prompts and relay both get 11, the auto-off timer 13 and feedback 15. _id keeps
        /// 10, because only the local parameter advances. Relay, timer and feedback share the same
        /// _on and _off descriptions.
        /// </summary>
        public CPLLCSDKExtensionUIToggle(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false)
        {
            _owner = owner;
            _device = device;
            _type = _device.coverType;
            _on = on;
            _off = off;
            _id = id;
            _isList = isList;

            // create Button
            _but = new CPLLCSDKUIXButton();
            // The button starts inactive. Its navigation name is also what establishProperties
            // derives the subtitle property name from.
            _but.active = false;
            _but.navigation = string.Format("tg{0:000}", _id);
            Button = new CPLLCSDKExtensionUIButton(_owner, _device, _but, id);
            id++;

            // create prompts
            _prompts = new CPLLCSDKExtensionUIPrompts(_owner, _device, id);
            id += 0;

            // create Relay
            _relay = new CPLLCSDKExtensionUIRelay(_owner, _device, _on, _off, id);
            id += 2;

            // create timer
            _autoOff = new CPLLCSDKExtensionUIAutoClose(_owner, _device, _on, _off, id, true);
            id += 2;

            // create feedback
            _feedback = new CPLLCSDKExtensionUIFeedback(_owner, _device, _on, _off, id);
            id += 0;
        }

        /// <summary>
        /// Disposes the button and each part, skipping any that are null.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] Dispose", UIX, _type));

            if (Button != null) Button.Dispose();
            if (_prompts != null) _prompts.Dispose();
            if (_relay != null) _relay.Dispose();
            if (_autoOff != null) _autoOff.Dispose();
            if (_feedback != null) _feedback.Dispose();
        }

        // hold internal data
        private bool _lastPressed { get; set; }

        /// <summary>
        /// Console output is forwarded to the parts only when isTesting is true; exceptions are
        /// forwarded always.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] Link", UIX, _type));

            // link button
            if (_isList == true)
            {
                if (isTesting == true) Button.onConsole += onConsole;
                Button.onException += onException;
                // In list mode a click toggles the relay directly. This handler does not invoke
                // the toggle's own onButtonPressed.
                Button.onButtonPressed += delegate ()
                {
                    onConsole?.Invoke(string.Format("{0}[{1}] button clicked", UIX, _type));
                    _relay.handleToggle();
                };
            }

            // link prompts to owner
            if (isTesting == true) _prompts.onConsole += onConsole;
            _prompts.onException += onException;

            // link relay to owner
            if (isTesting == true) _relay.onConsole += onConsole;
            _relay.onException += onException;
            _relay.onButtonPressed += delegate ()
            {
                onConsole?.Invoke(string.Format("{0}[{1}] onButtonPressed", UIX, _type));

                // call the passed-in delegate
                onButtonPressed?.Invoke();

                // a manual press cancels the auto-close timer
                _lastPressed = true;
                // A manual press sets _lastPressed, which stops state changes or on-feedback
                // from starting the auto-off timer until the relay turns off.
                if (_autoOff != null) _autoOff.cancelTimer();
            };

            // link onValueChanged
            _relay.onStateChanged += delegate ()
            {
                onConsole?.Invoke(string.Format("{0}[{1}] relay onStateChanged {2}:[{3}]:[{4}]:[{5}]:[{6}]", UIX, _type, _isList, _device.hasAuto, _relay.Value, _lastPressed, _relay.isWaiting));
                // Subscribers get the icon and feedback first. The timer UI is then refreshed with
                // the auto flag and whether the relay is now off.
                onStateChanged?.Invoke(_relay.getIcon(), _relay.getFB());
                if (_autoOff != null) _autoOff.updateUI(_device.hasAuto, !_relay.Value);

                // Once the relay is off (not merely waiting for feedback after a press), a later
                // on-transition may start the timer again.
                if (_relay.Value == false && _relay.isWaiting == false) _lastPressed = false;

                // Worked case: the relay reports on, with no manual press, not waiting and
                // forceFeedback false, so the timer starts. The same report after a manual press,
                // or with forceFeedback true, leaves the timer alone.
                if (_relay.Value == true && _lastPressed == false && _relay.isWaiting == false && _device.forceFeedback == false)
                {
                    // Start AutoOff Timer
                    if (_autoOff != null) _autoOff.startTimer();
                }
            };

            // The handlers above are attached before the relay is linked, so anything it raises
            // from here on reaches them.
            _relay.Link(isTesting);

            // link to owner
            if (_autoOff != null)
            {
                if (isTesting == true) _autoOff.onConsole += onConsole;
                _autoOff.onException += onException;
                _autoOff.onButtonPressed += delegate ()
                {
                    onConsole?.Invoke(string.Format("{0}[{1}] auto onButtonPressed", UIX, _type));
                    onButtonPressed?.Invoke();
                    // Switches the relay on from the auto button. Clearing _lastPressed afterwards
                    // lets later state changes and feedback start the timer again.
                    _relay.setRelay(true, false);

                    // start timer any time relay is changed
                    if (_relay.isWaiting == false) _autoOff.startTimer();
                    _lastPressed = false;
                };

                // Adds the value onButtonPressed holds at this moment. Delegates are immutable, so
                // assigning onButtonPressed after Link does not reach onValueChanged, and a null
                // value adds nothing.
                _autoOff.onValueChanged += onButtonPressed;

                _autoOff.onTimerStarted += delegate ()
                {
                    onConsole?.Invoke(string.Format("{0}[{1}] auto onTimerStarted", UIX, _type));
                };

                _autoOff.onTimerExpiration += delegate ()
                {
                    onConsole?.Invoke(string.Format("{0}[{1}] auto onTimerExpiration", UIX, _type));
                    _relay?.setRelay(false);
                };

                _autoOff.onCountDown += delegate (string s)
                {
                    // The batch groups the property writes so they change together. In list mode
                    // the countdown is appended to the button text, e.g. "Gate (45)", and copied
                    // to the page subtitle only after uiPage was set. Otherwise it is written to
                    // mainStatus and pinCode.
                    using (var pause = _owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    {
                        if (_isList == true)
                        {
                             Button?.initializeUI(Button.Value.uiText + " (" + s + ")");
                            if (_hasPage == true) _owner.Properties[_uiSubTitle].Value = s;
                        }
                        else
                        {
                            _owner.Properties["mainStatus"].Value = s;
                            _owner.Properties["pinCode"].Value = s;
                        }
                    }
                };

                _autoOff?.Link(isTesting);
            }

            // link feedback to owner
            if (isTesting == true) _feedback.onConsole += onConsole;
            _feedback.onException += onException;
            _feedback.onFeedbackReceived += delegate (bool s)
            {
                onConsole?.Invoke(string.Format("{0}[{1}] feedback onFeedbackReceived", UIX, _type));

                // Feedback always sets the relay state. With useOnlyFeedback the handler stops
                // here, so feedback never starts the timer.
                _relay.setRelay(s, true);
                if (_device.useOnlyFeedback == true) return;
                // Feedback reporting on without a preceding manual press starts the auto-off
                // timer.
                if (s ==true && _lastPressed == false)
                {
                    // Start AutoOff Timer
                    if (_autoOff != null) _autoOff.startTimer();
                }
            };

            _feedback?.Link(isTesting);
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishAttributes  {2}", UIX, _type, _device.hasUi));
            // Devices without UI register nothing. The other establish steps do not check hasUi.
            if (_device.hasUi == false) return;

            if (_isList == true) Button?.establishAttributes(_type + " Description", cText, "", false);
            _prompts.establishAttributes();
            _relay?.establishAttributes();
            _autoOff?.establishAttributes();
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] retrieveAttributes {2}", UIX, _type, _isList));

            // Reads back the stored attributes, then sets the button's behavior: devices with
            // hasClick get an action, others get navigation, never both.
            if (_isList == true) Button.retrieveAttributes();
            _prompts.retrieveAttributes();
            _relay.retrieveAttributes();
            _autoOff.retrieveAttributes();

            // configure button
            Button.Value.hasAction = _device.hasClick;
            Button.Value.hasNavigation = !Button.Value.hasAction;
            Button.Value.icon = _relay.getIcon();
            // Outside list mode the button is configured but not initialized, and the parts keep
            // their names.
            if (_isList == false) return;

            Button.initializeUI();

            // In list mode the user's button text becomes the name of relay, timer and feedback,
            // while Name still returns _type.
            _relay.Name = Button.Value.uiText;
            _autoOff.Name = Button.Value.uiText;
            _feedback.Name = Button.Value.uiText;
        }

        /// <summary>
        /// Creates a string property for the page subtitle, named from the button's navigation
        /// (e.g. from "tg010"). It is created even outside list mode.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishProperties", UIX, _type));

            // create navigation subtitle
            string pageSubTitle = CPLLCSDKUIX.uiPageSubTitle(Button.Value.navigation);
            _owner.Properties[pageSubTitle] = new SOLNOTECProperty<string>(_owner, pageSubTitle, null, null, null, null, false, true);

            if (_isList == true) Button?.establishProperties();
            _relay?.establishProperties();
            _autoOff?.establishProperties(600);
            _feedback?.establishProperties();
        }

        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] establishActions {2}", UIX, _type, _isList));

            if (_isList == true) Button?.establishActions();
            _relay?.establishActions();
            _autoOff?.establishActions();
            _feedback?.establishActions();
        }

        /// <summary>
        /// Goes through the relay's setValue rather than the Value setter. Turning off also cancels
        /// any running timer; turning on does not touch the timer here.
        /// </summary>
        public void setValue(bool state)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] setValue {2}", UIX, _type, state));

            // use relay method (it properly deals with feedback state and will set value)
            _relay?.setValue(state);
            if (state == false)  _autoOff?.cancelTimer();
        }

        private bool _eventsExist { get; set; }

        public override void establishEvents()
        {
            onConsole?.Invoke(string.Format("{0}{1}] establishEvents", UIX, _type));

            _relay?.establishEvents();
        }

        /// <summary>
        /// The markup is the relay's followed by the timer's; the button and feedback add none
        /// here.
        /// </summary>
        public override string createUI(int indent)
        {
            onConsole?.Invoke(string.Format("{0}{1}] createUI {2}  {3}", UIX, _type, indent, _device.hasAuto));

            string s = _relay?.createUI(indent);
            s += _autoOff?.createUI(indent, false);
            return s;
        }

        private string getButtonText(string value) { return Button.Value.uiText + " (" + value + ")"; }

        /// <summary>
        /// In list mode the button shows its text followed by the relay feedback, e.g. "Gate
        /// (Open)". Setting _isInitialized lets updateUI skip this on later calls.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] initializeUI {2}:{3}", UIX, _type, _on.text, _off.text));

            if (_isList == true) Button?.initializeUI(getButtonText(_relay?.getFB()), _relay?.getIcon());
            _relay?.initializeUI();
            _autoOff?.initializeUI();
            _feedback?.initializeUI();

            _isInitialized = true;

        }

        /// <summary>
        /// Initializes on the first update only. The visible and enabled arguments are not passed
        /// on, and the timer's visibility follows hasAuto.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] updateUI {2}", UIX, _type, Value));
            if (_isInitialized == false) initializeUI();

            _relay?.updateUI();
            _autoOff?.updateUI(_device.hasAuto);
        }

        // reset the UI
        public void resetUi()
        {
            // Trigger updating the UI while this toggle is hidden - so the UI is reset
            onStateChanged?.Invoke(_relay?.getIcon(), _relay?.getFB());
        }


    }
}
