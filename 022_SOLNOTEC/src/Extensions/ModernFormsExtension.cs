/*
 * Wraps a networked ceiling fan with an optional light and a wind mode as a licensed, PIN-gated
 * extension device. Commands and property writes arrive through DoCommand and
 * SetDriverPropertyValue and are routed to the public programmable operations. Each operation
 * checks the license and the enabled flag, sends the change to the shared _device, then calls
 * onUpdate to copy the device state into UI properties. Connect wires the device callbacks,
 * restores the saved enabled state and PIN, and links the device on a background thread using the
 * address captured earlier by onStrings.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Devices;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common;

namespace SOLNOTEC.Extensions
{
    /// <summary>
    /// Relies on the base class for license, PIN, settings, section display and property plumbing,
    /// and adds the fan, light and wind controls on top.
    /// </summary>
    public class ModernFormsExtension : SOLNOTECExtensionCloud
    {
        /// <summary>
        /// These three constants go to the base constructor. Token and name identify this extension
        /// to the base class.
        /// </summary>
        private const string name  = "ModernForms";
        private const string token = "mf";
        private const bool   testing = false;
        /// <summary>
        /// Created when the object is built, so it exists before Connect attaches its handlers and
        /// before any operation reads its state.
        /// </summary>
        private ModernForms _device { get; set; } = new ModernForms();

        /// <summary>
        /// Attributes are set up before properties. Any exception is logged rather than thrown, so
        /// the object is still built, possibly with only some of its properties.
        /// </summary>
        public ModernFormsExtension() : base(token, name, testing)
        {
            try
            {
                onConsole("Constructor");
                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }

        /// <summary>
        /// Sets the base license, screen, PIN and click options, then declares the two
        /// connection-time user attributes.
        /// </summary>
        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/?product=modern-fan");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");
            establishAttributesClick(true);

            // The id "httpAddress" must match the key handled in onStrings, which is the only
            // place _httpAddress gets its value for spinUp.
            AddUserAttribute(UserAttributeType.Custom, "httpAddress", "IP Address", "Modern Fan's IP Address", true, UserAttributeRequiredForConnectionType.Before, UserAttributeDataType.String, _fillIns.getParameter("ip", ""));
            // The id "lightingDelta" must match the key handled in onUShorts. That value sets the
            // step size used by LightIncrement and LightDecrement.
            AddUserAttribute(UserAttributeType.Custom, "lightingDelta", "Lighting Delta", "Percentage steps between and increment/decrement", true, UserAttributeRequiredForConnectionType.Before, UserAttributeDataType.Number, _fillIns.getParameter("delta", ""), "10");
            _onlyTile = false;
        }

        /// <summary>
        /// Creates the base main and PIN properties first, then this device's own ones. The keys
        /// must match those that onUpdate and onClear cast and write.
        /// </summary>
        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();

            // The integer ranges match the clamps elsewhere: fan speed runs from 1 to 6, as in
            // FanIncrement and FanDecrement, and light level from 0 to 100, as in the light steps.
            _properties["fanLevel"]        = CreateProperty<int>(new PropertyDefinition("fanLevel", "", DevicePropertyType.Int32, 1, 6, 1));
            _properties["windLevel"]       = CreateProperty<int>(new PropertyDefinition("windLevel", "", DevicePropertyType.Int32, 1, 3, 1));
            _properties["lightLevel"]      = CreateProperty<int>(new PropertyDefinition("lightLevel", "", DevicePropertyType.Int32, 0, 100, 1));

            // These three flags are set in onUpdate from the device's capabilities (hasFan,
            // hasLights, isVersion3), and onClear resets them to false.
            _properties["fancontrols"]     = CreateProperty<bool>(new PropertyDefinition("fancontrols", "", DevicePropertyType.Boolean));
            _properties["lightcontrols"]   = CreateProperty<bool>(new PropertyDefinition("lightcontrols", "", DevicePropertyType.Boolean));
            _properties["windcontrols"]    = CreateProperty<bool>(new PropertyDefinition("windcontrols", "", DevicePropertyType.Boolean));
            _properties["lightOn"]         = CreateProperty<bool>(new PropertyDefinition("lightOn", "", DevicePropertyType.Boolean));

            // The icon strings hold checkbox icon names chosen in onUpdate. They let each pair of
            // on/off or forward/reverse buttons show which state is active.
            _properties["lightlabel"]      = CreateProperty<string>(new PropertyDefinition("lightlabel", "", DevicePropertyType.String));
            _properties["onFanIcon"]       = CreateProperty<string>(new PropertyDefinition("onFanIcon", "", DevicePropertyType.String));
            _properties["offFanIcon"]      = CreateProperty<string>(new PropertyDefinition("offFanIcon", "", DevicePropertyType.String));
            _properties["onWindIcon"]      = CreateProperty<string>(new PropertyDefinition("onWindIcon", "", DevicePropertyType.String));
            _properties["offWindIcon"]     = CreateProperty<string>(new PropertyDefinition("offWindIcon", "", DevicePropertyType.String));
            _properties["onFanRIcon"]      = CreateProperty<string>(new PropertyDefinition("onFanRIcon", "", DevicePropertyType.String));
            _properties["offFanFIcon"]     = CreateProperty<string>(new PropertyDefinition("offFanFIcon", "", DevicePropertyType.String));
        }

        /// <summary>
        /// Handles UI button commands by name. After the license and PIN checks pass, the result is
        /// Success even when the command is unknown or an operation throws.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole(string.Format("DoCommand C:{0} P:{1}", command, parameters.Length > 0 ? parameters[0] : ""));

            // With no valid license, nothing is logged past the first line and no command reaches
            // the device.
            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                // With a PIN set, processUiInputsPinCode sees every command first. A false result
                // stops the command with an error before the switch runs.
                if (_enabledPin)
                    if (!processUiInputsPinCode(command, parameters))
                        return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");

                // Unmatched command strings fall through without effect, and the same Success
                // result is still returned.
                switch (command)
                {
                    // Toggle bases its choice on the fan state last read from the device. If that
                    // state is stale, the wrong direction may be sent.
                    case "toggle":
                        if (_device.fanState)
                            FanOff();
                        else
                            FanOn();
                        break;
                    case "fanon":
                        FanOn();
                        break;
                    case "fanoff":
                        FanOff();
                        break;
                    case "windon":
                        WindOn();
                        break;
                    case "windoff":
                        WindOff();
                        break;
                    case "fanforward":
                        FanForward();
                        break;
                    case "fanreverse":
                        FanReverse();
                        break;
                    case "lightinc":
                        LightIncrement();
                        break;
                    case "lightdec":
                        LightDecrement();
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and then swallowed, so the caller still receives
                // Success.
                onException("DoCommand", e);
            }

            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Handles UI writes to bound properties. The incoming value is converted and sent through
        /// the same operations the program uses, so the enabled check applies here too, but the PIN
        /// check does not.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole(string.Format("SDPV {0}:{1}", propertyKey, value));

            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");

            switch (propertyKey)
            {
                // Convert.ToInt16 accepts the boxed value whatever its numeric type. For example,
                // a slider double of 4.0 becomes 4. Values outside the Int16 range make Convert
                // throw, and that exception is not caught here.
                case "fanLevel":
                    FanSpeed(Convert.ToInt16(value));
                    break;
                case "lightLevel":
                    LightLevel(Convert.ToInt16(value));
                    break;
                case "windLevel":
                    WindSpeed(Convert.ToInt16(value));
                    break;
                case "lightOn":
                    if (Convert.ToBoolean(value))
                        LightOn();
                    else
                        LightOff();
                    break;
            }

            // Commits pending property changes even when the key was not recognised.
            Commit();

            return new OperationResult(OperationResultCode.Success);
        }

        #region Programming
        /// <summary>
        /// Raised only when Enable actually moves the state from disabled to enabled.
        /// </summary>
        [ProgrammableEvent("Enabled")]
        public event Action Enabled;

        /// <summary>
        /// Turns the extension on. The new state is persisted so Connect can restore it after a
        /// restart, and the layout switches to show the controls section only.
        /// </summary>
        [ProgrammableOperation("Enable")]
        public void Enable()
        {
            onConsole(string.Format("Enable E:{0} L:{1}", _isEnabled, _license.isLicensed));

            // Repeated calls while already enabled do nothing, so the event and setting write
            // happen once per change.
            if (!_license.isLicensed || _isEnabled)
                return;

            _isEnabled = true;
            // Persisted before the UI refresh, so the stored value matches what onUpdate then
            // shows.
            SaveSetting("isEnabled", _isEnabled);
            displaySections(false, false, false, true);
            onUpdate();
            // Invoked after onUpdate, so handlers see the refreshed properties.
            Enabled?.Invoke();
        }

        [ProgrammableEvent("Disabled")]
        public event Action Disabled;

        /// <summary>
        /// Mirrors Enable. It persists false and hides every section, so onUpdate then reports the
        /// disabled status and the yellow icon.
        /// </summary>
        [ProgrammableOperation("Disable")]
        public void Disable()
        {
            onConsole(string.Format("Disable E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _isEnabled = false;
            SaveSetting("isEnabled", _isEnabled);
            displaySections(false, false, false, false);
            onUpdate();
            Disabled?.Invoke();
        }

        /// <summary>
        /// The three methods below are referenced by name from the IsSupported attributes. They
        /// report capabilities read from the device, which reflect whatever the device has loaded
        /// so far.
        /// </summary>
        private bool hasFan()
        {
            return _device.hasFan;
        }

        private bool hasLights()
        {
            return _device.hasLights;
        }

        private bool isVersion3()
        {
            return _device.isVersion3;
        }

        /// <summary>
        /// Fires only from FanOn and FanOff, after an operation. It does not fire on changes the
        /// device reports by itself.
        /// </summary>
        [ProgrammableEvent("Fan Is On"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public event Action FanIsOn;

        [ProgrammableEvent("Fan Is Off"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public event Action FanIsOff;

        /// <summary>
        /// Each fan, light and wind operation follows the same steps: log, check license and
        /// enabled, change the device, refresh properties, then raise the matching event.
        /// </summary>
        [ProgrammableOperation("Fan On"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public void FanOn()
        {
            onConsole(string.Format("Fan On E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            // The device call comes before onUpdate, so the refresh reads the state after this
            // change.
            _device.setFan(true);
            onUpdate();
            FanIsOn?.Invoke();
        }

        [ProgrammableOperation("Fan Off"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public void FanOff()
        {
            onConsole(string.Format("Fan Off E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setFan(false);
            onUpdate();
            FanIsOff?.Invoke();
        }

        [ProgrammableEvent("Fan Going Forward"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public event Action FanGoingForward;

        [ProgrammableEvent("Fan Going Reverse"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public event Action FanGoingReverse;

        /// <summary>
        /// Reverse is sent as direction false. onUpdate uses the same meaning, checking the reverse
        /// icon when fanDirection is false.
        /// </summary>
        [ProgrammableOperation("Fan Reverse"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public void FanReverse()
        {
            onConsole(string.Format("Fan Reversed E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            // FanForward sends true for the opposite direction.
            _device.setFanDirection(false);
            onUpdate();
            FanGoingReverse?.Invoke();
        }

        [ProgrammableOperation("Fan Forward"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public void FanForward()
        {
            onConsole(string.Format("Fan Forward E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setFanDirection(true);
            onUpdate();
            FanGoingForward?.Invoke();
        }

        /// <summary>
        /// Steps one speed level up and stops at the top of the 1 to 6 range. For example, speed 5
        /// becomes 6, and a further call at 6 returns without sending anything or refreshing.
        /// </summary>
        [ProgrammableOperation("Fan Increment"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public void FanIncrement()
        {
            onConsole(string.Format("Fan Increment E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            // Compares with equality only, so this guard works just while the device speed stays
            // within range.
            if (_device.fanSpeed == 6)
                return;

            _device.setFanSpeed(_device.fanSpeed + 1);
            onUpdate();
        }

        [ProgrammableOperation("Fan Decrement"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public void FanDecrement()
        {
            onConsole(string.Format("Fan Decrement E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            // The lower limit is 1, not 0. Turning the fan off is done with FanOff, not by
            // stepping the speed down.
            if (_device.fanSpeed == 1)
                return;

            _device.setFanSpeed(_device.fanSpeed - 1);
            onUpdate();
        }

        /// <summary>
        /// Sends the speed as given. The Min and Max attributes describe the programming range, and
        /// this method does not clamp the value.
        /// </summary>
        [ProgrammableOperation("Fan Speed Set"), IsSupported(nameof(ModernFormsExtension), nameof(hasFan), OperationType.Method)]
        public void FanSpeed([Display("Speed"), Unit(Unit.NONE), Default(3), Min(1), Max(6)] int speed)
        {
            onConsole(string.Format("Fan Speed S:{0} E:{1} L:{2}", speed, _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setFanSpeed(speed);
            onUpdate();
        }

        [ProgrammableEvent("Light Is On"), IsSupported(nameof(ModernFormsExtension), nameof(hasLights), OperationType.Method)]
        public event Action LightIsOn;

        [ProgrammableEvent("Light Is Off"), IsSupported(nameof(ModernFormsExtension), nameof(hasLights), OperationType.Method)]
        public event Action LightIsOff;

        [ProgrammableOperation("Light On"), IsSupported(nameof(ModernFormsExtension), nameof(hasLights), OperationType.Method)]
        public void LightOn()
        {
            onConsole(string.Format("Light On E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setLight(true);
            onUpdate();
            LightIsOn?.Invoke();
        }

        [ProgrammableOperation("Light Off"), IsSupported(nameof(ModernFormsExtension), nameof(hasLights), OperationType.Method)]
        public void LightOff()
        {
            onConsole(string.Format("Light Off E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setLight(false);
            onUpdate();
            LightIsOff?.Invoke();
        }

        /// <summary>
        /// Passes the level straight to the device. The attribute range here starts at 1, while
        /// LightDecrement can set 0.
        /// </summary>
        [ProgrammableOperation("Light Level Set"), IsSupported(nameof(ModernFormsExtension), nameof(hasLights), OperationType.Method)]
        public void LightLevel([Display("Level"), Unit(Unit.PERCENTAGE), Default(50), Min(1), Max(100)] int level)
        {
            onConsole(string.Format("Light Level L:{0} E:{1} L:{2}", level, _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setLightLevel(level);
            onUpdate();
        }

        /// <summary>
        /// Adds _lightingDelta and caps the result at 100. For example, with delta 10, level 95
        /// gives 105, which becomes 100. At exactly 100 the method returns without a device call.
        /// </summary>
        [ProgrammableOperation("Light Increment"), IsSupported(nameof(ModernFormsExtension), nameof(hasLights), OperationType.Method)]
        public void LightIncrement()
        {
            onConsole(string.Format("Light Increment E:{0} L:{1}  D:{2}", _isEnabled, _license.isLicensed, _lightingDelta));

            if (!_license.isLicensed || !_isEnabled)
                return;

            // Without this guard, a refresh would still run even though the level cannot change.
            if (_device.lightLevel == 100)
                return;

            // The ushort delta widens to int here, so the sum cannot wrap before the cap is
            // applied.
            int newLevel = _device.lightLevel + _lightingDelta;
            if (newLevel > 100)
                newLevel = 100;
            _device.setLightLevel(newLevel);
            onUpdate();
        }

        [ProgrammableOperation("Light Decrement"), IsSupported(nameof(ModernFormsExtension), nameof(hasLights), OperationType.Method)]
        public void LightDecrement()
        {
            onConsole(string.Format("Light Decrement E:{0} L:{1}  D:{2}", _isEnabled, _license.isLicensed, _lightingDelta));

            if (!_license.isLicensed || !_isEnabled)
                return;

            // At 0 the light is already at its lowest level, so nothing is sent.
            if (_device.lightLevel == 0)
                return;

            // Subtracts the delta and floors the result at 0. For example, with delta 10, level 5
            // gives -5, which becomes 0. With delta 0 the same level is sent again.
            int newLevel = _device.lightLevel - _lightingDelta;
            if (newLevel < 0)
                newLevel = 0;
            _device.setLightLevel(newLevel);
            onUpdate();
        }

        /// <summary>
        /// Wind operations and events are gated on isVersion3 rather than on a separate wind
        /// capability.
        /// </summary>
        [ProgrammableEvent("Wind Is On"), IsSupported(nameof(ModernFormsExtension), nameof(isVersion3), OperationType.Method)]
        public event Action WindIsOn;

        [ProgrammableEvent("Wind Is Off"), IsSupported(nameof(ModernFormsExtension), nameof(isVersion3), OperationType.Method)]
        public event Action WindIsOff;

        [ProgrammableOperation("Wind On"), IsSupported(nameof(ModernFormsExtension), nameof(isVersion3), OperationType.Method)]
        public void WindOn()
        {
            onConsole(string.Format("Wind On E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setWind(true);
            onUpdate();
            WindIsOn?.Invoke();
        }

        [ProgrammableOperation("Wind Off"), IsSupported(nameof(ModernFormsExtension), nameof(isVersion3), OperationType.Method)]
        public void WindOff()
        {
            onConsole(string.Format("Wind Off E:{0} L:{1}", _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setWind(false);
            onUpdate();
            WindIsOff?.Invoke();
        }

        /// <summary>
        /// The attribute range of 0 to 3 is wider than the windLevel property, which starts at 1.
        /// The value is sent unchecked either way.
        /// </summary>
        [ProgrammableOperation("Wind Speed Set"), IsSupported(nameof(ModernFormsExtension), nameof(isVersion3), OperationType.Method)]
        public void WindSpeed([Display("Level"), Unit(Unit.PERCENTAGE), Default(1), Min(0), Max(3)] int speed)
        {
            onConsole(string.Format("Wind Speed L:{0} E:{1} L:{2}", speed, _isEnabled, _license.isLicensed));

            if (!_license.isLicensed || !_isEnabled)
                return;

            _device.setWindSpeed(speed);
            onUpdate();
        }
        #endregion 

        #region Strings

        /// <summary>
        /// Filled only through onStrings. spinUp reads it when Connect runs, so the address must
        /// arrive before Connect.
        /// </summary>
        private string _httpAddress { get; set; }
        /// <summary>
        /// The base handler runs first, so shared keys keep their base behaviour before this class
        /// captures its own.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);

            switch (key)
            {
                case "httpAddress":
                    _httpAddress = value;
                    break;
            }
        }

        /// <summary>
        /// Captured from incoming boolean values. The capability checks and onUpdate read _device
        /// instead of these.
        /// </summary>
        private bool _hasFan { get; set; }
        private bool _hasLight { get; set; }
        protected override void onBools(string key, bool value)
        {
            base.onBools(key, value);

            switch (key)
            {
                case "hasFan":
                    _hasFan = value;
                    break;
                case "hasLight":
                    _hasLight = value;
                    break;
            }
        }

        private ushort _lightingDelta { get; set; }
        /// <summary>
        /// Captures the step used by LightIncrement and LightDecrement. Until a value arrives it
        /// stays 0, and both steps then send the current level unchanged.
        /// </summary>
        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);

            switch (key)
            {
                case "lightingDelta":
                    _lightingDelta = value;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Wires device callbacks to this class's logging, begin/end and error handlers, links the
        /// license, restores the saved state, picks the section layout, and then starts the device
        /// link off the calling thread.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");

            try
            {
                // The handlers are attached before the link starts, so messages and errors raised
                // during linking are not lost.
                _device.onConsole += onConsole;
                _device.onBegin += onBegin;
                _device.onEnd += onEnd;
                _device.onException += onException;
                _device.onHTTPInvalid += handleHTTPInvalid;
                Connected = true;

                // The license is linked before the state replay because Enable and Disable check
                // it.
                _license.Link(_licenseKey);

                // The saved PIN defaults to _initialPin when none was stored. The saved enabled
                // flag defaults to true.
                _currentPin  = getSetting<string>("currentPin", _initialPin);
                bool savedEnabled = getSetting<bool>("isEnabled", true);
                _isEnabled   = !savedEnabled;

                // The saved state is replayed through the public operations. These guard against
                // repeating a state that is already set, so the opposite state is set first.
                if (savedEnabled)
                    Enable();
                else
                    Disable();
                // Forces the flag to the saved value. Without this, when the license check made
                // Enable or Disable return early, the inverted value set just above would remain.
                _isEnabled   = savedEnabled;

                onConsole(string.Format("E:{0} R:{1} H:{2} CP:{3}", _isEnabled, _onRoom, _onHome, _currentPin));

                // An empty or null PIN turns the PIN gate off. With a PIN set, the keypad sections
                // are shown instead of the controls; a disabled fan shows neither.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);
                if (_enabledPin)
                    displaySections(_isEnabled, _isEnabled, false, false);
                else
                    displaySections(false, false, false, _isEnabled);

                // Linking the device runs on its own thread, so Connect returns without waiting
                // for the HTTP exchange.
                System.Threading.Thread spinThread = new System.Threading.Thread(new System.Threading.ThreadStart(spinUp));
                spinThread.Start();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }

        /// <summary>
        /// Only the device is released. The handlers attached in Connect stay assigned to it.
        /// </summary>
        public override void Disconnect()
        {
            onConsole("disconnect");

            _device?.Dispose();
        }

        /// <summary>
        /// Runs on the thread started in Connect. It links the device using the address received
        /// from onStrings.
        /// </summary>
        private void spinUp()
        {
            onConsole("spinUp");

            _device.Link(_httpAddress);
        }

        private void handleLicenseExpired()
        {
            onError("^LicenseExpired", "icRemoteButtonRed", true);
        }

        /// <summary>
        /// Wired to the device's invalid-HTTP callback. It reports an error with a red icon and
        /// passes true as the last argument.
        /// </summary>
        private void handleHTTPInvalid()
        {
            onError("^HTTPInvalid", "icRemoteButtonRed", true);
        }

        /// <summary>
        /// Hides the keypad, PIN, save and all three control groups, and shows the message in the
        /// pinCode text.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["keypad"]).Value        = false;
            ((PropertyValue<bool>)_properties["pin"]).Value           = false;
            ((PropertyValue<bool>)_properties["save"]).Value          = false;
            ((PropertyValue<bool>)_properties["fancontrols"]).Value   = false;
            ((PropertyValue<bool>)_properties["lightcontrols"]).Value = false;
            ((PropertyValue<bool>)_properties["windcontrols"]).Value  = false;
            ((PropertyValue<string>)_properties["pinCode"]).Value     = message;
        }

        /// <summary>
        /// Copies the current device and UI state into every bound property and then commits once.
        /// It is skipped while the base reports an error or is still initializing.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1}", _initializing, _hasError));
                // An error state keeps the values written by onClear from being overwritten by
                // this refresh.
                if (_hasError || _initializing)
                    return;

                onConsole(string.Format("handleUpdate E:{0} SP:{1} SCK:{2} SS:{3} SC:{4}", _isEnabled, _showPin, _showCheck, _showSave, _showControls));

                onConsole(string.Format("handleUpdate FH: {0} FS:{1} FX:{2} V3: {3} WS:{4} WX:{5}", _device.hasFan, _device.fanState, _device.fanSpeed, _device.isVersion3, _device.windState, _device.windSpeed));
                // The status text reads ^Disabled before checking fan state. The pinCode text
                // shows the entered PIN only while the keypad is shown, and otherwise shows fan
                // on/off. A light that is off reports level 0 and label ^Off; at level 40 and on,
                // it reports 40 and "40%".
                onConsole(string.Format("handleUpdate LH: {0} LS:{1} LX:{2}", _device.hasLights, _device.lightState, _device.lightLevel));

                ((PropertyValue<string>)_properties["mainIcon"]).Value      = _device.fanState ? "icFanOn" : "icFanOff";
                ((PropertyValue<string>)_properties["secIcon"]).Value       = !_isEnabled      ? "icRemoteButtonYellow" : "";
                ((PropertyValue<string>)_properties["mainStatus"]).Value    = !_isEnabled      ? "^Disabled" : (_device.fanState ? "^On" : "^Off");
                ((PropertyValue<string>)_properties["mainTitle"]).Value     = _device.Name;

                ((PropertyValue<string>)_properties["pinCode"]).Value       = _showPin      ? _pinCode : (_device.fanState ? "^On" : "^Off");
                ((PropertyValue<bool>)_properties["keypad"]).Value          = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value             = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value            = _showSave;

                ((PropertyValue<bool>)_properties["fancontrols"]).Value     = _device.hasFan;
                ((PropertyValue<bool>)_properties["lightcontrols"]).Value   = _device.hasLights;
                ((PropertyValue<bool>)_properties["windcontrols"]).Value    = _device.isVersion3;
                ((PropertyValue<bool>)_properties["lightOn"]).Value         = _device.lightState;

                ((PropertyValue<int>)_properties["fanLevel"]).Value         = _device.fanSpeed;
                ((PropertyValue<int>)_properties["lightLevel"]).Value       = _device.lightState ? _device.lightLevel : 0;
                ((PropertyValue<string>)_properties["lightlabel"]).Value    = _device.lightState ? string.Format("{0}%",_device.lightLevel) : "^Off";
                ((PropertyValue<int>)_properties["windLevel"]).Value        = _device.windSpeed;

                ((PropertyValue<string>)_properties["onFanIcon"]).Value     = _device.fanState ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<string>)_properties["offFanIcon"]).Value    = !_device.fanState ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<string>)_properties["onFanRIcon"]).Value    = !_device.fanDirection ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<string>)_properties["offFanFIcon"]).Value   = _device.fanDirection ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<string>)_properties["onWindIcon"]).Value    = _device.windState ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<string>)_properties["offWindIcon"]).Value   = !_device.windState ? "icCheckboxOn" : "icCheckboxOff";

                // One commit covers all the assignments above, so the UI receives them together.
                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
