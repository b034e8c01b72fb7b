/*
 * Presents one Tekmar thermostat as a Crestron extension tile, turning UI writes and programmable
 * operations into mode, fan and setpoint requests passed to the owning TekmarPlatformGateway.
 * Setup runs in the constructor: user attributes are declared first, then the UI properties. The
 * base class delivers the configured values through onStrings, onBools and onUShorts, and Connect
 * then copies them onto the device. The gateway calls onTekmarUpdate, onTekmarTemperature and
 * onTekmarDemand. These republish every property in onUpdate and raise the programmable events for
 * temperature limits, demand changes and excessive demand. Each control path first checks the
 * license, and the pin code when one is set.
 */
using System;
using System.Collections.Generic;

using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using System.Timers;

using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

using System.Collections.Generic;
using Crestron.RAD.Common.Functionalities.ComPortSpec;
using Crestron.RAD.Common.Functionalities.Relay;
using Crestron.RAD.Common.Functionalities.Uart;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Templates;

using SOLNOTEC.Support;
using SOLNOTEC.Platform;
using SOLNOTEC.Devices;
using SOLNOTEC.Gateway;

using Crestron.RAD.Common.Attributes.Programming;

namespace SOLNOTEC.Tekmar.Devices
{
    public class TekmarDeviceTHExtension : SOLNOTECGatewayExtension, ITekmarExtension, IPlatformExtension
    {
        #region "Declarations"
        /// <summary>
        /// Help texts shown beside the user attributes declared in establishAttributes; each
        /// zero-means-off text matches the checks in onTemperature and the demand timer configured
        /// in Connect.
        /// </summary>
        private const string cPin = "Enter initial numeric PIN code.  Leave blank to disable PIN.";
        private const string cZone = "Name of Zone to display on the UI";
        private const string cHumidity = "Checked if humidity feedback is to be displayed, if not leave unchecked.";
        private const string cFans = "Checked if fan modes are to be displayed, if not leave unchecked.";
        private const string cMaxTemp = "If current temp goes above this value an event will be triggered.  Enter zero to turn off this feature.";
        private const string cMinTemp = "If current temp goes below this value an event will be triggered.  Enter zero to turn off this feature.";
        private const string cDemand = "If demand (i.e. cooling or heating) stays on longer than this value and event will be triggered.  Enter zero to turn off this feature.";
        #endregion

        #region "Local Properties"
        private SOLNOTEC.Platform.TekmarPlatformGateway _owner { get; set; }
        private SOLNOTEC.Devices.TekmarDevice _device { get; set; }
        private SOLNOTEC.Support.SOLNOTECTimer _demandTimer { get; set; }
        /// <summary>
        /// Read-only view of the base class's license flag, which is not assigned in this class;
        /// every operation below returns early while it is false.
        /// </summary>
        private bool isLicensed => _isLicensed;
        /// <summary>
        /// Captured once from the gateway in the constructor, so it decides which setpoint
        /// operation SetDriverPropertyValue calls for the life of this instance.
        /// </summary>
        private bool _isFarenheit { get; set; }
        #endregion

        public TekmarDeviceTHExtension(SOLNOTEC.Platform.TekmarPlatformGateway owner, SOLNOTEC.Devices.TekmarDevice device)
        {
            _owner = owner;
            _device = device;
            _isFarenheit = owner.isFahrenheit;
            // The ID is zero-padded to four digits, so device ID 7 becomes "0007".
            ID = string.Format("{0:0000}", device.ID);
            Name = device.Name;
            Desc = "Tekmar " + device.Type + " Thermostat";
            Manuf = "Tekmar";
            Model = device.Type.ToString();
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform = owner;
            // The debug and license events of the gateway are subscribed here, before any
            // attributes or properties exist.
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            // Attributes must be declared before the properties, and both before Connect, which
            // reads the values the attributes deliver.
            establishAttributes();
            establishProperties();
        }

