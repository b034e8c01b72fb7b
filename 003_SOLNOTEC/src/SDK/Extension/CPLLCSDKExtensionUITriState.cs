using System;
using System.Text;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Event;
using Crestron.DeviceDrivers.SDK.UIX2;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Provides exposure a tri-state controlled device to the 4 series control system.
    /// </summary>
    /// <seealso cref="CPLLCSDKExtensionUIBase"/>
    public class CPLLCSDKExtensionUITriState : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Defines the number of individual UIX IDs in the device as single.
        /// </summary>
        public const int totalIDs = 6;
        public Action<string, string> onStateChanged;
        public Action onButtonPressed;
        private string _label;
        private CPLLCSDKUIXButton closeButton;
        private CPLLCSDKUIXButton openButton;
        private CPLLCSDKUIXButton stopButton;
        private CPLLCSDKUIXButton openTiltButton;
        private CPLLCSDKUIXButton closeTiltButton;
        private long closeTime = 0;
        private long openTime = 0;
        private bool _feedbackOnly = false;
        private CPLLCSDKExtensionUIButton _uiButton;
        private CPLLCSDKExtensionUIPrompts _uiPrompts;
        private CPLLCSDKExtensionUITransitions _uiTransition;
        private CPLLCSDKExtensionUIOCS _uiOCS;
        private CPLLCSDKExtensionUIAutoClose _uiAutoClose;
        private CPLLCSDKExtensionUIFeedback _uiFeedback;
        private CPLLCSDKExtensionUIButton _uiButtonOpenTilt;
        private CPLLCSDKExtensionUIButton _uiButtonCloseTilt;
        private SOLNOTEC.Support.SOLNOTECTimer _feedbackTimer;
        private bool _isMoving;
        private string _oldState;
        private string _isNowState;
        private int _closingTransition;
        private bool _motorStopped;

        /// <summary>
        /// Initializes a new instance of tri-state device class.
        /// </summary>
        /// <param name="owner">The owning device.</param>
        /// <param name="device">The device to be exposed.</param>
        /// <param name="close">Defines the close button</param>
        /// <param name="open">Defines the open button</param>
        /// <param name="stop">Defines the stop button</param>
        /// <param name="id">Sets starting UIX ID Value</param>
        /// <example>
        /// <para>Create new instance of this tri-state device class:</para>
        /// <code>
        /// motorizedBlind = new CPLLCSDKExtensionUITriState(logicalDevice as SOLNOTECBaseDevice, Man1Dev as SOLNOTECTriStateDevice, closeBlindsBtn, openBlindsBtn, stopBlindsBtn, 3310);
        /// </code>
        /// </example>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        /// <seealso cref="CPLLCSDKUIXButton"/>
        public CPLLCSDKExtensionUITriState(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop, int id)
        {
            _owner = owner;
            _device = device;
            _label = _device.coverType;
            this.openButton = open;
            this.closeButton = close;
            this.stopButton = stop;
            _UIXId = id;

            // Create the Model
            _uiPrompts = new CPLLCSDKExtensionUIPrompts(_owner, _device, id, false);

            // Create the transtions
            _uiTransition = new CPLLCSDKExtensionUITransitions(_owner, _device, id, false);

            // Create the On/Off Switch
            _uiOCS = new CPLLCSDKExtensionUIOCS(_owner, _device, this.closeButton, this.openButton, this.stopButton, id, false, false);
            // The switch claims two UIX IDs, so the auto-close block starts two past the base id;
            // changing this spacing makes the children's IDs overlap.
            id += 2;

            // Create the Autoclose Feature.
            _uiAutoClose = new CPLLCSDKExtensionUIAutoClose(_owner, _device, this.closeButton, this.openButton, id, false);
            // The auto-close block claims two IDs as well. Feedback takes the next id but does not
            // advance it, so the first tilt button shares its id with feedback.
            id += 2;

            //Create Feedback
            _uiFeedback = new CPLLCSDKExtensionUIFeedback(_owner, _device, this.closeButton, this.openButton, id);

            // The tilt buttons are only created when the device reports tilt support. Every later
            // use goes through a null check, so both tilt fields stay null on devices without
            // tilt.
            if (((SOLNOTECTriStateDevice)_device).hasOpenTilt)
            {
                // create the open tilt button
                openTiltButton = new CPLLCSDKUIXButton() { active = true, icon = "TILTOPEN", text = "TILT OPEN", uiFeedback = "! OPEN", uiText = "TILT OPEN", noAttributes = true };
                _uiButtonOpenTilt = new CPLLCSDKExtensionUIButton(_owner, _device, this.openTiltButton, id);
                // With both tilts present, open tilt gets base+4 and close tilt gets base+5. With
                // only close tilt present, close tilt gets base+4.
                id += 1;
            }
            if (((SOLNOTECTriStateDevice)_device).hasCloseTilt)
            {
                // create the close tilt button
                closeTiltButton = new CPLLCSDKUIXButton() { active = true, icon = "TILTCLOSE", text = "TILT CLOSE", uiFeedback = "! CLOSE", uiText = "TILT CLOSE", noAttributes = true };
                _uiButtonCloseTilt = new CPLLCSDKExtensionUIButton(_owner, _device, this.closeTiltButton, id);
                id += 1;
            }
        }

        /// <summary>
        /// Gets or sets the label name.
        /// </summary>
        private string label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        /// <summary>
        /// Gets the Value for On/Off.
        /// </summary>
        public bool Value => _uiOCS.Value;

        /// <summary>
        /// Gets or Sets it to be only for feedback.
        /// </summary>
        public bool FeedbackOnly
        {
            get
            {
                return _feedbackOnly;
            }
            set
            {
                _feedbackOnly = value;
            }
        }

        /// <summary>
        /// Gets or Sets the button which control On and Off state.
        /// </summary>
        public CPLLCSDKExtensionUIButton Button
        {
            get
            {
                return _uiButton;
            }
            set
            {
                _uiButton = value;
            }
        }

        /// <summary>
        /// Gets whether the device is moving.
        /// </summary>
        public bool isMoving => _isMoving;

        /// <summary>
        /// Gets the label of the UI for the device.
        /// </summary>
        /// <returns>
        /// A string representing the instance of the UI label.
        /// </returns>
        public string getLabel()
        {
            return _uiOCS.getLabel();
        }

        /// <summary>
        /// Gets the icon the UI for the device.
        /// </summary>
        /// <returns>
        /// A string representing the instance of the UI icon.
        /// </returns>
        public string getIcon()
        {
            return _uiOCS.getIcon();
        }

        /// <summary>
        /// Gets the feedback icon the UI for the device.
        /// </summary>
        /// <returns>
        /// A string representing the instance of the UI feedback icon.
        /// </returns>
        public string getFB()
        {
            return _uiOCS.getFB();
        }

        /// <summary>
        /// Gets the type of toggle for the device.
        /// </summary>
        /// <returns>
        /// A enum to define the toggle type.
        /// </returns>
        public eTriStateType getType()
        {
            return _uiOCS.getType();
        }

        /// <summary>
        /// Used to setup the feedback only state of the device.
        /// </summary>
        /// <param name="state">If true makes it to a feedback only, if false then adds a on/off switch.</param>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        public void setFeedback(bool state)
        {
            FeedbackOnly = state;
        }

        /// <summary>
        /// This function is used to set the transition times if the gauesstimate is not correct.
        /// </summary>
        /// <param name="open">A long variable representing the number of ms it takes to open the blind.</param>
        /// <param name="close">A long variable representing the number of ms it takes to close the blind.</param>
        public void setTransitionTimes(long open, long close)
        {
            openTime = open;
            closeTime = close;
        }

        /// <summary>
        /// Eliminates any registered events or memory that this device occupies.
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        public override void Dispose()
        {
            onConsole?.Invoke(@"[" + _label + "] Dispose.\n");
            _feedbackTimer?.Dispose();
            _uiPrompts?.Dispose();
            _uiTransition?.Dispose();
            _uiOCS?.Dispose();
            _uiAutoClose?.Dispose();
            _uiFeedback?.Dispose();
            _uiButtonOpenTilt?.Dispose();
            _uiButtonCloseTilt?.Dispose();
        }

        // UI implementation

        /// <summary>
        /// Used for maintaining state during transitions.
        /// </summary>
        private int closingTransition => _closingTransition;

        /// <summary>
        /// The method to establish links between methods.
        /// </summary>
        /// <param name="isTesting">Set to enable console logging for debug</param>
        public override void Link(bool isTesting = true)
        {
            try
            {
                onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{_label}] | Testing {isTesting}\n");

                // Console output is only forwarded to a child while testing. Otherwise null is
                // added, which leaves that child's handler list as it was.
                _uiPrompts.onConsole += ((isTesting) ? onConsole : null);
                _uiPrompts.onException += onException;

                // Handle OCS link.
                _uiOCS.onConsole += ((isTesting) ? onConsole : null);
                _uiOCS.onException += onException;
                // Link runs before this class subscribes to the switch's events, so anything the
                // switch raises during its own Link is not seen here.
                _uiOCS.Link(isTesting);
                _uiOCS.onButtonPressed += _uiOCS_onButtonPressed;
                _uiOCS.onStopButtonPressed += _uiOCS_onStopButtonPressed;
                _uiOCS.onStateChanged += _uiOCS_onStateChanged;
                _uiOCS.onTransitionStarted += _uiOCS_onTransitionStarted;
                _uiOCS.onTransitionStopped += _uiOCS_onTransitionStopped;
                _uiOCS.onTransitionStoppedOpening += _uiOCS_onTransitionStoppedOpening;
                _uiOCS.onTransitionStoppedClosing += _uiOCS_onTransitionStoppedClosing;
                // This seeds the switch from the device's current on state, so the first UI render
                // matches the device rather than a default.
                _uiOCS.setValue(_device.isOn);

                _uiAutoClose.onConsole += ((isTesting) ? onConsole : null);
                _uiAutoClose.onException += onException;
                _uiAutoClose.Link(isTesting);
                _uiAutoClose.onButtonPressed += _uiAutoClose_onButtonPressed;
                // Value changes in the auto-close block are passed straight to the public
                // onButtonPressed. The delegate is read now, so handlers added to onButtonPressed
                // after Link are not forwarded.
                _uiAutoClose.onValueChanged += onButtonPressed;
                _uiAutoClose.onTimerStarted += _uiAutoClose_onTimerStarted;
                _uiAutoClose.onTimerExpiration += _uiAutoClose_onTimerExpiration;
                _uiAutoClose.onCountDown += _uiAutoClose_onCountDown;

                // Handle the feedback link.
                _uiFeedback.onConsole += ((isTesting) ? onConsole : null);
                _uiFeedback.onException += onException;
                // The feedback handler is subscribed before Link, so feedback raised while linking
                // still reaches the switch.
                _uiFeedback.onFeedbackReceived += _uiFeedback_onFeedbackReceived;
                _uiFeedback?.Link(isTesting);

                if (_uiButtonOpenTilt != null)
                {
                    _uiButtonOpenTilt.onConsole += ((isTesting) ? onConsole : null);
                    _uiButtonOpenTilt.onException += onException;
                    _uiButtonOpenTilt.Link(isTesting);
                    _uiButtonOpenTilt.onButtonPressed += _uiButtonOpenTilt_onButtonPressed;
                }
                if (_uiButtonCloseTilt != null)
                {
                    _uiButtonCloseTilt.onConsole += ((isTesting) ? onConsole : null);
                    _uiButtonCloseTilt.onException += onException;
                    _uiButtonCloseTilt.Link(isTesting);
                    _uiButtonCloseTilt.onButtonPressed += _uiButtonCloseTilt_onButtonPressed;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke(@"[Link]", ex);
            }
        }

        /// <summary>
        /// The method to establish initial properties values for the client editor testing
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(@"[" + _label + "] establishProperties.\n");
            _uiPrompts?.establishProperties();
            _uiTransition?.establishProperties();
            _uiOCS.establishProperties();
            // The auto-close block is seeded with 600; the unit is whatever that block expects.
            _uiAutoClose.establishProperties(600L);
            _uiFeedback?.establishProperties();
            _uiButtonOpenTilt?.establishProperties();
            _uiButtonCloseTilt?.establishProperties();
        }

        /// <summary>
        /// The method to establish initial state of device attributes for the client editor testing
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke(@"[" + _label + "] establishAttributes.\n");
            _uiPrompts?.establishAttributes();
            _uiTransition?.establishAttributes();
            _uiOCS.establishAttributes();
            _uiAutoClose.establishAttributes();
            // The feedback attribute is registered under the key "FB".
            _uiFeedback?.establishAttributes("FB");
            _uiButtonOpenTilt?.establishAttributes();
            _uiButtonCloseTilt?.establishAttributes();
        }

        /// <summary>
        /// Used to display the attribute values for this device.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{_label}] | {Value}\n");

            _uiPrompts?.retrieveAttributes();
            _uiTransition?.retrieveAttributes();
            _uiOCS.retrieveAttributes();
            _uiAutoClose.retrieveAttributes();
            _uiFeedback?.retrieveAttributes();
            _uiButtonOpenTilt?.retrieveAttributes();
            _uiButtonCloseTilt?.retrieveAttributes();
        }

        /// <summary>
        /// The method to establish initial properties values for the client editor UI
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        public override void establishActions()
        {
            onConsole?.Invoke(@"[" + _label + "] establishActions.\n");
            _uiOCS?.establishActions();
            _uiAutoClose?.establishActions();
            _uiFeedback?.establishActions();
            _uiButtonOpenTilt?.establishActions(true, true, false);
            _uiButtonCloseTilt?.establishActions(true, true, false);
        }

        /// <summary>
        /// The method to set the value of the device.
        /// </summary>
        /// <param name="state">The value for the device in boolean.</param>
        public void setValue(bool state)
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{Device}] | {state}\n");

            _uiOCS?.setValue(state);
            // Only a false value cancels a pending auto-close countdown; a true value leaves any
            // running countdown alone.
            if (!state)
            {
                _uiAutoClose?.cancelTimer();
            }
        }

        /// <summary>
        /// Used for tracking whether the motor has stopped.
        /// </summary>
        private bool motorStopped => _motorStopped;

        /// <summary>
        /// The method to establish events for the client test UI
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        public override void establishEvents()
        {
            try
            {
                onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{label}] | {_oldState} => {_isNowState}");

                _uiOCS?.establishEvents();
                _uiButtonOpenTilt?.establishEvents(true, true, true);
                _uiButtonCloseTilt?.establishEvents(true, true, true);
            }
            catch (Exception ex)
            {
                onException?.Invoke(@"[establishEvents]", ex);
            }
        }

        /// <summary>
        /// Creates the UI used to display and control the device
        /// </summary>
        /// <param name="indent">Used to indent each line as number of spaces.</param>
        /// <returns>String used to create the UIX page on the client</returns>
        public string createUi(int indent)
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{Device}] [{indent}] [{_device.hasAuto}]\n");

            var text = new StringBuilder();
            text.Append(_uiOCS.createUI(indent));
            text.Append(_uiAutoClose.createUI(indent, false));
            // The button group wrapper is only written when at least one tilt button exists, so
            // devices without tilt get no empty group. A missing tilt appends null, which adds
            // nothing.
            if ((_uiButtonOpenTilt != null) || (_uiButtonCloseTilt != null))
            {
                text.Append(CPLLCSDKUIX.uiButtonGroupBegin(indent));
                text.Append(_uiButtonOpenTilt?.createUI(indent + 3, true, true));
                text.Append(_uiButtonCloseTilt?.createUI(indent + 3, true, true));
                text.Append(CPLLCSDKUIX.uiButtonGroupEnd(indent));
            }
            return text.ToString();
        }

        /// <summary>
        /// The method that can be called to initialize the UI for the client
        /// UI is not available until online.
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        public override void initializeUI()
        {
            onConsole?.Invoke(@"[" + _label + "] initializeUI.\n");
            _uiOCS?.initializeUI();
            _uiAutoClose?.initializeUI();
            _uiFeedback?.initializeUI();
            _uiButtonOpenTilt?.initializeUI();
            _uiButtonCloseTilt?.initializeUI();
            UIInitialized = true;
        }

        /// <summary>
        /// The method to update the UI for feedback innitated updates like devices with feedback.
        /// </summary>
        /// <param name="visible">set the visibility of the device</param>
        /// <param name="enabled">set the enabled state of a device</param>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{_label}] [{Value}] [{_isMoving}] [{_uiOCS.isMoving}] [{_uiOCS.Value}]\n");

            // This initialises lazily, so updateUI is safe to call before initializeUI;
            // initializeUI then sets UIInitialized, so it runs only once.
            if (!UIInitialized)
            {
                initializeUI();
            }
            _uiOCS?.updateUI(true, true);
            // Auto-close is shown only when the device has auto, and it is enabled from the
            // switch's current state.
            _uiAutoClose?.updateUI(_device.hasAuto, _uiOCS.State());
            _uiButtonOpenTilt?.updateUI(true, true);
            _uiButtonCloseTilt?.updateUI(true, true);
        }

        /// <summary>
        /// The method is used to reset the UI to match reboot condition
        /// </summary>
        public void resetUi()
        {
            onStateChanged?.Invoke(getIcon(), getFB());
        }

        // UIX Button Events
        /// <summary>
        /// Button On event which will transition to open sequence
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        private void _uiOCS_onButtonPressed()
        {
            onConsole?.Invoke($"[{label}] | Open clicked\n");

            onButtonPressed?.Invoke();
            // A value of 1 marks a plain open. Only 2 starts the auto-close timer once opening
            // stops, so a manual open never arms the countdown.
            _closingTransition = 1;
            _uiAutoClose?.cancelTimer();
        }

        /// <summary>
        /// Stop button event which cancels the auto close timer.
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        private void _uiOCS_onStopButtonPressed()
        {
            onConsole?.Invoke($"[{label}] | Stop clicked\n");
            // 0 clears the pending mode, so a stopped transition will not start the auto-close
            // timer.
            _closingTransition = 0;
            _uiAutoClose?.cancelTimer();
        }

        /// <summary>
        /// The event message from OCS updates the auto close and raises the new feedback icon and feedback text.
        /// </summary>
        private void _uiOCS_onStateChanged()
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{label}] | {_uiOCS.isMoving} => {_uiOCS.Value}\n");

            _uiAutoClose?.updateUI(_device.hasAuto, _uiOCS.State());
            onStateChanged?.Invoke(_uiOCS.getIcon(), _uiOCS.getFB());
        }

        /// <summary>
        /// Updates the auto close while the device is moving.
        /// </summary>
        private void _uiOCS_onTransitionStarted()
        {
            onConsole?.Invoke(@"[" + _label + "] _uiOCS_onTransitionStarted.\n");

            // Auto-close is disabled while the cover is moving; the next state change re-enables
            // it from the switch state.
            _uiAutoClose.updateUI(_device.hasAuto, false);
        }

        /// <summary>
        /// Logs that a transition has stopped.
        /// </summary>
        private void _uiOCS_onTransitionStopped()
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{_label}] [{closingTransition}] => {_uiOCS.Value}\n");
        }

        /// <summary>
        /// Triggers off of the _uiOCS_onTransitionStoppedOpening event
        /// </summary>
        /// <remarks>
        /// This is used if the auto close button is clicked then it should auto close
        /// device.
        /// </remarks>
        private void _uiOCS_onTransitionStoppedOpening()
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{label}] [{closingTransition}]\n");
            // The countdown only starts after an open that the auto-close button began, which is
            // mode 2, set in _uiAutoClose_onButtonPressed.
            if (closingTransition == 2)
            {
                _uiAutoClose?.startTimer();
            }
        }

        /// <summary>
        /// Triggers off of the _uiOCS_onTransitionStoppedClosing event
        /// </summary>
        private void _uiOCS_onTransitionStoppedClosing()
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{label}] [{closingTransition}]\n");
        }

        /// <summary>
        /// Event to respond to when auto Button On event is pressed
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        private void _uiAutoClose_onButtonPressed()
        {
            onConsole?.Invoke("[" + Device + "] Open clicked.\n");
            onButtonPressed?.Invoke();
            // Mode 2 is checked when opening stops, to start the countdown.
            _closingTransition = 2;
            // The false arguments drive the switch toward open as a command rather than as
            // feedback; the feedback path passes true instead.
            _uiOCS.setState(false, false);
        }

        /// <summary>
        /// Event to respond to when auto close timer is started
        /// </summary>
        /// <seealso cref="CPLLCSDKExtensionUIBase"/>
        private void _uiAutoClose_onTimerStarted()
        {
            onConsole?.Invoke("[" + Device + "] Timer.Started.\n");
        }

        /// <summary>
        /// Event closes the device when the countdown timer expires
        /// </summary>
        private void _uiAutoClose_onTimerExpiration()
        {
            onConsole?.Invoke("[" + Device + "] Timer.Expiration.\n");
            // When the countdown expires, the cover is commanded closed, with true as the state
            // and false meaning not feedback.
            _uiOCS?.setState(true, false);
        }

        /// <summary>
        /// Updates auto close button to display countdown
        /// </summary>
        private void _uiAutoClose_onCountDown(string time)
        {
            // The property writes are batched so the client gets one update per tick instead of
            // one per property.
            using (((BaseDriverEntity)_owner.Base).PropertyChangeTracker.StartBatchedUpdate(false))
            {
                if (isShade)
                {
                    // Shades show the countdown on the button's second line, for example
                    // "OPEN\n0:30 to close". Other covers write it to the status and second label
                    // properties instead.
                    Button?.initializeUI(Button.Value.uiText + "\n" + time + " to close");
                }
                else
                {
                    ((SOLNOTECProperty<string>)_owner.Properties[PID_STATUS]).Value = time;
                    ((SOLNOTECProperty<string>)_owner.Properties[PID_LABEL2]).Value = time;
                }
            }
        }

        /// <summary>
        /// Event to respond to when feedback event is triggered on main object.
        /// </summary>
        /// <param name="state"> Bool value of feedback from main object.</param>
        private void _uiFeedback_onFeedbackReceived(bool state)
        {
            onConsole?.Invoke($"[{nameof(CPLLCSDKExtensionUITriState)}] [{Device}] | {state}\n");
            // Device feedback is applied as feedback, flagged true, so the switch updates its
            // state without issuing a command.
            _uiOCS.setState(state, true);
        }

        private void _uiButtonOpenTilt_onButtonPressed()
        {
            onConsole?.Invoke("[" + Device + "] open tilt.\n");
            ((SOLNOTECTriStateDevice)_device).setTiltOpen();
        }

        private void _uiButtonCloseTilt_onButtonPressed()
        {
            onConsole?.Invoke("[" + Device + "] close tilt.\n");
            ((SOLNOTECTriStateDevice)_device).setTiltClose();
        }
    }

}
