/*
 * Wraps an open/close/stop trigger with prompts, transition-time attributes, an auto-close
 * countdown and external feedback, passing each lifecycle call on to those children in a fixed
 * order. The trigger's transition events keep _isMoving current, and that switches the icon and
 * feedback text to their moving forms. _pressed records which control acted last (0 stop, 1
 * trigger button, 2 auto-close button). Only an opening-stopped event after an auto-close press
 * starts the countdown, and its expiry calls the trigger's setState(true, false). Button is not
 * created by the constructor and must be assigned from outside before countdown ticks can update
 * it.
 */
using System;

using Crestron.SimplSharp;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Trigger Wrapper To Control Internal Vs. External Feedback
    /// </summary>
    public class CPLLCSDKExtensionUITriState : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 6;
        /// <summary>
        /// Raised by resetUi with getIcon() and getFB().
        /// </summary>
        public Action<string, string> onStateChanged;
        /// <summary>
        /// Raised by trigger-button and auto-close presses. Link also adds the handlers present at
        /// that moment to the auto-close onValueChanged event.
        /// </summary>
        public Action onButtonPressed;

        private string _uiPage;
        private CPLLCSDKUIXButton _close;
        private CPLLCSDKUIXButton _open;
        private CPLLCSDKUIXButton _stop;

        private long _tClose;
        private long _tOpen;

        /// <summary>
        /// IDs are handed out in blocks in the order prompts, transitions, trigger, auto-close and
        /// feedback, each block starting where the previous one's totalIDs ends. Transitions
        /// reserves none, so the trigger starts on the same ID as transitions. For example, with id
        /// 30 the prompts take 30, and both transitions and trigger start at 30 plus the prompts'
        /// totalIDs. Only the trigger receives the stop button.
        /// </summary>
        public CPLLCSDKExtensionUITriState(  ICPLLCOwner owner, SOLNOTECBaseDevice device,
                            CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop, int id)
        {
            Owner = owner;
            Device = device;
            // The moving flag starts from the device cover type and then follows the trigger's
            // transitions.
            _isMoving = Device.coverType;

            _open = open;
            _close = close;
            _stop = stop;
            ID = id;

            prompts = new CPLLCSDKExtensionUIPrompts(Owner, device, id);
            id += CPLLCSDKExtensionUIPrompts.totalIDs;

            transitions = new CPLLCSDKExtensionUITransitions(Owner, device, id);
            id += CPLLCSDKExtensionUITransitions.totalIDs;

            _trigger = new CPLLCSDKExtensionUIOCS(Owner, Device, _close, _open, _stop, id);
            id += CPLLCSDKExtensionUIOCS.totalIDs;

            _autoClose = new CPLLCSDKExtensionUIAutoClose(Owner, Device, _close, _open, id);
            id += CPLLCSDKExtensionUIAutoClose.totalIDs;

            _feedback = new CPLLCSDKExtensionUIFeedback(Owner, device, _close, _open, id);
            id += CPLLCSDKExtensionUIFeedback.totalIDs;
        }

        /// <summary>
        /// Nothing in this class assigns Value; callers set it, and it selects the close or open
        /// text and icons.
        /// </summary>
        public bool Value { get; set; }
        public bool isMoving => _isMoving;
        public bool FeedbackOnly { get; set; }

        private string _uiVis;
        private string _uiEnl;

        /// <summary>
        /// Not created by the constructor; countdown ticks update it only once it has been
        /// assigned.
        /// </summary>
        public CPLLCSDKExtensionUIButton Button { get; set; }
        private CPLLCSDKExtensionUIPrompts prompts;
        private CPLLCSDKExtensionUITransitions transitions;
        private CPLLCSDKExtensionUIOCS _trigger;
        private CPLLCSDKExtensionUIAutoClose _autoClose;
        private CPLLCSDKExtensionUIFeedback _feedback;

        public void setTransitionTimes(long open, long close)
        {
            _tOpen = open;
            _tClose = close;
        }
        public void setFeedback(bool state)
        {
            FeedbackOnly = state;
        }

        /// <summary>
        /// Value true gives the close button's text, and false gives the open button's.
        /// </summary>
        public string getLabel()
        {
            return Value ? _close.uiText : _open.uiText;
        }

        /// <summary>
        /// While moving, the fixed icon name takes precedence over Value. At rest, the close or
        /// open icon is chosen the same way as in getLabel.
        /// </summary>
        public string getIcon()
        {
            if (_isMoving)
                return "LowPower";

            return Value ? _close.icon : _open.icon;
        }

        /// <summary>
        /// Checks run in order. A disabled owner returns a fixed message regardless of motion;
        /// otherwise the moving text is returned, and if not moving, the resting feedback text. In
        /// both of these cases Value picks the close or open side.
        /// </summary>
        public string getFB()
        {
            if (!Owner.isEnabled)
            {
                return "Disable Location Tracking";
            }

            if (_isMoving)
                return Value ? _close.uiMoving : _open.uiMoving;

            return Value ? _close.uiFeedback : _open.uiFeedback;
        }

        #region IGenericUI Implementation
        /// <summary>
        /// Disposes the timer, when one exists, and each child.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "Dispose");

            _timer?.Dispose();
            prompts?.Dispose();
            transitions?.Dispose();
            _trigger?.Dispose();
            _autoClose?.Dispose();
            _feedback?.Dispose();
        }

        #region Private Variables
        private SOLNOTECTimer _timer;
        #endregion
        /// <summary>
        /// Unlike the toggle, isTesting defaults to true here, so a call without arguments also
        /// attaches console handlers. The trigger and auto-close are linked before their handlers
        /// are attached. An exception at any step is reported through onException and leaves the
        /// later children unwired. Calling Link twice adds every handler twice.
        /// </summary>
        public override void Link(bool isTesting = true)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\tisTesting: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", _uiPage, isTesting));

                if (isTesting) prompts.onConsole += onConsole;
                prompts.onException += onException;

                if (isTesting) _trigger.onConsole += onConsole;
                _trigger.onException += onException;
                _trigger.Link(isTesting);
                _trigger.onButtonPressed += _lBTN_onButtonClosePressed;
                _trigger.onStopButtonPressed += _lBTN_onButtonStopPressed;
                _trigger.onStateChanged += _lOCS_onStateChanged;
                _trigger.onTransitionStarted += _lOCS_onTransitionStarted;
                _trigger.onTransitionStopped += _lOCS_onTransitionStopped;
                _trigger.onTransitionStoppedOpening += _lOCS_onTransitionStoppedOpening;
                _trigger.onTransitionStoppedClosing += _lOCS_onTransitionStoppedClosing;

                if (isTesting) _autoClose.onConsole += onConsole;
                _autoClose.onException += onException;
                _autoClose.Link(isTesting);
                _autoClose.onButtonPressed += _autoClose_onButtonPressed;
                // Uses the onButtonPressed handlers present at this moment.
                _autoClose.onValueChanged += onButtonPressed;
                _autoClose.onTimerStarted += _lAutoClose_timerStart;
                _autoClose.onTimerExpiration += _lAutoClose_timerExpire;
                _autoClose.onCountDown += formatCountDown;

                if (isTesting) _feedback.onConsole += onConsole;
                _feedback.onException += onException;
                _feedback.onFeedbackReceived += _lFB_onFeedbackReceived;
                _feedback?.Link(isTesting);

            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKExtensionUITriState\tLink: Failed", e);
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "Establish Properties: Started");

            prompts?.establishProperties();
            transitions?.establishProperties();
            _trigger.establishProperties();
            _autoClose.establishProperties(600);
            _feedback?.establishProperties();
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "establishAttributes: Started");

            prompts?.establishAttributes();
            transitions?.establishAttributes();
            _trigger.establishAttributes();
            _autoClose.establishAttributes();
            // Only the feedback child receives a label argument here.
            _feedback?.establishAttributes("Trigger");
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\tValue: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", _uiPage, Value));

            prompts?.retrieveAttributes();
            transitions?.retrieveAttributes();
            _trigger.retrieveAttributes();
            _autoClose.retrieveAttributes();
            _feedback?.retrieveAttributes();
        }

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "establishActions: Started");

            _trigger?.establishActions();
            _autoClose?.establishActions();
            _feedback?.establishActions();
        }

        private bool _uiActSub;

        /// <summary>
        /// Only the trigger registers events, inside a try so that a failure is reported rather
        /// than thrown.
        /// </summary>
        public override void establishEvents()
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\tvisiblility: {3}\tenabled: {4}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", _uiPage, _uiVis, _uiEnl));

                _trigger?.establishEvents();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKExtensionUITriState\testablishEvents: Failed", e);
            }
        }

        /// <summary>
        /// Concatenates the trigger markup and the auto-close markup; a null child adds nothing,
        /// because concatenating a null string yields an empty one.
        /// </summary>
        public string createUi(int indent)
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\ttabs: {3}\thasAuto: {4}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", Name, indent, Device.hasAuto));

            return _trigger?.createUI(indent) + _autoClose?.createUI(indent, false);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "initializeUI: Started");

            _trigger?.initializeUI();
            _autoClose?.initializeUI();
            _feedback?.initializeUI();

            _initialized = true;
        }

        /// <summary>
        /// Initializes lazily and refreshes the trigger. It then shows the auto-close according to
        /// Device.hasAuto, with the trigger's State() as the second argument.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: Started\tvalue: {3}\tmoving: {4}\tTrigger: {5}\tTrigger Value: {6}", CPLLCSDKUIParam.TAB
                , "CPLLCSDKExtensionUITriState", _uiPage, Value, _isMoving, _trigger.isMoving, _trigger.Value));

            if (!_initialized)
            {
                initializeUI();
            }

            _trigger?.updateUI();
            _autoClose?.updateUI(Device.hasAuto, _trigger.State());
        }
        #endregion
        /// <summary>
        /// True from a trigger transition start until any of its three stop events; its first value
        /// comes from the constructor.
        /// </summary>
        private bool _isMoving;

        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getFB());
        }

        /// <summary>
        /// Hooked to the trigger's onButtonPressed. It sets _pressed to 1, so a following
        /// opening-stopped event does not start the countdown, and it cancels any running
        /// countdown.
        /// </summary>
        private void _lBTN_onButtonClosePressed()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "_lBTN_onClick: Started");

            onButtonPressed?.Invoke();
            _pressed = 1;
            _autoClose?.cancelTimer();
        }

        /// <summary>
        /// A stop sets _pressed to 0, with the same effect on the countdown, and does not raise
        /// onButtonPressed.
        /// </summary>
        private void _lBTN_onButtonStopPressed()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "_lBTN_onButtonPressedStop: Started");
            _pressed = 0;
            _autoClose?.cancelTimer();
        }

        /// <summary>
        /// Keeps the auto-close display in step with the trigger state, using the same arguments as
        /// updateUI.
        /// </summary>
        private void _lOCS_onStateChanged()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: _lOCS_onStateChanged\tmoving: {3}\tvalue: {4}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", _uiPage, _trigger.isMoving, _trigger.Value));

            _autoClose?.updateUI(Device.hasAuto, _trigger.State());
        }

        /// <summary>
        /// While moving, the auto-close is refreshed with false as its second argument.
        /// </summary>
        private void _lOCS_onTransitionStarted()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + _uiPage + "]\t" + "_lTri_onTransitionStarted");
            _isMoving = true;

            _autoClose.updateUI(Device.hasAuto, false);
        }

        private void _lOCS_onTransitionStopped()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: _lTri_onTransitionStopped\t_pressed: {3}\tvalue: {4}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", _uiPage, _pressed, _trigger.Value));
            _isMoving = false;
        }

        /// <summary>
        /// Example: after an auto-close press (_pressed 2), the trigger reporting that opening
        /// stopped starts the countdown. After a trigger-button press (1) or a stop (0), it does
        /// not.
        /// </summary>
        private void _lOCS_onTransitionStoppedOpening()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: _lTri_onTransitionStoppedOpening\t_trigMove: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", _uiPage, _pressed));
            _isMoving = false;
            if (_pressed == 2)
            {
                _autoClose?.startTimer();
            }
        }

        /// <summary>
        /// Closing stops and plain stops only clear the moving flag; neither of them starts the
        /// countdown.
        /// </summary>
        private void _lOCS_onTransitionStoppedClosing()
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: _lTri_onTransitionStoppedClosing\t_trigMove: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", _uiPage, _pressed));
            _isMoving = false;
        }

        /// <summary>
        /// Records the press as _pressed 2 and calls setState(false, false) on the trigger. The
        /// countdown is not started here; it starts from _lOCS_onTransitionStoppedOpening.
        /// </summary>
        private void _autoClose_onButtonPressed()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + Name + "]\t" + "_autoClose_onButtonPressed: Started");
            onButtonPressed?.Invoke();
            _pressed = 2;
            _trigger.setState(false, false);
        }

        #region AutoClose
        private void _lAutoClose_timerStart()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + Name + "]\t" + "_lAutoClose_timerStart: Started");
        }

        /// <summary>
        /// Expiry drives the trigger with setState(true, false), whose first argument is the
        /// opposite of the one used for the auto-close press.
        /// </summary>
        private void _lAutoClose_timerExpire()
        {
            onConsole?.Invoke("CPLLCSDKExtensionUITriState[" + Name + "]\t" + "_lAutoClose_timerExpire: Started");

            _trigger?.setState(true, false);
        }
        #endregion

        /// <summary>
        /// Works like the toggle's countdown handler, except that no page sub-title property is
        /// written. If Button was never assigned the call is skipped, and the argument is then not
        /// evaluated.
        /// </summary>
        private void formatCountDown(string value)
        {
            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                if (hasUI)
                {
                    Button?.initializeUI(Button.Value.uiText + "<p><i>" + value + "</i></p>");
                }
                else
                {
                    ((SOLNOTECProperty<string>)Owner.Properties["solnotec.sdk.generic.trigger_ui_state"]).Value = value;
                    ((SOLNOTECProperty<string>)Owner.Properties["solnotec.sdk.generic.trigger_ui_fb"]).Value = value;

                }
            }
        }

        /// <summary>
        /// 0 after a stop, 1 after the trigger button and 2 after the auto-close button; it starts
        /// at 0.
        /// </summary>
        private int _pressed;
        /// <summary>
        /// Feedback sets the trigger state with true as the second argument; unlike the toggle,
        /// feedback never starts the countdown here.
        /// </summary>
        private void _lFB_onFeedbackReceived(bool data)
        {
            onConsole?.Invoke(string.Format("{0}{1}\t{2}: _lStateFB_onChanged\tdata: {3}", CPLLCSDKUIParam.TAB, "CPLLCSDKExtensionUITriState", Name, data));

            _trigger.setState(data, true);
        }
    }
}
