/*
 * Presents a single cloud wall switch or dimmer as a tile, working only on the first entry of the
 * device's Switches list. On and Off call the cloud client, raise the matching programmable event
 * and republish state; the toggles pick between them from the cached isOn, and intensity writes go
 * to the cloud brightness call. onUpdate copies on state, brightness and dimmability from the
 * device into the tile properties and commits them, and the gateway triggers it through
 * onKasaUpdate. DoCommand, SetDriverPropertyValue and the programmable operations return early
 * when the license flag is off.
 */
using System;
using System.IO.Ports;
using System.Security.Cryptography;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Device;
using SOLNOTEC.Gateway;
using SOLNOTEC.HomeAssistant.Platform;

namespace SOLNOTEC.Extensions
{
    public class KasaSwitchExtension : SOLNOTECGatewayExtension, IKasaExtension, IPlatformExtension
    {
        #region [Private Properties]
        /// <summary>
        /// Owning gateway, also stored in the base _platform field for its debug and license
        /// events.
        /// </summary>
        private PlatformGateway _owner { get; set; } = null;
        /// <summary>
        /// Cloud client that performs on/off and brightness changes.
        /// </summary>
        private SOLNOTECKasa _cloud { get; set; } = null;
        /// <summary>
        /// Every member reads Switches[0], so the device must list at least one switch.
        /// </summary>
        private SOLNOTECKasaDevice _device { get; set; } = null;
        #endregion

        /// <summary>
        /// One tile for a cloud Switch, paired under the device id, the key the gateway sends its updates by.
        /// </summary>
        public KasaSwitchExtension(PlatformGateway owner, SOLNOTECKasa cloud, SOLNOTECKasaDevice device)
        {
            _owner = owner;
            _cloud = cloud;
            _device = device;
            // Subscribing through _platform routes gateway debug and license changes to this
            // tile's handlers.
            _platform = owner;
            ID = device.ID;
            Name = device.Name;
            Desc = "Kasa Switch";
            Manuf = "Kasa";
            Model = "Kasa Switch";
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            establishAttributes();
            // Properties are built before any update because onUpdate and onClear look them up by
            // key.
            establishProperties();
        }

        #region [Virtual Parent Implementation]
        /// <summary>
        /// Gateway hook for fresh device state; it republishes the cached state without sending
        /// anything to the cloud.
        /// </summary>
        public void onKasaUpdate()
        {
            this.onUpdate();
        }

        #endregion

        #region [Private Methods]
        private void establishAttributes()
        {
            this.establishAttributesScreen(false,true);
            this.establishAttributesClick(true);
            this.establishAttributesTileOnly(false);
            this.xmlVersion = "Switch.xml";
        }
        private void establishProperties()
        {
            this.establishPropertiesMain();
            // onIcon and offIcon are always set opposite each other by onUpdate, one checked and
            // one unchecked.
            _properties["onIcon"] = this.CreateProperty<string>(new PropertyDefinition("onIcon", "", DevicePropertyType.StringValue));
            _properties["offIcon"] = this.CreateProperty<string>(new PropertyDefinition($"offIcon", "", DevicePropertyType.StringValue));
            _properties["RefreshIcon"] = this.CreateProperty<string>(new PropertyDefinition($"RefreshIcon", "", DevicePropertyType.StringValue));
            _properties["refv"] = this.CreateProperty<bool>(new PropertyDefinition($"refv", "", DevicePropertyType.Boolean));
            _properties["multi"] = this.CreateProperty<bool>(new PropertyDefinition($"multi", "", DevicePropertyType.Boolean));
            // Integer property bounded 1 to 100 in steps of 1; onUpdate fills it by casting the
            // switch's Brightness to Int16.
            _properties["int"] = this.CreateProperty<Int16>(new PropertyDefinition($"int", "", DevicePropertyType.Integer, 1, 100, 1));
            // intv mirrors whether the switch is dimmable, as set by onUpdate.
            _properties["intv"] = this.CreateProperty<bool>(new PropertyDefinition($"intv", "", DevicePropertyType.Boolean));
        }
        #endregion

        #region [Parent Overrides]
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"SOLNOTECKasa Switch DoCommand  OC:{_onClick} C:{command} P:{(parameters.Length > 0 ? parameters[0] : "")}");
            // An unlicensed tile rejects every command before touching the device.
            if (!_isLicensed) return new OperationResult(OperationResultCode.Failure, "License Expired");
            try
            {
                switch (command)
                {
                    case "toggle":
                        // Toggle acts only when the click flag is set, calling Off when the cached
                        // state is on; the on and off commands act regardless of that flag.
                        if(_onClick)
                        {
                            var isOn = _device.Switches[0].isOn;
                            if (isOn)
                            {
                                Off(); 
                            }
                            else
                            {
                                On(); 
                            }
                        }
                        break;
                    case "on": On(); 
                        break;
                    case "off": Off(); 
                        break;
                    // sync is accepted and has no effect here.
                    case "sync":
                        break;
                }
                
            }
            catch (Exception e)
            {
                // Failures are only logged; the command still reports Success.
                onException("DoCommand", e);
            }
            return new OperationResult(OperationResultCode.Success);
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SOLNOTECKasa Switch SDPV {propertyKey}:{value}");
            if (!_isLicensed) return new OperationResult(OperationResultCode.Failure, "License Expired");

