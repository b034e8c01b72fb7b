/*
 * Pairs a slider that holds a delay with a button that stands in for an open/close pair, and runs
 * a countdown that reports when it expires. The slider uses id and the button uses id plus one,
 * which is why totalIDs is 2. Link wires the children's callbacks, and the establish, retrieve,
 * initialize and update calls are passed on to both children. A button press or the get action
 * copies the chosen value into Value and raises onButtonPressed. startTimer then turns Value into
 * a countdown that TimerEvent lowers by one on each call, reporting the remaining time along the
 * way and raising onTimerExpiration when it reaches zero.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIAutoClose : CPLLCSDKExtensionUIBase
    {
        #region --
        /// <summary>
        /// Matches the two ids this control uses: the slider's id and the button's id plus one.
        /// </summary>
        public const int totalIDs = 2;
        public Action onTimerStarted;
        public Action onTimerExpiration;
        public Action onButtonPressed;
        public Action onValueChanged;
        public Action<string> onCountDown;
        #endregion

        public long Value { get; set; }
        /// <summary>
        /// Setting the name also renames the child button and rebuilds the simulated button's text,
        /// so that both show the new label.
        /// </summary>
        public override string Name
        {
            get
            {
                return coverType;
            }
            set
            {
                coverType = value;
                _Button.Name = value;
                updateSimulated();
            }
        }
        private bool openCloseInverted { get; set; }
        private CPLLCSDKUIXButton open { get; set; }
        private CPLLCSDKUIXButton close { get; set; }
        private CPLLCSDKUIXButton simulated { get; set; }
        public bool isRunning { get; set; }
        private CPLLCSDKExtensionUISlider<long> _Slider { get; set; }
        private CPLLCSDKExtensionUIButton _Button { get; set; }
        private long _TimerValue { get; set; }
        private SOLNOTECTimer _TimerHandle { get; set; }

        public CPLLCSDKExtensionUIAutoClose(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool isRelay = true)
        {
            this.owner = owner;
            this.device = device;

            this.coverType = device.coverType;
            // isRelay decides which of the two source buttons leads. When true, the open button
            // supplies the icon and feedback and comes first in the text; otherwise the close
            // button does.
            this.openCloseInverted = isRelay;
            this.ids = id;

            open = on;
            close = off;

            _Slider = new CPLLCSDKExtensionUISlider<long>(owner, "Value", "Value", id);

            // The simulated button is never shown as-is. It only carries the combined icon, text
            // and moving label that the child button presents.
            simulated = new CPLLCSDKUIXButton()
            {
                noAttributes = true,
                icon = (openCloseInverted ? open.icon : close.icon),
                uiFeedback = (openCloseInverted ? open.text : close.text)
            };
            updateSimulated();

            // id += 1 passes the incremented id to the button, while ids keeps the original value
            // for the slider and the get action name.
            _Button = new CPLLCSDKExtensionUIButton(this.owner, device, simulated, id += 1);
        }

        private void updateSimulated()
        {
            simulated.uiMoving = openCloseInverted ? open.uiMoving : close.uiMoving;

            // With a coverType of "Gate", inverted, and texts "Open" and "Close", this gives "Gate
            // Open / Close".
            simulated.text = openCloseInverted
                ? device.coverType + " " + open.text + " / " + close.text
                : device.coverType + " " + close.text + " / " + open.text;

            simulated.uiText = openCloseInverted
                ? device.coverType + " " + open.text + " / " + close.text
                : device.coverType + " " + close.text + " / " + open.text;
        }

        public override void Dispose()
        {
            onConsole?.Invoke("SDKExtensionUIAutoClose " + Name + " started disposing");
            _TimerHandle?.Dispose();
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{nameof(owner)}.{Name} :: Link() | isTesting = {isTesting}");

            IsTesting = isTesting;
            if (CanConsole) _Slider.onConsole += onConsole;
            _Slider.onException += onException;
            _Slider.onSliderChanged += SliderValueChanged;

            if (CanConsole) _Button.onConsole += onConsole;
            _Button.onException += onException;
            _Button.onButtonPressed += ButtonPressed;
        }

        /// <summary>
        /// Uses the last value copied into Value together with the slider's unit setting.
        /// </summary>
        public void startTimer() => startTimer(Value, _Slider.Units);

        public void startTimer(long value, bool units = true)
        {
            onConsole?.Invoke("SDKExtensionUIAutoClose " + Name + " :: startTimer()");

            // When units is true the value is in minutes and becomes seconds, so 5 gives 300
            // counts. A value of 0 expires on the first tick, because 0 - 1 is already at or below
            // zero.
            _TimerValue = value * (units ? 60 : 1);
            // Any running timer is disposed first, so calling startTimer again restarts the
            // countdown instead of running two timers.
            _TimerHandle?.Dispose();
            _TimerHandle = new SOLNOTECTimer(TimerEvent, 1.0, true, false);

            isRunning = true;
            onTimerStarted?.Invoke();
        }

        public void cancelTimer()
        {
            // Errors from disposing the timer are passed to onException instead of propagating to
            // the caller, such as TimerEvent.
            try
            {
                onConsole?.Invoke($"{nameof(owner)}.{Name} :: cancelTimer() | isRunning = {isRunning}");
                _TimerHandle?.Dispose();
                isRunning = false;
            }
            catch (Exception e)
            {
                onException?.Invoke("SDKExtensionUIAutoClose :: cancelTimer()", e);
            }
        }

        private void TimerEvent()
        {
            long value = _TimerValue;
            _TimerValue = value - 1;

            // The countdown ends when the decremented value reaches 0 or less. isRunning is
            // cleared before cancelTimer, which clears it again, and onTimerExpiration fires only
            // after the timer has been disposed.
            if (_TimerValue <= 0)
            {
                onConsole?.Invoke($"{nameof(owner)}.{Name} :: Timer expired! | isRunning = {isRunning}");

                isRunning = false;
                cancelTimer();
                onTimerExpiration?.Invoke();
            }
            else
            {
                onConsole?.Invoke($"{nameof(owner)}.{Name} :: Timer counting down ({_TimerValue})");

                // The remaining count is treated as seconds for display. For example, 125 is shown
                // as 00:02:05 after the moving label, such as "Closing remaining: 00:02:05".
                TimeSpan timeSpan = TimeSpan.FromSeconds(_TimerValue);
                string countDownText = $"{simulated.uiMoving} remaining: {timeSpan}";
                onCountDown?.Invoke(countDownText);
            }
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke("SDKExtensionUIAutoClose " + Name + " :: establishAttributes()");

            _Slider.establishAttributes(5);

            _Button.establishAttributes();
        }

        public override void retrieveAttributes()
        {
            updateSimulated();

            _Slider.retrieveAttributes();

            _Button.retrieveAttributes();
            // The retrieved button icon is replaced with the open button's icon, and the simulated
            // text is refreshed before the children read their attributes.
            _Button.Value.icon = open.icon;
        }

        public void establishProperties(long maxTime = 600)
        {
            onConsole?.Invoke("SDKExtensionUIAutoClose " + Name + " :: establishProperties()");

            _Slider.establishProperties(1, maxTime);

            _Button.establishProperties();
        }

        public override void establishActions()
        {
            onConsole?.Invoke($"{nameof(owner)}.{Name} :: establishActions() | hasActions = {device.hasActions}");

            String getActionName = String.Format("acButton{0}Get", ids);

            // The get action is removed before anything else. When the device has no actions it
            // stays absent, and when it does, each call rebuilds it without leaving a duplicate.
            // With ids 3 the action is named acButton3Get.
            SOLNOTECAction.Remove(owner, getActionName);

            if (!device.hasActions) { return; }

            String getActionDescription = simulated.text;

            // The action's description is the simulated button text, and its Value input is
            // limited by the slider's range property.
            SOLNOTECAction.get<long>(owner, getActionName, getActionDescription, "Value", "Value", _Slider.prSliderRange).onExecuted += ActionGet;
            _Slider?.establishActions(false);
            _Button?.establishActions(false);
        }

        public override void establishEvents(bool useEvents)
        {
            onConsole?.Invoke("SDKExtensionUIAutoClose " + Name + " :: establishEvents()");
        }

        public string createUI(int indent = 15, bool includeControlGroup = true)
        {
            onConsole?.Invoke($"{nameof(owner)}.{Name} :: createUI() | id = {ids} | includeControlGroup = {includeControlGroup}");

            // Without a control group the block moves 3 spaces left. With indent 15, the slider
            // sits at 15 and the button at 18 inside a group, or at 12 and 15 without one.
            int subIndent = (includeControlGroup ? indent : indent - 3);
            return (includeControlGroup ? CPLLCSDKUIX.uiControlGroupBegin(subIndent) : string.Empty)
                 + _Slider.createUI(subIndent, true, false)
                 + _Button.createUI(subIndent + 3, true, true)
                 + (includeControlGroup ? CPLLCSDKUIX.uiControlGroupEnd(subIndent) : string.Empty);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("SDKExtensionUIAutoClose " + Name + " :: initializeUI()");

            _Slider?.initializeUI("Value");
            _Button?.initializeUI();

            // Feedback is marked available only after both children have been initialized.
            hasFeedback = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{nameof(owner)}.{Name} :: updateUI() | visible = {visible} | enabled = {enabled}");

            _Slider?.updateUI(visible, enabled);

            _Button?.updateUI(visible, enabled);
        }

        private void SliderValueChanged(long value)
        {
            Value = value;
            onValueChanged?.Invoke();
        }

        private void ButtonPressed()
        {
            onConsole?.Invoke("SDKExtensionUIAutoClose " + Name + " :: ButtonPressed()");

            // The value is read straight from the slider at press time, so Value matches the
            // slider even if no change callback was received.
            Value = _Slider.Value;
            onButtonPressed?.Invoke();
        }

        private void ActionGet(string uiId, IDictionary<string, DriverEntityValue> data)
        {
            // The get action takes its value from the action data instead of the slider, then
            // raises onButtonPressed, so the owner handles it exactly like a button press.
            Value = SOLNOTECAction.getLong(data, "Value");

            onConsole?.Invoke($"{nameof(owner)}.{Name} :: ActionGet() | Value ({Value})");
            onButtonPressed?.Invoke();
        }
    }
}
