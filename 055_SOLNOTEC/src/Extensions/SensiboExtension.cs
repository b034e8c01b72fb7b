/*
 * Exposes a cloud-linked air conditioner as an extension device. User attributes collect the API
 * key, device ID, poll interval, temperature limits and cloud URL, and the property set drives the
 * tile and thermostat controls. UI commands, UI property writes and programmable operations pass
 * license and enabled checks, call the matching setter on _device, then call onUpdate. Connect
 * attaches handlers to the _device events, restores the saved PIN and enabled state, and starts a
 * thread that links _device. From then on _device raises onUpdate, which copies its mode,
 * temperatures and on state into the properties and commits them.
 */
using SOLNOTEC.Devices;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLNOTEC.Extensions
{
    public partial class SensiboExtension : SOLNOTECExtensionCloud
    {
        #region Constructors

        /// <summary>
        /// Passes the ei, en and et constants to the base. Attributes are registered before
        /// properties. An exception in either step is logged and construction still completes, but
        /// every later registration in that step is skipped.
        /// </summary>
        public SensiboExtension() : base(ei, en, et)
        {
            try
            {
                onConsole("Constructor");

                establishAttributes();

                establishProperties();
            }
            catch (Exception e) { onException("Constructor", e); }
        }

        /// <summary>
        /// Registers the user attributes; their ids are the keys that onStrings and onUShorts look
        /// for. Each default comes from _fillIns with the fallback given, except cloudUrl. cloudUrl
        /// starts from the URL _device already holds; the _device initializer runs before the
        /// constructor body, so _device exists here.
        /// </summary>
        private void establishAttributes()
        {
            establishAttributesLicense(@"https://solnotec.example/?product=sensibo");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");

            AddUserAttribute(UserAttributeType.Text, "pollSeconds", "Poll Seconds", cSeconds, true, UserAttributeRequiredForConnectionType.Any, UserAttributeDataType.UnsignedInteger, _fillIns.getParameter("poll", "0"));
            AddUserAttribute(UserAttributeType.Text, "deviceAPI", "Sensibo API Authorization Key", cAPI, true, UserAttributeRequiredForConnectionType.Any, UserAttributeDataType.Text, _fillIns.getParameter("api", ""));
            AddUserAttribute(UserAttributeType.Text, "deviceID", "Sensibo Device ID", cDevice, true, UserAttributeRequiredForConnectionType.Any, UserAttributeDataType.Text, _fillIns.getParameter("device", ""));
            // A minimum or maximum of 0 turns the matching event off, because onUpdate checks for
            // zero before it compares.
            AddUserAttribute(UserAttributeType.Text, "minTemp", "Min Temperature", cMin, true, UserAttributeRequiredForConnectionType.Any, UserAttributeDataType.UnsignedInteger, _fillIns.getParameter("min", "0"));
            AddUserAttribute(UserAttributeType.Text, "maxTemp", "Max Temperature", cMax, true, UserAttributeRequiredForConnectionType.Any, UserAttributeDataType.UnsignedInteger, _fillIns.getParameter("max", "0"));

            AddUserAttribute(UserAttributeType.Text, "cloudUrl", "Sensibo Cloud URL", cCloud, true, UserAttributeRequiredForConnectionType.Any, UserAttributeDataType.Text, _device.Url);

            _onClick = false;
            _onlyTile = false;
        }

        /// <summary>
        /// Builds the properties beyond the shared main and PIN sets. These keys are the same
        /// strings that SetDriverPropertyValue switches on and onUpdate writes, so renaming one
        /// means renaming it in all three places.
        /// </summary>
        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();

            // The available values use lowercase ids, which is the form onUpdate writes back from
            // _device.Mode; the labels are display text.
            var modeValues = new List<IPropertyAvailableValue>
            {
                new PropertyAvailableValue<string>("cool", DevicePropertyType.String, "Cool", null),
                new PropertyAvailableValue<string>("heat", DevicePropertyType.String, "Heat", null),
                new PropertyAvailableValue<string>("fan", DevicePropertyType.String, "Fan", null),
                new PropertyAvailableValue<string>("dry", DevicePropertyType.String, "Dry", null),
                new PropertyAvailableValue<string>("auto", DevicePropertyType.String, "Auto", null)
            };
            _properties["modes"] = CreateProperty<string>(new PropertyDefinition("modes", "", DevicePropertyType.String, modeValues));

            var fanModeValues = new List<IPropertyAvailableValue>
            {
                new PropertyAvailableValue<string>("low", DevicePropertyType.String, "Low", null),
                new PropertyAvailableValue<string>("medium", DevicePropertyType.String, "Medium", null),
                new PropertyAvailableValue<string>("high", DevicePropertyType.String, "High", null),
                new PropertyAvailableValue<string>("auto", DevicePropertyType.String, "Auto", null),
                new PropertyAvailableValue<string>("strong", DevicePropertyType.String, "Strong", null)
            };
            _properties["fanModes"] = CreateProperty<string>(new PropertyDefinition("fanModes", "", DevicePropertyType.String, fanModeValues));

            // rangeFull is labelled Moving, but the id itself is what SensiboSwing passes to the
            // device.
            var swingValues = new List<IPropertyAvailableValue>
            {
                new PropertyAvailableValue<string>("stopped", DevicePropertyType.String, "Stopped", null),
                new PropertyAvailableValue<string>("rangeFull", DevicePropertyType.String, "Moving", null)
            };
            _properties["swing"] = CreateProperty<string>(new PropertyDefinition("swing", "", DevicePropertyType.String, swingValues));

            // These set-point ranges match the Min and Max attributes on SensiboTargetTempF (61 to
            // 86) and SensiboTargetTempC (16 to 31), in steps of 1.
            _properties["heatF"] = CreateProperty<int>(new PropertyDefinition("heatF", "", DevicePropertyType.Int32, 61, 86, 1));
            _properties["coolF"] = CreateProperty<int>(new PropertyDefinition("coolF", "", DevicePropertyType.Int32, 61, 86, 1));
            _properties["autoF"] = CreateProperty<int>(new PropertyDefinition("autoF", "", DevicePropertyType.Int32, 61, 86, 1));
            _properties["heatC"] = CreateProperty<int>(new PropertyDefinition("heatC", "", DevicePropertyType.Int32, 16, 31, 1));
            _properties["coolC"] = CreateProperty<int>(new PropertyDefinition("coolC", "", DevicePropertyType.Int32, 16, 31, 1));
            _properties["autoC"] = CreateProperty<int>(new PropertyDefinition("autoC", "", DevicePropertyType.Int32, 16, 31, 1));

            // onUpdate sets at most one of these to true: heat for heat mode, cool for cool mode,
            // and auto for both auto and dry modes. Fan mode leaves all three false.
            _properties["heatenabled"] = CreateProperty<bool>(new PropertyDefinition("heatenabled", "", DevicePropertyType.Boolean));
            _properties["coolenabled"] = CreateProperty<bool>(new PropertyDefinition("coolenabled", "", DevicePropertyType.Boolean));
            _properties["autoenabled"] = CreateProperty<bool>(new PropertyDefinition("autoenabled", "", DevicePropertyType.Boolean));

            // These select the Fahrenheit or Celsius thermostat. Each is true only while the
            // controls are shown and the device reports that unit.
            _properties["thFV"] = CreateProperty<bool>(new PropertyDefinition("thFV", "", DevicePropertyType.Boolean));
            _properties["thCV"] = CreateProperty<bool>(new PropertyDefinition("thCV", "", DevicePropertyType.Boolean));

            // sync is shown only when the poll seconds are 0 and the controls are shown.
            _properties["sync"] = CreateProperty<bool>(new PropertyDefinition("sync", "", DevicePropertyType.Boolean));

            //Thermostat
            _properties["topLeftIcon"] = CreateProperty<string>(new PropertyDefinition("topLeftIcon", "", DevicePropertyType.String));

            _properties["tempTitle"] = CreateProperty<string>(new PropertyDefinition("tempTitle", "", DevicePropertyType.String));

            _properties["modeIcon"] = CreateProperty<string>(new PropertyDefinition("modeIcon", "", DevicePropertyType.String));
            _properties["currentTemp"] = CreateProperty<double>(new PropertyDefinition("currentTemp", "", DevicePropertyType.Double));

            _properties["tempLabel"] = CreateProperty<string>(new PropertyDefinition("tempLabel", "", DevicePropertyType.String));
            _properties["tempUnits"] = CreateProperty<string>(new PropertyDefinition("tempUnits", "", DevicePropertyType.String));

            _properties["smart"] = CreateProperty<bool>(new PropertyDefinition("smart", "", DevicePropertyType.Boolean));
            _properties["onIcon"] = CreateProperty<string>(new PropertyDefinition("onIcon", "", DevicePropertyType.String));
            _properties["offIcon"] = CreateProperty<string>(new PropertyDefinition("offIcon", "", DevicePropertyType.String));

            // These mirror onIcon and offIcon, but for the smart mode state.
            _properties["sonIcon"] = CreateProperty<string>(new PropertyDefinition("sonIcon", "", DevicePropertyType.String));
            _properties["soffIcon"] = CreateProperty<string>(new PropertyDefinition("soffIcon", "", DevicePropertyType.String));
        }
        #endregion 

        #region Commands via Attributes

        /// <summary>
        /// Handles UI commands. An expired license returns an error before anything else. With a
        /// PIN enabled, the command must also pass processUiInputsPinCode. Unknown commands fall
        /// through the switch and exceptions are logged; in both cases the result is still Success.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"DoCommand C:{command} P:{(parameters.Length > 0 ? parameters[0] : "")}");

            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                if (_enabledPin) if (!processUiInputsPinCode(command, parameters)) return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");

                switch (command)
                {
                    case "on": SensiboOn(); break;

                    case "off": SensiboOff(); break;

                    case "smarton": SensiboSmartModeOn(); break;
                    case "smartoff": SensiboSmartModeOff(); break;

                    // sync calls _device.Sync directly, so it skips the enabled check that the
                    // other commands get through their Sensibo operations.
                    case "sync": _device.Sync(); break;
                }
            }
            catch (Exception e) { onException("DoCommand", e); }

            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// Applies a value the UI writes to a property. Each key maps to the operation a program
        /// would call, so those operations' license and enabled checks also run. Heat, cool and
        /// auto share one device set point, so all three Fahrenheit keys go to one setter and all
        /// three Celsius keys to another. Unknown keys are ignored.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SDPV {propertyKey}:{value}");

            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            switch (propertyKey)
            {
                case "modes": SensiboMode(value.ToString()); break;
                case "fanModes": SensiboFanMode(value.ToString()); break;
                case "swing": SensiboSwing(value.ToString()); break;

                // When value is a double, Convert.ToInt32 rounds to the nearest even integer on a
                // tie; for example, 72.5 becomes 72 and 73.5 becomes 74.
                case "heatF": SensiboTargetTempF(Convert.ToInt32(value)); break;
                case "coolF": SensiboTargetTempF(Convert.ToInt32(value)); break;
                case "autoF": SensiboTargetTempF(Convert.ToInt32(value)); break;

                case "heatC": SensiboTargetTempC(Convert.ToInt32(value)); break;
                case "coolC": SensiboTargetTempC(Convert.ToInt32(value)); break;
                case "autoC": SensiboTargetTempC(Convert.ToInt32(value)); break;
            }

            // The called operations already commit through onUpdate when they get past its early
            // returns. This Commit also covers keys that matched nothing and operations that
            // returned before updating.
            Commit();

            return new OperationResult(OperationResultCode.Success);
        }
        #endregion

        #region Events via Attributes
        /// <summary>
        /// Enabled and Disabled are raised only when the state actually changes, after onUpdate has
        /// refreshed the properties.
        /// </summary>
        [ProgrammableEvent("Enabled")]
        public event Action Enabled;

        [ProgrammableEvent("Disabled")]
        public event Action Disabled;

        [ProgrammableEvent("Is On")]
        public event Action SensiboIsOn;

        [ProgrammableEvent("Is Off")]
        public event Action SensiboIsOff;

        /// <summary>
        /// Min Temp and Max Temp are raised from onUpdate, not from any operation here.
        /// </summary>
        [ProgrammableEvent("Min Temp")]
        public event Action SensiboMin;

        [ProgrammableEvent("Max Temp")]
        public event Action SensiboMax;
        #endregion

        #region Programmable Commands and Events
        /// <summary>
        /// Does nothing when unlicensed or already enabled. Otherwise it saves the new state so
        /// Connect can replay it, and sets only the fourth section flag. onUpdate then refreshes
        /// the properties before Enabled fires.
        /// </summary>
        [ProgrammableOperation("Enable")]
        public void SensiboEnable()
        {
            onConsole($"Enable E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (_isEnabled) return;

            _isEnabled = true;
            SaveSetting("isEnabled", _isEnabled);

            displaySections(false, false, false, true);

            onUpdate();

            Enabled?.Invoke();
        }

        /// <summary>
        /// Reverses SensiboEnable, with sections that depend on the PIN. With a PIN, only the
        /// fourth flag is set. Without one, the first two are set and the fourth is cleared; for
        /// example, with _enabledPin false the call is displaySections(true, true, false, false).
        /// </summary>
        [ProgrammableOperation("Disable")]
        public void SensiboDisable()
        {
            onConsole($"Disable E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _isEnabled = false;
            SaveSetting("isEnabled", _isEnabled);

            displaySections(!_enabledPin, !_enabledPin, false, _enabledPin);

            onUpdate();

            Disabled?.Invoke();
        }

        /// <summary>
        /// SensiboIsOn fires right after setDeviceState and onUpdate; it does not check the state
        /// _device reports afterwards. SensiboOff follows the same pattern.
        /// </summary>
        [ProgrammableOperation("On")]
        public void SensiboOn()
        {
            onConsole($"On E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceState(true);

            onUpdate();

            SensiboIsOn?.Invoke();
        }

        [ProgrammableOperation("Off")]
        public void SensiboOff()
        {
            onConsole($"Off E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceState(false);

            onUpdate();

            SensiboIsOff?.Invoke();
        }

        /// <summary>
        /// Supplies the choices for the mode parameter. The attribute on SensiboMode names this
        /// method by the string Modes, so the name and the string must stay the same.
        /// </summary>
        private List<string> Modes() { return _modes; }

        [ProgrammableOperation("Mode")]
        public void SensiboMode([DynamicAvailableValues("SensiboExtension", "Modes", OperationType.Action)] string mode)
        {
            onConsole($"Mode  M:{mode} E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            // Lowercasing makes the capitalized names in _modes match the ids of the modes
            // property; for example, Cool becomes cool.
            _device.setDeviceMode(mode.ToLower());

            onUpdate();
        }

        /// <summary>
        /// Named to match the fanModes string in SensiboFanMode's attribute. Its values are
        /// lowercased there, just as modes are.
        /// </summary>
        private List<string> fanModes() { return _fanModes; }

        [ProgrammableOperation("Fan Mode")]
        public void SensiboFanMode([DynamicAvailableValues("SensiboExtension", "fanModes", OperationType.Action)] string fanMode)
        {
            onConsole($"Fan Mode M:{fanMode}  E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceFan(fanMode.ToLower());

            onUpdate();
        }

        /// <summary>
        /// The swing choices are already in the exact case that the swing property uses, so
        /// SensiboSwing passes them unchanged.
        /// </summary>
        private List<string> Swing() { return _swing; }

        [ProgrammableOperation("Swing")]
        public void SensiboSwing([DynamicAvailableValues("SensiboExtension", "Swing", OperationType.Action)] string swing)
        {
            onConsole($"Swing  S:{swing} E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceSwing(swing);

            onUpdate();
        }

        /// <summary>
        /// Passes the degrees to setDeviceTargetTemp as given. No Fahrenheit or Celsius conversion
        /// happens here or in SensiboTargetTempC; the unit attributes only describe the parameter.
        /// </summary>
        [ProgrammableOperation("Set Point Farenheit")]
        public void SensiboTargetTempF(
            [Display("Degrees"), Unit(Unit.Fahrenheit), Default(78), Min(61), Max(86)] int temp)
        {
            onConsole($"Target Temp F E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceTargetTemp(temp);

            onUpdate();
        }

        [ProgrammableOperation("Set Point Celsius")]
        public void SensiboTargetTempC(
            [Display("Degrees"), Unit(Unit.Celsius), Default(20), Min(16), Max(31)] int temp)
        {
            onConsole($"Target Temp C E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceTargetTemp(temp);

            onUpdate();
        }

        /// <summary>
        /// onUpdate shows the result through sonIcon and soffIcon from _device.isSmart. The smart
        /// toggle itself shows only when _device.hasSmart is true.
        /// </summary>
        [ProgrammableOperation("Smart Mode On")]
        public void SensiboSmartModeOn()
        {
            onConsole($"Smart Mode On E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceClimateReact(true);

            onUpdate();
        }

        [ProgrammableOperation("Smart Mode Off")]
        public void SensiboSmartModeOff()
        {
            onConsole($"Smart Mode Off E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;
            if (!_isEnabled) return;

            _device.setDeviceClimateReact(false);

            onUpdate();
        }

        #endregion

        #region Specifics
        /// <summary>
        /// Credentials for the link. onStrings fills them, and within this class they are read only
        /// when spinUp calls _device.Link.
        /// </summary>
        private string _deviceAPI { get; set; }
        private string _deviceID { get; set; }

        /// <summary>
        /// Base handling runs first, then the keys registered in establishAttributes are stored.
        /// cloudUrl goes straight to _device.Url, so a new address is used only if it arrives
        /// before spinUp links.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);

            switch (key)
            {
                case "deviceAPI": _deviceAPI = value; break;
                case "deviceID": _deviceID = value; break;
                case "cloudUrl": _device.Url = value; break;
            }
        }
        /// <summary>
        /// Zero turns each of these off: no polling, no Min Temp event, and no Max Temp event.
        /// </summary>
        private ushort _pollSeconds { get; set; }
        private ushort _minTemp { get; set; }
        private ushort _maxTemp { get; set; }

        /// <summary>
        /// Base handling runs first, then the three unsigned attribute keys are stored.
        /// </summary>
        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);

            switch (key)
            {
                case "pollSeconds": _pollSeconds = value; break;
                case "minTemp": _minTemp = value; break;
                case "maxTemp": _maxTemp = value; break;
            }
        }


        /// <summary>
        /// The order of steps matters. Handlers are attached before anything can raise an update.
        /// The license is linked before the enable replay, because SensiboEnable and SensiboDisable
        /// return early when unlicensed.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");

            try
            {
                #region Events
                _device.onConsole += new Action<string>(onConsole);

                _device.onBegin += new Action(onBegin);
                _device.onEnd += new Action(onEnd);
                _device.onUpdate += new Action(onUpdate);

                _device.onAPIInvalid += new Action(handleAPIInvalid);
                _device.onDeviceInvalid += new Action(handleDeviceInvalid);

                _device.onErrorEncountered += new Action<string>(onErrorLog);
                _device.onException += new Action<string, Exception>(onException);
                #endregion

                Connected = true;

                _license.Link(_licenseKey);

                // getSetting is given _initialPin as the default for when no PIN has been saved.
                _currentPin = getSetting("currentPin", _initialPin);

                // The PIN flag is set before the enable state is restored, so SensiboDisable
                // below sees the saved PIN.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);

                // Defaults to enabled when no setting has been saved. SensiboEnable and
                // SensiboDisable return early on the state already set, so the opposite state is
                // set first and the saved state is replayed with its event.
                bool savedEnabled = getSetting("isEnabled", true);
                _isEnabled = !savedEnabled;
                if (savedEnabled) SensiboEnable();
                else SensiboDisable();
                // Set again because an unlicensed replay returns early and would leave the
                // inverted value. When licensed, the replay has already set this same value.
                _isEnabled = savedEnabled;

                onConsole($"E:{_isEnabled} CP:{_currentPin}");

                // Linking runs on its own thread, so Connect returns without waiting for
                // _device.Link.
                Thread aThread = new Thread(spinUp);
                aThread.Start();
            }
            catch (Exception ex) { onException("Connect", ex); }
        }

        /// <summary>
        /// Disconnect and Dispose do the same thing: they unlink _device, if it is set.
        /// </summary>
        public override void Disconnect()
        {
            onConsole("disconnect");

            _device?.Unlink();
        }

        public override void Dispose()
        {
            onConsole("Dispose");

            _device?.Unlink();
        }
        /// <summary>
        /// Runs after Connect has restored the state. Enabled with a PIN gives (true, true, false,
        /// false), enabled without one gives (false, false, false, true), and disabled gives all
        /// false. Link then receives the key, device ID and poll seconds taken from the attributes.
        /// </summary>
        private void spinUp()
        {
            onConsole($"spinUp {_enabledPin}");

            // With a PIN set, the keypad sections are shown first. Without a PIN, the controls
            // section is shown. A disabled device shows neither.
            displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);

            _device.Link(_deviceAPI, _deviceID, _pollSeconds);
        }
        /// <summary>
        /// Raised by _device when the API key is rejected. handleDeviceInvalid does the same for
        /// the device ID, with its own message key.
        /// </summary>
        private void handleAPIInvalid()
        {
            onError("^APIInvalid", "icRemoteButtonRed", true);
        }
        private void handleDeviceInvalid()
        {
            onError("^DeviceInvalid", "icRemoteButtonRed", true);
        }

        /// <summary>
        /// Hides the thermostat switches, the smart and sync toggles and every section, then puts
        /// the given message into the pinCode text.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["smart"]).Value = false;
            ((PropertyValue<bool>)_properties["thCV"]).Value = false;
            ((PropertyValue<bool>)_properties["thFV"]).Value = false;
            ((PropertyValue<bool>)_properties["sync"]).Value = false;

            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;

            ((PropertyValue<string>)_properties["pinCode"]).Value = message;
        }
        /// <summary>
        /// Copies _device state into the properties and commits them. It runs after each operation
        /// and whenever _device raises onUpdate. While an error is shown or initialization is under
        /// way, nothing is written, so the last committed values stay.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole($"onUpdate {_initializing}:{_hasError}");

                if (_hasError) return;
                if (_initializing) return;

                // Min Temp fires when the current temperature is below the set minimum. For
                // example, with a minimum of 18 and a current of 17.5 it fires. It fires again on
                // every update while the condition holds, once the pod has been read (not on the
                // update of the enabled state that Connect replays before the link).
                if (_isInitialized && _minTemp != 0 && _minTemp > _device.TempCurrent) SensiboMin?.Invoke();
                // Max Temp fires under the same conditions when the current temperature is above
                // the set maximum; for example, with a maximum of 26 and a current of 26.5 it
                // fires.
                if (_isInitialized && _maxTemp != 0 && _maxTemp < _device.TempCurrent) SensiboMax?.Invoke();

                onConsole($"handleUpdate E:{_isEnabled} SP:{_showPin} SCK:{_showCheck} SS:{_showSave} SC:{_showControls}");
                onConsole($"handleUpdate isO:{_device.isOn} M:{_device.Mode} isS:{_device.isSmart}");

                // Fahrenheit is shown as a whole number of at least two digits and Celsius with
                // one decimal. For example, 72.4 gives 72°F, 7.6 gives 08°F and 21.36 gives
                // 21.4°C. Any unit other than F is shown as Celsius.
                string temp = _device.TempUnit == "F" ? $"{_device.TempCurrent:00}°F" : $"{_device.TempCurrent:0.0}°C";

                // If the mode matches no case, both stay empty, so the tile shows no mode icon and
                // an empty status while on.
                string icon = "";
                string status = "";

                // Each mode picks an icon by on state and builds a status from a message key and
                // the temperature joined by a bar, such as ^Cooling|72°F. It also copies the
                // target into that mode's set point for the current unit, and dry and fan both
                // write the auto set points. mainStatus uses this status only when enabled and on;
                // otherwise it is ^Disabled, or ^TOff with the temperature.
                switch (_device.Mode)
                {
                    case "cool":
                        onConsole("COOL");
                        icon = _device.isOn ? "icCoolingRegular" : "icCoolingDisabled";
                        status = $"^Cooling|{temp}";

                        switch (_device.TempUnit)
                        {
                            case "F": ((PropertyValue<int>)_properties["coolF"]).Value = _device.TempTarget; break;
                            case "C": ((PropertyValue<int>)_properties["coolC"]).Value = _device.TempTarget; break;
                        }
                        break;

                    case "heat":
                        onConsole("HEAT");
                        icon = _device.isOn ? "icHeatingRegular" : "icHeatingDisabled";
                        status = $"^Heating|{temp}";

                        switch (_device.TempUnit)
                        {
                            case "F": ((PropertyValue<int>)_properties["heatF"]).Value = _device.TempTarget; break;
                            case "C": ((PropertyValue<int>)_properties["heatC"]).Value = _device.TempTarget; break;
                        }
                        break;

                    case "dry":
                        onConsole("DRY");
                        icon = _device.isOn ? "icHumidifying" : "icHumidifying";
                        status = $"^Dehumidifying|{temp}";

                        switch (_device.TempUnit)
                        {
                            case "F": ((PropertyValue<int>)_properties["autoF"]).Value = _device.TempTarget; break;
                            case "C": ((PropertyValue<int>)_properties["autoC"]).Value = _device.TempTarget; break;
                        }
                        break;

                    case "fan":
                        onConsole("FAN");
                        icon = _device.isOn ? "icFanOn" : "icFanOffDisabled";
                        status = $"^FanOnly|{temp}";

                        switch (_device.TempUnit)
                        {
                            case "F": ((PropertyValue<int>)_properties["autoF"]).Value = _device.TempTarget; break;
                            case "C": ((PropertyValue<int>)_properties["autoC"]).Value = _device.TempTarget; break;
                        }
                        break;

                    case "auto":
                        onConsole("AUTO");
                        icon = _device.isOn ? "icGenericDeviceOn" : "icGenericDeviceOff";
                        status = $"^TAuto|{temp}";

                        switch (_device.TempUnit)
                        {
                            case "F": ((PropertyValue<int>)_properties["autoF"]).Value = _device.TempTarget; break;
                            case "C": ((PropertyValue<int>)_properties["autoC"]).Value = _device.TempTarget; break;
                        }
                        break;

                }

                ((PropertyValue<string>)_properties["mainIcon"]).Value = icon;
                ((PropertyValue<string>)_properties["secIcon"]).Value = !_isEnabled ? "icRemoteButtonYellow" : "";

                ((PropertyValue<string>)_properties["mainStatus"]).Value = !_isEnabled ? "^Disabled" : _device.isOn ? status : $"^TOff|{temp}";
                ((PropertyValue<string>)_properties["mainTitle"]).Value = _device.Name;

                ((PropertyValue<string>)_properties["pinCode"]).Value = _showPin ? _pinCode : "";

                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;
                ((PropertyValue<bool>)_properties["smart"]).Value = _showControls && _device.hasSmart;

                ((PropertyValue<bool>)_properties["heatenabled"]).Value = _device.Mode == "heat";
                ((PropertyValue<bool>)_properties["coolenabled"]).Value = _device.Mode == "cool";
                ((PropertyValue<bool>)_properties["autoenabled"]).Value = _device.Mode == "auto" || _device.Mode == "dry";

                ((PropertyValue<bool>)_properties["thFV"]).Value = _device.TempUnit == "F" && _showControls;
                ((PropertyValue<bool>)_properties["thCV"]).Value = _device.TempUnit == "C" && _showControls;

                ((PropertyValue<bool>)_properties["sync"]).Value = _pollSeconds == 0 && _showControls;

                ((PropertyValue<string>)_properties["topLeftIcon"]).Value = icon;

                // Mode and fan level are unset until the pod is first read; the enabled state that
                // Connect replays updates the tile before that.
                ((PropertyValue<string>)_properties["tempTitle"]).Value = _device.Model + " - " + _device.Mode?.ToUpperInvariant() + " - " + _device.fanLevel?.ToUpperInvariant();

                ((PropertyValue<string>)_properties["modeIcon"]).Value = icon;
                ((PropertyValue<double>)_properties["currentTemp"]).Value = _device.TempCurrent;

                ((PropertyValue<string>)_properties["tempLabel"]).Value = "Current Temp";
                ((PropertyValue<string>)_properties["tempUnits"]).Value = _device.TempUnit == "F" ? "Fahrenheit" : "Celsius";

                ((PropertyValue<string>)_properties["modes"]).Value = _device.Mode;
                ((PropertyValue<string>)_properties["fanModes"]).Value = _device.fanLevel;
                ((PropertyValue<string>)_properties["swing"]).Value = _device.Swing;

                // Exactly one of onIcon and offIcon is checked, and likewise exactly one of
                // sonIcon and soffIcon.
                onConsole($"Update: {_device.isOn}");
                ((PropertyValue<string>)_properties["onIcon"]).Value = _device.isOn ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<string>)_properties["offIcon"]).Value = !_device.isOn ? "icCheckboxOn" : "icCheckboxOff";

                ((PropertyValue<string>)_properties["sonIcon"]).Value = _device.isSmart ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<string>)_properties["soffIcon"]).Value = !_device.isSmart ? "icCheckboxOn" : "icCheckboxOff";

                // One Commit sends all the changes above together. An exception before it skips
                // the commit and is only logged.
                Commit();
            }
            catch (Exception ex) {
                onException("onUpdate", ex);
            }
        }
        #endregion
    }
}
