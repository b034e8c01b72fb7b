/*
 * Adapts one fan device, which may also have a main light, an up-light and a down-light, to the
 * SDK's data-driven UI. The constructor creates one UI extension object for each feature the
 * device reports: screen, pin code and on/off toggle always, the rest only when a flag is set. The
 * host then calls establishAttributes, establishProperties, establishActions and establishEvents
 * to declare those features, and Link to wire each extension's events to fan and light commands.
 * update copies device state back into the extensions, and updateUI pushes it to owner properties
 * once the owner is free of errors, not initializing and licensed. Every call on an optional
 * extension goes through a null-conditional, so features the device lacks are skipped.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Fans out each lifecycle call to the extensions that were built for this device, always in
    /// the same sequence, and turns their callbacks into calls on the fan device.
    /// </summary>
    public class CPLLCSDKDeviceFan : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Prefix for console messages.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceFan";

        /// <summary>
        /// Public hooks the host sets after construction. Link copies the current onConsole and
        /// onException delegates into each extension with +=, so reassigning them after Link does
        /// not reach the extensions. The lambdas here read the fields each time they run.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Runs in establishAttributes after the built-in extensions add their attributes and
        /// before the owner's extension block is closed. This lets the host add its own attributes.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Labels for the optional controls. They are passed both to the extension constructors and
        /// later to initializeUI.
        /// </summary>
        private const string cFanSpeed = "Fan Speed";
        private const string cDirection = "Fan Direction";
        private const string cBreeze = "Breeze";
        private const string cBreezeSpeed = "Breeze Speed";
        private const string cLight = "Light";
        private const string cPercent = "Percent";
        private const string cLightUp = "Light Up";
        private const string cLightDown = "Light Down";

        // Extensions
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }
        /// <summary>
        /// Screen, pin code and toggle are created in every successful constructor run. That is why
        /// a few calls use them without a null check.
        /// </summary>
        private CPLLCSDKExtensionUIScreen _screen { get; set; }
        private CPLLCSDKExtensionUIPinCode _pinCode { get; set; }

        /// <summary>
        /// Optional feature extensions that stay null when the device flag is off. Each light uses
        /// either a toggle-slider (dimmable) or a plain switch, never both.
        /// </summary>
        private CPLLCSDKExtensionUISlider<long> _fanSpeed { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _direction { get; set; }
        private CPLLCSDKExtensionUIToggle _toggle { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _breeze { get; set; }
        private CPLLCSDKExtensionUISlider<long> _breezeSpeed { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLight { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLight { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLightUp { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLightUp { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<long> _toggleLightDown { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch _switchLightDown { get; set; }

        // Passed in
        private SOLNOTECFanDevice _device { get; set; }
        /// <summary>
        /// The owner supplies the property bag, the batched-update tracker, the testing, licensed
        /// and initialized flags, and the begin/end calls for attributes, actions and events.
        /// </summary>
        private ICPLLCOwner _owner { get; set; }

        /// <summary>
        /// Builds only the extensions the device flags ask for. The trailing numbers passed to the
        /// extensions rise from 10 to 90. Each light's slider and switch variant share a number
        /// because only one of them is created.
        /// </summary>
        public CPLLCSDKDeviceFan(ICPLLCOwner owner, SOLNOTECFanDevice device)
        {
            try
            {
                _device = device;
                _owner = owner as ICPLLCOwner;

                // Extension
                if (_device.hasEnableDisable) { _enabled = new CPLLCSDKExtensionUIEnableDisable(_owner); }
                _screen = new CPLLCSDKExtensionUIScreen(_owner, _device, 10);
                _pinCode = new CPLLCSDKExtensionUIPinCode(_owner, _device, 20);
                // The toggle gets the device's close and open button definitions. It drives fan
                // on/off and the main icon and status.
                _toggle = new CPLLCSDKExtensionUIToggle(_owner, _device, CPLLCSDKUIX.closeButton(_device), CPLLCSDKUIX.openButton(_device), 30, false);

                if (_device.hasSetSpeed) { _fanSpeed = new CPLLCSDKExtensionUISlider<long>(_owner, cFanSpeed, "", 40); }
                if (_device.hasDirection) { _direction = new CPLLCSDKExtensionUIToggleSwitch(_owner, cDirection, "Reverse", "Forward", 45); }
                if (_device.hasBreeze) { _breeze = new CPLLCSDKExtensionUIToggleSwitch(_owner, cBreeze, "On", "Off", 50); }
                if (device.hasBreezeSpeed) { _breezeSpeed = new CPLLCSDKExtensionUISlider<long>(_owner, cBreezeSpeed, "", 60); }

                // For each light, the matching level flag chooses the variant. With hasLight and
                // hasLightLevel set, a 0 to 100 toggle-slider is built. With hasLight set and
                // hasLightLevel clear, an On/Off switch is built instead.
                if (_device.hasLight)
                {
                    if (_device.hasLightLevel) { _toggleLight = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, cLight, cPercent, 70); }
                    else { _switchLight = new CPLLCSDKExtensionUIToggleSwitch(_owner, cLight, "On", "Off", 70); }
                }
                if (_device.hasUpLight)
                {
                    if (_device.hasUpLightLevel) { _toggleLightUp = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, cLightUp, cPercent, 80); }
                    else { _switchLightUp = new CPLLCSDKExtensionUIToggleSwitch(_owner, cLightUp, "On", "Off", 80); }
                }
                if (_device.hasDownLight)
                {
                    if (_device.hasDownLightLevel) { _toggleLightDown = new CPLLCSDKExtensionUIToggleSlider<long>(_owner, cLightDown, cPercent, 90); }
                    else { _switchLightDown = new CPLLCSDKExtensionUIToggleSwitch(_owner, cLightDown, "On", "Off", 90); }
                }
            }
            catch (Exception ex)
            {
                // The hooks are only assigned after construction, so this report goes nowhere
                // unless a hook was already present.
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  Constructor", ex);
            }
        }

        /// <summary>
        /// Disposes every extension that exists. Ones never created are skipped by the
        /// null-conditional.
        /// </summary>
        public void Dispose()
        {
            _enabled?.Dispose();
            _screen?.Dispose();
            _pinCode?.Dispose();

            _toggle?.Dispose();
            _direction?.Dispose();
            _breeze?.Dispose();
            _fanSpeed?.Dispose();
            _breezeSpeed?.Dispose();
            _toggleLight?.Dispose();
            _switchLight?.Dispose();
            _toggleLightUp?.Dispose();
            _switchLightUp?.Dispose();
            _toggleLightDown?.Dispose();
            _switchLightDown?.Dispose();
        }

        /// <summary>
        /// Wires the extensions in order: enable/disable, screen, pin code, toggle, then the
        /// optional fan and light controls. It finishes with updateUIInitialize and updateUI. In
        /// each block the handlers are attached before setValue seeds the control from device
        /// state, so any event that setValue raises is handled.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "]  Link " + _device.isTesting);

                // When the enable/disable extension exists, its state changes rebuild the UI
                // definition through enableDisableUI.
                if (_enabled != null)
                {
                    if (_device.isTesting) { _enabled.onConsole += onConsole; }
                    _enabled.onException += onException;
                    _enabled.onStateChanged += b =>
                    {
                        onConsole?.Invoke(Device + "[" + _device.Name + "] enableDisable  onStateChanged " + b);
                        enableDisableUI(b);
                    };
                }
                else
                {
                    enableDisableUI(true);
                }

                // Console hooks for the screen, pin code and toggle follow the device's testing
                // flag. The later optional controls follow the owner's testing flag.
                if (_device.isTesting) { _screen.onConsole += onConsole; }
                _screen.onException += onException;

                if (_device.isTesting) { _pinCode.onConsole += onConsole; }
                _pinCode.onException += onException;
                _pinCode.Link(_device.isTesting);
                // On lock, the device's pin flag is refreshed from the extension. If the device
                // has neither close nor open buttons, the toggle is forced to true before its UI
                // is reset. Unlock mirrors this with false, and also copies the toggle label into
                // the pinCode property.
                _pinCode.onPinLocked += () =>
                {
                    onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  onPinLocked");
                    _device.hasPin = _pinCode.hasPinCode;

                    if (!_device.hasClose && !_device.hasOpen) { _toggle.Value = true; }

                    _toggle?.resetUi();
                };

                _pinCode.onPinUnLocked += () =>
                {
                    onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  onPinUnLocked");
                    _owner.Properties["pinCode"].Value = _toggle.getLabel();
                    _device.hasPin = _pinCode.hasPinCode;

                    if (!_device.hasClose && !_device.hasOpen) { _toggle.Value = false; }

                    _toggle.resetUi();
                };

                if (_device.isTesting) { _toggle.onConsole += onConsole; }
                _toggle.onException += onException;
                // Pressing the toggle extends the pin code timer.
                _toggle.onButtonPressed += () => { _pinCode?.timerExtend(); };
                // The toggle reports its icon and status text. These are written together in one
                // batch so the owner's properties change as a unit. Only a real device then
                // receives a fan on or off command, chosen by the toggle's current Value rather
                // than by the status text.
                _toggle.onStateChanged += (i, s) =>
                {
                    onConsole?.Invoke(Device + "[" + _device.Name + "]  toggle onStateChanged " + _device.isDevice);
                    using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                    {
                        _owner.Properties["mainIcon"].Value = i;
                        _owner.Properties["mainStatus"].Value = s;
                        _owner.Properties["pinCode"].Value = s;
                    }
                    if (!_device.isDevice) { return; }
                    if (_toggle.Value) { _device.setFanOn(); } else { _device.setFanOff(); }
                };
                _toggle?.Link(_device.isTesting);
                _toggle?.setValue(_device.isOn);

                // A slider change is passed to setFanSpeed as the raw slider value. The slider
                // range comes from the device's min, max and step in establishProperties.
                if (_device.hasSetSpeed)
                {
                    if (_owner.isTesting) { _fanSpeed.onConsole += onConsole; }
                    _fanSpeed.onException += onException;
                    _fanSpeed.onSliderChanged += s =>
                    {
                        onConsole?.Invoke(Device + "[" + _device.Name + "]  fanSpeed onSliderChanged:[" + s + "] " + _device.isDevice);
                        _device.setFanSpeed(s);
                    };
                    _fanSpeed?.setValue(_device.speedCurrent);
                }

                // The direction switch's bool goes straight to setFanDirection. Its labels are
                // Reverse and Forward.
                if (_device.hasDirection)
                {
                    if (_owner.isTesting) { _direction.onConsole += onConsole; }
                    _direction.onException += onException;
                    _direction.onStateChanged += b =>
                    {
                        onConsole?.Invoke(Device + "[" + _device.Name + "]  breezeState onStateChanged " + _device.isDevice + " [" + b + "]");
                        if (!_device.isDevice) { return; }
                        _device.setFanDirection(b);
                    };
                    _direction?.setValue(_device.speedDirection);
                }

                if (_device.hasBreeze)
                {
                    if (_owner.isTesting) { _breeze.onConsole += onConsole; }
                    _breeze.onException += onException;
                    // The breeze switch handler only writes to the console. It does not call the
                    // device.
                    _breeze.onStateChanged += b =>
                    {
                        onConsole?.Invoke(Device + "[" + _device.Name + "]  breezeState onStateChanged " + _device.isDevice);
                    };
                    _breeze?.setValue(_device.breeze);
                }
                if (_device.hasBreezeSpeed)
                {
                    if (_owner.isTesting) { _breezeSpeed.onConsole += onConsole; }
                    _breezeSpeed.onException += onException;
                    // Breeze speed changes are forwarded to setFanBreezeSpeed. The range comes
                    // from breezeMin, breezeMax and breezeStep.
                    _breezeSpeed.onSliderChanged += s =>
                    {
                        onConsole?.Invoke(Device + "[" + _device.Name + "]  breezeSpeed onSliderChanged:[" + s + "] " + _device.isDevice);
                        _device.setFanBreezeSpeed(s);
                    };
                    _breezeSpeed?.setValue(_device.breezeSpeed);
                }

                if (_device.hasLight)
                {
                    if (_device.hasLightLevel)
                    {
                        if (_owner.isTesting) { _toggleLight.onConsole += onConsole; }
                        _toggleLight.onException += onException;
                        // Zero turns the light off and any other level turns it on, then the level
                        // is sent as well. For example, 0 gives setLightOff then setLightLevel(0),
                        // and 45 gives setLightOn then setLightLevel(45).
                        _toggleLight.onSliderChanged += s =>
                        {
                            onConsole?.Invoke(Device + "[" + _device.Name + "]  toggleLight onSliderChanged:[" + s + "]");
                            if (!_device.isDevice) { return; }
                            if (s != 0) { _device.setLightOn(); } else { _device.setLightOff(); }
                            _device.setLightLevel(s);
                        };
                        // At link time the main light slider is set to 100 only when the light is
                        // on, and is left alone otherwise. update later sets it from
                        // lightBrightness.
                        if (_device.lightIsOn) { _toggleLight.setValue(100); }
                    }
                    else
                    {
                        if (_owner.isTesting) { _switchLight.onConsole += onConsole; }
                        _switchLight.onException += onException;
                        // The non-dimmable light maps the switch bool directly to setLightOn or
                        // setLightOff.
                        _switchLight.onStateChanged += s =>
                        {
                            onConsole?.Invoke(Device + "[" + _device.Name + "]  switchLight onStateChanged:[" + s + "]");
                            if (!_device.isDevice) { return; }
                            if (s) { _device.setLightOn(); } else { _device.setLightOff(); }
                        };
                        _switchLight.setValue(_device.lightIsOn);
                    }
                }
                if (_device.hasUpLight)
                {
                    if (_device.hasUpLightLevel)
                    {
                        if (_owner.isTesting) { _toggleLightUp.onConsole += onConsole; }
                        _toggleLightUp.onException += onException;
                        // Same zero-means-off rule as the main light, using the up-light commands.
                        _toggleLightUp.onSliderChanged += s =>
                        {
                            onConsole?.Invoke(Device + "[" + _device.Name + "]  toggleLightUp onSliderChanged:[" + s + "]");
                            if (!_device.isDevice) { return; }
                            if (s != 0) { _device.setLightUpOn(); } else { _device.setLightUpOff(); }
                            _device.setLightUpLevel(s);
                        };
                        // Unlike the main and down lights, the up-light slider starts from its
                        // actual brightness.
                        _toggleLightUp.setValue(_device.upLightBrightness);
                    }
                    else
                    {
                        if (_owner.isTesting) { _switchLightUp.onConsole += onConsole; }
                        _switchLightUp.onException += onException;
                        _switchLightUp.onStateChanged += s =>
                        {
                            onConsole?.Invoke(Device + "[" + _device.Name + "]  switchLightUp onStateChanged:[" + s + "]");
                            if (!_device.isDevice) { return; }
                            if (s) { _device.setLightUpOn(); } else { _device.setLightUpOff(); }
                        };
                        _switchLightUp.setValue(_device.upLightIsOn);
                    }
                }
                if (_device.hasDownLight)
                {
                    if (_device.hasDownLightLevel)
                    {
                        if (_owner.isTesting) { _toggleLightDown.onConsole += onConsole; }
                        _toggleLightDown.onException += onException;
                        // Same zero-means-off rule, using the down-light commands.
                        _toggleLightDown.onSliderChanged += s =>
                        {
                            onConsole?.Invoke(Device + "[" + _device.Name + "]  toggleLightDown onSliderChanged:[" + s + "]");
                            if (!_device.isDevice) { return; }
                            if (s != 0) { _device.setLightDownOn(); } else { _device.setLightDownOff(); }
                            _device.setLightDownLevel(s);
                        };
                        // As with the main light, the down-light slider is set to 100 only when
                        // the light is on. update later replaces this with downLightBrightness.
                        if (_device.downLightIsOn) { _toggleLightDown.setValue(100); }
                    }
                    else
                    {
                        if (_owner.isTesting) { _switchLightDown.onConsole += onConsole; }
                        _switchLightDown.onException += onException;
                        _switchLightDown.onStateChanged += s =>
                        {
                            onConsole?.Invoke(Device + "[" + _device.Name + "]  switchLightDown onStateChanged:[" + s + "]");
                            if (!_device.isDevice) { return; }
                            if (s) { _device.setLightDownOn(); } else { _device.setLightDownOff(); }
                        };
                        _switchLightDown.setValue(_device.downLightIsOn);
                    }
                }

                // Both calls are needed. The first marks the owner initialized, which stops
                // updateUI from re-running initialization. The second pushes current values,
                // unless the owner has an error, is still initializing or is unlicensed.
                updateUIInitialize();
                updateUI();
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  Link", ex);
            }
        }

        public void licenseStateChanged(bool state)
        {

        }

        /// <summary>
        /// Opens the owner's extension block, lets each extension add its attributes, runs the
        /// host's addAttributes hook, then closes the block with the configuration callback. The
        /// speed sliders receive their device minimums here.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "] establishAttributes " + _owner.isTesting + " [" + _device.Model + "]:[" + _device.ID + "]  " + _owner);
                // Every attribute added below belongs to this begin/end pair. endExtension must
                // come last, or later attributes would fall outside the block.
                _owner.beginExtension(true, false);


                _screen?.establishAttributes();
                _pinCode?.establishAttributes();

                _toggle?.establishAttributes();
                _direction?.establishAttributes();
                _enabled?.establishAttributes("enabled");
                _breeze?.establishAttributes();
                _fanSpeed?.establishAttributes(_device.min);
                _breezeSpeed?.establishAttributes(_device.breezeMin);
                _toggleLight?.establishAttributes();
                _switchLight?.establishAttributes();
                _toggleLightUp?.establishAttributes();
                _switchLightUp?.establishAttributes();
                _toggleLightDown?.establishAttributes();
                _switchLightDown?.establishAttributes();

                addAttributes?.Invoke();

                _owner.endExtension(func);
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] establishAttributes", ex);
            }
        }

        /// <summary>
        /// Asks each existing extension to read back its configured attribute values. _toggle is
        /// called directly because the constructor always creates it.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  Retrieve Attributes");

            _pinCode?.retrieveAttributes();
            _screen?.retrieveAttributes();
            _toggle.retrieveAttributes();
            _direction?.retrieveAttributes();
            _fanSpeed?.retrieveAttributes();
            _breeze?.retrieveAttributes();
            _breezeSpeed?.retrieveAttributes();
            _enabled?.retrieveAttributes();

            _toggleLight?.retrieveAttributes();
            _switchLight?.retrieveAttributes();
            _toggleLightUp?.retrieveAttributes();
            _switchLightUp?.retrieveAttributes();
            _toggleLightDown?.retrieveAttributes();
            _switchLightDown?.retrieveAttributes();
        }

        /// <summary>
        /// Declares the owner's base UI, main and auto-close properties first, then each
        /// extension's properties. Fan and breeze sliders use the device's own min, max and step.
        /// The three light sliders use a fixed 0 to 100 range with step 1.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  Retrieve Properties");

                _owner.Base.establishPropertiesUI();
                _owner.Base.establishPropertiesMain();
                _owner.Base.establishPropertiesAutoClose();

                _enabled?.establishProperties();
                _pinCode?.establishProperties();
                _toggle?.establishProperties();
                _direction?.establishProperties();
                _breeze?.establishProperties();
                _fanSpeed?.establishProperties(_device.min, _device.max, _device.step);
                _breezeSpeed?.establishProperties(_device.breezeMin, _device.breezeMax, _device.breezeStep);

                _toggleLight?.establishProperties(0, 100, 1);
                _switchLight?.establishProperties();
                _toggleLightUp?.establishProperties(0, 100, 1);
                _switchLightUp?.establishProperties();
                _toggleLightDown?.establishProperties(0, 100, 1);
                _switchLightDown?.establishProperties();
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] establishProperties", ex);
            }
        }

        private long _seconds { get; set; }
        private long _numUnits { get; set; }
        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Starts an unnamed action group on the owner, then lets each extension register its
        /// actions. The enable/disable extension is given the group label "Extension", and most
        /// optional controls receive true.
        /// </summary>
        public void establishActions()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  Retrieve Actions");
                _owner.beginActions("");

                _enabled?.establishActions("Extension");
                _pinCode?.establishActions();
                _toggle?.establishActions();
                _fanSpeed?.establishActions(true);
                _direction?.establishActions(true);
                _breeze?.establishActions();
                _breezeSpeed?.establishActions(true);
                _toggleLight?.establishActions(true);
                _switchLight?.establishActions(true);
                _toggleLightUp?.establishActions(true);
                _switchLightUp?.establishActions(true);
                _toggleLightDown?.establishActions(true);
                _switchLightDown?.establishActions(true);
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] establishActions", ex);
            }
        }

        /// <summary>
        /// Same pattern for events. The enable/disable and pin code extensions get the labels
        /// "Extension" and "Pin".
        /// </summary>
        public void establishEvents()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "]  Retrieve Events");


                _owner.beginEvents("");

                _enabled?.establishEvents("Extension");
                _pinCode?.establishEvents("Pin");
                _toggle.establishEvents();
                _fanSpeed?.establishEvents();
                _direction?.establishEvents();
                _breeze?.establishEvents();
                _breezeSpeed?.establishEvents();

                _toggleLight?.establishEvents();
                _switchLight?.establishEvents();
                _toggleLightUp?.establishEvents();
                _switchLightUp?.establishEvents();
                _toggleLightDown?.establishEvents();
                _switchLightDown?.establishEvents();
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] establishEvents", ex);
            }
        }

        /// <summary>
        /// Refreshes owner state and then starts polling, in that order, so polling begins from
        /// current state.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] handleInitialization");
                _owner.updateState();
                _owner.startPolling();
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] handleInitialization", ex);
            }
        }

        /// <summary>
        /// Rebuilds the whole UI definition for the enabled or disabled state. Enabled uses the
        /// full layout, no secondary icon and the toggle's feedback text as status. Disabled uses a
        /// bare page, a yellow remote icon and "^Disabled". Status goes to both mainStatus and
        /// pinCode in one batch.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] enableDisableUI");

            string ui = state ? enableUI() : disableUI();
            string icon = state ? "" : "icRemoteButtonYellow";
            string status = state ? _toggle.getFB() : "^Disabled";
            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["extension:uiDefinition"].Value = ui;
                _owner.Properties["secIcon"].Value = icon;
                _owner.Properties["mainStatus"].Value = status;
                _owner.Properties["pinCode"].Value = status;
            }
            onConsole?.Invoke("****\n\n\r" + ui + "\n\n");
        }

        /// <summary>
        /// Concatenates header, main page, pin code block and a control group with the toggle, fan
        /// speed, direction and light controls. Missing extensions yield null through ?. and C#
        /// string concatenation treats null as empty, so absent features simply leave no markup.
        /// </summary>
        private string enableUI()
        {
            onConsole?.Invoke(Device + "[" + _device.Name + "] enableUI H:" + _device.hasHome + " R:" + _device.hasRoom + " C:" + _device.hasClick + " T:" + _device.hasTileOnly + " P:" + _device.hasPin);

            return
                CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom, _device.hasClick, _device.hasTileOnly, _device.hasPin) +
                CPLLCSDKUIX.uiPageBegin("MainPage", true) + _pinCode?.createUI() + CPLLCSDKUIX.uiControlGroupBegin("controls", 12) + _toggle?.createUI(15) +
                _fanSpeed?.createUI(12, true, false) +
                _direction?.createUI(12) +
                _toggleLight?.createUI(12) +
                _switchLight?.createUI(12) +
                _toggleLightUp?.createUI(12) +
                _switchLightUp?.createUI(12) +
                _toggleLightDown?.createUI(12) +
                _switchLightDown?.createUI(12) +
                CPLLCSDKUIX.uiControlGroupEnd(12) + CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// The disabled layout passes only the home and room flags to the header and has an empty
        /// main page, so no controls are shown.
        /// </summary>
        private string disableUI()
        {
            onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] disableUI");

            return CPLLCSDKUIX.uiHeader(_device.hasHome, _device.hasRoom) + CPLLCSDKUIX.uiPageBegin("MainPage", true) +
                CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// Copies current device state into each existing control, then calls updateUI. Dimmable
        /// lights here take their real brightness rather than the 100 used at link time.
        /// </summary>
        public void update()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] update");

                _toggle?.setValue(_device.isOn);
                _fanSpeed?.setValue(_device.speedCurrent);
                _direction?.setValue(_device.speedDirection);
                _toggleLight?.setValue(_device.lightBrightness);
                _switchLight?.setValue(_device.lightIsOn);
                _toggleLightUp?.setValue(_device.upLightBrightness);
                _switchLightUp?.setValue(_device.upLightIsOn);
                _toggleLightDown?.setValue(_device.downLightBrightness);
                _switchLightDown?.setValue(_device.downLightIsOn);
                updateUI();
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] update", ex);
            }
        }

        /// <summary>
        /// Sets the main title from the device's coverType and gives each control its label, all in
        /// one batch. It sets isInitialized only after the batch, and updateUI checks that flag to
        /// decide whether to call this first.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] handleUIInitialize " + _device.iconClose + ":" + _device.uiClose);
            onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] handleUIInitialize " + _device.iconOpen + ":" + _device.uiOpen);

            using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                _owner.Properties["mainTitle"].Value = _device.coverType;

                _enabled?.initializeUI();
                _pinCode?.initializeUI();
                _toggle?.initializeUI();
                _fanSpeed?.initializeUI(cFanSpeed);
                _direction?.initializeUI(cDirection);
                _breeze?.initializeUI();
                _breezeSpeed?.initializeUI(cBreezeSpeed);
                _toggleLight?.initializeUI(cLight);
                _switchLight?.initializeUI(cLight);
                _toggleLightUp?.initializeUI(cLightUp);
                _switchLightUp?.initializeUI(cLightUp);
                _toggleLightDown?.initializeUI(cLightDown);
                _switchLightDown?.initializeUI(cLightDown);
            }
            _owner.isInitialized = true;
        }

        /// <summary>
        /// Pushes every control's current state to the owner in one batch.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(Device + "[" + _device.Name + "] onUpdate HE:" + _owner.Base._hasError + " INZG:" + _owner.initializing + "  L:" + _owner.isLicensed + "  E:" + _owner.isEnabled + "  O:" + _device.isOn);

                // Nothing is pushed while the owner reports an error, is still initializing or is
                // unlicensed. Once none of these hold, initialization runs first if it has not
                // happened yet.
                if (_owner.Base._hasError || _owner.initializing || !_owner.isLicensed) { return; }
                if (!_owner.isInitialized) { updateUIInitialize(); }

                onConsole?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] onUpdate " + _device.uiCloseFeedback + ":" + _device.uiOpenFeedback);

                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    _pinCode?.updateUI(true, true);
                    _toggle?.updateUI(true, true);
                    _fanSpeed?.updateUI(true, true);
                    _direction?.updateUI(true, true);
                    _breeze?.updateUI(true, true);
                    _breezeSpeed?.updateUI(true, true);
                    _toggleLight?.updateUI(true, true);
                    _switchLight?.updateUI(true, true);
                    _toggleLightUp?.updateUI(true, true);
                    _switchLightUp?.updateUI(true, true);
                    _toggleLightDown?.updateUI(true, true);
                    _switchLightDown?.updateUI(true, true);
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("CPLLCSDKDeviceFan[" + _device.Name + "] onUpdate", ex);
            }
        }
    }
}
