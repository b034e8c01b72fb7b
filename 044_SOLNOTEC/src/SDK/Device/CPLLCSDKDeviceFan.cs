using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Base;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceFan : ICPLLCDevice, ICPLLCDeviceExtension
    {
        // Events that will be fired when Console or Exceptions are logged in this SDK device
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        // Extensions
        private CPLLCSDKExtensionSwitch _switchWhoosh;                      // setFanWhoosh
        private CPLLCSDKExtensionSlider<long> _sliderSpeed;                 // setFanSpeed
        private CPLLCSDKExtensionRelay _onOff;                              // On/Off relay
        private SOLNOTECFanDevice _device;                                     // Property to get data from within Functions and Events
        private ICPLLCOwner _owner;                                         // Property to Get access to all the SDK data
        private long latestToggleUnits { get; set; }
        private long latestToggleArray { get; set; }
        private SOLNOTECTimer appTimer { get; set; }

        internal CPLLCSDKExtensionSwitch switchWhoosh { get { return _switchWhoosh; } set { _switchWhoosh = value; } }
        internal CPLLCSDKExtensionSlider<long> sliderSpeed { get { return _sliderSpeed; } set { _sliderSpeed = value; } }
        internal CPLLCSDKExtensionRelay onOff { get { return _onOff; } set { _onOff = value; } }
        internal SOLNOTECFanDevice fanDevice { get { return _device; } set { _device = value; } }
        internal ICPLLCOwner owner { get { return _owner; } set { _owner = value; } }

        // Delegate function to add device specific Attributes before the Timer attribute
        public Action addAttributes;

        /*---------------------------------
         *-
         *- SDK Device Extension Contructor
         *- 
         *- Parameters are the owner of this device
         *- and the config data in its Feature class
         *- 
         *- This constructor creates the required Extensions.
         *- 
         *- To add features
         *- Create the feature object from one of those in SOLNOTEC.SDK.Extension
         *- 
         *-     "SOLNOTEC.SDK.Extension.CPLLCSDKExtensionxxx"
         *- 
         *- Add them (as needed) in the constructor
         *- 
         *-     Remember that some need access to the specific device's Feature type to access config data
         *- 
         *---------------------------------*/
        public CPLLCSDKDeviceFan(ICPLLCOwner owner, SOLNOTECFanDevice device)
        {
            try
            {
                // Onetime variable setup
                _device = device;
                _owner = owner;

                // Receive toggles dequeued by the owner
				_owner.Rx.onDequeued += activateFanDevice;
				
                _onOff = new CPLLCSDKExtensionRelay(_owner, _device, true, true, _owner.Base.handleToggle);
                // The whoosh switch and speed slider are always constructed. hasWhoosh and
                // hasSetSpeed are passed in as flags rather than deciding whether the object
                // exists, which is why later calls can use them without null checks.
                _switchWhoosh = new CPLLCSDKExtensionSwitch(_owner, o.cd(-469190122), _device.hasWhoosh, _device.speedWoosh, toggleFanWhoosh);
                _sliderSpeed = new CPLLCSDKExtensionSlider<long>(_owner, o.cd(-469190117), _device.hasSetSpeed, changeFanSpeed, _device.min, _device.max, _device.step);
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469204721), e); }
        }

        // Links extension logging and initializes the UI
        public void Link()
        {
            try
            {
                // Module Banner data
                onConsole?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469190080));

                // 1.9 Pass testing status to extensions if testing
                if (_owner.isTesting)
                {
                    // Console output from extensions is only wired while testing, but exceptions
                    // are always forwarded.
                    onOff.onConsole += onConsole;
                }
                onOff.onException += onException;

                // Logging for the whoosh switch and speed slider is linked only when the feature
                // flag is set. Without the flag they raise nothing through this device.
                if (_device.hasWhoosh)
                {
                    if (_owner.isTesting)
                    {
                        _switchWhoosh.onConsole += onConsole;
                    }
                    _switchWhoosh.onException += onException;
                }

                if (_device.hasSetSpeed)
                {
                    if (_owner.isTesting)
                    {
                        _sliderSpeed.onConsole += onConsole;
                    }
                    _sliderSpeed.onException += onException;
                }

                // Set initial values for UI
                updateUIInitialize();

                updateUI();
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469190080), e); }
        }

        // 1.9 Not used
        public void licenseStateChanged(bool state){}

        // Called by SDK when it runs Attributes
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format(o.cd(-469204712), o.cd(-469190062), _device.Name, _owner.isTesting, _device.Model, _device.ID, _owner));

                // Begin and add attributes
                _owner.beginExtension();
                // This step is added before the standard prompts and the device-specific
                // attributes, so it comes first in the attribute order.
                _owner.nd.addStep(o.cd(-469188937));
                _owner.standardPromptsExtension();

                // This adds device specific attributes
                addAttributes?.Invoke();

                // Finish attributes
                _owner.endExtension(func);
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469188933), e); }
        }

        // Called by SDK during standard scan
        public void establishProperties()
        {
            try
            {
                // Order matters here: base auto-close properties first, then relay, switch and
                // slider. Each extension adds its own properties after the earlier ones.
                _owner.beginProperties(string.Empty);
                _owner.Base.establishPropertiesAutoClose();
                onOff.establishRelayProperties();
				switchWhoosh.establishSwitchProperties();
				sliderSpeed.establishSliderProperties();
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469188927), e); }
        }

        // Called by SDK during generic scan
        public void establishActions()
        {
            try
            {
                _owner.beginActions(string.Empty);
                onOff.establishRelayActions(true);
                // Feedback actions are placed between the relay actions and the switch and slider
                // actions, and auto-close actions are added last.
                _owner.establishActionsFeedback();
                switchWhoosh.establishSwitchActions();
				sliderSpeed.establishSliderActions();
                _owner.establishActionsAutoClose(true);
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469189718), e); }
        }

        // Extension helpers
        #region Actions helpers

        // !Switche events
        private bool toggleFanWhoosh(bool state)
        {
            onConsole?.Invoke(string.Format(o.cd(-469189757), state));
            _device.setFanWhoosh(state);
            // The owner is notified after the device changes, so the UI refresh sees the new
            // whoosh state before the switch event fires.
            _owner.Base.onUpdate();
            if (state)
            {
                switchWhoosh.switchEventOn();
            }
            else
            {
                switchWhoosh.switchEventOff();
            }
            // Returns the requested state unchanged, which the switch uses as its new value.
            return state;
        }

        // !Slider events
        private long changeFanSpeed(long units)
        {
            onConsole?.Invoke(string.Format(o.cd(-469189636), units));
            _device.setFanSpeed(units);
            // The slider visibility uses hasSetSpeed alone here, whereas updateUI also requires
            // showControls.
            sliderSpeed.updateUI(units, _device.hasSetSpeed);
            // Echoes the requested units back, so the slider shows the value it was asked to set.
            return units;
        }

        #endregion

        // Handles toggle events dequeued from the receiver
        private void activateFanDevice(toggle t)
        {
            bool state = t.state;
            long units = t.units;
            bool feedback = t.feedback;
            try
            {
                onConsole?.Invoke(string.Format(o.cd(-469189833), o.cd(-469190062), _device.Name, state, units, feedback, _owner.isEnabled, _owner.isLicensed, _device.isOn, _device.isDevice));

                // Disabled or unlicensed owners drop the toggle completely, so neither device
                // state, events nor the saved state change until both flags are true again.
                if (!_owner.isEnabled || !_owner.isLicensed) return;

                // Recorded before the feedback branch, so the array value tracks every accepted
                // toggle whether it came from the user or from feedback.
                latestToggleArray = units;

                // Process this toggle as a user interaction
                if (!feedback)
                {

                    // Do we have code enabled for a real device
                    if (_device.isDevice)
                    {
                        onConsole?.Invoke(string.Format(o.cd(-469189771), _device.Name, _device.isOn));

                        // Set state from new state value
                        if (state)
                        {
                            _device.setFanOn();
                        }
                        else
                        {
                            _device.setFanOff();
                        }
                    }

                    // The timer restarts on every accepted user toggle, on or off, even when no
                    // real device is attached.
                    _owner.Base.timerStart();

                    // Fire "ON / OFF" event
                    if (_owner.Events.ContainsKey(o.cd(-469189808)) && _device.hasEvents)
                    {
                        // fire fire "OFF" if state is false, "ON" if state
                        if (!state)
                        {
                            onConsole?.Invoke(string.Format(o.cd(-469190491), _device.Name, _device.isOn));
                            _owner.Events[o.cd(-469190509)].Trigger();
                        }
                        else
                        {
                            onConsole?.Invoke(string.Format(o.cd(-469190428), _device.Name, _device.isOn));
                            _owner.Events[o.cd(-469189808)].Trigger();
                            // The auto-close check runs only on the ON path, and only when the
                            // events branch is entered.
                            _owner.checkForAutoClose();
                        }
                    }

                    // Update New State if not relying only on a feedback signal
                    if (!_device.useOnlyFeedback)
                    {
                        _device.isOn = state;
                        _owner.nd.updateSaveState(_device.isOn);
                        _owner.Base.onUpdate();
                    }
                }
                else
                {
                    // This is a feedback only processing from real data
                    _device.isOn = state;
                    _owner.nd.updateSaveState(_device.isOn);
                    _owner.Base.onUpdate();
                }
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469188698), e); }
        }

        // Called by SDK during generic scan
        public void establishEvents()
        {
            try
            {
                _owner.beginEvents(string.Empty);
                onOff.establishRelayEvents();
                switchWhoosh.establishSwitchEvents();
				sliderSpeed.establishSliderEvents();
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469190445), e); }
        }

        // Called from SDK when device is enabled
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469188611));
                // State is refreshed before the relay event fires and before polling starts, so
                // the first event reflects current state.
                _owner.updateState();
                onOff.toggleEvent();
                _owner.startPolling();
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469188611), e); }
        }

        // Called from SDK when this device needs internal variables initiated
        public void updateUIInitialize()
        {
            onConsole?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469190613) + _device.iconClose + o.cd(-469198807) + _device.uiClose);
            onConsole?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469190613) + _device.iconOpen + o.cd(-469198807) + _device.uiOpen);
            // All initial property writes share one batch, so they are published together when the
            // using block ends.
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                _owner.Properties[o.cd(-469190641)].Value = _device.iconClose;
                _owner.Properties[o.cd(-469190639)].Value = _device.iconOpen;
                _owner.Properties[o.cd(-469190558)].Value = _device.uiTitle;
				onOff.initializeUI();
				switchWhoosh.initializeUI();
				sliderSpeed.initializeUI(o.cd(-469190117));
                // The auto label and value are only set for devices with auto-close. Otherwise the
                // properties keep their prior values.
                if (_device.hasAuto)
                {
                    _owner.Properties[o.cd(-469190542)].Value = _device.isMinutes ? o.cd(-469190583) : o.cd(-469190586);
                    _owner.Properties[o.cd(-469190568)].Value = _device.isMinutes ? _device.uiAutoMinutes : _device.uiAutoSeconds;
                }
            }
            // Set after the batch closes, so updateUI will not call this method again.
            _owner.isInitialized = true;
        }

        // Called by SDK to update UI. Usually user interaction
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(string.Format(o.cd(-469188811), o.cd(-469190062), _device.Name, _owner.Base._hasError, _owner.initializing, _owner.isLicensed, _owner.isEnabled, _device.isOn));
                // Nothing is refreshed while in error, while initializing, or while unlicensed. A
                // disabled owner still refreshes so that it can show the offline text.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) return;

                if (!_owner.isInitialized)
                {
                    updateUIInitialize();
                }
                onConsole?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469190230) + _device.uiCloseFeedback + o.cd(-469198807) + _device.uiOpenFeedback);

                string localIcon = string.Empty;
                string localFeedback = string.Empty;
                // The icon and feedback are chosen opposite to the state: an off fan shows the
                // open icon and open feedback, and an on fan shows the close ones.
                localIcon = !_device.isOn ? _device.iconOpen : _device.iconClose;
                localFeedback = !_device.isOn ? _device.uiOpenFeedback : _device.uiCloseFeedback;
                // A disabled owner replaces the feedback text with a fixed string, and the same
                // value goes to both the online properties below.
                string localOnline = !_owner.isEnabled ? o.cd(-469188746) : localFeedback;
                string localDisabled = !_owner.isEnabled ? o.cd(-469188794) : string.Empty;
                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
					_owner.Base.setSections();
					_owner.Properties[o.cd(-469188771)].Value = localIcon;
                    _owner.Properties[o.cd(-469189460)].Value = localDisabled;
                    _owner.Properties[o.cd(-469189442)].Value = localOnline;
                    _owner.Properties[o.cd(-469189489)].Value = localOnline;
                    onOff.updateUI();
                    switchWhoosh.updateUI();
                    // The slider is shown at the device's current step, and only when speed
                    // setting is supported and the controls are visible.
                    sliderSpeed.updateUI(_device.speedCurrentStep, _device.hasSetSpeed && _owner.Base.showControls);
                    if (_device.promptAuto)
                    {
                        _owner.Properties[o.cd(-469190216)].Value = _device.autoClose;
                    }
                    // Auto controls are visible only when auto exists and the controls are shown.
                    // This is set even when promptAuto is false.
                    _owner.Properties[o.cd(-469190264)].Value = _device.hasAuto && _owner.Base.showControls;
                }
            }
            catch (Exception e) { onException?.Invoke(o.cd(-469190037) + _device.Name + o.cd(-469189487), e); }
        }
    }
}