            // Only int is acted on: the value is converted to Int16 and sent as brightness, so a
            // slider write of 40 calls Intensity(40), whose onUpdate then republishes the
            // property. Other keys return Success with no effect.
            switch (propertyKey)
            {
                case "int":Intensity(Convert.ToInt16(value));
                    break;
            }
            
            return new OperationResult(OperationResultCode.Success);
        }
        #endregion

        #region [Availability Operations]
        /// <summary>
        /// Reads the first switch, so the intensity operation is offered only when that switch is
        /// dimmable.
        /// </summary>
        private bool isDimmable() => _device.Switches[0].isDimmable;
        #endregion
        #region [Actions]

        [ProgrammableOperation("Switch On")]
        public void On()
        {
            onConsole($"SOLNOTECKasa Switch On L:{_isLicensed}");
            if (!_isLicensed) return;
            // SwitchIsOn is raised right after the cloud call without checking the resulting isOn,
            // unlike the outlet tile, which raises events from the state read back.
            _cloud.setSwitchOnOff(_device.Switches[0], true);
            SwitchIsOn?.Invoke();
            this.onUpdate();
        }

        [ProgrammableOperation("Switch Off")]
        public void Off()
        {
            onConsole($"SOLNOTECKasa Switch Off L:{_isLicensed}");
            if (!_isLicensed) return;
            // Same order as On: cloud call, SwitchIsOff, then onUpdate to refresh the tile.
            _cloud.setSwitchOnOff(_device.Switches[0], false);
            SwitchIsOff?.Invoke();
            this.onUpdate();
        }
        [ProgrammableOperation("Switch Toggle")]
        public void PlugToggle()
        {
            onConsole($"TCPLLCKasa Switch oggle L:{_isLicensed}");
            if (!_isLicensed) return;
            // Chooses from the cached isOn; On or Off then raises the event and refreshes the
            // tile.
            if (_device.Switches[0].isOn)
            {
                Off();
            }
            else
            {
                On();
            }
        }
        /// <summary>
        /// Offered only on dimmers.
        /// </summary>
        [ProgrammableOperation("Switch Intensity"), IsSupported(nameof(KasaSwitchExtension), nameof(isDimmable))]
        public void Intensity([Display("Intensity"), Unit(Unit.Percent), Default(100), Min(0), Max(100)] int intensity)
        {
            onConsole($"SOLNOTECKasa Switch Intensity: {intensity} L:{_isLicensed}");
            if (!_isLicensed) return;
            // The percentage is passed to the cloud client unchanged, and no event is raised for a
            // brightness change.
            _cloud.setSwitchBrightness(_device.Switches[0], intensity);
            this.onUpdate();
        }
        #endregion
        #region [Events]
        [ProgrammableEvent("Switch Is On")]
        public event Action SwitchIsOn;
        [ProgrammableEvent("Switch Is Off")]
        public event Action SwitchIsOff;


        #endregion
        #region [Public Overrides]
        public override void Connect()
        {
            onConsole("SOLNOTECKasa Switch Connect");
            try
            {

                // No connection is opened; the tile is marked connected at once and onEnd is
                // called, with any exception only logged.
                this.Connected = true;
                onEnd();
            }
            catch (Exception e)
            {
                onException("SOLNOTECKasa Switch Connect",e);
            }
        }
        #endregion
        #region [Private Overrides]
        /// <summary>
        /// Unlike the outlet tile, the clear message is written to the main status, so it shows on
        /// the tile.
        /// </summary>
        protected override void onClear(string message)
        {
            (_properties["multi"] as PropertyValue<bool>).Value = false;
            (_properties["refv"] as PropertyValue<bool>).Value = false;
            (_properties["mainStatus"] as PropertyValue<string>).Value = message;
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole(
                    $"SOLNOTECKasa Switch onUpdate {_initializing}:{_hasError}");
                // Nothing is published while the base class reports an error or is still
                // initializing.
                if (_hasError || _initializing) return;
                // This one flag drives the main light icon and the checkbox pair: when on, onIcon
                // shows checked and offIcon unchecked, and the reverse when off.
                var on = _device.Switches[0].isOn;
                (_properties["mainIcon"] as PropertyValue<string>).Value =
                    on ? "icLightsOnRegular" : "icLightsOffRegular";
                (_properties["mainStatus"] as PropertyValue<string>).Value = _device.Name;
                (_properties["mainTitle"] as PropertyValue<string>).Value = _device.Name;
                (_properties["onIcon"] as PropertyValue<string>).Value = on ? "icCheckboxOn" : "icCheckboxOff";
                (_properties["offIcon"] as PropertyValue<string>).Value = !on ? "icCheckboxOn" : "icCheckboxOff";
                (_properties["int"] as PropertyValue<Int16>).Value = (Int16)_device.Switches[0].Brightness;
                (_properties["intv"] as PropertyValue<bool>).Value = _device.Switches[0].isDimmable;
                (_properties["multi"] as PropertyValue<bool>).Value = true;
                (_properties["refv"] as PropertyValue<bool>).Value = false;
                // A single Commit publishes all property changes made above together.
                this.Commit();
            }
            catch (Exception e)
            {
                onException("SOLNOTECKasa Switch onUpdate",e);
            }
        }
        #endregion
    }
}
