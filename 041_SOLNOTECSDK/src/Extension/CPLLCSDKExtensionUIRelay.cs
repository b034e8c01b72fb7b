/*
 * Drives a two-button on/off control whose state is kept in Value and persisted as "on" or "off".
 * A button press, the project toggle action, or setRelay all go through manageState. manageState
 * commits the state, or in feedback-only mode only shows a waiting spinner until setRelay is
 * called with isFeedback. It then fires the On or Off button event. The rl{id:000} keys hold the
 * saved state and the optional icon, text and feedback fields, which retrieveAttributes reads back
 * into the On and Off configurations. Events fire only after establishEvents has run.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Relay Toggle Class
    /// </summary>
    public partial class CPLLCSDKExtensionUIRelay : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIRelay";
        
        /// <summary>
        /// Action when the relay state changes
        /// </summary>
        public Action<string, string> onStateChanged;

        /// <summary>
        /// Invoked after every press or toggle, including ones that manageState skipped because the
        /// owner was disabled or unlicensed.
        /// </summary>
        public Action onButtonPressed;

        /// <summary>
        /// The type of relay defined by the client
        /// </summary>
        private string _relayType { get; set; }

        public CPLLCSDKUIXButton On { get; set; }
        public CPLLCSDKUIXButton Off { get; set; }

        /// <summary>
        /// Id to be used by the Save field command
        /// </summary>
        private int _id { get; set; }

        /// <summary>
        /// The relay uses two ids: id for the On button and id + 1 for the Off button.
        /// </summary>
        public int totalIDs { get; set; } = 2;
        
        /// <summary>
        /// When true, the On or Off event fires on every press, not only when the direction
        /// changes.
        /// </summary>
        private bool _alwaysTrigger { get; set; }

        private bool _isList { get; set; }

        public bool Value { get; set; }

        /// <summary>The state the last press or toggle asked for (Value may since have been set by feedback).</summary>
        public bool Pressed { get; private set; }

        /// <summary>
        /// When true, presses only show a waiting state, and Value changes only through setRelay
        /// with isFeedback true.
        /// </summary>
        public bool FeedbackOnly { get; set; }

        public string Name
        {
            get { return _relayType; }
            // Renaming also renames both child buttons.
            set { _relayType = value; OnButton.Name = value; OffButton.Name = value; }
        }

        private string _uiPage { get; set; }
        private string _uiSubTitle { get; set; }

        private bool _hasPage { get; set; }

        public string uiPage
        {
            // Derives the subtitle property name from the page through uiPageSubTitle and turns on
            // subtitle updates in initializeUI and updateUI; that property must exist on the
            // owner.
            set { _uiPage = value; _uiSubTitle = CPLLCSDKUIX.uiPageSubTitle(value); _hasPage = true; }
        }

        /// <summary>
        /// On Button
        /// </summary>
        private CPLLCSDKExtensionUIButton OnButton { get; set; }

        /// <summary>
        /// Off Button
        /// </summary>
        private CPLLCSDKExtensionUIButton OffButton { get; set; }

        public string getLabel()
        {
            // Picks the On configuration's text when Value is true, otherwise the Off one's;
            // getIcon follows the same rule.
            return Value ? On.uiText : Off.uiText;
        }

        public string getIcon()
        {
            return Value ? On.icon : Off.icon;
        }

        public string getFB()
        {
            // The waiting text takes precedence over the feedback text of either state.
            return _isWaiting ? "Waiting for Feedback" : (Value ? On.uiFeedback : Off.uiFeedback);
        }

        public void setFeedback(bool state)
        {
            FeedbackOnly = state;
        }

        public CPLLCSDKExtensionUIRelay(ICPLLCOwner owner, string relayType, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false, bool alwaysTrigger = false)
        {
            _owner = owner;

            _relayType = relayType;
            On = on;
            Off = off;
            _id = id;
            _isList = isList;
            _alwaysTrigger = alwaysTrigger;
            
            // noAttributes is set on both configurations before the buttons are built from them,
            // because this class registers their icon, text and feedback fields under its own
            // keys.
            On.noAttributes = true;
            Off.noAttributes = true;

            OnButton = new CPLLCSDKExtensionUIButton(_owner, _relayType, On, id);
            // With id 5, On uses id 5 and Off uses id 6, while the save keys use only 5.
            OffButton = new CPLLCSDKExtensionUIButton(_owner, _relayType, Off, id + 1);
        }

        #region Lifecycle

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] Link");

            if (isTesting)
            {
                OnButton.onConsole += onConsole;
            }
            OnButton.onException += onException;
            OnButton.onButtonPressed += () =>
            {
                handleButtonPress(true);
            };

            if (isTesting)
            {
                OffButton.onConsole += onConsole;
            }
            OffButton.onException += onException;
            OffButton.onButtonPressed += () =>
            {
                handleButtonPress(false);
            };
        }

        #endregion Lifecycle

        /// <summary>
        /// Sets the current value of the UI Button
        /// </summary>
        /// <param name="state">The value selected</param>
        public void setRelay(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] setRelay {state}:{isFeedback}");
            // Passing isFeedback true is what commits a state while FeedbackOnly is set.
            manageState(state, isFeedback);
        }

        public void handleToggle()
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] handleToggle {Value}");
            // The toggle inverts the committed Value, not Pressed, so in feedback-only mode
            // repeated toggles keep asking for the same state until feedback arrives.
            manageState(Pressed = !Value);
            onButtonPressed?.Invoke();
        }

        private void handleButtonPress(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] handleButtonPress {state}:{isFeedback}");
            manageState(Pressed = state);
            onButtonPressed?.Invoke();
        }

        private bool _isWaiting { get; set; }

        private void manageState(bool state, bool isFeedback = false)
        {
            try
            {
                onConsole?.Invoke($"{UIX}[{_relayType}] manageState {state}:{isFeedback}:{FeedbackOnly}");

                // Does nothing at all, including no event, while the owner is disabled or
                // unlicensed.
                if (!_owner.isEnabled || !_owner.isLicensed)
                    return;

                // A press in feedback-only mode leaves Value and the saved state unchanged and
                // only shows the spinner with "Waiting for Feedback".
                if (FeedbackOnly && !isFeedback)
                {
                    _isWaiting = true;
                    onStateChanged?.Invoke("icSpinner", getFB());
                }
                else
                {
                    _isWaiting = false;
                    updateState(state);
                    onStateChanged?.Invoke(getIcon(), getFB());
                }

                // The event fires for the requested state even while waiting for feedback.
                if (state)
                {
                    triggerOn();
                }
                else
                {
                    triggerOff();
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported under the label "handleButtonPress", whichever caller
                // reached manageState.
                onException?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] handleButtonPress", ex);
            }
        }

        private void updateState(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_relayType}] updateState {state}");
            Value = state;
            // Persists under rl{id:000}S, for example "rl005S" = "on" for id 5.
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, getSave(), Value ? "on" : "off");
        }

        /// <summary>
        /// 0 before any trigger, 1 after an On trigger, 2 after an Off trigger.
        /// </summary>
        private int _lastTrigger { get; set; } = 0;

        private void triggerOn()
        {
            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] triggerOpening");
            // Unless _alwaysTrigger is set, the event fires only when the direction changes, so
            // repeated presses of the same button trigger it once; events established later are
            // required.
            if ((_alwaysTrigger || _lastTrigger != 1) && _eventsExist)
            {
                OnButton.triggerEvent();    
            }
            _lastTrigger = 1;
        }

        private void triggerOff()
        {
            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] triggerOpened");
            // Same rule as triggerOn for the Off direction; for example, On, Off, Off fires On
            // once and Off once.
            if ((_alwaysTrigger || _lastTrigger != 2) && _eventsExist)
            {
                OffButton.triggerEvent();
            }
            _lastTrigger = 2;
        }

        #region Create Entity Model Properties

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] establishProperties");

            OnButton.establishProperties();
            OffButton.establishProperties();
        }

        #endregion Create Entity Model Properties

        #region Save/Load

        /// <summary>
        /// ID to link to save functions
        /// </summary>
        /// <returns></returns>
        private string getSave()
        {
            return string.Format("rl{0:000}S", _id);
        }

        private string getIcon(string command)
        {
            return string.Format("rl{0:000}I{1}", _id, command);
        }

        private string getText(string command)
        {
            return string.Format("rl{0:000}T{1}", _id, command);
        }

        private string getFeed(string command)
        {
            return string.Format("rl{0:000}F{1}", _id, command);
        }

        private bool _doFields { get; set; }

        public void establishAttributes(bool doFields = true)
        {
            _doFields = doFields;

            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] establishAttributes");

            // The default saved state is "off", so Value starts false until something is saved.
            _owner.nd.addData(getSave(), "off");

            if (_doFields)
            {
                // on
                _owner.nd.addString(getIcon("A"), _relayType + " " + On.uiText + " Icon", "Icon to display when toggled " + On.uiText, On.icon, true, false);
                // Suffix A holds the On fields and suffix B the Off fields; defaults come from the
                // configurations passed to the constructor.
                _owner.nd.addString(getText("A"), _relayType + " " + On.uiText + " Text", "Text to display on the UI " + On.uiText + " button", On.uiText, true, false);
                _owner.nd.addString(getFeed("A"), _relayType + " " + On.uiText + " Feedback", "Feedback to display when toggled " + On.uiText, On.uiText, true, false);

                // off
                _owner.nd.addString(getIcon("B"), _relayType + " " + Off.uiText + " Icon", "Icon to display when toggled " + Off.uiText, Off.icon, true, false);
                _owner.nd.addString(getText("B"), _relayType + " " + Off.uiText + " Text", "Text to display on the UI " + Off.uiText + " button", Off.uiText, true, false);
                _owner.nd.addString(getFeed("B"), _relayType + " " + Off.uiText + " Feedback", "Feedback to display when toggled " + Off.uiText, Off.uiText, true, false);
            }
        }

        public override void retrieveAttributes()
        {
            // Only the exact string "on" gives true; an empty or unknown value gives false.
            Value = _owner.nd.getString(getSave()) == "on";
            onConsole?.Invoke($"{UIX}[{_relayType}] retrieveAttributes {Value} {_doFields} ");

            // _doFields is set only by establishAttributes, so the icon, text and feedback fields
            // are read back only after establishAttributes(true).
            if (!_doFields)
                return;

            // On
            On.icon = _owner.nd.getString(getIcon("A"));
            On.uiText = _owner.nd.getString(getText("A"));
            On.uiFeedback = _owner.nd.getString(getFeed("A"));
            // The moving text is copied from the feedback text for each state.
            On.uiMoving = On.uiFeedback;
            // Off
            Off.icon = _owner.nd.getString(getIcon("B"));
            Off.uiText = _owner.nd.getString(getText("B"));
            Off.uiFeedback = _owner.nd.getString(getFeed("B"));
            Off.uiMoving = Off.uiFeedback;

            On.text = On.uiText;
            Off.text = Off.uiText;

            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] retrieveAttributes On[" + On.text + "] Off[" + Off.text + "] ");
        }

        #endregion Save/Load

        #region Create Entity Model Actions

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] establishActions");

            // Digital Commands
            OnButton?.establishActions(false, true);
            // Each button receives false and true in its establishActions call.
            OffButton?.establishActions(false, true);

            // Tog Commands From Project
            string rltype = CPLLCSDKUIX.uiRemoveSpaces(_relayType);
            // The action name is "oo" plus the relay type after uiRemoveSpaces plus "Tog".
            string rlTog = "oo" + rltype + "Tog";

            SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, rlTog, _relayType + " Toggle").onExecuted += (a, v) =>
            {
                // Toggles from the committed Value, in the same way as handleToggle.
                handleButtonPress(!Value);
            };
        }

        #endregion Create Entity Model Actions

        #region Create Entity Model Events

        private bool _eventsExist { get; set; }

        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] establishEvents " + On.uiFeedback + ":" + Off.uiFeedback);

            OnButton?.establishEvents(false, true, true);
            OffButton?.establishEvents(false, true, true);

            // Until this is set, triggerOn and triggerOff still record _lastTrigger but fire no
            // event.
            _eventsExist = true;
        }

        #endregion Create Entity Model Events

        #region Create UI

        public override string createUI(int indent)
        {
            // Wraps both buttons in a button group and indents them three more than the group.
            return CPLLCSDKUIX.uiButtonGroupBegin(indent)

            + OnButton.createUI(indent + 3, true, true)
            + OffButton.createUI(indent + 3, true, true)

            + CPLLCSDKUIX.uiButtonGroupEnd(indent);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIRelay[" + _relayType + "] initializeUI " + On.text + ":" + Off.text);

            OnButton.initializeUI();
            OffButton.initializeUI();

            if (_hasPage)
            {
                ((SOLNOTECProperty<string>)_owner.Properties[_uiSubTitle]).Value = getFB();
            }

            _isInitialized = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {

            onConsole?.Invoke($"{UIX}[{_relayType}] updateUI {Value}");

            if (!_isInitialized)
            {
                initializeUI();
            }

            if (_isWaiting)
            {
                // While waiting, both buttons receive false as the second argument.
                OnButton.updateUI(On.active, false);
                OffButton.updateUI(Off.active, false);

                if (_hasPage)
                {
                    ((SOLNOTECProperty<string>)_owner.Properties[_uiSubTitle]).Value = getFB();
                }
            }
            else
            {
                // Otherwise the button for the current state receives false and the other one
                // true, e.g. with Value true, On gets false and Off gets true.
                OnButton.updateUI(On.active, !Value);
                OffButton.updateUI(Off.active, Value);
                if (_hasPage)
                {
                    ((SOLNOTECProperty<string>)_owner.Properties[_uiSubTitle]).Value = getFB();
                }
            }
        }

        public void resetUi()
        {
            // Resends the current icon and feedback text without changing any state.
            onStateChanged?.Invoke(getIcon(), getFB());
        }
        #endregion Create UI
    }
}
