/*
 * Models an open/stop/close control with a timed transition. Its boolean Value is true on the
 * closed side and false on the open side. Open and close presses, the stop button, the toggle
 * action and handleToggle all go through the synchronized manageState. That method persists the
 * state, may start a timer, raises onStateChanged and fires one of four events. When the timer
 * ends it calls stopTransition, which settles the state and raises the stopped events. Feedback
 * sent through setState passes the moving guard and settles at once. Events stay silent until
 * establishEvents has succeeded.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITriState : CPLLCSDKExtensionUIBase
	{
        private const string UIX = "CPLLCSDKXUITriState";
        public System.Action<string, string> onStateChanged;
        public System.Action onButtonPressed;
        public System.Action onStopButtonPressed;
        public System.Action onTransitionStarted;
        /// <summary>
        /// The stopped events are chosen by Value at the moment of stopping: true raises the
        /// closing variant, false the opening one.
        /// </summary>
        public System.Action onTransitionStoppedOpening;
        public System.Action onTransitionStoppedClosing;

        private bool _useEnabled { get; set; }
        private string _triStateType { get; set; }
        private int _id { get; set; }
        private CPLLCSDKUIXButton _open { get; set; }
        private CPLLCSDKUIXButton _close { get; set; }
        private CPLLCSDKUIXButton _stop { get; set; }
        /// <summary>
        /// Transition lengths handed to the timer; a value of 0 makes a transition settle at once.
        /// </summary>
        private long _openSeconds { get; set; }
        private long _closeSeconds { get; set; }
        /// <summary>
        /// Configuration key for the persisted state, built as "oo", then the type passed through
        /// uiRemoveSpaces, then "Save". The stored value is "on" or "off".
        /// </summary>
        public string ioOnOffSave { get; set; }
        public bool Value { get; set; }
        public bool FeedbackOnly { get; set; }

        private CPLLCSDKExtensionUIButton _openButton { get; set; }
        private CPLLCSDKExtensionUIButton _stopButton { get; set; }
        private CPLLCSDKExtensionUIButton _closeButton { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// True from startTransition until stopTransition, the stop button, feedback or
        /// initializeUI clears it. While it is true, non-feedback state requests are dropped.
        /// </summary>
        private bool _isMoving { get; set; }

        /// <summary>
        /// Keys of the two moving events, built from the two IDs after the three buttons.
        /// </summary>
        private string _ceClosing { get; set; }
        private string _ceOpening { get; set; }

        public bool isMoving
        {
            get { return _isMoving; }
        }
        public string getLabel()
        {
            if (!Value)
                return _open.uiText;
            else
                return _close.uiText;
        }
        /// <summary>
        /// The spinner takes priority over Value while a transition runs.
        /// </summary>
        public string getIcon()
        {
            if (_isMoving)
                return "icSpinner";
            else if (!Value)
                return _open.icon;
            else
                return _close.icon;
        }
        /// <summary>
        /// Checks run in this order: disabled, then moving, then at rest. While moving the text is
        /// crossed over: Value false shows the close button's moving text and Value true shows the
        /// open button's. This matches the labels that establishEvents gives the two moving events.
        /// </summary>
        public string getFB()
        {
            if (!_owner.isEnabled)
                return "^Disabled";
            else if (_isMoving)
                if (!Value)
                    return _close.uiMoving;
                else
                    return _open.uiMoving;
            else
            if (!Value)
                return _open.uiFeedback;
            else
                return _close.uiFeedback;
        }
        /// <summary>
        /// FeedbackOnly makes stopTransition ignore timer ends. A timed move then ends only through
        /// feedback, the stop button or a stop-enabled toggle.
        /// </summary>
        public void setFeedback(bool state)
        {
            FeedbackOnly = state;
        }
        /// <summary>
        /// The open time is used when Value goes false, and the close time when it goes true.
        /// </summary>
        public void setTransitionTimes(long open, long close)
        {
            _openSeconds = open;
            _closeSeconds = close;
        }
        /// <summary>
        /// The parameter order is close, open, stop. IDs run consecutively: with id 10 the open,
        /// stop and close buttons get 10, 11 and 12, and the events get ce013C and ce014O, leaving
        /// _id at 14.
        /// </summary>
        public CPLLCSDKExtensionUITriState(ICPLLCOwner owner, string triStateType, CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop, int id)
        {
            _owner = owner;
            _triStateType = triStateType;
            _open = open;
            _close = close;
            _stop = stop;
            _id = id;

            ioOnOffSave = "oo" + CPLLCSDKUIX.uiRemoveSpaces(_triStateType) + "Save";

            _openButton = new CPLLCSDKExtensionUIButton(_owner, _triStateType, _open, _id);
            _stopButton = new CPLLCSDKExtensionUIButton(_owner, _triStateType, _stop, ++_id);
            _closeButton = new CPLLCSDKExtensionUIButton(_owner, _triStateType, _close, ++_id);
            _ceClosing = $"ce{++_id:000}C";
            _ceOpening = $"ce{++_id:000}O";
        }

        public override void Dispose()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] Dispose");
            _timer?.Dispose();
        }

        /// <summary>
        /// onConsole and onException are added to the buttons by their current value, so they must
        /// be set before Link. Errors while wiring go to onException.
        /// </summary>
        public override void Link(bool isTesting = true)
        {
            try
            {
                onConsole?.Invoke($"{UIX}[{_triStateType}] Link");

                if (isTesting) { _openButton.onConsole += onConsole; }
                _openButton.onException += onException;
                // Open asks for state false and close asks for true.
                _openButton.onButtonPressed += () =>
                {
                    onConsole?.Invoke($"{UIX}[{_triStateType}] openButtonPressed");
                    handleButtonPress(false);
                };

                if (isTesting) { _closeButton.onConsole += onConsole; }
                _closeButton.onException += onException;
                _closeButton.onButtonPressed += () =>
                {
                    onConsole?.Invoke($"{UIX}[{_triStateType}] closeButtonPressed");
                    handleButtonPress(true);
                };

                if (isTesting) { _stopButton.onConsole += onConsole; }
                _stopButton.onException += onException;
                // Stop cancels the timer and clears moving before manageState runs, so its request
                // is not dropped. The stopped event is chosen from the old Value. The state is
                // then forced to false and persisted without a new transition, which fires the
                // opened event.
                _stopButton.onButtonPressed += () =>
                {
                    onConsole?.Invoke($"{UIX}[{_triStateType}] stopButtonPressed");
                    _timer?.Dispose();
                    _isMoving = false;
                    onStopButtonPressed?.Invoke();
                    if (Value)
                        onTransitionStoppedClosing?.Invoke();
                    else
                        onTransitionStoppedOpening?.Invoke();
                    Value = false;
                    manageState(Value,false,true);
                };
            }
            catch (Exception e)
            {
                onException?.Invoke($"{UIX}[{_triStateType}] Link", e);
            }
        }
        /// <summary>
        /// Enables the stop button. This also changes handleToggle: a toggle during a move then
        /// ends it at the open state instead of being ignored.
        /// </summary>
        public void hasStop(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] hasStop {state}");
            _stop.active = state;
        }
        /// <summary>
        /// Disabled or unlicensed owners ignore toggles. During a move, a toggle with stop enabled
        /// goes through the feedback path with false and settles at once; without stop it is
        /// ignored. At rest it flips Value, so false asks for true and starts the close timer.
        /// </summary>
        public void handleToggle()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] handleToggle {Value}:{isMoving}:{_stop.active}:{_owner.isEnabled}");
            if ((!_owner.isEnabled) || !_owner.isLicensed)
                return;
            if (_stop.active)
            {
                if (_isMoving)
                {
                    manageState(false, true);
                    return;
                }
            }
            else
            if (_isMoving)
                return;
            onButtonPressed?.Invoke();
            manageState(Value ? false : true);
        }
        /// <summary>
        /// With isFeedback true, the state is taken as reported and settles at once, even
        /// mid-transition. With false it acts like a press but raises no onButtonPressed.
        /// </summary>
        public void setState(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] setState {state}:{isFeedback}");
            manageState(state, isFeedback);
        }
        /// <summary>
        /// This raises onButtonPressed, and handlePress raises it again, so one open or close press
        /// raises it twice.
        /// </summary>
        private void handleButtonPress(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] handleButtonPress {state}:{isFeedback}");
            onButtonPressed?.Invoke();
            handlePress(state, isFeedback);
        }
        private void handlePress(bool state, bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] handlePress {state}:{isFeedback}");
            onButtonPressed?.Invoke();
            manageState(state);
        }
        /// <summary>
        /// A user request is dropped while a transition runs. Feedback always gets through: it
        /// cancels the timer and settles the state with no movement. A press and a report take turns (this block's lock).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void manageState(bool state, bool isFeedback = false, bool hasTransitionCompleted = false)
        {
            try
            {
                onConsole?.Invoke($"{UIX}[{_triStateType}] manageState S:{state} M:{_isMoving} F:{isFeedback} FO:{FeedbackOnly} HTC:{hasTransitionCompleted}");

                // A disabled or unlicensed owner drops every request here, feedback included.
                if (!_owner.isEnabled) return;
                if (!_owner.isLicensed) return;

                if (_isMoving)
                {
                    if (!isFeedback)
                        return;
                }

                // Any running timer is disposed before the new state is applied.
                _timer?.Dispose();

                if (isFeedback)
                {
                    onConsole?.Invoke($"{UIX}[{_triStateType}] manageState Feedback Only {state}");
                    _isMoving = false;
                    updateState(state);
                    onStateChanged?.Invoke(getIcon(), getFB());
                    // Feedback fires only the at-rest events, closed for true and opened for
                    // false.
                    if (state)
                    {
                        triggerClosed();
                    }
                    else
                    {
                        triggerOpened();
                    }
                }
                else
                {
                    onConsole?.Invoke($"{UIX}[{_triStateType}] manageState Normal {_isMoving}:{state}:{FeedbackOnly}");
                    if (_isMoving)
                        return;
                    updateState(state);
                    // stopTransition and the stop button pass hasTransitionCompleted, so settling
                    // does not start another timer.
                    if (!hasTransitionCompleted)
                        startTransition(state);
                    onStateChanged?.Invoke(getIcon(), getFB());

                    // Value true starts the timed closing transition, because startTransition uses
                    // the close seconds. Moving, it fires _ceOpening, which is labelled with the open
                    // button's moving text (the closing text); at rest it fires closed, as feedback does.
                    if (state)
                        if (_isMoving)
                            triggerOpening();
                        else
                            triggerClosed();

                    else
                    if (_isMoving)
                        triggerClosing();
                    else
                        triggerOpened();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($"{UIX}[{_triStateType}] handleButtonPress", e);
            }
        }
        /// <summary>
        /// Every state change is saved at once as on or off under ioOnOffSave, which
        /// retrieveAttributes reads back.
        /// </summary>
        private void updateState(bool state)
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] updateState {state}");
            Value = state;
            CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioOnOffSave, Value ? "on" : "off");
        }

        /// <summary>
        /// Remembers the last event: 1 opening, 2 opened, 3 closing, 4 closed. Each trigger fires
        /// only when it differs from the last, so repeated settles do not fire again. The value is
        /// updated even while no events exist.
        /// </summary>
        private int _lastTrigger { get; set; }

        private void triggerOpening()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] triggerOpening");
            if (_lastTrigger != 1)
                if (_eventsExist)
                    _owner.Events[_ceOpening].Trigger();
            _lastTrigger = 1;
        }
        private void triggerOpened()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] triggerOpened");
            // The opened and closed events belong to the open and close buttons themselves.
            if (_lastTrigger != 2)
                if (_eventsExist)
                    _openButton.triggerEvent();
            _lastTrigger = 2;
        }
        private void triggerClosing()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] triggerClosing");
            if (_lastTrigger != 3)
                if (_eventsExist)
                    _owner.Events[_ceClosing].Trigger();
            _lastTrigger = 3;
        }
        private void triggerClosed()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] triggerClosed");
            if (_lastTrigger != 4)
                if (_eventsExist)
                    _closeButton.triggerEvent();
            _lastTrigger = 4;
        }
        /// <summary>
        /// Direction true uses the close time; with close 20 and open 15, true starts a timer of
        /// 20. A zero time skips the timer and settles through stopTransition, which re-enters
        /// manageState. The Synchronized lock is a re-entrant monitor on this instance, so the same
        /// thread can do that.
        /// </summary>
        public void startTransition(bool direction)
        {
            var seconds = direction ? _closeSeconds : _openSeconds;
            onConsole?.Invoke($"{UIX}[{_triStateType}] startTransition {direction} [{_closeSeconds}:{_openSeconds}]");
            if (seconds == 0)
            {
                stopTransition();
                return;
            }
            _timer?.Dispose();
            // The previous timer is replaced; when the new one ends, timerStoped calls
            // stopTransition.
            _timer = new SOLNOTECTimer(timerStoped, (int)seconds, false, false);
            _isMoving = true;
            onTransitionStarted?.Invoke();
        }
        private void timerStoped()
        {
            stopTransition();
        }
        /// <summary>
        /// In feedback-only mode a timer end leaves the control moving. Otherwise it clears moving
        /// and re-runs manageState with the transition completed, which persists Value, raises
        /// onStateChanged and fires the closed or opened event. It then raises the matching stopped
        /// event.
        /// </summary>
        public void stopTransition(bool isFeedback = false)
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] stopTransition {FeedbackOnly}:{isFeedback}");
            if (FeedbackOnly && !isFeedback)
                return;
            _timer?.Dispose();
            _isMoving = false;
            manageState(Value,false,true);
            if (Value)
                onTransitionStoppedClosing?.Invoke();
            else
                onTransitionStoppedOpening?.Invoke();
        }
        public override void establishProperties()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] establishProperties");

            _closeButton.establishProperties();
            _stopButton.establishProperties();
            _openButton.establishProperties();
        }

        /// <summary>
        /// The saved state defaults to on, so a fresh instance starts with Value true, the closed
        /// side.
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] establishAttributes");
            _owner.nd.addData<string>(ioOnOffSave, "on");
        }

        public override void retrieveAttributes()
        {
            // Anything other than exactly "on" reads as false.
            Value = _owner.nd.getString(ioOnOffSave) == "on" ? true : false;
            onConsole?.Invoke($"{UIX}[{_triStateType}] retrieveAttributes {Value}");
        }

        /// <summary>
        /// Besides the three button actions, it adds a toggle action keyed "oo" plus the type plus
        /// "Tog", which runs handleToggle.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] establishActions");
            _closeButton.establishActions(false, true);
            _openButton.establishActions(false, true);
            _stopButton.establishActions(false, true);

            var rss = CPLLCSDKUIX.uiRemoveSpaces(_triStateType);
            var key = "oo" + rss + "Tog";
            var toggleAction = SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, key, _triStateType + " Toggle");
            toggleAction.onExecuted += (aname, keyValues) =>
            {
                handleToggle();
            };
        }

        private bool _eventsExist { get; set; }
        /// <summary>
        /// Each moving event is removed and then created again, labelled with the type, "is" and
        /// the moving text. _eventsExist is set only after every step succeeds; if one throws, all
        /// four triggers stay silent.
        /// </summary>
        public override void establishEvents()
        {
            try
            {
                onConsole?.Invoke($"{UIX}{_triStateType}] establishEvents {_ceClosing}:{_ceOpening}");

                _closeButton.establishEvents(false, true, false);
                SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, _ceClosing);
                _owner.Events[_ceClosing] = new SOLNOTECEvent(_owner.Entity, _ceClosing, _triStateType + " is " + _close.uiMoving, true);

                _stopButton.establishEvents(false, false, false);
                SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, _ceOpening);
                _owner.Events[_ceOpening] = new SOLNOTECEvent(_owner.Entity, _ceOpening, _triStateType + " is " + _open.uiMoving, true);

                _openButton.establishEvents(false, true, false);

                _eventsExist = true;
            }
            catch (Exception e)
            {
                onException?.Invoke($"{UIX}{_triStateType}] establishEvents ", e);
            }
        }
        /// <summary>
        /// Emits the buttons in the order open, stop, close inside one group, each indented three
        /// more than the group.
        /// </summary>
        public string createUi(int indent)
        {
            string base_dom = CPLLCSDKUIX.uiButtonGroupBegin(indent);

            base_dom += _openButton.createUI(indent + 3, true,true);
            base_dom += _stopButton.createUI(indent + 3, true,true);
            base_dom += _closeButton.createUI(indent + 3, true,true);

            base_dom += CPLLCSDKUIX.uiButtonGroupEnd(indent);

            return base_dom;
        }
        /// <summary>
        /// Clears moving so the icon is not the spinner. setState's feedback path then settles to
        /// the stored Value, persists it, raises onStateChanged and fires the matching at-rest
        /// event.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] initializeUI");
            _closeButton?.initializeUI();
            _stopButton?.initializeUI();
            _openButton?.initializeUI();
            _isMoving = false;
            setState(Value,true);
        }

        /// <summary>
        /// Close is usable only at rest with Value false, open only at rest with Value true, and
        /// stop only while moving. Each button's visibility follows its active flag.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{UIX}[{_triStateType}] updateUI {Value}:{_isMoving}  {_stop.active}");
            _closeButton?.updateUI(_close.active, !Value && !_isMoving);
            _stopButton?.updateUI(_stop.active, _isMoving);
            _openButton?.updateUI(_open.active, Value && !_isMoving);
        }

        /// <summary>
        /// Sends the current icon and feedback again without changing any state.
        /// </summary>
        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getFB());
        }
    }
}
