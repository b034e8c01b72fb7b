/*
 * Adapts a fan device to the owner's driver model: the constructor builds the PIN, on/off relay,
 * breeze switch and two speed slider blocks, and Link then wires their logging, lock and button
 * events. The establish methods register each block's attributes, properties, actions and events
 * with the owner, each opening with the owner's matching begin call. An on/off press goes to the
 * owner's handleToggle and returns as a queued toggle in processToggle, which drives the fan,
 * fires events and records the state. updateUIInitialize and updateUI copy the shared _device
 * state into the owner's properties in batched updates.
 */
using System;

namespace SOLNOTEC.SDK.Device
{
    public partial class CPLLCSDKDeviceFan : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Prefix for every console and exception message, which follows it with the device name in
        /// brackets.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceFan";
        /// <summary>
        /// Always invoked null-safely here; Link hands it on to the sub-blocks only while the owner
        /// is in testing mode.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Invoked by establishAttributes after the control attributes and before endExtension, so
        /// anything it adds joins the same extension.
        /// </summary>
        public Action addAttributes;
        //Extensions
        internal SOLNOTEC.SDK.Extension.CPLLCSDKExtensionSwitch _breeze { get; set; }
        internal SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> _fanSpeed { get; set; }
        internal SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> _breezeSpeed { get; set; }
        internal SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIRelay _onOff { get; set; }
        internal SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode _pinCode { get; set; }
        internal SOLNOTEC.BaseClass.SOLNOTECFanDevice _device { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        /// <summary>
        /// Subscribes processToggle to the owner's receive queue first, then builds every block; an
        /// exception part way skips the rest and leaves later blocks null.
        /// </summary>
        public CPLLCSDKDeviceFan(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECFanDevice device)
        {
            try
            {
                this._device = device;
                this._owner = owner;
                this._owner.Rx.onDequeued += processToggle;
                this._pinCode = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode(_owner, "Pin", 20);
                this._onOff = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIRelay(_owner, _device.coverType, SOLNOTEC.SDK.Extension.CPLLCSDKUIX.closeButton(_device), SOLNOTEC.SDK.Extension.CPLLCSDKUIX.openButton(_device), 10, false, false);
                // The switch gets the device's breeze support and current breeze state, plus
                // processBreeze as the handler it calls with a new state.
                this._breeze = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionSwitch(_owner, "Whoosh", _device.hasBreeze, _device.breeze, processBreeze);
                this._fanSpeed = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long>(_owner, "Fan Speed", "", 20);
                this._breezeSpeed = new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long>(_owner, "Breeze Speed", "", 30);
                // A slider's new value reaches the fan through these.
                this._fanSpeed.onSliderChanged += (v) => processFanSpeed(v);
                // Each lambda discards the value the process method returns.
                this._breezeSpeed.onSliderChanged += (v) => processBreezeSpeed(v);
                // Runs only after every block above exists.
                createControls();
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "]  Constructor", e);
            }
        }
        /// <summary>
        /// Needs the constructor's blocks; it wires their events and ends by marking the tile
        /// enabled and painting it, first with updateUIInitialize and then with updateUI.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke(Device + "[" + this._device.Name + "]  Link");
                // Console output is forwarded only in testing mode, while exceptions are always
                // forwarded.
                if (this._owner.isTesting)
                {
                    this._onOff.onConsole += onConsole;
                }
                this._onOff.onException += onException;
                // The PIN block, as the other adapters have it: locked, it hides the controls group and shows its keypad.
                // It shows its lock as the tile is initialized below, before the fan's events are made, so its events
                // are made here, once.
                if (this._owner.isTesting)
                {
                    this._pinCode.onConsole += onConsole;
                }
                this._pinCode.onException += onException;
                // The PIN block is linked and its events made before the lock handlers below are
                // attached.
                this._pinCode.Link(this._owner.isTesting);
                this._pinCode.establishEvents();
                this._pinCode.onPinLocked += () =>
                {
                    // On lock the device's PIN flag is refreshed from the block and the relay
                    // buttons are redrawn.
                    this._device.hasPin = this._pinCode.hasPinCode;
                    this._onOff.resetUi();
                };
                this._pinCode.onPinUnLocked += () =>
                {
                    // On unlock the pinCode property also takes the relay's current label.
                    this._owner.Properties["pinCode"].Value = this._onOff.getLabel();
                    this._device.hasPin = this._pinCode.hasPinCode;
                    this._onOff.resetUi();
                };
                // Delegates run in subscription order, so on a press the PIN timer is extended
                // before the toggle request attached below is sent.
                this._onOff.onButtonPressed += () => this._pinCode.timerExtend();
                // The on/off buttons' presses reach the relay block once it is linked; a press switches the fan,
                // through the owner's toggle queue (processToggle).
                this._onOff.Link(this._owner.isTesting);
                // The request carries the relay's value and 0; the resulting state change arrives
                // later through processToggle, not here.
                this._onOff.onButtonPressed += () => this._owner.Base.handleToggle(this._onOff.Value, 0);

