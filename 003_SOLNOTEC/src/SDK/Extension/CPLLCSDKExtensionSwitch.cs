/*
 * Provides UI-extension helpers for a driver owner: a switch that registers per-id properties,
 * actions and on/off events and tracks a boolean state, an auto-close helper that pairs a duration
 * slider with a button and runs a countdown timer, and a base class holding shared owner, device
 * and flag state with empty virtual hooks. The establish methods must run against the owner's
 * Properties, Actions and Events dictionaries before the UI and event methods look up or cast
 * those entries. The switch changes state through action callbacks that funnel into changeValue,
 * which does nothing unless the owner is licensed and enabled. The auto-close helper turns slider,
 * button and action input into Value, and startTimer turns Value into a tick count that WatchDog
 * decrements until expiration.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Boolean switch whose property, action and event keys are all built from the id, so several
    /// switches can share one owner without key clashes; for id 3 the keys are "IE3", "WDIE3",
    /// "IE3UserValue", "IE3On", "IE3Off", "IE3Toggle", "IE3ValueChanged", "_DOn3" and "_DOff3".
    /// </summary>
    public class CPLLCSDKExtensionSwitch : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 2;
        /// <summary>
        /// Raised only from changeValue, that is from the On, Off, Toggle and ValueChanged actions,
        /// never from setValue.
        /// </summary>
        public Action<bool> onStateChanged;
        private string _switchType;
        private Func<bool, bool> _toggle;
        private string _progressName;
        private string _wdUserValue;
        private string _userValue;
        private string _onAction;
        private string _offAction;
        private string _toggleAction;
        private string _valueChanged;
        private string _eventDOn;
        private string _eventDOff;
        /// <summary>
        /// Current switch state; Toggle and ValueChanged invert it and updateUI renders it.
        /// </summary>
        private bool _bValue;
        /// <summary>
        /// Starts at 0, becomes 1 after switchEventOn and 2 after switchEventOff, so the first call
        /// of either method always triggers its event.
        /// </summary>
        private int _switchState;

        public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string switchType, int id)
        {
            csco = owner;
            _switchType = switchType;
            _toggle = new Func<bool, bool>((bNow) => { return !bNow; });
            _progressName = $"IE{id}";
            _wdUserValue = $"WDIE{id}";
            _userValue = $"IE{id}UserValue";
            _onAction = $"IE{id}On";
            _offAction = $"IE{id}Off";
            _toggleAction = $"IE{id}Toggle";
            _valueChanged = $"IE{id}ValueChanged";
            _eventDOn = $"_DOn{id}";
            _eventDOff = $"_DOff{id}";
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch.establishProperties");
            // Indexer assignment replaces any entry with the same key, so calling this again
            // re-creates the properties; the user-value entry is typed bool while the other two
            // are strings, which initializeUI and updateUI rely on when they cast.
            csco.Properties[_progressName] = new SOLNOTECProperty<string>(csco, _progressName, null, null, null, null, false, true);
            csco.Properties[_wdUserValue] = new SOLNOTECProperty<string>(csco, _wdUserValue, null, null, null, null, false, true);
            csco.Properties[_userValue] = new SOLNOTECProperty<bool>(csco, _userValue, null, null, null, null, false, true);
        }

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch.establishActions");
            // Only the On key is checked because the three SQ actions are always added together;
            // the check keeps repeated calls from attaching duplicate handlers.
            if (!csco.Actions.ContainsKey(_onAction))
            {
                SOLNOTECAction.SQ(csco, _onAction, $"{_switchType} On").onExecuted += On;
                SOLNOTECAction.SQ(csco, _offAction, $"{_switchType} Off").onExecuted += Off;
                SOLNOTECAction.SQ(csco, _toggleAction, $"{_switchType} Toggle").onExecuted += Toggle;
            }
            if (!csco.Actions.ContainsKey(_valueChanged))
            {
                SOLNOTECAction.UI(csco, _valueChanged).onExecuted += ValueChanged;
            }
        }

        /// <summary>
        /// Shared by all four action handlers; when the owner is unlicensed or disabled neither the
        /// state nor onStateChanged changes.
        /// </summary>
        private void changeValue(bool state)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionSwitch.changeValue: {_switchType}={state}");
            if (!csco.isLicensed || !csco.isEnabled)
            {
                return;
            }
            _bValue = state;
            onStateChanged?.Invoke(state);
        }

        /// <summary>
        /// Same licence and enable gate as changeValue, but listeners are not notified and the UI
        /// text only changes on the next updateUI call.
        /// </summary>
        public void setValue(bool state)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionSwitch.setValue: {_switchType}={state}");
            if (!csco.isLicensed || !csco.isEnabled)
            {
                return;
            }
            _bValue = state;
        }

        public override void establishEvents()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionSwitch.establishEvents: Exists={csco.Events.ContainsKey(_eventDOff)}");
            // Both events are created together, so finding the Off key is taken to mean the On key
            // exists too.
            if (csco.Events.ContainsKey(_eventDOff))
            {
                return;
            }
            csco.Events[_eventDOff] = new SOLNOTECEvent(csco, _eventDOff, $"{_switchType} Off", true);
            csco.Events[_eventDOn] = new SOLNOTECEvent(csco, _eventDOn, $"{_switchType} On", true);
        }

        #region Attributes

        /// <summary>
        /// Triggers only on a transition; for the call sequence On, On, Off, Off the On event fires
        /// once and the Off event fires once. The event key must already exist, so establishEvents
        /// has to run first.
        /// </summary>
        public void switchEventOn()
        {
            if (_switchState != 1)
            {
                csco.Events[_eventDOn].Trigger();
            }
            _switchState = 1;
        }

        public void switchEventOff()
        {
            if (_switchState != 2)
            {
                csco.Events[_eventDOff].Trigger();
            }
            _switchState = 2;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Requires establishProperties to have run, since the entry is cast to a string property;
        /// a null switch type is written as an empty string.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionSwitch.initializeUI: {_switchType}");
            ((SOLNOTECProperty<string>)csco.Properties[_wdUserValue]).Value = _switchType ?? string.Empty;
        }

        /// <summary>
        /// Only writes the progress text, so callers must invoke it after setValue or an action for
        /// the UI to show the new state.
        /// </summary>
        public void updateUI()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionSwitch.updateUI: currentState={_bValue}");
            ((SOLNOTECProperty<string>)csco.Properties[_progressName]).Value = _bValue ? "IE On" : "IE Off";
        }

        #endregion

        #region Actions

        void On(string s, IDictionary<string, DriverEntityValue> d) { changeValue(true); }
        void Off(string s, IDictionary<string, DriverEntityValue> d) { changeValue(false); }
        void Toggle(string s, IDictionary<string, DriverEntityValue> d) { changeValue(!_bValue); }
        /// <summary>
        /// Ignores the values in d and simply inverts the state, behaving exactly like Toggle.
        /// </summary>
        void ValueChanged(string s, IDictionary<string, DriverEntityValue> d) { changeValue(!_bValue); }

        #endregion
    }
    /// <summary>
    /// Auto-close helper that wraps a duration slider and a button, exposes the chosen duration as
    /// Value and counts it down on a timer, reporting start, remaining time and expiration through
    /// callbacks.
    /// </summary>
    public class CPLLCSDKExtensionUIAutoClose : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 2;
        public Action onTimerStarted;
        public Action onTimerExpiration;
        public Action onButtonPressed;
        public Action onValueChanged;
        public Action<string> onCountDown;
        /// <summary>
        /// Duration set by the slider, the button or the ES action; the parameterless startTimer
        /// reads it.
        /// </summary>
        private long _value;

        public long Value { get { return _value; } set { _value = value; } }

        /// <summary>
        /// The name is pushed to the child button and the labels are rebuilt so that both embed the
        /// new name.
        /// </summary>
        public override string Name { get { return _Name; } set { _Name = value; _WatchDogButton.Name = value; updateText(); } }
        private CPLLCSDKUIXButton _onButton;
        private CPLLCSDKUIXButton _offButton;
        /// <summary>
        /// Button description built here: icon and feedback come from the on button when _isRelay
        /// is true, otherwise from the off button.
        /// </summary>
        private CPLLCSDKUIXButton _activeButton;
        private bool _isRunning;
        public bool isRunning { get { return _isRunning; } set { _isRunning = value; } }
        private CPLLCSDKExtensionUISlider<long> _WatchDogTime;
        private CPLLCSDKExtensionUIButton _WatchDogButton;
        /// <summary>
        /// Remaining ticks; WatchDog decrements it once per callback.
        /// </summary>
        private long _cancelCounter;
        private SOLNOTECTimer _watchDogTimer;

        /// <summary>
        /// The slider takes id and the button id+1 through the pre-increment, so the helper
        /// occupies two consecutive ids; for id 5 the slider uses 5, the button 6 and the action
        /// "ES5".
        /// </summary>
        public CPLLCSDKExtensionUIAutoClose(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isRelay = true)
        {
            csco = owner;
            csd = device;
            _isRelay = isRelay;
            _ID = id;
            _onButton = on;
            _offButton = off;
            _WatchDogTime = new CPLLCSDKExtensionUISlider<long>(owner, "Value", "Value", id);
            _activeButton = new CPLLCSDKUIXButton()
            {
                noAttributes = true,
                icon = _isRelay ? _onButton.icon : _offButton.icon,
                uiFeedback = _isRelay ? _onButton.text : _offButton.text
            };
            // Must run before the button is constructed so _activeButton carries text; _Name is
            // still unset here, so the label starts with "|", e.g. "|Open:Close".
            updateText();
            _WatchDogButton = new CPLLCSDKExtensionUIButton(csco, csd, _activeButton, ++id);
        }

        /// <summary>
        /// Declared in this class, so every _isRelay reference here uses this field rather than the
        /// inherited property of the same name.
        /// </summary>
        private bool _isRelay;

        private void updateText()
        {
            _activeButton.uiMoving = _isRelay ? _onButton.uiMoving : _offButton.uiMoving;
            // Relay mode lists the on label first; with name "Pump" and labels "On"/"Off" relay
            // gives "Pump|On:Off" and non-relay gives "Pump|Off:On".
            _activeButton.text = _isRelay ? $"{_Name}|{_onButton.text}:{_offButton.text}" : $"{_Name}|{_offButton.text}:{_onButton.text}";
            _activeButton.uiText = _isRelay ? $"{_Name}|{_onButton.text}:{_offButton.text}" : $"{_Name}|{_offButton.text}:{_onButton.text}";
        }

        /// <summary>
        /// Only the timer is released; handlers attached in Link stay subscribed.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.Dispose (\"{_Name}\")");
            _watchDogTimer?.Dispose();
        }



        /// <summary>
        /// Console output is forwarded only in testing mode while exceptions always are; every call
        /// adds another set of subscriptions, so calling it twice runs each handler twice.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.Link (\"{_Name}\"): isTesting={isTesting}");
            _isTesting = isTesting;
            if (_isTesting)
            {
                _WatchDogTime.onConsole += onConsole;
            }
            _WatchDogTime.onException += onException;
            _WatchDogTime.onSliderChanged += WatchDogTime_onSliderChanged;
            if (_isTesting)
            {
                _WatchDogButton.onConsole += onConsole;
            }
            _WatchDogButton.onException += onException;
            _WatchDogButton.onButtonPressed += () => _onActiveButtonPressed();
        }

        #region Attributes

        /// <summary>
        /// start the timer, controlling how long the device is active
        /// </summary>
        public void startTimer()
        {
            // The slider's Units flag decides whether Value is scaled as minutes or used as is.
            startTimer(Value, _WatchDogTime.Units);
        }

        public void startTimer(long value, bool units = true)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.startTimer (\"{_Name}\")");
            // With units true, value 5 gives 300 ticks, shown as 00:04:59 after the first tick;
            // value 0 gives 0, which drops to -1 on the first tick and expires at once.
            _cancelCounter = value * (units ? 60 : 1);
            // Releasing the previous timer first keeps a restart from leaving two timers
            // decrementing the same counter.
            _watchDogTimer?.Dispose();
            _watchDogTimer = new SOLNOTECTimer(WatchDog, 1, true);
            isRunning = true;
            onTimerStarted?.Invoke();
        }

        /// <summary>
        /// cancel the timer, controlling how long the device is active
        /// </summary>
        public void cancelTimer()
        {
            // Stops the countdown without raising onTimerExpiration; exceptions go to onException
            // rather than to the caller.
            try
            {
                onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.cancelTimer (\"{_Name}\"): isRunning={isRunning}");
                _watchDogTimer?.Dispose();
                isRunning = false;
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKExtensionUIAutoClose.cancelTimer", e);
            }
        }

        /// <summary>
        /// handle timer expiration when activity controlling timer expires
        /// </summary>
        private void WatchDog()
        {
            _cancelCounter--;
            // Expiry uses <= 0 so a zero or negative starting count still ends on the first tick.
            if (_cancelCounter <= 0)
            {
                onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.WatchDog (\"{_Name}\"): isRunning={isRunning}");
                isRunning = false;
                // The timer is disposed and isRunning is false before onTimerExpiration runs, so
                // the handler sees a stopped helper.
                cancelTimer();
                onTimerExpiration?.Invoke();
            }
            else
            {
                onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.WatchDog (\"{_Name}\"): _cancelCounter={_cancelCounter}");
                // The remaining count is formatted as seconds, e.g. 299 becomes "00:04:59" after
                // the moving label.
                var ts = TimeSpan.FromSeconds(_cancelCounter);
                var text = $"Timer: {_activeButton.uiMoving} {ts}";
                onCountDown?.Invoke(text);
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// instantiate attributes
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.establishAttributes (\"{_Name}\")");
            // Attribute setup is delegated to the slider and the button.
            _WatchDogTime.establishAttributes(5);
            _WatchDogButton.establishAttributes();
        }
        public override void retrieveAttributes()
        {
            updateText();
            _WatchDogTime.retrieveAttributes();
            _WatchDogButton.retrieveAttributes();
            // After retrieval the button icon is set to the on button's icon whatever _isRelay is.
            _WatchDogButton.Value.icon = _onButton.icon;
        }

        #endregion

        #region Properties
        public void establishProperties(long maxTime = 600)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.establishProperties (\"{_Name}\")");
            // maxTime defaults to 600 and is passed with the other limits to the slider setup.
            _WatchDogTime.establishProperties(1, maxTime, 1);
            _WatchDogButton.establishProperties();
        }
        #endregion

        #region Actions
        public override void establishActions()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.establishActions (\"{_Name}\"): hasActions={csd.hasActions}");
            var actionName = $"ES{_ID}";
            // The action is removed first so that a rerun never leaves a stale one; when the
            // device has no actions it stays removed.
            SOLNOTECAction.Remove(csco, actionName);
            if (!csd.hasActions)
            {
                return;
            }
            // The action is labelled with the button text and takes a long "Value" limited to the
            // slider range; its handler stores the value and raises onButtonPressed.
            SOLNOTECAction.get<long>(csco, actionName, _activeButton.text, "Value", "Value", _WatchDogTime.prSliderRange, null).onExecuted += _activeButtonValueChanged;
            _WatchDogTime?.establishActions(false);
            _WatchDogButton?.establishActions(false, false, false);
        }
        #endregion

        #region Events
        /// <summary>
        /// No events are registered; the method only logs.
        /// </summary>
        public override void establishEvents(bool useEvents)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.establishEvents (\"{_Name}\")");
        }

        #endregion
        #region UI
        public string createUI(int indent = 15, bool includeControlGroup = true)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.createUI (\"{_Name}\".\"{_ID}\"): includeControlGroup={includeControlGroup}");
            // Without a control group everything shifts 3 left: indent 15 gives the slider 12 and
            // the button 15, while with the group they get 15 and 18.
            var subIndent = includeControlGroup ? indent : indent - 3;
            var sb = new StringBuilder();
            if (includeControlGroup)
            {
                sb.Append(CPLLCSDKUIX.uiControlGroupBegin(subIndent));
            }
            sb.Append(_WatchDogTime.createUI(subIndent, true, false));
            sb.Append(_WatchDogButton.createUI(subIndent + 3, true, true));
            if (includeControlGroup)
            {
                sb.Append(CPLLCSDKUIX.uiControlGroupEnd(subIndent));
            }
            return sb.ToString();
        }
        public override void initializeUI()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.initializeUI (\"{_Name}\")");
            _WatchDogTime?.initializeUI("Value");
            _WatchDogButton?.initializeUI();
            // Set after both children are initialized; the flag is inherited from the base.
            _initializeUI = true;
        }
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose.updateUI (\"{_Name}\"): visible={visible}, enabled={enabled}");
            _WatchDogTime?.updateUI(visible, enabled);
            _WatchDogButton?.updateUI(visible, enabled);
        }

        #endregion

        /// <summary>
        /// Updates Value and notifies listeners without touching a running timer.
        /// </summary>
        private void WatchDogTime_onSliderChanged(long obj)
        {
            Value = obj;
            onValueChanged?.Invoke();
        }
        /// <summary>
        /// Copies the slider value into Value before raising onButtonPressed; starting the timer is
        /// left to the subscriber.
        /// </summary>
        private void _onActiveButtonPressed()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose._onActiveButtonPressed (\"{_Name}\")");
            Value = _WatchDogTime.Value;
            onButtonPressed?.Invoke();
        }
        private void _activeButtonValueChanged(string s, IDictionary<string, DriverEntityValue> d)
        {
            // Reads the "Value" entry from the action payload; like a button press it raises
            // onButtonPressed.
            Value = SOLNOTECAction.getLong(d, "Value");
            onConsole?.Invoke($"CPLLCSDKExtensionUIAutoClose._activeButtonValueChanged (\"{_Name}\"): value={Value}");
            onButtonPressed?.Invoke();
        }
    }
    /// <summary>
    /// Base for the extension helpers, holding the owner, device and flag state they share; each
    /// hook is an empty virtual, so subclasses override only the steps they need.
    /// </summary>
    public class CPLLCSDKExtensionUIBase : IDisposable
    {
        public Action<string> onConsole { get; set; }
        public Action<string, Exception> onException { get; set; }

        internal ICPLLCOwner csco { get; set; }
        internal SOLNOTECBaseDevice csd { get; set; }
        internal int _ID { get; set; }
        internal string _Name { get; set; }
        internal bool _verbose { get; set; }
        internal int _ListCount { get; set; }
        internal bool _isTesting { get; set; }
        internal bool _isRelay { get; set; }
        internal bool _registered { get; set; }
        internal bool _isEnabled { get; set; }
        internal bool _initializeUI { get; set; }

        /// <summary>
        /// The base only records the testing flag; overrides also subscribe their children's
        /// callbacks.
        /// </summary>
        public virtual void Link(bool isTesting = false) 
        {
            _isTesting = isTesting;
        }
        public virtual string Name { get { return _Name; } set { _Name = value; } }
        public virtual void Dispose() { }
        public virtual void establishAttributes() { }
        public virtual void retrieveAttributes() { }
        public virtual void retrieveAttributes(string value) { }
        public virtual void establishProperties() { }
        public virtual void establishActions() { }
        public virtual void establishActions(bool useSet) { }
        public virtual void establishEvents() { }
        public virtual void establishEvents(bool useEvents) { }
        /// <summary>
        /// The defaults return empty strings so that containers can concatenate output from helpers
        /// that draw nothing.
        /// </summary>
        public virtual string createUI(int index, int indent) { return string.Empty; }
        public virtual string createUI(int indent) { return string.Empty; }
        public virtual void initializeUI(string verb, string icon) { }
        public virtual void initializeUI() { }
        public virtual void updateDeviceValues() { }
        public virtual void updateDeviceValues(string value) { }
        public virtual void updateUI(bool visible = true, bool enable = true) { }
    }
}
