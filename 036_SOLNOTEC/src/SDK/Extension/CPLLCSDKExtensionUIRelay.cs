/*
 * Runs a two-state on/off control built from two child buttons, holding the current state in Value
 * and saving it to the configuration as "on" or "off". Presses on either button, the toggle
 * actions and setRelay all end in manageState. manageState checks that the owner is licensed and
 * enabled, then batches the property changes. A feedback-only device only shows a waiting state
 * until setRelay reports feedback; any other device has its state saved at once. The UI is then
 * refreshed and the event for the requested state is fired. establishAttributes must run before
 * retrieveAttributes, and establishEvents before any button event can fire. updateUI calls
 * initializeUI on first use.
 */
using SOLNOTEC.BaseClass;

using Crestron.DeviceDrivers.EntityModel.Data;

using System;
using System.Collections.Concurrent;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIRelay : CPLLCSDKExtensionUIBase
    {
        #region Constructor

        private const string UIX = "CPLLCSDKXUIRelay";
        /// <summary>
        /// Two ids are used: the On button takes id and the Off button takes id + 1.
        /// </summary>
        public const int totalIDs = 2;
        public Action onStateChanged;
        public Action onButtonPressed;
        public CPLLCSDKUIXButton On { get; set; }
        public CPLLCSDKUIXButton Off { get; set; }
        /// <summary>
        /// When true, triggerOn and triggerOff fire the button event even when the same state was
        /// requested last time.
        /// </summary>
        private bool _alwaysTrigger { get; set; }
        public bool Value { get ; set; }

        public override string Name
        {
            get => _type;
            // Setting the name also renames both child buttons, so all three log and display under
            // the same name.
            set
            {
                _type = value;
                OnButton.Name = value;
                OffButton.Name = value;
            }
        }
        private string _uiPage { get; set; }
        private string _uiSubTitle { get; set; }
        private bool _hasPage { get; set; }
        /// <summary>
        /// Write-only: stores the page and derives from it the key of the subtitle property, which
        /// initializeUI and updateUI then fill with the feedback text.
        /// </summary>
        public string uiPage { set { _uiPage = value; _uiSubTitle = CPLLCSDKUIX.uiPageSubTitle(value); _hasPage = true; } }
        private CPLLCSDKExtensionUIButton OnButton { get; set; }
        private CPLLCSDKExtensionUIButton OffButton { get; set; }
        public bool isWaiting { get; set; }  // used if there is only feedback and actually use starts a process with lag, waits for feedback instead of showing off.
        public string getLabel()
        {
            // Returns the On descriptor's text when Value is true and the Off descriptor's text
            // otherwise.
            return ( Value ) ? On.uiText : Off.uiText;
        }
        public string getIcon()
        {
            if (isWaiting) return "icSpinner";
            else return (Value) ? On.icon: Off.icon;
        }
        public string getFB()
        {
            // While waiting, Value has not changed yet, so the message names the opposite of the
            // current state; with Value false it reads "Waiting for " + On.uiFeedback + "
            // Feedback".
            if (isWaiting) return "Waiting for " + ((Value) ? Off.uiFeedback : On.uiFeedback) + " Feedback";
            return (Value) ? On.uiFeedback : Off.uiFeedback;
        }
        public CPLLCSDKExtensionUIRelay(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isList = false, bool alwaysTrigger = false)
        {
            _owner = owner;
            _device = device;
            // The type label comes from the device's coverType and is used as the log prefix and
            // in attribute captions.
            _type = _device.coverType;
            On = on; Off = off; _id = id; _isList = isList;
            _alwaysTrigger = alwaysTrigger;
            // Starting state comes from the device; retrieveAttributes later replaces it with the
            // saved value.
            Value = _device.isOn;
            // The relay registers its own icon, text and feedback attributes in
            // establishAttributes; both descriptors are flagged noAttributes before the child
            // buttons are built from them.
            On.noAttributes = true; Off.noAttributes = true;
            OnButton = new CPLLCSDKExtensionUIButton(_owner, _device, On, id);
            // The parameter is reassigned to id + 1 for the Off button; with id 5 the On button
            // uses 5 and the Off button uses 6.
            OffButton = new CPLLCSDKExtensionUIButton(_owner, _device, Off, id = id + 1);
        }

        public override void Dispose()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "Dispose");
            OnButton?.Dispose();
            OffButton?.Dispose();
        }

        /// <summary>
        /// Console output from the children is forwarded only when testing, while exceptions are
        /// always forwarded; each child press maps to a fixed target state, true for On and false
        /// for Off.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "Link");
            if (isTesting) OnButton.onConsole += onConsole;
            OnButton.onException += onException;
            OnButton.onButtonPressed += () =>
            {
                onConsole?.Invoke(UIX + "[" + _type + "] " + "onButtonPressed");
                handleButtonPress(true);
            };
            if (isTesting) OffButton.onConsole += onConsole;
            OffButton.onException += onException;
            OffButton.onButtonPressed += () =>
            {
                onConsole?.Invoke(UIX + "[" + _type + "] " + "offButtonPressed");
                handleButtonPress(false);
            };
        }

        /// <summary>
        /// The only public path that can pass isFeedback = true, which lets a feedback-only device
        /// leave its waiting state and record the reported state.
        /// </summary>
        public void setRelay(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] setRelay {state}:{isFeedback}");
            manageState(state, isFeedback);
        }

        public void handleToggle()
        {
            onConsole?.Invoke($"{UIX}[{_type}] handleToggle {Value}");
            // Unlicensed or disabled owners ignore the toggle entirely, and onButtonPressed is not
            // raised.
            if (!_owner.isLicensed || !_owner.isEnabled) return;
            onButtonPressed?.Invoke();
            // The target state is the inverse of Value; on a feedback-only device Value stays
            // unchanged until feedback arrives, so a second toggle before then requests the same
            // state again.
            manageState(!Value);
        }
        private void handleButtonPress(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] handleButtonPress {state}:{isFeedback}");
            if (!_owner.isLicensed || !_owner.isEnabled) return;
            onButtonPressed?.Invoke();
            manageState(state);
        }

        /// <summary>
        /// The licence and enabled check is repeated here because setRelay enters this method
        /// directly without passing through the press handlers.
        /// </summary>
        private void manageState(bool state, bool isFeedback = false)
        {
            try
            {
                onConsole?.Invoke($"{UIX}[{_type}] manageState {state}:{isFeedback}:{_device.useOnlyFeedback}:{_owner.isEnabled}:{_owner.isLicensed}");
                if (!_owner.isEnabled || !_owner.isLicensed) return;
                // The batch groups the isWaiting, Value and UI property writes, and it closes
                // before the button events are triggered.
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    // A command on a feedback-only device does not change Value or the saved
                    // state; it only shows the spinner and the waiting text until setRelay(state,
                    // true) reports the result.
                    if (_device.useOnlyFeedback && !isFeedback)
                    {
                        isWaiting = true;
                        updateUI();
                        onStateChanged?.Invoke();
                    }
                    else
                    {
                        isWaiting = false;
                        updateState(state);
                        updateUI();
                        onStateChanged?.Invoke();
                    }
                }
                // The event is triggered on both paths, including the waiting one, so the device
                // is still commanded while the UI waits for feedback.
                if (state) triggerOn();
                else triggerOff();
            }
            catch (Exception e) { onException?.Invoke(UIX + "[" + _type + "] " + "handleButtonPress", e); }
        }
        private void updateState(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_type}] updateState {state}");
            Value = state;
            // The value is saved under the same key that establishAttributes registers and
            // retrieveAttributes reads.
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, getSave(), (Value) ? "on" : "off");
        }
        /// <summary>
        /// Starts at 0, meaning no trigger yet; it becomes 1 after an On request and 2 after an Off
        /// request, whether or not the event actually fired.
        /// </summary>
        private int _lastTrigger { get; set; }
        private void triggerOn()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "triggerOn");
            // Unless _alwaysTrigger is set, _lastTrigger suppresses repeats: pressing On twice fires
            // the On event once. Events fire only after establishEvents has run.
            if ((_alwaysTrigger || _lastTrigger != 1) && _eventsExist) OnButton.triggerEvent();
            _lastTrigger = 1;
        }
        private void triggerOff()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "triggerOff");
            // Same repeat rule as triggerOn: two Off requests in a row fire the Off event once.
            if ((_alwaysTrigger || _lastTrigger != 2) && _eventsExist) OffButton.triggerEvent();
            _lastTrigger = 2;
        }

        #region UI Establishment
        public override void establishProperties()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "establishProperties");
            OnButton.establishProperties();
            OffButton.establishProperties();
        }
        /// <summary>
        /// Keys are padded to three digits from id; with id 7 these give "007rlSave",
        /// "007rlHeader", and "007rlIconOn" for getIcon("On").
        /// </summary>
        private string getSave() { return string.Format("{0:000}rlSave", _id); }
        private string getTitle() { return string.Format("{0:000}rlHeader", _id); }
        private string getIcon(string command) { return string.Format("{0:000}rlIcon" + command, _id); }
        private string getText(string command) { return string.Format("{0:000}rlText" + command, _id); }
        private string getFeed(string command) { return string.Format("{0:000}rlFeed" + command, _id); }
        public override void establishAttributes()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "establishAttributes");
            // The save slot is always registered with a default of "off"; the editable fields
            // below are added only when the device prompts for them.
            _owner.nd.addData<string>(getSave(),  "off");
            if (!_device.promptFields) return;
            if (!_isList)
            {
                string uiTitle= CPLLCIO.checkTranslation(_device.uiTitle);
                onConsole?.Invoke(UIX + "[" + _type + "] " + "establishAttributes " + _device.uiTitle + "::::" + uiTitle);
                // A list entry has no page title of its own, so the title field is registered only
                // outside lists; its default is the translated device title.
                _owner.nd.addString(getTitle(),  "Control Page Title", "Control Page Title to Display", uiTitle, true, false);
            }
            _owner.nd.addString(getIcon("On"),  _type + " " + On.uiText + " Icon", "Icon to display when toggled " + On.uiText , On.icon, true, false);
            _owner.nd.addString(getText("On"),  _type + " " + On.uiText + " Text", "Text to display on the UI " + On.uiText + " button", On.uiText, true, false);
            // The feedback field defaults to the button text, not to any separate feedback string.
            _owner.nd.addString(getFeed("On"),  _type + " " + On.uiText + " Feedback", "Feedback to display when toggled " + On.uiText, On.uiText, true, false);
            _owner.nd.addString(getIcon("Off"),  _type + " " + Off.uiText + " Icon", "Icon to display when toggled " + Off.uiText, Off.icon, true, false);
            _owner.nd.addString(getText("Off"),  _type + " " + Off.uiText + " Text", "Text to display on the UI " + Off.uiText + " button", Off.uiText, true, false);
            _owner.nd.addString(getFeed("Off"),  _type + " " + Off.uiText + " Feedback", "Feedback to display when toggled " + Off.uiText, Off.uiText, true, false);
        }

        public override void retrieveAttributes()
        {
            // Only the exact string "on" yields true; any other stored value, including an empty
            // one, restores the relay as off.
            Value = ( _owner.nd.getString(getSave()) == "on");
            onConsole?.Invoke($"{UIX}[{_type}] retrieveAttributes {Value} {_device.promptFields} ");
            if (!_device.promptFields) return;
            if (!_isList) _device.uiTitle= _owner.nd.getString(getTitle());
            On.icon = _owner.nd.getString(getIcon("On"));
            On.uiText = _owner.nd.getString(getText("On"));
            On.uiFeedback = _owner.nd.getString(getFeed("On"));
            // The moving text is kept equal to the feedback text for each state.
            On.uiMoving = On.uiFeedback;
            Off.icon = _owner.nd.getString(getIcon("Off"));
            Off.uiText = _owner.nd.getString(getText("Off"));
            Off.uiFeedback = _owner.nd.getString(getFeed("Off"));
            Off.uiMoving = Off.uiFeedback;
            // The display text follows the configured button text, so edits to the Text fields
            // show on the buttons.
            On.text = On.uiText;
            Off.text = Off.uiText;
            onConsole?.Invoke(UIX + "[" + _type + "] " + "retrieveAttributes " + "On[" + On.text + "] Off[" + Off.text + "] ");
        }

        public override void establishActions()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishActions {_device.hasActions}");
            OnButton?.establishActions(false, _device.hasActions);
            OffButton?.establishActions(false, _device.hasActions);
            if (_device.hasActions)
            {
                // With id 7 the sequence action is named "rl007Tog"; it inverts Value through
                // handleButtonPress, so the licence check applies.
                string command = string.Format("rl{0:000}Tog", _id);
                SOLNOTECAction.SQ(_owner, command, _type + " Toggle").onExecuted += (a, v) => { handleButtonPress(!Value); };
            }
            SOLNOTECAction.UI(_owner, "toggle").onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{UIX}[{_type}]  toggle {_device.hasClick}");
                // Tile clicks are ignored when the device has no click handling or when eatClick
                // is set.
                if (!_device.hasClick || _device.eatClick) return;
                handleToggle();
            };
        }

        /// <summary>
        /// Saves the state without the licence check, without a UI refresh or onStateChanged, and
        /// without firing button events.
        /// </summary>
        public void setValue(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_type}] setValue {state}");
            updateState(state);
        }

        private bool _eventsExist { get; set; }
        public override void establishEvents()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "establishEvents " + On.uiFeedback + ":" + Off.uiFeedback);
            OnButton?.establishEvents();
            OffButton?.establishEvents();
            // Until this flag is set, triggerOn and triggerOff only record _lastTrigger and fire
            // nothing.
            _eventsExist = true;
        }
        #endregion

        #region UI Creation
        /// <summary>
        /// Both buttons are wrapped in one button group, with the children indented three further
        /// than the group markers.
        /// </summary>
        public override string createUI(int indent)
        {
            string o = CPLLCSDKUIX.uiButtonGroupBegin(indent);
            o = o + OnButton.createUI(indent + 3, true);
            o = o + OffButton.createUI(indent + 3, true);
            o = o + CPLLCSDKUIX.uiButtonGroupEnd(indent);
            return (o);
        }
        #endregion

        public override void initializeUI()
        {
            onConsole?.Invoke(UIX + "[" + _type + "] " + "initializeUI " + On.text + ":" + Off.text);
            ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.uiTitle;
            OnButton.initializeUI();
            OffButton.initializeUI();
            // The page subtitle exists only after uiPage has been set, so it is written only when
            // _hasPage is true.
            if (_hasPage) ((SOLNOTECProperty<string>)_owner.Properties[_uiSubTitle]).Value = getFB(); // control page feedback
            _isInitialized = true;
        }
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{UIX}[{_type}] updateUI {Value}   {_device.uiTitle}");
            if (!_isInitialized) initializeUI();
            // Each button gets visibility from its descriptor's active flag; the second argument
            // is true for On only when not waiting and Value is false, and for Off only when not
            // waiting and Value is true, so both get false while waiting.
            OnButton.updateUI(On.active, !isWaiting && !Value);
            OffButton.updateUI(Off.active, !isWaiting && Value);
            // A list entry shows its feedback on the page subtitle, while a stand-alone relay
            // refreshes the main title instead.
            if (_isList)
            {
                if (_hasPage) ((SOLNOTECProperty<string>)_owner.Properties[_uiSubTitle]).Value = getFB(); // control page feedback
            }
            else
            {
                ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.uiTitle;
            }
            ((SOLNOTECProperty<string>)_owner.Properties["mainIcon"]).Value = getIcon();
            ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value = getFB();
            ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value = getFB();
        }
        #endregion
    }
}
