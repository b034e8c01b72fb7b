/*
 * Combines the pieces of a cover control into one unit the owner drives through a single set of
 * lifecycle calls: prompts, transition settings, open/close/stop buttons, an auto-close timer,
 * state feedback and optional tilt buttons. Each lifecycle call fans out to the children in a
 * fixed order. The open/close/stop child (_ocs) holds the state that Value and the label, icon and
 * feedback getters report. Link subscribes to the children's events, tracks which button was
 * pressed last and starts or cancels the auto-close timer from that. It forwards changes outward
 * through onStateChanged, onButtonPressed and onStopButtonPressed.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Text;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITriState : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUITriState";

        public bool Value
        {
            get { return _ocs.Value; }
        }
        public bool FeedbackOnly { get; set; }

        /// <summary>
        /// Counts the ids used from the starting id: two for OCS, two for auto-close and one per
        /// tilt button. Prompts, transitions and feedback share ids with the others.
        /// </summary>
        public const int totalIDs = 6;

        /// <summary>
        /// Receives the current icon and feedback strings whenever the OCS state changes, and again
        /// from resetUi.
        /// </summary>
        public Action<string, string> onStateChanged;
        public Action onButtonPressed;
        public Action onStopButtonPressed;
        /// <summary>
        /// When list mode is on, the auto-close countdown is appended to this button's label
        /// instead of being written to the status properties.
        /// </summary>
        public CPLLCSDKExtensionUIButton Button { get; set; }

        private string _triStateType { get; set; }

        private CPLLCSDKUIXButton _open { get; set; }
        private CPLLCSDKUIXButton _close { get; set; }
        private CPLLCSDKUIXButton _stop { get; set; }
        private CPLLCSDKUIXButton _openTilt { get; set; }
        private CPLLCSDKUIXButton _closeTilt { get; set; }

        private long _openSeconds { get; set; }
        private long _closeSeconds { get; set; }

        private CPLLCSDKExtensionUIPrompts _prompts { get; set; }
        private CPLLCSDKExtensionUITransitions _transitions { get; set; }
        private CPLLCSDKExtensionUIOCS _ocs { get; set; }
        private CPLLCSDKExtensionUIAutoClose _autoOff { get; set; }
        private CPLLCSDKExtensionUIFeedback _feedback { get; set; }

        private CPLLCSDKExtensionUIButton _tiltOpen { get; set; }
        private CPLLCSDKExtensionUIButton _tiltClose { get; set; }

        private SOLNOTECTimer _timer { get; set; }

        private bool _isMoving { get; set; }
        private string _ceClosing { get; set; }
        private string _ceOpening { get; set; }

        public bool isMoving { get { return _isMoving; } }

        public string getLabel()
        {
            return _ocs.getLabel();
        }
        public string getIcon()
        {
            return _ocs.getIcon();
        }
        public string getFB()
        {
            return _ocs.getFB();
        }

        public eTriStateType getType()
        {
            return _ocs.getType();
        }

        public void setFeedback(bool state)
        {
            FeedbackOnly = state;
        }

        public void setTransitionTimes(long open, long close)
        {
            _openSeconds = open;
            _closeSeconds = close;
        }

        /// <summary>
        /// The device must be a SOLNOTECTriStateDevice, or the cast below throws.
        /// </summary>
        public CPLLCSDKExtensionUITriState(
            ICPLLCOwner owner,
            SOLNOTECBaseDevice device,
            CPLLCSDKUIXButton close,
            CPLLCSDKUIXButton open,
            CPLLCSDKUIXButton stop,
            int id)
        {
            _owner = owner;
            _device = device;
            _triStateType = _device.coverType;
            _open = open;
            _close = close;
            _stop = stop;
            _id = id;

            // Ids are handed out in order. With id 10, prompts, transitions and OCS all get 10,
            // auto-close gets 12 and feedback 14. The tilt buttons get 14 and 15, or 14 alone when
            // only one exists.
            _prompts = new CPLLCSDKExtensionUIPrompts(_owner, _device, id, false);
            id += 0;

            _transitions = new CPLLCSDKExtensionUITransitions(_owner, _device, id, false);
            id += 0;

            _ocs = new CPLLCSDKExtensionUIOCS(_owner, _device,
                    _close, _open, _stop, id, false, false);
            id += 2;

            _autoOff = new CPLLCSDKExtensionUIAutoClose(_owner, _device,
                    _close, _open, id, false);
            id += 2;

            _feedback = new CPLLCSDKExtensionUIFeedback(_owner, _device,
                    _close, _open, id);
            id += 0;

            SOLNOTECTriStateDevice triStateDevice = (SOLNOTECTriStateDevice)_device;

            // Tilt buttons are built only when the device reports tilt support, with noAttributes
            // set. When a tilt button is absent, the other lifecycle calls skip it through null
            // checks.
            if (triStateDevice.hasOpenTilt)
            {
                _openTilt = new CPLLCSDKUIXButton()
                {
                    active = true,
                    icon = "icSheersTiltOpen",
                    text = "Open Tilt",
                    uiFeedback = "^OpenTilt",
                    uiText = "Open Tilt",
                    noAttributes = true
                };
                _tiltOpen = new CPLLCSDKExtensionUIButton(_owner, _device, _openTilt, id);
                id++;
            }

            if (triStateDevice.hasCloseTilt)
            {
                _closeTilt = new CPLLCSDKUIXButton()
                {
                    active = true,
                    icon = "icSheersTiltClose",
                    text = "Close Tilt",
                    uiFeedback = "^CloseTilt",
                    uiText = "Close Tilt",
                    noAttributes = true
                };

                _tiltClose = new CPLLCSDKExtensionUIButton(_owner, _device, _closeTilt, id);
                id++;
            }
        }

        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] Dispose");

            _timer?.Dispose();
            _prompts?.Dispose();
            _transitions?.Dispose();
            _ocs?.Dispose();
            _autoOff?.Dispose();
            _feedback?.Dispose();
            _tiltOpen?.Dispose();
            _tiltClose?.Dispose();
        }

        /// <summary>
        /// Records which control last started a move: 1 for open/close, 0 for stop, 2 for the
        /// auto-close button. Only 2 lets a finished opening start the auto-close timer.
        /// </summary>
        private int _lastPressed {get; set;}
        public override void Link(bool isTesting = true)
        {
            try
            {
                onConsole?.Invoke(String.Format("{0}[{1}] Link {2}", UIX,
                        _triStateType, isTesting));


                // Console output is forwarded to children only in testing mode; exceptions are
                // always forwarded.
                if (isTesting)
                    _prompts.onConsole += onConsole;

                _prompts.onException += onException;

                if (isTesting)
                    _ocs.onConsole += onConsole;

                _ocs.onException += onException;
                // OCS is linked before its events are subscribed below.
                _ocs.Link(isTesting);

                _ocs.onButtonPressed += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] ocs onButtonPressed");
                    onButtonPressed?.Invoke();
                    _lastPressed = 1;
                    _autoOff?.cancelTimer();
                };

                _ocs.onStopButtonPressed += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] ocs onStopButtonPressed");

                    _lastPressed = 0;
                    _autoOff?.cancelTimer();
                    onStopButtonPressed?.Invoke();
                };
                _ocs.onStateChanged += ()  =>
                {
                    onConsole?.Invoke(string.Format("{0}[{1}] ocs onStateChanged   M:{2} V:{3}"
                    ,UIX, _triStateType, _ocs.isMoving, _ocs.Value));
                    // The auto-close control is visible when the device has auto mode, and its
                    // enabled state follows the OCS state.
                    _autoOff?.updateUI(_device.hasAuto, _ocs.State());

                    onStateChanged?.Invoke(_ocs.getIcon(), _ocs.getFB());
                };

                _ocs.onTransitionStarted += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] ocs onTransitionStarted");
                    // Disables the auto-close control once a move starts. The next OCS state
                    // change sets it again.
                    _autoOff.updateUI(_device.hasAuto, false);
                };

                _ocs.onTransitionStopped += () =>
                {
                    onConsole?.Invoke(String.Format("{0}[{1}] ocs onTransitionStopped  {2}:{3}",
                        UIX, _triStateType, _lastPressed, _ocs.Value));
                };

                _ocs.onTransitionStoppedOpening += () =>
                {
                    onConsole?.Invoke(String.Format("{0}[{1}] ocs onTransitionStoppedOpening {2}",
                        UIX, _triStateType, _lastPressed));

                    // After an auto button press (2), the next opening that stops starts the
                    // timer. After an OCS press (1) or a stop (0), no timer starts.
                    if (_lastPressed == 2)
                    {
                        _autoOff?.startTimer();
                    }
                };

                _ocs.onTransitionStoppedClosing += () =>
                {
                    onConsole?.Invoke(String.Format("{0}[{1}] ocs onTransitionStoppedClosing {2}",
                        UIX, _triStateType, _lastPressed));

                };

                // Seeds OCS from the device's isOn once its handlers are attached.
                _ocs.setValue(_device.isOn);

                if (isTesting)
                    _autoOff.onConsole += onConsole;

                _autoOff.onException += onException;
                _autoOff.Link(isTesting);

                _autoOff.onButtonPressed += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUITriState[" + _type + "] auto onButtonPressed");
                    onButtonPressed?.Invoke();
                    _lastPressed = 2;
                    // Marks the auto button as the last press and drives the OCS with state false.
                    _ocs.setState(false, false);
                };
                // Adds the delegate that onButtonPressed holds at this moment. Handlers added to
                // onButtonPressed after Link are not called from here, and nothing is added if it
                // is null.
                _autoOff.onValueChanged += onButtonPressed;
                _autoOff.onTimerStarted += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUITriState[" + _type + "] auto onTimerStarted");
                };

                _autoOff.onTimerExpiration += () =>
                {
                    onConsole?.Invoke("CPLLCSDKXUITriState[" + _type + "] auto onTimerExpiration");
                    // When the countdown runs out, the OCS is driven with state true.
                    _ocs?.setState(true, false);
                };

                // Sends the countdown text to the owner's mainStatus and pinCode properties, or in
                // list mode to Button's label: with uiText Open and text 30, the label reads "Open
                // (30)". Both keys must already exist as string properties.
                _autoOff.onCountDown += (string s) =>
                {
                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    {
                        if (_isList)
                        {
                            Button?.initializeUI(Button.Value.uiText + " (" + s + ")");
                        }
                        else
                        {
                            ((SOLNOTECProperty<string>)_owner.Properties["mainStatus"]).Value
                                    = s;
                            ((SOLNOTECProperty<string>)_owner.Properties["pinCode"]).Value
                                    = s;
                        }
                    }
                };

                if (isTesting)
                    _feedback.onConsole += onConsole;

                _feedback.onException += onException;

                _feedback.onFeedbackReceived += (s) =>
                {
                    onConsole?.Invoke(String.Format("{0}[{1}] feedback onFeedbackReceived {2}", UIX, _type, s));

                    // Device feedback drives the OCS state directly, passing true as the second
                    // argument, unlike the button paths.
                    _ocs.setState(s, true);
                };

                _feedback?.Link(isTesting);

                if (_tiltOpen != null)
                {
                    if (isTesting)
                        _tiltOpen.onConsole += onConsole;

                    _tiltOpen.onException += onException;

                    _tiltOpen.Link(isTesting);

                    // Tilt presses go straight to the device and bypass _lastPressed and the
                    // timer.
                    _tiltOpen.onButtonPressed += () =>
                    {
                        onConsole?.Invoke("CPLLCSDKXUITriState[" + _type + "] tiltOpen onButtonPressed");
                        ((SOLNOTECTriStateDevice)_device).setTiltOpen();
                    };
                }

                if (_tiltClose != null)
                {
                    if (isTesting)
                        _tiltClose.onConsole += onConsole;

                    _tiltClose.onException += onException;

                    _tiltClose.Link(isTesting);

                    _tiltClose.onButtonPressed += () =>
                    {
                        onConsole?.Invoke("CPLLCSDKXUITriState[" + _type + "] tiltClose onButtonPressed");
                        ((SOLNOTECTriStateDevice)_device).setTiltClose();
                    };
                }
            } catch (Exception e)
            {
                // Any failure stops the remaining wiring, leaving later children unlinked, and the
                // error goes to onException.
                onException?.Invoke($"{UIX}[{_triStateType}] Link", e);
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] establishProperties");

            _prompts?.establishProperties();
            _transitions?.establishProperties();
            // OCS and auto-close are called without null checks, so they must exist; the
            // constructor always creates them.
            _ocs.establishProperties();
            _autoOff.establishProperties(600L);
            _feedback?.establishProperties();
            _tiltOpen?.establishProperties();
            _tiltClose?.establishProperties();
        }
        public override void establishAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] establishAttributes");

            _prompts?.establishAttributes();
            _transitions?.establishAttributes();
            _ocs.establishAttributes();
            _autoOff.establishAttributes();
            _feedback?.establishAttributes("off");
            _tiltOpen?.establishAttributes();
            _tiltClose?.establishAttributes();
        }
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}] retrieveAttributes {2}", UIX,
                    _triStateType, Value));

            _prompts?.retrieveAttributes();
            _transitions?.retrieveAttributes();
            _ocs.retrieveAttributes();
            _autoOff.retrieveAttributes();
            _feedback?.retrieveAttributes();
            _tiltOpen?.retrieveAttributes();
            _tiltClose?.retrieveAttributes();
        }

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] establishActions");

            _ocs?.establishActions();
            _autoOff?.establishActions();
            _feedback?.establishActions();
            _tiltOpen?.establishActions(true, true, false);
            _tiltClose?.establishActions(true, true, false);
        }

        public void setValue(bool state)
        {
            onConsole?.Invoke(String.Format("{0}[{1}] setValue {2}", UIX,
                   _type, state));

            // Passing false also cancels any running auto-close countdown; passing true leaves it
            // running.
            _ocs?.setValue(state);

            if (!state)
                _autoOff?.cancelTimer();
        }

        private bool _eventsExist { get; set; }
        public override void establishEvents()
        {
            // Only OCS and the tilt buttons register events. Errors are reported instead of
            // thrown.
            try
            {
                onConsole?.Invoke(UIX + _triStateType + "] establishEvents " + _ceClosing + ":" + _ceOpening);

                _ocs?.establishEvents();
                _tiltOpen?.establishEvents(true, true, true);
                _tiltClose?.establishEvents(true, true, true);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{UIX}{_triStateType}] establishEvents ", e);
            }
        }

        public string createUi(int indent)
        {
            onConsole?.Invoke(String.Format("{0}{1}] createUI {2}  {3}",
                UIX, _type, indent, _device.hasAuto));

            StringBuilder sb = new StringBuilder();

            // Markup order is OCS, then auto-close, then a button group with the tilt buttons
            // indented three more. The group is emitted only if at least one tilt button exists.
            // Prompts, transitions and feedback add no markup here.
            sb.Append(_ocs.createUI(indent));

            sb.Append(_autoOff.createUI(indent, false));


            if (_tiltOpen != null || _tiltClose != null)
            {
                sb.Append(CPLLCSDKUIX.uiButtonGroupBegin(indent));
                sb.Append(_tiltOpen?.createUI(indent + 3, true, true));
                sb.Append(_tiltClose?.createUI(indent + 3, true, true));
                sb.Append(CPLLCSDKUIX.uiButtonGroupEnd(indent));
            }

            return sb.ToString();
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUITriState[" + _triStateType + "] initializeUI");

            _ocs?.initializeUI();
            _autoOff?.initializeUI();
            _feedback?.initializeUI();
            _tiltOpen?.initializeUI();
            _tiltClose?.initializeUI();

            _isInitialized = true;
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(String.Format("{0}[{1}] updateUI {2}:{3}  M:{4} OV:{5}",
                    UIX, _triStateType, Value, _isMoving, _ocs.isMoving, _ocs.Value));

            // The first update initializes all children lazily, then refreshes OCS, auto-close and
            // the tilt buttons.
            if (!_isInitialized)
                initializeUI();

            _ocs?.updateUI();
            _autoOff?.updateUI(_device.hasAuto, _ocs.State());
            _tiltOpen?.updateUI();
            _tiltClose?.updateUI();
        }

        /// <summary>
        /// Re-sends the current icon and feedback to onStateChanged listeners without changing any
        /// state.
        /// </summary>
        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getFB());
        }
    }
}