        //  External Calls
        public void onTekmarUpdate()
        {
            onUpdate();
        }
        public void onTekmarTemperature()
        {
            onTemperature();
        }
        public void onTekmarDemand()
        {
            onDemand();
        }
        #region "Device Setup"
        private void establishAttributes()
        {
            // The shared screen and pin-code attributes come first; the empty default pin leaves
            // the pin disabled unless the installer enters one.
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");

            AddUserAttribute(
                attributeType: Crestron.RAD.Common.Enums.UserAttributeType.Custom,
                name: "zoneName", displayName: "Zone Name", description: cZone, isRequired: true,
                requiredForConnection: Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.After,
                dataType: Crestron.RAD.Common.Enums.UserAttributeDataType.String, defaultValue: _device.Name);

            // The humidity option is offered only for devices that report humidity; elsewhere
            // _showHumidity stays false, and onUpdate also requires hasHum before showing humidity
            // controls.
            if (_device.hasHum)
                AddUserAttribute(
                    attributeType: Crestron.RAD.Common.Enums.UserAttributeType.Custom,
                    name: "showHumidity", displayName: "Show Humidity Feedback", description: cHumidity, isRequired: true,
                    requiredForConnection: Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.After,
                    dataType: Crestron.RAD.Common.Enums.UserAttributeDataType.Boolean, defaultValue: "true");

            AddUserAttribute(
                attributeType: Crestron.RAD.Common.Enums.UserAttributeType.Custom,
                name: "showFan", displayName: "Show Fan Modes", description: cFans, isRequired: true,
                requiredForConnection: Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.After,
                dataType: Crestron.RAD.Common.Enums.UserAttributeDataType.Boolean, defaultValue: "true");

            // The three numeric limits default to "0", which turns each feature off. onUShorts
            // stores them in _minTemp, _maxTemp and _demandMinutes.
            AddUserAttribute(
                attributeType: Crestron.RAD.Common.Enums.UserAttributeType.Custom,
                name: "maxTemp", displayName: "Maximum Temperature", description: cMaxTemp, isRequired: true,
                requiredForConnection: Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.After,
                dataType: Crestron.RAD.Common.Enums.UserAttributeDataType.Number, defaultValue: "0");
            AddUserAttribute(
                attributeType: Crestron.RAD.Common.Enums.UserAttributeType.Custom,
                name: "minTemp", displayName: "Minimum Temperature", description: cMinTemp, isRequired: true,
                requiredForConnection: Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.After,
                dataType: Crestron.RAD.Common.Enums.UserAttributeDataType.Number, defaultValue: "0");
            AddUserAttribute(
                attributeType: Crestron.RAD.Common.Enums.UserAttributeType.Custom,
                name: "demandMinutes", displayName: "Maximum Demand Minutes", description: cDemand, isRequired: true,
                requiredForConnection: Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.After,
                dataType: Crestron.RAD.Common.Enums.UserAttributeDataType.Number, defaultValue: "0");

            _onClick = false;
            _onlyTile = false;

            // Names the same TH.xml layout that GetUiDefinition loads.
            xmlVersion = "TH.xml";
        }
        private void establishProperties()
        {
            onConsole("Tekmar TH establishProperties");

            establishPropertiesMain();
            establishPropertiesPincode();

            _properties["modes"] = CreateProperty<string>(_device.displayModes);
            _properties["fanModes"] = CreateProperty<string>(_device.displayFanModes);

            // The setpoint properties are typed by the device scale: ushort when Scale is true,
            // double otherwise. onUpdate casts them with the same Scale test, so the two branches
            // must stay in step or the casts fail.
            if (_device.Scale)
            {
                _properties["heatS"] = CreateProperty<ushort>(_device.displayHeat);
                _properties["coolS"] = CreateProperty<ushort>(_device.displayCool);
                _properties["slabS"] = CreateProperty<ushort>(_device.displaySlab);
                _properties["autoS"] = CreateProperty<ushort>(_device.displayAuto);
            }
            else
            {
                _properties["heatS"] = CreateProperty<double>(_device.displayHeat);
                _properties["coolS"] = CreateProperty<double>(_device.displayCool);
                _properties["slabS"] = CreateProperty<double>(_device.displaySlab);
                _properties["autoS"] = CreateProperty<double>(_device.displayAuto);
            }
            // These properties get default values here; onUpdate fills them, and onClear resets
            // the visibility flags among them.
            _properties["heatenabled"] = CreateProperty<bool>(new PropertyDefinition("heatenabled", "", DevicePropertyType.Boolean));
            _properties["coolenabled"] = CreateProperty<bool>(new PropertyDefinition("coolenabled", "", DevicePropertyType.Boolean));
            _properties["autoenabled"] = CreateProperty<bool>(new PropertyDefinition("autoenabled", "", DevicePropertyType.Boolean));
            _properties["thV"] = CreateProperty<bool>(new PropertyDefinition("thFV", "", DevicePropertyType.Boolean));
            _properties["controlsMode"] = CreateProperty<bool>(new PropertyDefinition("controlsMode", "", DevicePropertyType.Boolean));
            _properties["controlsFan"] = CreateProperty<bool>(new PropertyDefinition("controlsFan", "", DevicePropertyType.Boolean));
            _properties["controlsHum"] = CreateProperty<bool>(new PropertyDefinition("controlsHum", "", DevicePropertyType.Boolean));
            _properties["humidity"] = CreateProperty<string>(new PropertyDefinition("humidity", "", DevicePropertyType.String));
            _properties["topLeftIcon"] = CreateProperty<string>(new PropertyDefinition("topLeftIcon", "", DevicePropertyType.String));
            _properties["tempTitle"] = CreateProperty<string>(new PropertyDefinition("tempTitle", "", DevicePropertyType.String));
            _properties["modeIcon"] = CreateProperty<string>(new PropertyDefinition("modeIcon", "", DevicePropertyType.String));
            _properties["currentTemp"] = CreateProperty<double>(new PropertyDefinition("currentTemp", "", DevicePropertyType.Temperature));
            _properties["tempLabel"] = CreateProperty<string>(new PropertyDefinition("tempLabel", "", DevicePropertyType.String));
            _properties["tempUnits"] = CreateProperty<string>(new PropertyDefinition("tempUnits", "", DevicePropertyType.String));
        }
        #endregion
        #region "Local Access"
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // Each command is logged with only its first parameter.
            onConsole("Tekmar TH DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));

            // The license is checked before the pin, so an expired license reports "License
            // Expired" even when the pin is wrong.
            if (!_isLicensed)
                return new OperationResult(Crestron.RAD.Common.Interfaces.ExtensionDevice.OperationResultCode.Error, "License Expired");
            try
            {

                // With a pin set, processUiInputsPinCode sees each command first, and a false
                // result refuses the command.
                if (_enabledPin)
                    if (!processUiInputsPinCode(command, parameters))
                        return new OperationResult(Crestron.RAD.Common.Interfaces.ExtensionDevice.OperationResultCode.Error, "Invalid Pin Code");

                // Only "lock" is matched, and it does nothing; every command that gets past the
                // checks reports Success.
                switch (command)
                {
                    case "lock":
                        break;
                }
            }
            catch (Exception E)
            {
                // Exceptions are logged, and Success is still returned below.
                onException("DoCommand", E);
            }
            return new OperationResult(Crestron.RAD.Common.Interfaces.ExtensionDevice.OperationResultCode.Success);

        }
        #endregion
        /// <summary>
        /// Values written from the UI for the properties made in establishProperties arrive here.
        /// Each key is routed to the same programmable operation a program would call, so the
        /// license check and the onUpdate refresh happen there.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            try
            {

                onConsole(string.Format("Tekmar TH {0} SDPV {1}:{2}  F:{3}", _device.ID, propertyKey, value, _isFarenheit));

                switch (propertyKey)
                {
                    case "modes":
                        TekmarMode(value.ToString());
                        break;
                    case "fanModes":
                        TekmarFanMode(value.ToString());
                        break;
                    case "heatS":
                        // The unit flag from the gateway picks the operation. Both operations pass
                        // temp to changeDeviceSetpoint unchanged, so the value must already be in
                        // the gateway's scale. A heat slider at 70 on a Fahrenheit system calls
                        // TekmarTargetTempF(70, "heat").
                        if (_isFarenheit)
                            TekmarTargetTempF(Convert.ToDouble(value), "heat");
                        else
                            TekmarTargetTempC(Convert.ToDouble(value), "heat");
                        break;
                    case "coolS":
                        if (_isFarenheit)
                            TekmarTargetTempF(Convert.ToDouble(value), "cool");
                        else
                            TekmarTargetTempC(Convert.ToDouble(value), "cool");
                        break;
                }

                // Commit runs for every key, including those not matched above, such as slabS and
                // autoS.
                Commit();
            }
            catch (Exception E)
            {
                onException("SDPV", E);
            }
            return new OperationResult(Crestron.RAD.Common.Interfaces.ExtensionDevice.OperationResultCode.Success);
        }
        /// <summary>
        /// Supplies the mode choices for TekmarMode. The DynamicAvailableValues attribute names
        /// this method by the string "Modes", so renaming it means changing that string as well.
        /// </summary>
        List<string> Modes()
        {
            return (_device.Modes);
        }
        [Crestron.RAD.Common.Attributes.Programming.ProgrammableOperation("Mode")]
        public void TekmarMode(
                        [Crestron.RAD.Common.Attributes.Programming.DynamicAvailableValues("TekmarDeviceTHExtension", "Modes", Crestron.RAD.Common.Attributes.Programming.OperationType.Get)]
                        string mode)
        {
            try
            {
                onConsole(string.Format("Tekmar TH {0} Mode  M:{1}L:{2}", _device.ID, mode, isLicensed));
                if (!isLicensed)
                    return;
                // onUpdate runs before the mode request is passed to the gateway.
                onUpdate();
                _owner.setDeviceMode(_device, mode);
                // Events are matched without regard to case, so "Heat" raises ModeisHeat. Any
                // other mode is still sent to the gateway but raises no event. A null mode throws
                // here, after the gateway call, and is logged.
                switch (mode.ToLower())
                {
                    case "off":
                        ModeisOff?.Invoke();
                        break;
                    case "heat":
                        ModeisHeat?.Invoke();
                        break;
                    case "cool":
                        ModeisCool?.Invoke();
                        break;
                    case "auto":
                        ModeisAuto?.Invoke();
                        break;
                }
            }
            catch (Exception Ex)
            {
                onException(string.Format("Mode {0} ", _device.ID), Ex);
            }
        }

