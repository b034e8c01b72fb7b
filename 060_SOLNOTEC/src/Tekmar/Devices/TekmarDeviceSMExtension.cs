/*
 * Presents one Tekmar snow-melt device from the platform gateway as a Crestron extension device.
 * The constructor copies identity from the device, subscribes to the platform's debug and license
 * events, and builds four mode values before registering user attributes and UI properties. The
 * platform reports device changes through the onTekmar methods, and onUpdate turns the device's
 * demand and mode into panel property values, raising demand events only on transitions. A mode
 * chosen on the panel arrives through SetDriverPropertyValue, goes to TekmarMode, is forwarded to
 * the gateway, and raises a matching mode event. Connect loads the stored PIN and does the first
 * refresh, and a missing license blocks commands, mode changes and refreshes.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Devices;
using SOLNOTEC.Gateway;
using PropertyDefinition = Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition;

namespace SOLNOTEC.Tekmar.Devices
{
    public class TekmarDeviceSMExtension : SOLNOTECGatewayExtension, ITekmarExtension, IPlatformExtension
    { 
        /// <summary>
        /// Help text shown for the zoneName user attribute registered in establishAttributes.
        /// </summary>
        private const string cZone = "Name of Zone to display on the UI";

        /// <summary>
        /// Backs Modes(), which supplies the choices for TekmarMode's parameter; the four keys
        /// match the PropertyAvailableValue keys and the lowercase cases in TekmarMode's switch.
        /// </summary>
        readonly List<string> _modes;

        SOLNOTEC.Platform.TekmarPlatformGateway _owner { get; set; }
        SOLNOTEC.Devices.TekmarDevice _device { get; set; }

        /// <summary>
        /// Read-only alias of the base license flag; TekmarMode and onUpdate read the alias, while
        /// DoCommand reads the field directly.
        /// </summary>
        bool isLicensed => _isLicensed;
        /// <summary>
        /// Copied once from the owner at construction and used only for the tempUnits label; the
        /// formatted temperature in onUpdate picks °F or °C from _device.Scale instead.
        /// </summary>
        bool _isFarenheit { get; set; }
        
        public TekmarDeviceSMExtension(SOLNOTEC.Platform.TekmarPlatformGateway owner, SOLNOTEC.Devices.TekmarDevice device)
        {
            _owner = owner;
            _device = device;
            _isFarenheit = owner.isFahrenheit;
            // The device ID is padded to four digits, so a numeric ID of 7 becomes "0007".
            ID = string.Format("{0:0000}", device.ID);
            Name = device.Name;
            Desc = "Tekmar " + device.Type + " Snow Melt";
            Manuf = "Tekmar";
            Model = device.Type.ToString();
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform = owner;
            // Debug and license notices from the platform reach this instance through these
            // handlers; this class never removes the subscriptions.
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            _modes = new List<string> { "off", "melt", "storm", "idle" };
            oMode = new PropertyAvailableValue<string>("off", DevicePropertyType.String, "Off", "Off");
            mMode = new PropertyAvailableValue<string>("melt", DevicePropertyType.String, "Melt", "Melt");
            sMode = new PropertyAvailableValue<string>("storm", DevicePropertyType.String, "Storm", "Storm");
            iMode = new PropertyAvailableValue<string>("idle", DevicePropertyType.String, "Idle", "Idle");
            establishAttributes();
            // Must run before the first onUpdate, which reads _properties by key through casts and
            // would throw on a key that was never created.
            establishProperties();
        }

        /// <summary>
        /// Entry points the platform calls through ITekmarExtension; each one simply forwards to
        /// the matching local handler.
        /// </summary>
        public void onTekmarUpdate() { onUpdate(); }
        public void onTekmarTemperature() { onTemperature(); }
        public void onTekmarDemand() { onDemand(); }

        void establishAttributes()  // User-defined starter attributes
        {
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");

            // Defaults to the device name; the value set during programming comes back through
            // onStrings into _zoneName, which onUpdate shows as mainTitle.
            AddUserAttribute(UserAttributeType.String, "zoneName", "Zone Name", cZone, true, UserAttributeRequiredForConnectionType.ProgrammingOnly, UserAttributeDataType.StringLiteral, _device.Name);

            _onClick = false;
            _onlyTile = false;

            xmlVersion = "SM.xml";
        }

        PropertyAvailableValue<string> oMode { get; set; } 
        PropertyAvailableValue<string> mMode { get; set; }
        PropertyAvailableValue<string> sMode { get; set; }
        PropertyAvailableValue<string> iMode { get; set; }


        void establishProperties()
        {
            onConsole("establishProperties");

            this.establishPropertiesMain();
            this.establishPropertiesPincode();

            List<IPropertyAvailableValue> modes = new List<IPropertyAvailableValue>(){
                oMode, mMode, sMode, iMode};
            // The modes property carries the four available values; when the panel picks one,
            // SetDriverPropertyValue receives it under the key "modes".
            _properties["modes"] = CreateProperty<String>(new PropertyDefinition("modes", "", DevicePropertyType.String, modes));
            _properties["controlsMode"] = CreateProperty<Boolean>(new PropertyDefinition("controlsMode", "", DevicePropertyType.Boolean));
            _properties["topLeftIcon"] = CreateProperty<String>(new PropertyDefinition("topLeftIcon", "", DevicePropertyType.String));
            _properties["tempTitle"] = CreateProperty<String>(new PropertyDefinition("tempTitle", "", DevicePropertyType.String));
            _properties["modeIcon"] = CreateProperty<String>(new PropertyDefinition("modeIcon", "", DevicePropertyType.String));
            _properties["currentTemp"] = CreateProperty<double>(new PropertyDefinition("currentTemp", "", DevicePropertyType.Double));
            _properties["tempLabel"] = CreateProperty<String>(new PropertyDefinition("tempLabel", "", DevicePropertyType.String));
            _properties["tempUnits"] = CreateProperty<String>(new PropertyDefinition("tempUnits", "", DevicePropertyType.String));
        }

        int _currentDevice { get; set; }

        /// <summary>
        /// The license check comes first, then the PIN check when a PIN is enabled; "lock" has no
        /// action, and an exception is logged while the method still returns Success.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // The log line reads parameters.Length outside the try, so parameters must be non-null
            // here.
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));

            if (!_isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");


            try
            {
                if (_enabledPin && !processUiInputsPinCode(command, parameters))
                    return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");

                switch (command)
                {
                    case "lock":
                        break;
                }
            }
            catch (Exception ex)
            {
                onException("DoCommand", ex);
            }
            return new OperationResult(OperationResultCode.Success);
        }


        /// <summary>
        /// Unknown keys are ignored, but every call still ends in Commit and returns Success; the
        /// license check for mode changes happens inside TekmarMode.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SDPV {propertyKey}:{value}");

            switch (propertyKey)   // Match property name in XML
            {
                case "modes":
                    TekmarMode(value.ToString());
                    break;
            }

            Commit();
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Found by name through the DynamicAvailableValues attribute on TekmarMode, so renaming it
        /// breaks that link.
        /// </summary>
        private List<string> Modes()
        {   
            return _modes;
        }

        /// <summary>
        /// Returns quietly when unlicensed; otherwise the gateway sets the mode first, the panel is
        /// refreshed, and then the event fires. A mode outside the four names is still sent to the
        /// gateway but raises no event, and a null mode reaches setDeviceMode before ToLower
        /// throws, with the exception logged.
        /// </summary>
        [ProgrammableOperation("Mode")]
        public void TekmarMode([DynamicAvailableValues("TekmarDeviceSMExtension", "Modes")] string mode)
        {
            try
            {
                onConsole($"Mode  M:{mode}L:{isLicensed}");

                if (!isLicensed) return;

                _owner.setDeviceMode(_device, mode);

                onUpdate();

                // The comparison ignores case, so "Melt" becomes "melt" and raises ModeisMelt.
                switch (mode.ToLower())
                {
                    case "off":   ModeisOff?.Invoke(); break;
                    case "melt":  ModeisMelt?.Invoke(); break;
                    case "storm": ModeisStorm?.Invoke(); break;
                    case "idle":  ModeisIdle?.Invoke(); break;
                }
            }
            catch (Exception ex) { onException("Mode", ex); }
        }

        public void onAttributes()
        {
           
        }
        
        /// <summary>
        /// Only logs the reading and the configured limits; nothing is pushed to the panel from
        /// here.
        /// </summary>
        public void onTemperature()
        {
            onConsole($"onTemperature T:{_device.Temp} MIN:{_minTemp} MAX:{_maxTemp} ");
        }

        /// <summary>
        /// Only logs the demand; demand events and panel updates come from onUpdate.
        /// </summary>
        public void onDemand()
        {
            onConsole($"onDemand {_device.Demand}");
        }
        
        [ProgrammableEvent("Mode is Off")]
        public event Action ModeisOff;
        [ProgrammableEvent("Mode is Heat")]
        public event Action ModeisMelt;
        [ProgrammableEvent("Mode is Idle")]
        public event Action ModeisIdle;
        [ProgrammableEvent("Mode is Storm")]
        public event Action ModeisStorm;

        /// <summary>
        /// Raised from onUpdate only when demand drops to None while a heating or cooling flag was
        /// set.
        /// </summary>
        [ProgrammableEvent("Demand is None")]
        public event Action DemandNone;
        [ProgrammableEvent("Demand is Heating")]
        public event Action DemandHeating;

        #region Local Attributes

        /// <summary>
        /// Set only by onStrings; until the zoneName attribute arrives, mainTitle is given a null
        /// value.
        /// </summary>
        string _zoneName { get; set; }
        bool _isCooling { get; set; }
        bool _isHeating { get; set; }
        ushort _pollSeconds { get; set; }
        /// <summary>
        /// _minTemp and _maxTemp come from onUShorts and appear in this class only in
        /// onTemperature's log line.
        /// </summary>
        ushort _minTemp { get; set; }
        ushort _maxTemp { get; set; }
        ushort _demandMinutes { get; set; }

        /// <summary>
        /// The base handles its own keys first, then this override keeps the zone name locally.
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
        /// The base sees every value first; only the three keys below are also stored here.
        /// </summary>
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
            }
        }
        #endregion

        /// <summary>
        /// Connect resets the demand timer, loads the stored PIN (falling back to _initialPin),
        /// shows the sections that match, refreshes, and then sets the ready flags. Connected is
        /// set last, so an exception at any earlier step is logged and leaves it unset.
        /// </summary>
        public override void Connect()
        {
            onConsole("*** CONNECT");
            try
            {
                this.onConsole($"S:{_isFarenheit} M:{_demandMinutes}");

                _device.DemandTimer(0);

                _currentPin = getSetting<string>("currentPin", _initialPin);
                onConsole("CP:" + _currentPin);
                // An empty stored PIN disables the PIN, which gives displaySections(false, false,
                // false, true).
                _enabledPin = !String.IsNullOrEmpty(_currentPin);

                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);

                onUpdate();

                _initializing = false;
                _isInitialized = true;


                this.Connected = true;
 
            }
            catch (Exception ex) { this.onException("CONNECT", ex);}
        }
        /// <summary>
        /// Pushes the device state into panel properties and commits them.
        /// </summary>
        protected override void onUpdate()
        {
            onConsole($"onUpdate I:{_initializing} X:{_hasError} SP:{_showPin} SCK:{_showCheck} SS:{_showSave} SC:{_showControls} D:{_device}");

            // Nothing is pushed to the panel while initializing, after an error, or when
            // unlicensed. _initializing is still false when Connect calls onUpdate (only onBegin
            // sets it), so the first refresh happens there.
            if (_initializing || _hasError || !isLicensed)
                return;

            ((PropertyValue<Boolean>)_properties["keypad"]).Value = _showPin;
            ((PropertyValue<Boolean>)_properties["pin"]).Value = _showCheck;
            ((PropertyValue<Boolean>)_properties["save"]).Value = _showSave;
            ((PropertyValue<Boolean>)_properties["controls"]).Value = _showControls;

            // Demand events fire on edges only: with _isHeating true, a None demand raises
            // DemandNone once and clears the flags, and later None updates raise nothing. Any
            // demand other than None or Heat throws out of this method before Commit; TekmarMode
            // and Connect catch it, and onTekmarUpdate does not.
            switch (_device.Demand)
            {
                case tkmDemand.None:
                    if (_isCooling || _isHeating) DemandNone?.Invoke();
                    _isCooling = false;
                    _isHeating = false;
                    break;
                case tkmDemand.Heat:
                    if (!_isHeating) DemandHeating?.Invoke();
                    _isHeating = true;
                    _isCooling = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The icon, status and temperature properties are written only while controls are
            // shown.
            if (_showControls)
            {
                ((PropertyValue<Boolean>)_properties["controlsMode"]).Value = true;

                // Devices with a slab report the floor temperature; others report the air
                // temperature.
                var temp = (_device.hasSlab ? _device.Floor : _device.Temp);
                // With Scale true, 37.6 becomes "38°F" and 5 becomes "05°F"; with Scale false,
                // 4.26 becomes "4.3°C".
                var tempUnit = (_device.Scale ? $"{temp:00}°F" : $"{temp:0.0}°C");
                
                // A mode that no case matches leaves all three strings empty.
                string Icon = "";
                string status = "";
                string statusTime = "";

                // statusTime joins the status key and the formatted temperature with "|"; for
                // example, Heat mode with Heat demand, no slab and 38°F gives "^THeating|38°F".
                switch (_device.Mode)
                {
                    case tkmMode.Off:
                        Icon = "icGenericDeviceOff";
                        status = "^Off";
                        statusTime = $"^TOff|{tempUnit}";
                        break;
                    case tkmMode.Cool:
                        Icon = "icCoolingRegular";
                        status = _device.Demand == tkmDemand.Cool ? "^Cooling" : "^Cool";
                        statusTime = _device.Demand == tkmDemand.Cool ? $"^TCooling|{tempUnit}" : $"^TCool|{tempUnit}";
                        break;
                    case tkmMode.Heat:
                        if (_device.hasSlab)
                        {
                            Icon = "icFireOn";
                            status = _device.Demand == tkmDemand.Heat ? $"^SlabHeating" : $"^SlabHeat";
                            statusTime = _device.Demand == tkmDemand.Heat ? $"^TSlabHeating|{tempUnit}" : $"^TSlabHeat|{tempUnit}";
                        }
                        else
                        {
                            Icon = "icFireOn";
                            status = _device.Demand == tkmDemand.Heat ? $"^Heating" : $"^Heat";
                            statusTime = _device.Demand == tkmDemand.Heat ? $"^THeating|{tempUnit}" : $"^THeat|{tempUnit}";
                        }
                        break;
                    case tkmMode.Auto:
                        Icon = "icGenericDeviceOn";
                        switch (_device.Demand)
                        {
                            case tkmDemand.None:
                                status = $"^Auto";
                                statusTime = $"^TAuto|{tempUnit}";
                                break;
                            case tkmDemand.Heat: 
                                status = $"^AutoHeating";
                                statusTime = $"^TAutoHeating|{tempUnit}";
                                break;
                            case tkmDemand.Cool:
                                status = $"^AutoCooling";
                                statusTime = $"^TAutoCooling|{tempUnit}";
                                break;
                        }                     
                        break;
                    // Vent is the only case whose statusTime has no temperature.
                    case tkmMode.Vent:
                        Icon = "icFanOn";
                        status = $"^Vent";
                        statusTime = $"^Vent";
                        break;
                }


                ((PropertyValue<String>)_properties["mainIcon"]).Value = Icon;
                ((PropertyValue<String>)_properties["mainStatus"]).Value = statusTime;
                ((PropertyValue<String>)_properties["mainTitle"]).Value = _zoneName;


                ((PropertyValue<String>)_properties["pinCode"]).Value = _showPin ? _pinCode : _device.Type.ToString();


                ((PropertyValue<String>)_properties["topLeftIcon"]).Value = Icon; 
                ((PropertyValue<String>)_properties["tempTitle"]).Value = status; 
                ((PropertyValue<String>)_properties["modeIcon"]).Value = Icon; 
                ((PropertyValue<double>)_properties["currentTemp"]).Value = (_device.hasSlab ? _device.Floor : _device.Temp); 
                ((PropertyValue<String>)_properties["tempLabel"]).Value = "^CurrentTemp"; 
                ((PropertyValue<String>)_properties["tempUnits"]).Value = _isFarenheit ? "Fahrenheit" : "Celsius"; 
            }

            // Runs even when controls are hidden, but not after the early return or a thrown
            // demand.
            Commit();
        }
    }
}
