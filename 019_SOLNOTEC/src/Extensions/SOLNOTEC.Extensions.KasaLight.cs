/*
 * Presents one Kasa cloud light as a gateway extension tile. The constructor picks the device's
 * first light, or a placeholder when none was read, hooks the gateway's debug and license events,
 * and builds the tile's attributes and properties. Tile commands arrive through DoCommand and
 * SetDriverPropertyValue, and programmed operations call On, Off, CCT, HSV and Intensity directly;
 * when licensed, each sends a request through the cloud object and then calls onUpdate. onUpdate
 * copies the light's state into the property set and commits it, unless the base error or
 * initializing flag is set. Stored hue, saturation and intensity let a single-component change
 * send a full color.
 */
using Crestron.RAD.Common;
using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Attributes.System;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using System.Runtime.CompilerServices;
using SOLNOTEC.Gateway;
using SOLNOTEC.HomeAssistant.Platform;
using SOLNOTEC.Device;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extensions
{
    public class KasaLightExtension : SOLNOTECGatewayExtension, IKasaExtension
    {
        private PlatformGateway _owner { get; set; } //Owning gateway
        private SOLNOTECKasa _cloud { get; set; } //Cloud object
        /// <summary>
        /// The light every command targets; onUpdate and Connect read its isOn, Hue, Saturation,
        /// Brightness, ColorTemp and capability flags.
        /// </summary>
        private SOLNOTECKasaLight _device { get; set; } //Device object

        /// <summary>
        /// One tile for a cloud Light (bulb or strip), paired under the device id, the key the gateway sends its
        /// updates by. It drives the device's light; an offline device, whose state was never read, has none yet.
        /// </summary>
        public KasaLightExtension(PlatformGateway owner, SOLNOTECKasa cloud, SOLNOTECKasaDevice device)
        {
            _owner = owner;
            _cloud = cloud;
            // A device with an empty Lights list gets a new light with only Parent set, so
            // onUpdate can still read Parent.Name for the title and status; its other values are
            // whatever a new instance starts with.
            _device = device.Lights.Count > 0 ? device.Lights[0] : new SOLNOTECKasaLight { Parent = device };
            _platform = owner;
            ID = device.ID;
            Name = device.Name;
            Desc = "Kasa Light";
            Manuf = "Kasa";
            Model = "Kasa Light";
            DeviceType = DeviceTypes.Gateway.ToString();
            // Subscribed on the same gateway object stored in _owner, so debug and license changes
            // reach this tile from construction on.
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            // Attributes come before properties; onUpdate later writes the properties by key, so
            // every key it uses must exist once establishProperties returns.
            establishAttributes();
            establishProperties();
        }


        //called by parent Gateway for update
        public void onKasaUpdate()
        {
            // Sends the gateway's push through the same refresh that commands use, so the tile
            // shows the cloud state whichever side changed it.
            onUpdate();
        }

        #region EstablishAttributes, EstablishProperties

        private void establishAttributes()
        {
            establishAttributesScreen(false, true);
            establishAttributesClick(true);
            establishAttributesTileOnly(false);
            xmlVersion = "Light.xml";
        }

        private void establishProperties()
        {
            // Expected to add mainIcon, secIcon and mainStatus, plus mainTitle, which onUpdate and
            // onClear index by key; an absent key throws KeyNotFoundException.
            establishPropertiesMain();
            // Slider ranges: hue 0 to 359 in steps of 1, saturation and intensity 0 to 100, cct 0
            // to 6500 in steps of 100; onUpdate casts the light's values to Int16 before writing
            // them.
            _properties["hue"] = CreateProperty<Int16>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "hue",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Int16,
                    0, 359, 1
                    ));
            _properties["sat"] = CreateProperty<Int16>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "sat",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Int16,
                    0, 100, 1
                    ));
            _properties["int"] = CreateProperty<Int16>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "int",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Int16,
                    0, 100, 1
                    ));
            _properties["cct"] = CreateProperty<Int16>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "cct",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Int16,
                    0, 6500, 100
                    ));
            //string values
            _properties["oni"] = CreateProperty<String>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "oni",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.String
                    ));
            // oni and offi hold checkbox icon names that onUpdate always sets to opposite values,
            // so exactly one of the on and off choices shows checked.
            _properties["offi"] = CreateProperty<String>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "offi",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.String
                    ));
            //bool values
            _properties["buttonv"] = CreateProperty<Boolean>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "buttonv",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Boolean
                    )); //does device have power switch?
            // onUpdate sets these visibility flags from the light's capabilities, and onClear sets
            // all four to false.
            _properties["colorv"] = CreateProperty<Boolean>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "colorv",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Boolean
                    )); //does device have color?
            _properties["intv"] = CreateProperty<Boolean>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "intv",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Boolean
                    )); //does device have Intensity?
            _properties["cctv"] = CreateProperty<Boolean>(
                new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition(
                    "cctv",   //key
                    "",   //name
                    Crestron.RAD.Common.Enums.DevicePropertyType.Boolean
                    )); //does device have CCT?
        }

        #endregion EstablishAttributes, EstablishProperties


        #region -- DoCommand

        /// <summary>
        /// Handles the tile commands toggle, on and off; any other command string falls through the
        /// switch and returns Success. Without a license an Error result returns before the switch,
        /// and an exception is logged and still ends in Success.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            try
            {
                // Only the first parameter is logged, and an empty array logs an empty string.
                onConsole($"SOLNOTECKasa Light   DoCommand C:{command} P:{(parameters.Length > 0 ? parameters[0] : "")}");
                if (!_isLicensed) return (new OperationResult(OperationResultCode.Error, "License Expired"));
                switch (command)
                {
                    case "toggle":
                        // Toggle chooses from _device.isOn as it stands, i.e. the state from the
                        // last cloud read or command.
                        if (_device.isOn) Off();
                        else On();
                        break;

                    case "on":
                        On();
                        break;

                    case "off":
                        Off();
                        break;
                }
            }
            catch (Exception e)
            {
                onException($"SOLNOTECKasa Light  DoCommand", e);
            }
            return (new OperationResult(OperationResultCode.Success));
        }

        /// <summary>
        /// Slider changes from the tile arrive by key; Convert.ToInt16 turns the generic value into
        /// a short, which widens to int for the setters. Other keys are ignored yet report Success.
        /// No try block surrounds the conversion, so a value such as 40000 raises OverflowException
        /// to the caller.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SOLNOTECKasa Light SDPV {propertyKey}:{value}");
            if (!_isLicensed) return (new OperationResult(OperationResultCode.Error, "License Expired"));
            
            switch (propertyKey)
            {
                case "hue": Hue(Convert.ToInt16(value)); break;
                case "sat": Sat(Convert.ToInt16(value)); break;
                case "int": Intensity(Convert.ToInt16(value)); break;
                case "cct": CCT(Convert.ToInt16(value)); break;
            }

             
            return (new OperationResult(OperationResultCode.Success));
        }

        #endregion DoCommand


        /// <summary>
        /// Last hue, saturation and intensity either sent or read at Connect; Hue and Sat send all
        /// three, so a change to one slider keeps the other two.
        /// </summary>
        private int _hue { get; set; }
        private int _sat { get; set; }
        private int _int { get; set; }

        #region getter helpers

        /// <summary>
        /// Does Light support HSV?
        /// </summary>
        public bool hasColor() { return (_device.hasColor); }

        /// <summary>
        /// Does Light support Intensity?
        /// </summary>
        public bool isDimmable() { return (_device.isDimmable); }

        /// <summary>
        /// Does Light support CCT?
        /// </summary>
        public bool hasTemp() { return (_device.hasTemp); }
        #endregion


        #region program entries

        /// <summary>
        /// Sends the power request, raises LightIsOn once that call returns, then refreshes the
        /// tile from _device.
        /// </summary>
        [ProgrammableOperation("Light On")]
        public void On()
        {
            onConsole($"SOLNOTECKasa Light  On L:{_isLicensed}");
            if (!_isLicensed) return;
            _cloud.setLightOnOff(_device, true);
            LightIsOn?.Invoke();
            onUpdate();
        }

        [ProgrammableOperation("Light Off")]
        public void Off()
        {
            onConsole($"SOLNOTECKasa Light Off L:{_isLicensed}");
            if (!_isLicensed) return;
            _cloud.setLightOnOff(_device, false);
            LightIsOff?.Invoke();
            onUpdate();
        }

        /// <summary>
        /// IsSupported ties this operation's availability to hasTemp; Min 2500 and Max 6500 bound
        /// the programmed value.
        /// </summary>
        [ProgrammableOperation("Light CCT"), IsSupported("KasaLightExtension", "hasTemp", OperationType.Method)]
        public void CCT([Display("CCT"), Unit(Unit.None), Default(3500), Min(2500), Max(6500)] int cct)
        {
            onConsole($"SOLNOTECKasa Light  CCT: {cct}  L:{_isLicensed}");
            if (!_isLicensed) return;
            // No local copy is kept; the tile's cct value comes back through _device.ColorTemp in
            // onUpdate.
            _cloud.setLightTemp(_device, cct);
            this.onUpdate();
        }


        [ProgrammableOperation("Light HSV"), IsSupported("KasaLightExtension", "hasColor", OperationType.Method)]
        public void HSV(
            [Display("Hue"), Unit(Unit.None), Default(120), Min(0), Max(359)] int hue,
            [Display("Saturation"), Unit(Unit.None), Default(100), Min(0), Max(100)] int saturation,
            [Display("Intensity"), Unit(Unit.None), Default(100), Min(0), Max(100)] int intensity)
        {
            onConsole($"SOLNOTECKasa Light HSV: {hue}:{saturation}:{intensity} L:{_isLicensed}");
            if (!_isLicensed) return;
            // Kept, as in Hue and Sat, so a later Hue or Sat change sends these values.
            _hue = hue;
            _sat = saturation;
            _int = intensity;
            _cloud.setLightColor(_device, hue, saturation, intensity);
            this.onUpdate();
        }


        /// <summary>
        /// Availability follows isDimmable; the value is stored in _int, so a later Hue or Sat call
        /// sends the new intensity along with the color.
        /// </summary>
        [ProgrammableOperation("Light Intensity"), IsSupported("KasaLightExtension", "isDimmable", OperationType.Method)]
        public void Intensity([Display("Intensity"), Unit(Unit.None), Default(100), Min(0), Max(100)] int intensity)
        {
            onConsole($"SOLNOTECKasa Light Intensity: {intensity} L:{_isLicensed}");
            if (!_isLicensed) return;
            // Brightness is sent alone via setLightBrightness, not as part of a color.
            _int = intensity;

            _cloud.setLightBrightness(_device, intensity);
            this.onUpdate();
        }

        /// <summary>
        /// Reached only from SetDriverPropertyValue. Example: after Connect reads hue 0, saturation
        /// 100 and brightness 50, moving the hue slider to 240 sends setLightColor with 240, 100,
        /// 50.
        /// </summary>
        private void Hue([Display("Hue"), Unit(Unit.None), Default(120), Min(0), Max(360)] int hue)
        {
            onConsole($"SOLNOTECKasa Light Hue: {hue} L:{_isLicensed}");
            if (!_isLicensed) return;
            _hue = hue;
            _cloud.setLightColor(_device, _hue, _sat, _int);
            this.onUpdate();

        }

        /// <summary>
        /// Like Hue, but replaces saturation: with stored hue 240 and intensity 50, a value of 30
        /// sends 240, 30, 50.
        /// </summary>
        private void Sat([Display("Saturation"), Unit(Unit.None), Default(100), Min(0), Max(100)] int sat)
        {
            onConsole($"SOLNOTECKasa Light  Saturation: {sat} L:{_isLicensed}");
            if (!_isLicensed) return;
            _sat = sat;
            _cloud.setLightColor(_device, _hue, _sat, _int);
            this.onUpdate();
        }



        /// <summary>
        /// Raised only by On and Off, not when a cloud update changes the power state.
        /// </summary>
        [ProgrammableEvent("Light Is On")]
        public event Action LightIsOn;

        [ProgrammableEvent("Light Is Off")]
        public event Action LightIsOff;

        #endregion program entries


        #region Events - Connect, Clear, onUpdate

        //this routine only called once
        public override void Connect()
        {
            onConsole("SOLNOTECKasa Switch Connect");
            try
            {
                // Connected is set before the values are copied, so a failure after this line
                // leaves it true while the catch only logs.
                Connected = true;

                // Seeds the stored color from the light, so the first hue or saturation slider
                // change carries the light's current other components rather than zeros.
                _hue = _device.Hue;
                _sat = _device.Saturation;
                _int = _device.Brightness;

                // Until the base _initializing flag clears, onUpdate returns without writing, so
                // the tile shows no light state before then.
                onEnd();
            }
            catch (Exception e)
            {
                onException("SOLNOTECKasa Switch Connect", e);
            }
        }



        //called by Gateway
        //clear all visible tag flags and display a message
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["buttonv"]).Value = false;
            ((PropertyValue<bool>)_properties["colorv"]).Value = false;
            ((PropertyValue<bool>)_properties["intv"]).Value = false;
            ((PropertyValue<bool>)_properties["cctv"]).Value = false;

            ((PropertyValue<string>)_properties["mainStatus"]).Value = message;
        }


        //call me when cloud has new data 
        protected override void onUpdate()
        {
            // Writes every tile property from _device on each call, not only the changed ones;
            // intv is true for a light that has color even if isDimmable is false, because HSV
            // carries an intensity.
            try
            {
                onConsole($"onUpdate {_initializing}:{_hasError}");
                // Skips the whole refresh, Commit included, while the base reports an error or is
                // still initializing.
                if (_hasError || _initializing) return;

                onConsole($"onConsole HC:{_device.hasColor} ID:{_device.isDimmable} CT:{_device.hasTemp} {_device}");
                ((PropertyValue<string>)_properties["mainIcon"]).Value = (_device.isOn ? "icLightsOnRegular" : "icLightsOffRegular");
                ((PropertyValue<string>)_properties["secIcon"]).Value = "";
                ((PropertyValue<string>)_properties["mainStatus"]).Value = _device.Parent.Name;
                ((PropertyValue<string>)_properties["mainTitle"]).Value = _device.Parent.Name;
                ((PropertyValue<bool>)_properties["buttonv"]).Value = true;
                ((PropertyValue<string>)_properties["oni"]).Value = (_device.isOn ? "icCheckboxOn" : "icCheckboxOff");
                ((PropertyValue<string>)_properties["offi"]).Value = (!_device.isOn ? "icCheckboxOn" : "icCheckboxOff");
                ((PropertyValue<bool>)_properties["colorv"]).Value = _device.hasColor;
                ((PropertyValue<bool>)_properties["intv"]).Value = _device.hasColor || _device.isDimmable;
                ((PropertyValue<bool>)_properties["cctv"]).Value = _device.hasTemp;

                ((PropertyValue<short>)_properties["hue"]).Value = (Int16)_device.Hue;
                ((PropertyValue<short>)_properties["sat"]).Value = (Int16)_device.Saturation;
                ((PropertyValue<short>)_properties["int"]).Value = (Int16)_device.Brightness;
                ((PropertyValue<short>)_properties["cct"]).Value = (Int16)_device.ColorTemp;

                // Commit publishes all values set above together.
                Commit();
            }
            catch (Exception e)
            {
                // A failure such as a missing key or a PropertyValue of the wrong type is logged
                // and Commit is skipped, so the tile keeps its last committed state.
                onException("SOLNOTECKasa Switch onUpdate", e);

            }
        }

        #endregion


    }
}