        /// <summary>
        /// Source of the fan choices for TekmarFanMode, bound by the name string "fanModes" in the
        /// attribute below.
        /// </summary>
        List<string> fanModes()
        {
            return (_device.FanModes);
        }
        [Crestron.RAD.Common.Attributes.Programming.ProgrammableOperation("Fan Mode")]
        public void TekmarFanMode(
                        [Crestron.RAD.Common.Attributes.Programming.DynamicAvailableValues("TekmarDeviceTHExtension", "fanModes", Crestron.RAD.Common.Attributes.Programming.OperationType.Get)]
                        string fanMode)
        {

            try
            {
                onConsole(string.Format("Tekmar TH {0} Fan Mode M:{1}  L:{2}", _device.ID, fanMode, isLicensed));
                // A null or empty fan mode is ignored, like an unlicensed call, so nothing is
                // sent.
                if ((!isLicensed) || String.IsNullOrEmpty(fanMode)) return;
                onUpdate();
                _owner.setDeviceFanMode(_device, fanMode);
            }
            catch (Exception Ex)
            {
                onException(string.Format("FanMode {0} ", _device.ID), Ex);
            }
        }


        /// <summary>
        /// The setpoint choices offered for both setpoint operations through the "SetPoints" name
        /// string.
        /// </summary>
        List<string> _setpoints = new List<string>() { "cool", "heat" };
        List<string> SetPoints()
        {
            return (_setpoints);
        }