                // The breeze and speed blocks get forwarding only when the device supports the
                // feature.
                if (this._device.hasBreeze)
                {
                    if (this._owner.isTesting)
                    {
                        this._breeze.onConsole += onConsole;
                    }
                    this._breeze.onException += onException;
                }

                if (this._device.hasSetSpeed)
                {
                    if (this._owner.isTesting)
                    {
                        this._fanSpeed.onConsole += onConsole;
                    }
                    this._fanSpeed.onException += onException;
                }

                if (this._device.hasBreezeSpeed)
                {
                    if (this._owner.isTesting)
                    {
                        this._breezeSpeed.onConsole += onConsole;
                    }
                    this._breezeSpeed.onException += onException;
                }

                // The fan has no enable/disable block: like a relay without one, it is enabled.
                linkControls();
                // Set before painting: with isEnabled false, processToggle ignores every toggle
                // and updateUI shows "^Disabled".
                this._owner.isEnabled = true;
                this.updateUIInitialize();
                this.updateUI();
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "]  Link", e);
            }
        }
        /// <summary>
        /// Only the PIN block has attributes to read back.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke(Device + "[" + this._device.Name + "]  Retrieve Attributes");
            this._pinCode?.retrieveAttributes();
        }
        //-------------------------------------------------------------------------------
        //ENTITY MODEL
        //-------------------------------------------------------------------------------
        /// <param name="state"></param>
        public void licenseStateChanged(bool state)
        {
        }
        /// <param name="func"></param>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}] establishAttributes {2} [{3}]:[{4}]  {5}",Device,this._device.Name,this._owner.isTesting,this._device.Model,this._device.ID,this._owner));
                // Everything between beginExtension and endExtension(func) forms one extension,
                // added in this order: standard prompts, PIN, controls, then the caller's
                // attributes.
                this._owner.beginExtension();
                this._owner.nd.addStep("SOLNOTEC");
                this._owner.standardPromptsExtension();
                this._pinCode?.establishAttributes("");
                establishAttributesControls();
                this.addAttributes?.Invoke();
                this._owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "] establishAttributes", e);
            }
        }
        public void establishProperties()
        {
            try
            {
                // The fan speed slider takes its range from the device's min, max and step; the
                // breeze speed slider gets no properties here.
                _owner.beginProperties("");
                _owner.Base.establishPropertiesAutoClose();
                // The open and close icons and labels updateUIInitialize writes.
                _owner.Base.establishPropertiesOnOffToggle();
                _pinCode?.establishProperties();
                _onOff.establishProperties();
                _breeze.establishSwitchProperties();
                _fanSpeed.establishProperties(_device.min, _device.max, _device.step);
                establishPropertiesControls();
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "] establishProperties", e);
            }
        }
        private long _seconds { get; set; }
        private long _numUnits { get; set; }
        private SOLNOTEC.Support.SOLNOTECTimer _timer { get; set; }
        public void establishActions()
        {
            try
            {
                // Registration order is PIN, relay, feedback, breeze, fan speed, controls, then
                // auto close last.
                this._owner.beginActions("");
                this._pinCode?.establishActions();
                this._onOff.establishActions();
                this._owner.establishActionsFeedback();
                this._breeze.establishSwitchActions();
                this._fanSpeed.establishActions(true);
                establishActionsControls();
                this._owner.establishActionsAutoClose(true);
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "] establishActions", e);
            }
        }
        /// <param name="state"></param>
        /// <returns></returns>
        private bool processBreeze(bool state)
        {
            // Sets the device's breeze, asks the owner to refresh, fires the switch's on or off
            // event, and returns the state unchanged to the switch.
            onConsole?.Invoke($"{Device}[{_device.Name}] processBreeze {state}");
            this._device.setFanBreeze(state);
            this._owner.Base.onUpdate();
            if (state)
            {
                this._breeze.switchEventOn();
            }
            else
            {
                this._breeze.switchEventOff();
            }
            return state;
        }
        /// <param name="value"></param>
        private long processFanSpeed(long value)
        {
            // Passes the slider value to the device, redraws the speed slider and hands the same
            // value back.
            onConsole?.Invoke($"{Device}[{_device.Name}] processFanSpeed {value}");
            this._device.setFanSpeed(value);
            this._fanSpeed.updateUI(this._device.hasSetSpeed, true);
            return value;
        }
        /// <param name="value"></param>
        /// <returns></returns>
        private long processBreezeSpeed(long value)
        {
            // Passes the value to the device's breeze speed, then redraws the fan speed slider.
            onConsole?.Invoke($"{Device}[{_device.Name}] processBreezeSpeed {value}");
            this._device.setFanBreezeSpeed(value);
            this._fanSpeed.updateUI(this._device.hasSetSpeed, true);
            return value;
        }
        /// <param name="data"></param>
        private void processToggle(SDK.Extension.toggle data)
        {
            // A toggle holds the requested state, a unit count and whether it is feedback from the
            // device rather than a command.
            var state = data.state;
            var units = data.units;
            var feedback = data.feedback;
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] processToggle {state}:{units}:{feedback} E:{_owner.isEnabled} L:{_owner.isLicensed} O:{_device.isOn} ID:{_device.isDevice}");
                // When not enabled or not licensed the toggle is dropped with no state change,
                // event or refresh.
                if (!this._owner.isEnabled || !_owner.isLicensed)
                    return;
                // The unit count is stored before any other check, so it holds the last accepted
                // toggle's value.
                _numUnits = units;
                // A command drives the device only if isDevice, starts the owner timer, fires
                // events, and records the state unless useOnlyFeedback; in that case the state
                // waits for a feedback toggle, which only records it.
                if (!feedback)
                {
                    if (this._device.isDevice)
                    {
                        onConsole?.Invoke($"CPLLCSDKPairedRelay[{this._device.Name}] {this._device.isOn}");
                        if (state)
                        {
                            this._device.setFanOn();
                        }
                        else
                        {
                            this._device.setFanOff();
                        }
                    }
                    this._owner.Base.timerStart();
                    // Events fire only when the owner has a "closed" event and the device has
                    // events; state false fires "opened", state true fires "closed" and checks
                    // auto close. Example: a true command calls setFanOn, starts the timer, fires
                    // "closed" and sets isOn true.
                    if (_owner.Events.ContainsKey("closed") && _device.hasEvents) {
                        if (!state) {
                            onConsole?.Invoke($"CPLLCSDKPairedRelay[{this._device.Name}] {this._device.isOn} Open Triggered");
                            this._owner.Events["opened"].Trigger();
                        }
                        else
                        {
                            onConsole?.Invoke($"CPLLCSDKPairedRelay[{this._device.Name}] {this._device.isOn} Close Triggered");
                            this._owner.Events["closed"].Trigger();
                            this._owner.checkForAutoClose();
                        }
                    }
                    if (!_device.useOnlyFeedback)
                    {
                        this._device.isOn = state;
                        // The save state is updated before the refresh, so both see the same isOn.
                        this._owner.nd.updateSaveState(this._device.isOn);
                        this._owner.Base.onUpdate();
                    }
                }
                else
                {
                    this._device.isOn = state;
                    this._owner.nd.updateSaveState(this._device.isOn);
                    this._owner.Base.onUpdate();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "] handleToggle", e);
            }
        }
        public void establishEvents()
        {
            try
            {
                // The breeze speed slider registers no events here.
                this._owner.beginEvents("");
                this._onOff.establishEvents();
                this._breeze.establishSwitchEvents();
                this._fanSpeed.establishEvents();
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "] establishEvents", e);
            }
        }
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(Device + "[" + this._device.Name + "] handleInitialization");
                // State is updated before polling starts, and the UI definition is published
                // afterwards.
                _owner.updateState();
                _owner.startPolling();
                // The fan has no enable/disable block: its view (uidefinitions/<ui>.xml) is published here, at each
                // apply, as an enabled tile's is.
                _owner.Base.enableUIDefinition();
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "] handleInitialization", e);
            }
        }
        public void updateUIInitialize()
        {
            onConsole?.Invoke(Device + "[" + this._device.Name + "] handleUIInitialize " + this._device.iconClose + ":" + this._device.uiClose);
            onConsole?.Invoke(Device + "[" + this._device.Name + "] handleUIInitialize " + this._device.iconOpen + ":" + this._device.uiOpen);
            // The property writes below are grouped into one batched update.
            using (this._owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)_owner.Properties["icClose"]).Value = _device.iconClose;
                ((SOLNOTECProperty<string>)_owner.Properties["icOpen"]).Value = _device.iconOpen;
                ((SOLNOTECProperty<string>)_owner.Properties["mainTitle"]).Value = _device.uiTitle;
                this._pinCode?.initializeUI();
                this._onOff.initializeUI();
                // The breeze switch's properties exist only for a fan with breeze.
                if (this._device.hasBreeze) this._breeze.initializeUI();
                this._fanSpeed.initializeUI("Fan Speed");
                initializeControls();
                // With auto support, isMinutes picks both the units label and the auto off text,
                // for example true gives "^Minutes" and uiAutoMinutes.
                if (this._device.hasAuto)
                {
                    ((SOLNOTECProperty<string>)this._owner.Properties["units"]).Value = this._device.isMinutes ? "^Minutes" : "^Seconds";
                    ((SOLNOTECProperty<string>)this._owner.Properties["autoOff"]).Value = this._device.isMinutes ? this._device.uiAutoMinutes : this._device.uiAutoSeconds;
                }
            }
            // Set after the batch so updateUI does not initialize again.
            this._owner.isInitialized = true;
        }
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] onUpdate HE:{this._owner.Base._hasError} INZG:{this._owner.initializing}  L:{this._owner.isLicensed}  E:{this._owner.isEnabled}  O:{this._device.isOn}");
                // Nothing is painted while the owner has an error, is initializing or is
                // unlicensed.
                if (this._owner.Base._hasError || this._owner.initializing || !this._owner.isLicensed)
                    return;
                // A tile that was never initialized is initialized on its first paint.
                if (!this._owner.isInitialized) { updateUIInitialize(); }
                onConsole?.Invoke(Device + "[" + this._device.Name + "] onUpdate " + this._device.uiCloseFeedback + ":" + this._device.uiOpenFeedback);
                string mIcon = "";
                string mStatus = "";
                // An on fan shows the close icon and close feedback; an off fan shows the open
                // ones.
                mIcon = !this._device.isOn ? this._device.iconOpen : this._device.iconClose;
                mStatus = !this._device.isOn ? this._device.uiOpenFeedback : this._device.uiCloseFeedback;

                // When disabled, "^Disabled" replaces the status and a yellow remote button icon
                // is shown; when enabled the secondary icon is empty.
                string status = !this._owner.isEnabled ? "^Disabled" : mStatus;
                string sIcon = !this._owner.isEnabled ? "icRemoteButtonYellow" : "";

                using (this._owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    this._pinCode?.updateUI(true, true);
                    ((SOLNOTECProperty<string>)this._owner.Properties["mainIcon"]).Value = mIcon;
                    ((SOLNOTECProperty<string>)this._owner.Properties["secIcon"]).Value = sIcon;
                    ((SOLNOTECProperty<string>)this._owner.Properties["mainStatus"]).Value = status;
                    ((SOLNOTECProperty<string>)this._owner.Properties["pinCode"]).Value = status;
                    this._onOff.updateUI(true, true);
                    this._breeze.updateUI();
                    // The speed slider is shown only when the device supports set speed; the PIN block shows or
                    // hides the controls group it stands in.
                    this._fanSpeed.updateUI(this._device.hasSetSpeed, true);
                    updateControls();
                    // The auto close value is written only when the device prompts for it, while
                    // the auto flag is written every time.
                    if (_device.promptAuto)
                    {
                        ((SOLNOTECProperty<long>)this._owner.Properties["autoClose"]).Value = this._device.autoClose;
                    }
                    ((SOLNOTECProperty<bool>)_owner.Properties["auto"]).Value = _device.hasAuto;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(Device + "[" + this._device.Name + "] onUpdate", e);
            }
        }
    }
}
