/*
 * Drives a fan device through the owner's driver framework. The constructor subscribes to toggles
 * dequeued from the owner's Rx queue and builds four extensions: an on/off relay, a breeze switch
 * and two speed sliders. The owner's establish methods then register properties, actions and
 * events, mostly by delegating to the owner's Base and to the relay, breeze switch and fan-speed
 * slider. Link wires extension logging and draws the UI once. After that, handle_setFanOnOff
 * processes every toggle. A command toggle drives the device and raises events. A feedback toggle
 * only records the state. Each path ends in a Base update. UI writes are grouped in batched
 * property updates so that each refresh goes out as one change.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Extension;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A base Driver SDK class for controlling an Fan device
    /// </summary>
    public class CPLLCSDKDeviceFan : ICPLLCDevice, ICPLLCDeviceExtension
    {
        #region Events
        /// <summary>
        /// Fires a console debug event for this class
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Fires an exception event for this class
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Fires an attributes event for this class
        /// </summary>
        public Action addAttributes;
        #endregion

        #region Variables
        /// <summary>
        /// SOLNOTEC SDK base extension for Breeze
        /// </summary>
        private CPLLCSDKExtensionSwitch _ext_breeze;
        /// <summary>
        /// SOLNOTEC SDK base extension for setting Speed
        /// </summary>
        private CPLLCSDKExtensionUISlider<long> _ext_setFanSpeed;
        /// <summary>
        /// SOLNOTEC SDK base extension for setting breeze speed
        /// </summary>
        private CPLLCSDKExtensionUISlider<long> _ext_setFanBreezeSpeed;
        /// <summary>
        /// SOLNOTEC SDK base extension for On or Off (relay or open/close )
        /// </summary>
        private CPLLCSDKExtensionUIRelay _ext_onOff;
        /// <summary>
        /// Property
        /// </summary>
        private SOLNOTECFanDevice _device;
        /// <summary>
        /// Property
        /// </summary>
        private ICPLLCOwner _owner;
        /// <summary>
        /// Never read in this class; only its wrapper property touches it.
        /// </summary>
        private long setFanSpeedSafeValue;
        /// <summary>
        /// Written with every accepted toggle's units through its wrapper property below.
        /// </summary>
        private long setFanBreezeSpeedSafeValue;
        private Support.SOLNOTECTimer fanBreezeUpdateTimer;//Must not be static.
        #endregion

        #region Constructor
        /// <summary>
        /// Fan device constructor.
        /// </summary>
        /// <param name="device">SOLNOTEC base fan device</param>
        /// <param name="owner">SOLNOTEC base class owner</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1306:SetLocaleForDataTypes")]
        public CPLLCSDKDeviceFan(ICPLLCOwner owner, SOLNOTECFanDevice device)
        {
            // A failure stops the remaining extensions from being created and leaves them null.
            // onException cannot yet have been assigned at this point, so its null-conditional
            // call does nothing.
            try
            {
                _device = device;
                _owner = owner;
                // Every toggle dequeued from the owner's Rx queue reaches handle_setFanOnOff from
                // now on. Dispose is empty and never removes this handler.
                _owner.Rx.onDequeued += new Action<toggle>(handle_setFanOnOff);
                // The relay receives the close and open buttons built from the device, the number
                // 10 and two false flags.
                _ext_onOff = new CPLLCSDKExtensionUIRelay(
                    _owner,
                    _device,
                    CPLLCSDKUIX.closeButton(_device),
                    CPLLCSDKUIX.openButton(_device),
                    10,
                    false,
                    false
                );
                // The breeze switch is the primary switch. It receives the device's hasBreeze and
                // breeze values, and calls fanBreezeOnOffSwitch when it is switched.
                _ext_breeze = new CPLLCSDKExtensionSwitch(
                    _owner,
                    isOnSwitch.Primary,
                    _device.hasBreeze,
                    _device.breeze,
                    new handleSwitch(fanBreezeOnOffSwitch)
                );
                // Both sliders use an empty string for their third argument. They differ only in
                // their signal and in the numbers 20 and 30.
                _ext_setFanSpeed = new CPLLCSDKExtensionUISlider<Int64>(
                    _owner,
                    UISliderSignals.setSpeedSend,
                    String.Empty, 20
                );
                _ext_setFanBreezeSpeed = new CPLLCSDKExtensionUISlider<Int64>(
                    _owner,
                    UISliderSignals.fanBreezeSpeedSend,
                    String.Empty,
                    30
                );
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleConstructorFanDeviceException, e);
            }
        }
        #endregion

        #region ICPLLCDevice Interface Members
        public void Link()
        {
            try
            {
                onConsole?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleLink);
                // Console output from the extensions is forwarded only when the owner is in
                // testing mode. Exceptions are forwarded regardless.
                if (_owner.isTesting)
                {
                    _ext_onOff.onConsole += this.onConsole;
                }
                _ext_onOff.onException += this.onException;
                // The breeze and slider extensions get their delegates only when the device
                // reports that feature.
                if (_device.hasBreeze)
                {
                    if (_owner.isTesting)
                    {
                        _ext_breeze.onConsole += this.onConsole;
                    }
                    _ext_breeze.onException += this.onException;
                }
                if(_device.hasSetSpeed)
                {
                    if (_owner.isTesting)
                    {
                        _ext_setFanSpeed.onConsole += this.onConsole;
                    }
                    _ext_setFanSpeed.onException += this.onException;
                }
                if (_device.hasBreezeSpeed)
                {
                    if (_owner.isTesting)
                    {
                        _ext_setFanBreezeSpeed.onConsole += this.onConsole;
                    }
                    _ext_setFanBreezeSpeed.onException += this.onException;
                }
                // updateUIInitialize writes the icons and labels and sets isInitialized. updateUI
                // may still return early if Base reports an error, or if the owner is initializing
                // or unlicensed.
                updateUIInitialize();
                updateUI();
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleLink, e);
            }
        }
        public void RetrieveAttributes()
        {
            onConsole?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.RetrieveAttributes);
        }
        public void licenseStateChanged(bool state)
        {
        }
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format(Prompts.handleAttributes, Prompts.handleConstructor, _device.Name, _owner.isTesting, _device.Model, _device.ID, _owner));
                // Attribute setup is bracketed by beginExtension and endExtension(func). Anything
                // attached to addAttributes adds its own steps in between, after the standard
                // prompts.
                this._owner.beginExtension(false);
                this._owner.nd.addStep(Prompts.handleAttribute_createValueSetByCommand);
                this._owner.standardPromptsExtension();
                addAttributes?.Invoke();
                this._owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleEstablishAttributes, e);
            }
        }
        public void Dispose() { }
        public void establishProperties()
        {
            try
            {
                // Base properties come first, then the relay, breeze-switch and fan-speed slider
                // properties. The speed slider takes its range from the device's min, max and
                // step.
                _owner.Base.establishPropertiesUI();
                _owner.Base.establishPropertiesMain();
                _owner.Base.establishPropertiesAutoClose();
                _ext_onOff.establishProperties(); //onOff
                _ext_breeze.establishSwitchProperties(); //breeze
                _ext_setFanSpeed.establishProperties(_device.min, _device.max, _device.step);
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.establishProperties, e);
            }
        }
        /// <summary>
        /// These wrappers only read and write the fields declared above, with no checks.
        /// </summary>
        private Int64 _fanSpeedSafeValue { get { return setFanSpeedSafeValue; } set { setFanSpeedSafeValue = value; } }
        private Int64 _fanBreezeSpeedSafeValue { get { return setFanBreezeSpeedSafeValue; } set { setFanBreezeSpeedSafeValue = value; } }
        private SOLNOTEC.Support.SOLNOTECTimer _fanBreezeUpdateTimer { get { return fanBreezeUpdateTimer; } set { fanBreezeUpdateTimer = value; } }
        public void establishActions()
        {
            try
            {
                // Actions are opened with an empty string. Relay actions come before feedback
                // actions, then the breeze and speed-slider actions, with auto-close actions last.
                _owner.beginActions(String.Empty);
                _ext_onOff.establishActions();
                _owner.establishActionsFeedback();
                _ext_breeze.establishSwitchActions(); // setBreeze
                _ext_setFanSpeed.establishActions(true);
                _owner.establishActionsAutoClose(true);
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleActions, e);
            }
        }
        /// <summary>
        /// Called by the breeze switch. It sets the device's breeze, runs Base.onUpdate, fires the
        /// matching on or off switch event, and hands the same state back to the switch.
        /// </summary>
        private bool fanBreezeOnOffSwitch(bool state)
        {
            onConsole?.Invoke(string.Format(Prompts.fanBreezeOnOffDebug, state));
            _device.setFanBreeze(state);
            _owner.Base.onUpdate();
            if (state) { _ext_breeze.switchEventOn(); } else { _ext_breeze.switchEventOff(); }
            return state;
        }
        /// <summary>
        /// Sends the value to the device, refreshes the speed slider with hasSetSpeed as its first
        /// argument, and returns the value unchanged.
        /// </summary>
        private Int64 setSpeedSendSlider(Int64 value)
        {
            onConsole?.Invoke(string.Format(Prompts.setSpeedSendSlider, value));
            _device.setFanSpeed(value);
            _ext_setFanSpeed.updateUI(_device.hasSetSpeed, true);
            return value;
        }
        private Int64 fanBreezeSpeedSendSlider(Int64 value)
        {
            onConsole?.Invoke(string.Format(Prompts.setFanBreezeSpeedSendSlider, value));
            _device.setFanBreezeSpeed(value);
            _ext_setFanSpeed.updateUI(_device.hasSetSpeed, true);
            return value;
        }
        /// <summary>
        /// Worked example of a command toggle: with state true, feedback false, an enabled and
        /// licensed owner, and isDevice true, the fan is switched on, the Base timer starts, the
        /// true event fires, auto close is checked, and isOn becomes true unless useOnlyFeedback is
        /// set.
        /// </summary>
        private void handle_setFanOnOff(toggle values)
        {
            bool _state = values.state;
            Int64 _feedback = values.units;
            bool _device_sending_back_feedback = values.feedback;
            try
            {
                onConsole?.Invoke(string.Format(Prompts.handleSetFanOnOff, Prompts.handleConstructor, _device.Name, _state, _feedback, _device_sending_back_feedback, _owner.isEnabled, _owner.isLicensed, _device.isOn, _device.isDevice));
                // Toggles that arrive while the owner is disabled or unlicensed are dropped before
                // any state, timer or event changes.
                if (!_owner.isEnabled || !_owner.isLicensed) { return; }
                _fanBreezeSpeedSafeValue = _feedback;
                if (!_device_sending_back_feedback)
                {
                    //Send to extended device
                    if (_device.isDevice)
                    {
                        onConsole?.Invoke(string.Format(Prompts.handleSetFanOnOffDebug, _device.Name, _device.isOn));
                        if (_state) { _device.setFanOn(); }
                        else { _device.setFanOff(); }
                    }
                    // The timer starts for every command toggle, whether or not isDevice sent
                    // anything to the device.
                    _owner.Base.timerStart();
                    // Only the true trigger's key is checked, yet the false trigger is indexed, so
                    // a missing false event throws and the exception is reported by the catch below.
                    if (_owner.Events.ContainsKey(SOLNOTECDefinitions.FEEDBACK_isOn_trigger_true) && _device.hasEvents)
                    {
                        if (!_state)
                        {
                            onConsole?.Invoke(string.Format(Prompts.handleSetFanOnOffDebug2, _device.Name, _device.isOn));
                            _owner.Events[SOLNOTECDefinitions.FEEDBACK_isOn_trigger_false].Trigger();
                        }
                        else
                        {
                            onConsole?.Invoke(string.Format(Prompts.handleSetFanOnOffDebug3, _device.Name, _device.isOn));
                            _owner.Events[SOLNOTECDefinitions.FEEDBACK_isOn_trigger_true].Trigger();
                            _owner.checkForAutoClose();
                        }
                    }
                    // With useOnlyFeedback set, isOn is left unchanged here and waits for a later
                    // feedback toggle from the device.
                    if (!_device.useOnlyFeedback) { _device.isOn = _state; _owner.nd.updateSaveState(_device.isOn); _owner.Base.onUpdate(); }
                }
                else
                {
                    // A feedback toggle only records the state, saves it and refreshes. It sends
                    // no command, starts no timer and triggers no events.
                    _device.isOn = _state;
                    _owner.nd.updateSaveState(_device.isOn);
                    _owner.Base.onUpdate();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleSetFanOnOffCatch, e);
            }
        }
        public void establishEvents()
        {
            try
            {
                // Events are opened with an empty string, then the relay, breeze-switch and
                // fan-speed slider events are added in that order.
                _owner.beginEvents(String.Empty);
                _ext_onOff.establishEvents();
                _ext_breeze.establishSwitchEvents();
                _ext_setFanSpeed.establishEvents();
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleEvents, e);
            }
        }
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleInitialization);
                // The owner's state is updated before polling starts. A failure in either call is
                // reported through onException.
                _owner.updateState();
                _owner.startPolling();
            }
            catch(Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleInitialization, e);
            }
        }
        public void updateUIInitialize()
        {
            onConsole?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.updateUI_iconInitializeClose + _device.iconClose + Prompts.updateUI_iconInitializeOpen + _device.uiClose);
            onConsole?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.updateUI_iconInitializeClose + _device.iconOpen + Prompts.updateUI_iconInitializeOpen + _device.uiOpen);
            // The batched update groups these property writes so they are sent together.
            using (((BaseDriverEntity)_owner.Base).PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.UICLOSE]).Value = _device.iconClose;
                ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.UIOPEN]).Value = _device.iconOpen;
                ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.UITEXT]).Value = _device.uiTitle;
                _ext_onOff.initializeUI();
                _ext_breeze.initializeUI();
                _ext_setFanSpeed.initializeUI(UISliderSignals.setSpeedSend);
                if (_device.hasAuto)
                {
                    ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.UILABEL_AUTO]).Value = _device.isMinutes ? SOLNOTECDefinitions.AUTO_LABEL_M : SOLNOTECDefinitions.AUTO_LABEL_S; ;
                    ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.UIAUTO]).Value = _device.isMinutes ? _device.uiAutoMinutes : _device.uiAutoSeconds;
                }
            }
            // Setting this lets updateUI skip re-initialization on later calls.
            _owner.isInitialized = true;
        }
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(string.Format(Prompts.handleUpdateDebug, Prompts.handleConstructor, _device.Name, _owner.Base._hasError, _owner.initializing, _owner.isLicensed, _owner.isEnabled, _device.isOn));
                // While Base reports an error, the owner is initializing or it is unlicensed,
                // nothing is written. Being disabled does not stop the update; it only changes the
                // text and icon below.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) { return; }
                if (!_owner.isInitialized) { updateUIInitialize(); }
                onConsole?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.updateUI_iconCloseFB + _device.uiCloseFeedback + Prompts.updateUI_iconInitializeOpen + _device.uiOpenFeedback);
                string _cState = String.Empty; //Get the correct state for the icon
                string _uiState = String.Empty; //Get the correct state for the ui
                // Off maps to the open icon and open feedback text, on to the close ones. For
                // example, isOn true gives iconClose and uiCloseFeedback.
                _cState = !_device.isOn ? _device.iconOpen : _device.iconClose;
                _uiState = !_device.isOn ? _device.uiOpenFeedback : _device.uiCloseFeedback;
                // When the owner is disabled, the disabled prompt replaces the state text, and the
                // CSS class gets the disabled-icon prompt. Otherwise the CSS class is empty.
                string _uiText = !_owner.isEnabled ? Prompts.disabled : _uiState;
                string _ui_icon = !_owner.isEnabled ? Prompts.feedback_isEnabled_icon_false : String.Empty;
                using (((BaseDriverEntity)_owner.Base).PropertyChangeTracker.StartBatchedUpdate(false)) //Make sure we only send one update.
                {
                    _owner.Base.setSections(); //Show and hide sections
                    ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.ICONCURRENT]).Value = _cState; //Update State Based Icon
                    ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.CSSCLASS]).Value = _ui_icon; //Toggle Main Icon On or Off
                    ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.UICURRENT]).Value = _uiText; //Set UI Text to current UI.
                    ((SOLNOTECProperty<string>)_owner.Properties[SOLNOTECDefinitions.ARIA_LABEL]).Value = _uiText; //Set the accessibility text to current UI.
                    _ext_onOff.updateUI(true, true);
                    _ext_breeze.updateUI();
                    _ext_setFanSpeed.updateUI(_device.hasSetSpeed && _owner.Base.showControls, true);
                    // The auto-close amount is written only when promptAuto is set. The device
                    // flag below is written on every update.
                    if (_device.promptAuto)
                    {
                        ((SOLNOTECProperty<long>)_owner.Properties[SOLNOTECDefinitions.AUTO_CLOSE_AMOUNT]).Value = _device.autoClose;
                    }
                    ((SOLNOTECProperty<bool>)_owner.Properties[SOLNOTECDefinitions.AUTO_CLOSE_AMOUNT_DEVICE]).Value = _device.hasAuto && _owner.Base.showControls;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.handleConstructor + _device.Name + Prompts.handleUpdateCatch, e);
            }
        }
        #endregion

    }
}