        [Crestron.RAD.Common.Attributes.Programming.ProgrammableOperation("Set Point Fahrenheit")]
        public void TekmarTargetTempF([Crestron.RAD.Common.Attributes.Programming.Display("Degrees")]
                                        [Crestron.RAD.Common.Attributes.Programming.Unit(Crestron.RAD.Common.Enums.Unit.Fahrenheit)]
                                        double temp,
                                        [Crestron.RAD.Common.Attributes.Programming.DynamicAvailableValues("TekmarDeviceTHExtension", "SetPoints", Crestron.RAD.Common.Attributes.Programming.OperationType.Get)]
                                        string setpoint)
        {
            onConsole(string.Format("Tekmar TH {0} Set Point F T:{1} L:{2}", _device.ID, temp, isLicensed));
            if (!isLicensed)
                return;

            onUpdate();
            // Only the exact text "cool" selects the cooling setpoint; any other value, including
            // "Cool" or "auto", sets the heating setpoint.
            _owner.changeDeviceSetpoint(_device, (setpoint == "cool" ? tkmMode.Cool : tkmMode.Heat), temp);
            if (_demandTimer != null) _demandTimer.Dispose();
        }

        /// <summary>
        /// Same path as TekmarTargetTempF; the Celsius unit attribute changes only how the value is
        /// offered to programmers, not what is sent.
        /// </summary>
        [Crestron.RAD.Common.Attributes.Programming.ProgrammableOperation("Set Point Celsius")]
        public void TekmarTargetTempC([Crestron.RAD.Common.Attributes.Programming.Display("Degrees")]
                                        [Crestron.RAD.Common.Attributes.Programming.Unit(Crestron.RAD.Common.Enums.Unit.Celcius)]
                                        double temp,
                                        [Crestron.RAD.Common.Attributes.Programming.DynamicAvailableValues("TekmarDeviceTHExtension", "SetPoints", Crestron.RAD.Common.Attributes.Programming.OperationType.Get)]
                                        string setpoint)
        {
            onConsole(string.Format("Tekmar TH {0} Set Point C T:{1} L:{2}", _device.ID, temp, isLicensed));
            if (!isLicensed)
                return;

            onUpdate();
            _owner.changeDeviceSetpoint(_device, (setpoint == "cool" ? tkmMode.Cool : tkmMode.Heat), temp);
            if (_demandTimer != null) _demandTimer.Dispose();
        }

