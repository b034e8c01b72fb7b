/*
 * Pairs a minutes slider with a press button to run an action that reverses itself after a
 * countdown. A press from the button, or from the parameterised owner action, copies the minutes
 * into Value and raises onButtonPressed. startTimer then converts Value to seconds and ticks a
 * one-second timer, which reports the remaining time through onCountDown and raises
 * onTimerExpiration at zero. The owner drives the usual order: Link wires the child controls, then
 * come attributes, properties, actions, createUI and initializeUI, with startTimer and cancelTimer
 * used while the action runs.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIAutoClose : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIAutoClose";

        const string _sliderLabel = "Minutes";
        const Int32 _number = 99;

        public Action onTimerStarted;
        public Action onTimerExpiration;
        public Action onButtonPressed;
        public long Value { get; set; } = 0;
        public Action onValueChanged;
        public Action<string> onCountDown;

        public bool FeedbackOnly { get; set; }

        /// <summary>
        /// Two ids are consumed: the slider takes the id passed in, the button the next one.
        /// </summary>
        public int totalIDs { get; set; } = 2;

        string _buttonType { get; set; }
        string _buttonLabel { get; set; }
        bool _isRelay { get; set; }
        int _id { get; set; }

        CPLLCSDKUIXButton _on { get; set; }
        CPLLCSDKUIXButton _off { get; set; }
        CPLLCSDKUIXButton _but { get; set; }

        public bool isRunning { get; set; } = false;

        CPLLCSDKExtensionUISlider<long> _slider { get; set; }
        CPLLCSDKExtensionUIButton _button { get; set; }

        public string Name
        {
            set
            {
                _buttonType = value;
                _button.Name = value;
                establishButton();
            }
            get { return _buttonType; }
        }
        public void setFeedback(bool state)
        {
            FeedbackOnly = state;
        }
        public CPLLCSDKExtensionUIAutoClose(ICPLLCOwner owner, string buttonType, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isRelay = true)
        {
            _owner = owner;
            _buttonType = buttonType;
            _isRelay = isRelay;
            _id = id;
            _on = on;
            _off = off;
            _slider = new CPLLCSDKExtensionUISlider<long>(owner, _sliderLabel, _sliderLabel, id);

            // The combined button takes its icon from the on button in relay mode and from the off
            // button otherwise, with the opposite button's text as feedback.
            _but = new CPLLCSDKUIXButton() { noAttributes = true, icon = _isRelay? _on.icon: _off.icon, uiFeedback = _isRelay? _off.text: _on.text };
            establishButton();
            // The assignment bumps the parameter only: with id 4 the slider uses 4, the button
            // becomes bu005, and _id stays 4.
            _button = new CPLLCSDKExtensionUIButton(_owner, _buttonType, _but, id = id + 1);
        }
        /// <summary>
        /// Builds the label from the noun and both texts. For example, noun Door, on text Open and
        /// off text Close in relay mode give "Door Open w/Auto Close", and non-relay swaps the two.
        /// uiMoving comes from the off button in relay mode and feeds the countdown text.
        /// </summary>
        void establishButton()
        {
            _but.uiMoving = !_isRelay ? _on.uiMoving : _off.uiMoving;
            _but.text = _isRelay ? _buttonType + " " + _on.text + " w/Auto " + _off.text : _buttonType + " " + _off.text + " w/Auto " + _on.text;
            _but.uiText = _isRelay ? _buttonType + " " + _on.text + " w/Auto " + _off.text : _buttonType + " " + _off.text + " w/Auto " + _on.text;
        }
        #region Overrides - Events
        public override void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] Dispose");
            _autoTimer?.Dispose();
        }
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{UIX}[{_buttonType}] Link {isTesting}");
            _isTesting = isTesting;
            if (_isTesting)
                _slider.onConsole += onConsole;
            _slider.onException += onException;
            // Slider moves update Value at once, so startTimer() uses the latest minutes even
            // without a press.
            _slider.onSliderChanged += (v) => { Value = v; onValueChanged?.Invoke(); };

            if (_isTesting)
                _button.onConsole += onConsole;
            _button.onException += onException;
            // A press re-reads the slider so Value matches what is shown, then raises
            // onButtonPressed for the owner.
            _button.onButtonPressed += () =>
            {
                onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}]  onButtonPressed");
                Value = _slider.Value;
                onButtonPressed?.Invoke();
            };
        }
        #endregion
        #region Overrides - Timer
        long _seconds { get; set; }
        SOLNOTEC.Support.SOLNOTECTimer _autoTimer = null;
        public void startTimer()
        {
            startTimer(Value, _slider.Units);
        }
        /// <summary>
        /// With units true the value counts as minutes, so 5 gives 300 seconds; with units false it
        /// is taken as seconds.
        /// </summary>
        public void startTimer(long value, bool units = true)
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] startTimer");
            _seconds = value * (units? 60: 1);
            // Both controls stay visible but are disabled for the run, grouped into one batched
            // property update.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                _slider.updateUI(true, false);
                _button.updateUI(true, false);
            }

            // Ticks every second; a previous timer is disposed before the new one starts.
            _autoTimer?.Dispose();
            _autoTimer = new Support.SOLNOTECTimer(handleUITimer, 1.0, true, false);
            isRunning = true;
            onTimerStarted?.Invoke();
        }
        /// <summary>
        /// Stops the countdown without raising onTimerExpiration; a call while idle does nothing.
        /// </summary>
        public void cancelTimer()
        {
            onConsole?.Invoke($"{UIX}[{_buttonType}] cancelTimer {isRunning}");

            if (!isRunning)
                return;

            _autoTimer?.Dispose();
            isRunning = false;
        }
        /// <summary>
        /// Called each second. The count drops before the check, so 300 seconds first shows, for
        /// example, "Closing in 00:04:59" (TimeSpan format c) and expires on the 300th tick.
        /// </summary>
        void handleUITimer()
        {
            _seconds--;

            // Expiry stops the timer before raising onTimerExpiration, and in feedback-only mode
            // sends an empty string to clear the countdown text.
            if (_seconds == 0)
            {
                cancelTimer();
                onTimerExpiration?.Invoke();

                if (FeedbackOnly)
                    onCountDown?.Invoke($"");
            }
            else
            {
                TimeSpan t = TimeSpan.FromSeconds(_seconds);
                string time = $"{_but.uiMoving} in {t:c}";
                onCountDown?.Invoke(time);
            }
        }
        #endregion
        #region Overrides - Attributes
        public override void establishAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] establishProperties");
            _slider.establishAttributes(5);
            _button.establishAttributes();
        }
        public override void retrieveAttributes()
        {
            establishButton();
            _slider.retrieveAttributes(); 
            // The saved minutes are the timer's value until the slider moves, so a timer that
            // feedback starts counts down from them.
            Value = _slider.Value;
            _button.retrieveAttributes();
            // The icon is reset to the on button's icon, whatever the relay mode chose in the
            // constructor.
            _button.Value.icon = _on.icon;
        }
        #endregion
        #region Overrides - Properties
        public void establishProperties(long maxTime = 600)
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] establishProperties");

            _slider.establishProperties(1, maxTime, 1);
            _button.establishProperties();
        }
        #endregion
        #region Overrides - Actions

        public override void establishActions()
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] establishActions");
            // Id 4 gives the action id ac004oo; any action under that id is removed before it is
            // added again.
            var actionId = string.Format("ac{0:000}oo", _id);

            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, actionId);
            // The owner-level action takes minutes within the slider's range and follows the same
            // path as a UI press, setting Value and raising onButtonPressed.
            SOLNOTECAction.get<long>(_owner.Entity, _owner.Actions, actionId, _but.text, _sliderLabel, _sliderLabel, _slider.prSliderRange).onExecuted += (a, v) =>
            {
                Value = SOLNOTECAction.getLong(v, _sliderLabel);
                onConsole?.Invoke($"{UIX}[{_buttonType}] establishActions getMinutes {Value}");
                onButtonPressed?.Invoke();
            };
            _slider?.establishActions(false);
            // With both flags false the button registers only its UI action, not the sequence
            // action.
            _button?.establishActions(false, false);
        }
        #endregion
        #region Overrides - Events
        public override void establishEvents(bool useEvents)
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] establishActions");
        }
        #endregion
        #region Overrides - UI
        public string createUI(int indent = 15, bool includeControlGroup = true)
        {
            onConsole?.Invoke($"{UIX}[{_buttonType}] createUI {_id:00}:{includeControlGroup}");
            // Both child lines are indented three past the group, so 15 becomes 18; with
            // includeControlGroup false, only the two lines are returned.
            return (includeControlGroup ? CPLLCSDKUIX.uiControlGroupBegin(indent) : "") +
                               _slider.createUI(indent + 3, true, false) +
                               _button.createUI(indent + 3, true, true) +
                   (includeControlGroup ? CPLLCSDKUIX.uiControlGroupEnd(indent) : "");
        }
        public override void initializeUI()
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] initializeUI");
            _slider?.initializeUI(_sliderLabel);
            _button?.initializeUI();
            _isInitialized = true;
        }
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"CPLLCSDKXUIAutoClose[{_buttonType}] updateUI");
            _slider?.updateUI(visible, enabled);
            _button?.updateUI(visible, enabled);
        }
        #endregion
    }
}