        #region "Status"

        /// <summary>
        /// Each bound is checked on its own, and a bound of 0 skips its check. With minTemp 65 and
        /// a reading of 63, TempIsLow fires. It fires again on every call while the reading stays
        /// out of range, not only when the reading crosses the limit.
        /// </summary>
        public void onTemperature()
        {
            onConsole(string.Format("Tekmar TH {0} onTemperature T:{1} MIN:{2} MAX:{3} ", _device.ID, _device.Temp, _minTemp, _maxTemp));
            if ((_minTemp != 0) && (_device.Temp < _minTemp))
                TempIsLow?.Invoke();
            if ((_maxTemp != 0) && (_device.Temp > _maxTemp))
                TempIsHigh?.Invoke();
        }

        /// <summary>
        /// Heating or cooling demand starts the device's demand timer, and no demand stops it. When
        /// the timer expires, the handler attached in Connect raises ExcessiveDemand. The Demand
        /// events themselves are raised in onUpdate.
        /// </summary>
        public void onDemand()
        {
            onConsole(string.Format("Tekmar TH {0} onDemand {1}", _device.ID, _device.Demand));
            switch (_device.Demand)
            {
                case tkmDemand.None:
                    _device.stopDemandTimer();
                    break;
                case tkmDemand.Heat:
                    _device.startDemandTimer();
                    break;
                case tkmDemand.Cool:
                    _device.startDemandTimer();
                    break;
            }
        }
        /// <summary>
        /// The mode events are raised only by TekmarMode, when a mode is requested here, not when
        /// the thermostat reports a change.
        /// </summary>
        [ProgrammableEvent("Mode is Off")]
        public event Action ModeisOff;
        [ProgrammableEvent("Mode is Cool")]
        public event Action ModeisCool;
        [ProgrammableEvent("Mode is Heat")]
        public event Action ModeisHeat;
        [ProgrammableEvent("Mode is Auto")]
        public event Action ModeisAuto;

        /// <summary>
        /// Raised by onUpdate only when demand changes, using _isHeating and _isCooling to remember
        /// the previous state.
        /// </summary>
        [ProgrammableEvent("Demand is None")]
        public event Action DemandNone;
        [ProgrammableEvent("Demand is Cooling")]
        public event Action DemandCooling;
        [ProgrammableEvent("Demand is Heating")]
        public event Action DemandHeating;

        [ProgrammableEvent("Temperature is High")]
        public event Action TempIsHigh;
        [ProgrammableEvent("Temperature is Low")]
        public event Action TempIsLow;
        [ProgrammableEvent("Demand is Excessive")]
        public event Action ExcessiveDemand;
        #endregion
        #region "Connect"
        private string _zoneName { get; set; }

        /// <summary>
        /// The base class handles each value first; this override only keeps the zone name, which
        /// Connect copies to the device and onUpdate shows as the title.
        /// </summary>
        protected override void onStrings(string key, string value)
        {
            base.onStrings(key, value);
            switch (key)
            {
                case "zoneName":
                    _zoneName = value;
                    break;
            }
        }
        /// <summary>
        /// The previous demand state, used by onUpdate to raise each demand event once per change
        /// instead of on every refresh.
        /// </summary>
        private bool _isCooling { get; set; }
        private bool _isHeating { get; set; }

        private bool _showHumidity { get; set; }
        private bool _showFan { get; set; }

        /// <summary>
        /// _onHome and _onRoom set here decide which page markers GetUiDefinition switches on.
        /// </summary>
        protected override void onBools(string key, bool value)
        {
            base.onBools(key, value);
            switch (key)
            {
                case "showHumidity":
                    _showHumidity = value;
                    break;
                case "showFan":
                    _showFan = value;
                    break;
                case "onHome":
                    _onHome = value;
                    break;
                case "onRoom":
                    _onRoom = value;
                    break;
            }

        }
        /// <summary>
        /// All values arrive as ushorts, so limits are whole numbers in the gateway's scale and
        /// cannot be negative.
        /// </summary>
        private ushort _pollSeconds { get; set; }
        private ushort _minTemp { get; set; }
        private ushort _maxTemp { get; set; }


        private ushort _demandMinutes { get; set; }
        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);
            switch (key)
            {
                case "pollSeconds":
                    _pollSeconds = value;
                    break;
                case "minTemp":
                    _minTemp = value;
                    break;
                case "maxTemp":
                    _maxTemp = value;
                    break;
                case "demandMinutes":
                    _demandMinutes = value;
                    break;
            }
        }

        public override void Connect()
        {
            // Runs after the attribute values have been delivered, and applies them to the device
            // and the pin state.
            onConsole(string.Format("Tekmar TH {0} Connect {1}", _device.ID, _device.Name));
            try
            {
                onConsole(string.Format("TH  {0} M:{1}", _device.ID, _demandMinutes));
                // The timer is configured from demandMinutes before the expiry handler is
                // attached, in place of the one an earlier Connect attached. It must happen here, after the ushort settings have been delivered
                // through onUShorts.
                _device.DemandTimer(_demandMinutes);
                _device.onTimerExpired = () => ExcessiveDemand?.Invoke();

                onConsole(string.Format("TH {0} CP:{1}", _device.ID, _initialPin));
                // A pin saved earlier under "currentPin" takes precedence over the configured
                // initial pin; an empty result turns the pin check in DoCommand off.
                _currentPin = getSetting<string>("currentPin", _initialPin);
                _enabledPin = (!String.IsNullOrEmpty(_currentPin));

                // Copies the configured zone name and display options onto the shared device
                // object.
                _device.Name = _zoneName;
                _device.showFan = _showFan;
                _device.showHumidity = _showHumidity;

                // With a pin set, the first two sections are shown and the controls are hidden;
                // without one, only the controls are shown.
                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
                // _isInitialized must be true before the onUpdate below, because onUpdate returns
                // early until it is set.
                _initializing = false;
                _isInitialized = true;
                Connected = true;
                onUpdate();
            }
            catch (Exception E)
            {
                onException(string.Format("Tekmar TH {0} Connect {1}", _device.ID, _device.Name), E);
            }

        }
        #endregion

        #region "Rest of Template"
        /// <summary>
        /// Reads TH.xml from the given folder and switches the home-page and room-page flags on
        /// when configured. Any read failure is logged and returns an empty definition.
        /// </summary>
        protected override string GetUiDefinition(string uiFolderPath)
        {
            string xml;
            try
            {
                string uiFile = uiFolderPath + "/TH.xml";

                onConsole(string.Format("Tekmar TH {0} getUIDefinition H:{1} R:{2}   {3}", _device.ID, _onHome, _onRoom, uiFile));
                string xmlFileAsString = System.IO.File.ReadAllText(uiFile);

                // Replace changes every occurrence, so each `showinhomepage="#false"` marker in
                // the file becomes "#true" when _onHome is set. The room-page replacement works on
                // the result of this step.
                string homeXml = _onHome ? xmlFileAsString.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"") : xmlFileAsString;
                xml = _onRoom ? homeXml.Replace("showinroompage=\"#false\"", "showinroompage=\"#true\"") : homeXml;
            }
            catch (Exception E)
            {
                onException(string.Format("TH {0} GetUiDefiniton", _device.ID), E);
                xml = "";
            }
            return xml;

        }
        /// <summary>
        /// Only adds a log line before deferring to the base class; the gateway event subscriptions
        /// made in the constructor are not removed here.
        /// </summary>
        public override void Dispose()
        {
            onConsole(string.Format("Tekmar th {0} Dispose", _device.ID));
            base.Dispose();
        }
        public override void Disconnect()
        {
            onConsole(string.Format("Tekmar th {0} Disconnect", _device.ID));
            base.Disconnect();
        }

        /// <summary>
        /// Hides the keypad, pin, save and all control sections, and puts the message in the
        /// pinCode field so it is the only thing left showing.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            ((PropertyValue<bool>)_properties["controlsMode"]).Value = false;
            ((PropertyValue<bool>)_properties["controlsFan"]).Value = false;
            ((PropertyValue<bool>)_properties["controlsHum"]).Value = false;
            ((PropertyValue<bool>)_properties["thV"]).Value = false;
            ((PropertyValue<string>)_properties["pinCode"]).Value = message;
        }
        /// <summary>
        /// Publishes the whole tile from the device state. It returns without publishing before
        /// Connect, after an error, or without a license, so the UI keeps its last values in those
        /// cases.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(String.Format("Tekmar TH onUpdate {0}", _isInitialized));
                if (!_isInitialized) return;

                onConsole(String.Format("Tekmar TH {0} onUpdate E:{1} L:{2} SP:{3} SCK:{4} SS:{5} SC:{6}", _device.ID, _hasError, isLicensed, _showPin, _showCheck, _showSave, _showControls));
                if (_hasError)
                    return;
                if (!isLicensed) return;

                onConsole(String.Format("Tekmar TH {0} onUpdate  D:{1}", _device.ID, _device));

                ((PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;
                onConsole(String.Format("Tekmar TH Demand:{0} ", _device.Demand));
                onConsole(String.Format("Tekmar TH H:{0}:{1}:{2}", _device.displayHeat.MinValue, _device.displayHeat.MaxValue, _device.currentTemp));
                onConsole(String.Format("Tekmar TH C:{0}:{1}:{2}", _device.displayCool.MinValue, _device.displayCool.MaxValue, _device.currentTemp));
                onConsole(String.Format("Tekmar TH S:{0}:{1}:{2}", _device.displaySlab.MinValue, _device.displaySlab.MaxValue, _device.currentTemp));

                // Demand events fire only on a change. If heating was on and demand is now None,
                // DemandNone fires once and both flags clear, so a second None raises nothing. A
                // move straight from Heat to Cool raises only DemandCooling.
                switch (_device.Demand)
                {
                    case tkmDemand.None:
                        if ((_isCooling) || (_isHeating))
                            DemandNone?.Invoke();
                        _isCooling = false;
                        _isHeating = false;
                        break;
                    case tkmDemand.Heat:
                        if (!_isHeating)
                            DemandHeating?.Invoke();
                        _isHeating = true;
                        _isCooling = false;
                        break;
                    case tkmDemand.Cool:
                        if (!_isCooling)
                            DemandCooling?.Invoke();
                        _isCooling = true;
                        _isHeating = false;
                        break;
                }




                ((PropertyValue<bool>)_properties["controlsMode"]).Value = _showControls;
                ((PropertyValue<bool>)_properties["controlsFan"]).Value = _device.hasFanP && !_device.hasSlab && _showFan && _showControls;
                ((PropertyValue<bool>)_properties["controlsHum"]).Value = _device.hasHum && _showHumidity && _showControls;
                ((PropertyValue<bool>)_properties["thV"]).Value = _showControls;
                // Values below are written only while the controls are shown; when the pin keypad
                // is up they keep their previous values.
                if (_showControls)
                {
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _device.displayIcon;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = _device.displayFeedback;
                    ((PropertyValue<string>)_properties["mainTitle"]).Value = _zoneName;
                    ((PropertyValue<string>)_properties["pinCode"]).Value = _showPin ? _pinCode : _device.Type.ToString();

                    ((PropertyValue<bool>)_properties["heatenabled"]).Value = _device.isHeat;
                    ((PropertyValue<bool>)_properties["coolenabled"]).Value = _device.isCool;
                    ((PropertyValue<bool>)_properties["autoenabled"]).Value = _device.isAuto;
                    // The property types follow the Scale branch in establishProperties. Heat and
                    // Cool are truncated to ushort on the Fahrenheit side. autoS is always 72
                    // (ushort) or 20 (double) and is never read from the device.
                    if (_device.Scale)
                    {
                        ((PropertyValue<ushort>)_properties["heatS"]).Value = (ushort)_device.Heat;
                        ((PropertyValue<ushort>)_properties["coolS"]).Value = (ushort)_device.Cool;
                        ((PropertyValue<ushort>)_properties["autoS"]).Value = (ushort)72;
                    }
                    else
                    {
                        ((PropertyValue<double>)_properties["heatS"]).Value = _device.Heat;
                        ((PropertyValue<double>)_properties["coolS"]).Value = _device.Cool;
                        ((PropertyValue<double>)_properties["autoS"]).Value = (double)20;
                    }
                    ((PropertyValue<string>)_properties["humidity"]).Value = String.Format("{0}%", _device.HumRel);
                    ((PropertyValue<string>)_properties["topLeftIcon"]).Value = _device.displayIcon;
                    ((PropertyValue<string>)_properties["tempTitle"]).Value = _device.displayMessage;
                    ((PropertyValue<string>)_properties["modeIcon"]).Value = _device.displayIcon;
                    ((PropertyValue<double>)_properties["currentTemp"]).Value = _device.currentTemp;
                    ((PropertyValue<string>)_properties["tempLabel"]).Value = "^CurrentTemp";
                    ((PropertyValue<string>)_properties["tempUnits"]).Value = _device.Scale ? "Fahrenheit" : "Celsius";
                    ((PropertyValue<string>)_properties["modes"]).Value = _device.Mode.ToString();
                    ((PropertyValue<string>)_properties["fanModes"]).Value = _device.Fan == 0 ? "Auto" : "On";
                }
                // One Commit publishes every property set above together.
                Commit();
            }
            catch (Exception E)
            {
                onException(string.Format("Tekmar TH {0} onUpdate", _device.ID), E);
            }
        }
        #endregion
    }
}
