/*
 * Adapts one SOLNOTECLightDevice to a driver entity owned by an ICPLLCOwner. Link registers the
 * properties and actions that match the device's dimmable, CCT and colour flags, publishes the
 * first state and starts polling. Action handlers write requested values into the device's sdk
 * fields, call its set methods and echo the result through the update methods. Update refreshes
 * the published properties from the device according to its Category. All state sits in the
 * owner's Properties and Actions dictionaries under keys such as "lightDimmer:level", so an update
 * method can only run after the establish method that created its property, and most handlers do
 * nothing while the owner is unlicensed.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Definitions;


namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceLight : ICPLLCDevice
    {
        /// <summary>
        /// Prefix for every console and exception message, followed by the device name in brackets.
        /// </summary>
        const string Device = "CPLLCSDKDeviceLight";
        /// <summary>
        /// Passed to each ramp timer; each tick moves intensity by 0.01 or temperature by one range
        /// step.
        /// </summary>
        private const int rampMS = 250;
        /// <summary>
        /// Passed as the third argument of the emulated temperature range, whose StepSize the
        /// temperature ramps add or subtract on each tick.
        /// </summary>
        private const int ctDelta = 100;
        #region Initialize and Destroy
        /// <summary>
        /// The light being driven; its flags choose what Link registers, and its Isdk, Hsdk, Ssdk,
        /// T and TTsdk fields carry requested values into the set calls.
        /// </summary>
        internal SOLNOTECLightDevice _device { get; set; }
        /// <summary>
        /// Holds the entity and the Properties and Actions dictionaries this class fills, and
        /// reports licensing and test mode and starts or stops polling.
        /// </summary>
        internal ICPLLCOwner _owner { get; set; }
        /// <summary>
        /// One ramp timer shared by the four raise and lower actions; it stays null until the first
        /// press.
        /// </summary>
        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Stores the two references only; nothing is registered until Link runs.
        /// </summary>
        public CPLLCSDKDeviceLight(ICPLLCOwner owner, SOLNOTECLightDevice device)
        {
            _owner = owner;
            _device = device;
        }

        /// <summary>
        /// Status and tuning-mode properties are created for every light. A light gets either the
        /// dimmer set or the on/off set, and setLevels is added only when it has temperature or
        /// colour.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] Link D:{_device.isDimmable} C:{_device.isColor}  T:{_device.isCCT}");
            try
            {
                //Setup Status properties
                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner.Entity, "onlineIndicator:isOnline"); // Status:online
                // Ready is published true at once, while online keeps its default until Update or
                // licenseStateChanged sets it.
                _owner.Properties["readyIndicator:isReady"] = new SOLNOTECProperty<bool>(_owner.Entity, "readyIndicator:isReady") { Value = true }; // Status:ready
                _owner.Properties["lightTunable:mode"] = new SOLNOTECProperty<Definitions.LightTunableTuningMode>(_owner.Entity, "lightTunable:mode", null, null, null, "lightTunable:TuningMode");
                if (_device.isDimmable)
                {
                    establishDimmable();
                }
                else
                {
                    establishSwitched();
                }
                if (_device.isCCT)
                {
                    establishTemperature();
                }
                if (_device.isColor)
                {
                    establishColor();
                }
                if (_device.isCCT || _device.isColor)
                {
                    establishLightTunableSetLevels();
                }
                ((BaseDriverEntity)_owner.Entity).RaiseDefinitionChangedEvent();
                // The definition-changed event above is raised after every establish call, so the
                // entity exposes all new properties before Update fills them and before polling
                // begins.
                Update();
                _owner.startPolling();
            }
            catch (Exception error)
            {
                // A failure in any establish call skips the remaining steps, including Update and
                // the start of polling.
                onException?.Invoke($"{Device}[{_device.Name}] Link", error);

            }

        }

        /// <summary>
        /// Copies the license state into the online indicator; a later licensed Update replaces it
        /// with the device's availability.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            (_owner.Properties["onlineIndicator:isOnline"] as SOLNOTECProperty<bool>).Value = state;
        }

        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}]  Retrieve Attributes");
        }

        /// <summary>
        /// Only stops the owner's polling; the registered properties and actions are not removed.
        /// </summary>
        public void Dispose()
        {
            _owner.stopPolling();
        }
        #endregion Initialize and Destroy

        #region Entity Overrides
        /// <summary>
        /// Runs only for devices that poll, calling beginExtension, the SOLNOTEC step, the polling
        /// interval from pollingSeconds and endExtension with the supplied apply function, in that
        /// order.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                if (!_device.hasPolling)
                    return;
                onConsole?.Invoke($"{Device}[{_device.Name}] establishAttributes {_owner.isTesting} [{_device.Model}]:[{_device.ID}]  {_owner}");
                _owner.beginExtension();
                _owner.nd.addStep("SOLNOTEC");
                _owner.nd.addPolling(_device.pollingSeconds);
                _owner.endExtension(func);
            }
            catch (Exception error)
            {
                onException?.Invoke($"{Device}[{_device.Name}] establishAttributes", error);
            }

        }

        /// <summary>
        /// Actions are created by the establish methods that Link calls, so nothing is added here.
        /// </summary>
        public void establishActions()
        {
        }

        public void establishEvents()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishEvents  {_owner}");
        }

        /// <summary>
        /// Starts polling on initialization; Link starts it too, so either path leaves the light
        /// polling.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] handleInitialization");
                _owner.startPolling();
            }
            catch (Exception error)
            {
                onException?.Invoke($"{Device}[{_device.Name}] handleInitialization", error);
            }

        }
        #endregion Entity Overrides
        #region Update
        /// <summary>
        /// Optional callbacks; every call site uses ?., so leaving them unset only silences logging
        /// and state notifications.
        /// </summary>
        public System.Action<string> onConsole;
        public System.Action<string, Exception> onException;
        /// <summary>
        /// Raised by updateSwitched with the new on/off state, after the device call has returned.
        /// </summary>
        public System.Action<bool> onStateChanged;
        /// <summary>
        /// Copies device state into the entity. Nothing happens while unlicensed; otherwise online
        /// follows isAvailable and, when available, only the properties that belong to the device's
        /// Category are refreshed.
        /// </summary>
        public void Update()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] Update C:[{_device.Category}] I:[{_device.I}] L:[{_owner.isLicensed}] isON:[{_device.isOn}] M:[{_device.Mode}] isAv:[{_device.isAvailable}]");
            if (!_owner.isLicensed)
                return;

            try
            {
                // Every write inside is batched. The early return for an unavailable device still
                // leaves the using block, so the batch that carries the new online value is ended.
                using (((BaseDriverEntity)_owner.Entity).PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    (_owner.Properties["onlineIndicator:isOnline"] as SOLNOTECProperty<bool>).Value = _device.isAvailable;

                    if (!_device.isAvailable)
                        return;
                    // dimmableTunable refreshes level and emulated temperature, and
                    // colorHSVTunable takes the colour path when Mode is true and the white path
                    // otherwise; a Category not listed changes only the online value.
                    switch (_device.Category)
                    {
                        case SOLNOTECLightCat.switched:
                            (_owner.Properties["light:isOn"] as SOLNOTECProperty<bool>).Value = _device.isOn;
                            break;
                        case SOLNOTECLightCat.dimmable:
                            updateIntensity();
                            break;
                        case SOLNOTECLightCat.dimmableTunable:
                            updateIntensity();
                            updateTemperature();
                            break;
                        case SOLNOTECLightCat.colorHSV:
                            updateIntensity();
                            updateHue();
                            updateSaturation();
                            break;
                        case SOLNOTECLightCat.colorHSVTunable:
                            if (_device.Mode)
                            {
                                updateIntensity();
                                updateHue();
                                updateSaturation();
                            }
                            else
                            {
                                updateIntensity();
                                updateTemperature();
                            }
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                onException?.Invoke($"{Device}[{_device.Name}] Update", error);

            }


        }
        #endregion Update
        #region Light Tunable
        /// <summary>
        /// Registers the combined setLevels action for tunable and colour lights. Each call applies
        /// at most one of three paths: colour, emulated temperature or plain intensity.
        /// </summary>
        void establishLightTunableSetLevels()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishLightTunableSetLevels");
            _owner.Actions["lightTunable:setLevels"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightTunable:setLevels");
            _owner.Actions["lightTunable:setLevels"].AddParameter<double>("hue", null, "lightColor:hueRange", null, true, true);
            _owner.Actions["lightTunable:setLevels"].AddParameter<double>("saturation", "lightColor:saturationRange", null, null, true, true);
            _owner.Actions["lightTunable:setLevels"].AddParameter<double>("intensity", null, "lightDimmer:levelRange", null, true, true);
            _owner.Actions["lightTunable:setLevels"].AddParameter<long>("colorTemperature", "lightColorTemperature:range", null, null, true, true, "Kelvin");
            _owner.Actions["lightTunable:setLevels"].AddParameter<long>("emulatedColorTemperature", "lightEmulatedColorTemperature:range", null, null, true, true, "Kelvin");
            _owner.Actions["lightTunable:setLevels"].AddParameter<long>("transitionTime", null, null, null, true, true, "Milliseconds");
            _owner.Actions["lightTunable:setLevels"].AddParameter<bool>("warmDimMode", null, null, null, true, true);
            _owner.Actions["lightTunable:setLevels"].Create(false, false);
            _owner.Actions["lightTunable:setLevels"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                try
                {

                    // Each value is read as nullable, so a parameter that was not sent can be told
                    // apart from zero.
                    var colorHue = SOLNOTECAction.getDoubleNull(v, "hue");
                    var colorSaturation = SOLNOTECAction.getDoubleNull(v, "saturation");
                    var dimLevel = SOLNOTECAction.getDoubleNull(v, "intensity");
                    var colorTemp = SOLNOTECAction.getLongNull(v, "colorTemperature");
                    var emulatedColorTemp = SOLNOTECAction.getLongNull(v, "emulatedColorTemperature");
                    var transitionTime = SOLNOTECAction.getLongNull(v, "transitionTime");
                    var warmDimMode = SOLNOTECAction.getBoolNull(v, "warmDimMode");
                    // In test mode all received parameters and the license state are logged before
                    // any guard, so rejected calls still show up.
                    if (_owner.isTesting)
                    {
                        var output = $"H:{SOLNOTECAction.getDoubleDisplay(colorHue)} S:{SOLNOTECAction.getDoubleDisplay(colorSaturation)} B:{SOLNOTECAction.getDoubleDisplay(dimLevel)} T:{SOLNOTECAction.getLongDisplay(colorTemp)} ET:{SOLNOTECAction.getLongDisplay(emulatedColorTemp)} TI:{SOLNOTECAction.getLongDisplay(transitionTime)} WM:{SOLNOTECAction.getBoolDisplay(warmDimMode)} LCN: {_owner.isLicensed}";
                        onConsole?.Invoke($"{Device}[{_device.Name}] lightTunable:setLevels {output})");
                    }
                    // Calls on an unlicensed or offline light are ignored.
                    if (!_owner.isLicensed)
                        return;
                    if (!(_owner.Properties["onlineIndicator:isOnline"] as SOLNOTECProperty<bool>).Value)
                        return;
   
                    // guard zero time and light off
                    if (transitionTime == 0 && dimLevel == 0 && !_device.isOn)
                        return;
                    // The guard above uses lifted comparisons, so it fires only when transition
                    // and intensity are both present and zero. With no transition sent, intensity
                    // 0 on an off light still reaches this block.
                    using (((BaseDriverEntity)_owner.Entity).PropertyChangeTracker.StartBatchedUpdate(false))
                    {
                        // A missing transition becomes 0; a setLevels call without intensity
                        // keeps the current level along with any colour or temperature change.
                        _device.TTsdk = transitionTime.GetValueOrDefault();
                        _device.Isdk = dimLevel ?? _device.Isdk;
                        // Saturation picks the colour path. Hue becomes 0 when only saturation is
                        // sent, and colour wins over an emulated temperature sent in the same
                        // call.
                        if (colorSaturation != null)
                        {
                            _device.Hsdk = colorHue.GetValueOrDefault();
                            _device.Ssdk = colorSaturation.GetValueOrDefault();
                            _device.setHSV();
                            updateHue();
                            updateSaturation();
                            updateIntensity();
                        }
                        else if (emulatedColorTemp != null)
                        {
                            // The Kelvin value is narrowed to short for the device's T field,
                            // which holds values up to 32767.
                            _device.T = (short)emulatedColorTemp.GetValueOrDefault();
                            _device.setTV();
                            updateIntensity();
                            updateTemperature();
                        }
                        else
                        {
                            // With neither colour nor emulated temperature, only the intensity is
                            // sent, whether new or kept.
                            _device.setI();
                            updateIntensity();
                        }
                    }
                }
                catch (Exception error)
                {
                    onException?.Invoke($"{Device}[{_device.Name}]  lightTunable:setLevels", error);
                }
            };
        }
        #endregion Light Tunable
        #region Color METHODS and PROPERTIES 
        /// <summary>
        /// Creates the hue and saturation properties and their single-value actions. When licensed,
        /// each handler stores the level and transition, publishes the value and then calls the
        /// device; neither handler checks the online indicator.
        /// </summary>
        void establishColor()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishColor");
            //Create Properties
            _owner.Properties["lightColor:saturation"] = new SOLNOTECProperty<double>(_owner.Entity, "lightColor:saturation");
            _owner.Properties["lightColor:hue"] = new SOLNOTECProperty<double>(_owner.Entity, "lightColor:hue");


            //SetSaturation
            _owner.Actions["lightColor:setSaturation"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightColor:setSaturation");
            _owner.Actions["lightColor:setSaturation"].AddParameter<double>("level", null, "lightColor:saturationRange");
            _owner.Actions["lightColor:setSaturation"].AddParameter<long>("transitionTime", null, null, null, true, true, "Milliseconds");
            _owner.Actions["lightColor:setSaturation"].Create(false, false);
            _owner.Actions["lightColor:setSaturation"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                try
                {

                    if (!_owner.isLicensed)
                        return;
                    var level = SOLNOTECAction.getDouble(v, "level");
                    var transitionTime = SOLNOTECAction.getLongNull(v, "transitionTime");
                    onConsole?.Invoke($"{Device}[{_device.Name}] {"lightColor:setSaturation"}  L:{SOLNOTECAction.getDoubleDisplay(level)} TT:{SOLNOTECAction.getLongDisplay(transitionTime)} LCN:{_owner.isLicensed}");
                    // A missing transition becomes 0, and the value is published before setS is
                    // called.
                    _device.Ssdk = level;
                    _device.TTsdk = transitionTime.GetValueOrDefault();
                    updateSaturation();
                    _device.setS();
                }
                catch (Exception error)
                {
                    onException?.Invoke($"{Device} CPLLCommand setSaturation", error);
                }
            };
            //SetHue
            _owner.Actions["lightColor:setHue"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightColor:setHue");
            _owner.Actions["lightColor:setHue"].AddParameter<double>("level", null, "lightColor:hueRange");
            _owner.Actions["lightColor:setHue"].AddParameter<long>("transitionTime", null, null, null, true, true, "Milliseconds");
            _owner.Actions["lightColor:setHue"].Create(false, false);
            _owner.Actions["lightColor:setHue"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                try
                {

                    if (!_owner.isLicensed)
                        return;
                    var level = SOLNOTECAction.getDouble(v, "level");
                    var transitionTime = SOLNOTECAction.getLongNull(v, "transitionTime");
                    onConsole?.Invoke($"{Device}[{_device.Name}] {"lightColor:setHue"}  L:{SOLNOTECAction.getDoubleDisplay(level)} TT:{SOLNOTECAction.getLongDisplay(transitionTime)} LCN:{_owner.isLicensed}");
                    // Follows the same order as setSaturation: store, publish through updateHue,
                    // then setH.
                    _device.Hsdk = level;
                    _device.TTsdk = transitionTime.GetValueOrDefault();
                    updateHue();
                    _device.setH();
                }
                catch (Exception error)
                {
                    onException?.Invoke($"{Device}[{_device.Name}]  setHue", error);
                }

            };
        }
        /// <summary>
        /// Publishes saturation only while the light is on, but sets the tuning mode to Color
        /// either way, so a change on an off light still switches the mode.
        /// </summary>
        void updateSaturation()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] updateSaturation {_device.Ssdk:F3}::{_device.isOn} LCN:{_owner.isLicensed} isOn:{_device.isOn}");
            if (_device.isOn)
                (_owner.Properties["lightColor:saturation"] as SOLNOTECProperty<double>).Value = _device.Ssdk;
            (_owner.Properties["lightTunable:mode"] as SOLNOTECProperty<Definitions.LightTunableTuningMode>).Value = Definitions.LightTunableTuningMode.Color;
        }

        /// <summary>
        /// Same rule as updateSaturation: hue is published only while on, and the mode becomes
        /// Color regardless.
        /// </summary>
        void updateHue()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] updateHue {_device.Hsdk:F3}::{_device.isOn} LCN:{_owner.isLicensed} isOn:{_device.isOn}");
            if (_device.isOn)
                (_owner.Properties["lightColor:hue"] as SOLNOTECProperty<double>).Value = _device.Hsdk;
            (_owner.Properties["lightTunable:mode"] as SOLNOTECProperty<Definitions.LightTunableTuningMode>).Value = Definitions.LightTunableTuningMode.Color;
        }
        #endregion Color
        #region Dimmable METHODS and PROPERTIES 

        /// <summary>
        /// Last level seen by updateIntensity; the dimmer ramps start from it.
        /// </summary>
        private double Intensity { get; set; }
        /// <summary>
        /// Creates the level property and the setLevel, raise and lower actions. setLevel is
        /// ignored when offline or unlicensed, while raise and lower check only the license.
        /// </summary>
        void establishDimmable()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishDimmable");
            _owner.Properties["lightDimmer:level"] = new SOLNOTECProperty<double>(_owner.Entity, "lightDimmer:level", "intensityRange");
            _owner.Actions["lightDimmer:setLevel"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightDimmer:setLevel");
            _owner.Actions["lightDimmer:setLevel"].AddParameter<double>("level", null, "levelRange");
            _owner.Actions["lightDimmer:setLevel"].AddParameter<long>("transitionTime", null, null, null, true, true, "Milliseconds");
            _owner.Actions["lightDimmer:setLevel"].Create(false, false);
            _owner.Actions["lightDimmer:setLevel"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                try
                {


                    if (!(_owner.Properties["onlineIndicator:isOnline"] as SOLNOTECProperty<bool>).Value)
                        return;
                    if (!_owner.isLicensed)
                        return;
                    // level is read as a plain double, while transitionTime stays nullable and
                    // becomes 0 inside setIntensity when absent.
                    var level = SOLNOTECAction.getDouble(v, "level");
                    var transitionTime = SOLNOTECAction.getLongNull(v, "transitionTime");
                    setIntensity(level, transitionTime);
                }
                catch (Exception error)
                {
                    onException?.Invoke($"setIntensity", error);
                }
            };
            _owner.Actions["lightDimmer:raise"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightDimmer:raise");
            _owner.Actions["lightDimmer:raise"].AddParameter<CommandFunction>("action");
            _owner.Actions["lightDimmer:raise"].Create(false, false);
            _owner.Actions["lightDimmer:raise"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                if (!_owner.isLicensed)
                    return;
                // The CommandFunction value is compared as text: "high" starts a ramp and "low"
                // stops it; any other value is ignored.
                var action = v["action"].ToString();
                if (action == "high")
                {
                    // Each press disposes the previous timer before replacing it; raise, lower and
                    // both temperature ramps all share this one field, so only one ramp runs at a
                    // time and a release stops it.
                    _timer?.Dispose();
                    _timer = new SOLNOTECTimer(rampMS, true, true);
                    _timer.onTimedout += () =>
                    {
                        // Each tick adds 0.01 until Intensity reaches 1.0. From 0.50 the next
                        // level sent is 0.51, and ticks after the top return without sending
                        // anything.
                        if (Intensity >= 1.0)
                            return;
                        setIntensity(Intensity + .01);
                    };
                }
                else if (action == "low")
                {
                    _timer?.Dispose();
                }
            };
            _owner.Actions["lightDimmer:lower"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightDimmer:lower");
            _owner.Actions["lightDimmer:lower"].AddParameter<CommandFunction>("action");
            _owner.Actions["lightDimmer:lower"].Create(false, false);
            _owner.Actions["lightDimmer:lower"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                if (!_owner.isLicensed)
                    return;
                // Same press and release handling as raise, on the same shared timer.
                var actionType = v["action"].ToString();
                if (actionType == "high")
                {
                    _timer?.Dispose();
                    _timer = new SOLNOTECTimer(rampMS, true, true);
                    _timer.onTimedout += () =>
                    {
                        // Each tick subtracts 0.01 until Intensity is 0.0 or below. From 0.03 the
                        // ticks send about 0.02, 0.01 and 0.0.
                        if (Intensity <= 0.0)
                            return;
                        setIntensity(Intensity - .01);
                    };
                }
                else if (actionType == "low")
                {
                    _timer?.Dispose();
                }
            };
        }

        /// <summary>
        /// Publishes 0 while the light is off and Isdk while it is on. Intensity always takes Isdk,
        /// so a ramp on an off light starts from the stored level, not from 0.
        /// </summary>
        public void updateIntensity()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] updateIntensity {_device.Isdk:F3}  LCN:{_owner.isLicensed} isOn:{_device.isOn}");
            if (_device.isOn)
                (_owner.Properties["lightDimmer:level"] as SOLNOTECProperty<double>).Value = _device.Isdk;
            else
                (_owner.Properties["lightDimmer:level"] as SOLNOTECProperty<double>).Value = 0d;
            Intensity = _device.Isdk;
        }

        /// <summary>
        /// Used by setLevel and by both ramps. The ramps pass no transition, so each of their steps
        /// goes out with TTsdk 0. Here the device call comes before publishing, the reverse of the
        /// colour handlers.
        /// </summary>
        void setIntensity(double level, long? transitionTime = null)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] {"lightDimmer:setLevel"}  L:{SOLNOTECAction.getDoubleDisplay(level)} TT:{SOLNOTECAction.getLongDisplay(transitionTime)} LCN:{_owner.isLicensed}");
                _device.Isdk = level;
                _device.TTsdk = transitionTime.GetValueOrDefault();
                _device.setI();
                updateIntensity();
            }
            catch (Exception error)
            {
                onException?.Invoke($"{Device} lightDimmer:setLevel", error);

            }
        }
        #endregion Dimmable 
        #region Switched METHODS and PROPERTIES 

        /// <summary>
        /// Registers light:isOn and the on and off actions returned by SOLNOTECAction.UI; both
        /// handlers go through updateSwitched.
        /// </summary>
        void establishSwitched()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishSwitched");
            _owner.Properties["light:isOn"] = new SOLNOTECProperty<bool>(_owner.Entity, "light:isOn");
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, "light:on").onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                updateSwitched(true);
            };
            SOLNOTECAction.UI(_owner.Entity, _owner.Actions, "light:off").onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                updateSwitched(false);
            };

        }

        /// <summary>
        /// Ignored when offline or unlicensed. Otherwise it publishes the state, sets the
        /// transition to 0, calls setOn or setOff and then raises onStateChanged. An exception
        /// skips the notification.
        /// </summary>
        void updateSwitched(bool state)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] {"light:isOn"}  D:{_device.isOn} S:{state} LCN:{_owner.isLicensed}");
                if (!(_owner.Properties["onlineIndicator:isOnline"] as SOLNOTECProperty<bool>).Value)
                    return;
                if (!_owner.isLicensed)
                    return;
                (_owner.Properties["light:isOn"] as SOLNOTECProperty<bool>).Value = state;
                _device.TTsdk = 0;
                if (state)
                    _device.setOn();
                else
                    _device.setOff();
                onStateChanged?.Invoke(state);
            }
            catch (Exception error)
            {
                onException?.Invoke($"{Device}[{_device.Name}] {"light:isOn"}", error);
            }


        }
        #endregion Switched
        #region Temperature METHODS and PROPERTIES 

        /// <summary>
        /// Emulated temperature range built from the device's Warm and Cool values and ctDelta; the
        /// ramps stop at its Minimum and Maximum.
        /// </summary>
        DriverEntityValueRange tempRange { get; set; }
        /// <summary>
        /// Last temperature seen by updateTemperature; the temperature ramps start from it.
        /// </summary>
        long Temp { get; set; }
        /// <summary>
        /// Publishes the range once at setup. The level property and the setLevel level parameter
        /// refer to it by the name lightEmulatedColorTemperature:range.
        /// </summary>
        void establishTemperature()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] establishTemperature");
            _owner.Properties["emulatedColorTemperature"] = new SOLNOTECProperty<DriverEntityValueRange>(_owner.Entity, "lightEmulatedColorTemperature:range");
            tempRange = new DriverEntityValueRange((double)_device.Warm, (double)_device.Cool, (double)ctDelta);
            (_owner.Properties["emulatedColorTemperature"] as SOLNOTECProperty<DriverEntityValueRange>).Value = tempRange;
            _owner.Properties["lightEmulatedColorTemperature:level"] = new SOLNOTECProperty<long>(_owner.Entity, "lightEmulatedColorTemperature:level", "lightEmulatedColorTemperature:range", null, "Kelvin");
            _owner.Actions["lightEmulatedColorTemperature:setLevel"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightEmulatedColorTemperature:setLevel");
            _owner.Actions["lightEmulatedColorTemperature:setLevel"].AddParameter<long>("level", "lightEmulatedColorTemperature:range", null, null, false, false, "Kelvin");
            _owner.Actions["lightEmulatedColorTemperature:setLevel"].AddParameter<long>("transitionTime", null, null, null, true, true, "Milliseconds");
            _owner.Actions["lightEmulatedColorTemperature:setLevel"].Create(false, false);
            _owner.Actions["lightEmulatedColorTemperature:setLevel"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                if (!_owner.isLicensed)
                    return;
                // level is read as a plain long, and a missing transition passes on as null, which
                // setTemperature turns into 0.
                var level = SOLNOTECAction.getLong(v, "level");
                var transitionTime = SOLNOTECAction.getLongNull(v, "transitionTime");
                setTemperature(level, transitionTime);
            };

            _owner.Actions["lightEmulatedColorTemperature:raise"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightEmulatedColorTemperature:raise");
            _owner.Actions["lightEmulatedColorTemperature:raise"].AddParameter<CommandFunction>("action");
            _owner.Actions["lightEmulatedColorTemperature:raise"].Create(false, false);
            _owner.Actions["lightEmulatedColorTemperature:raise"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                if (!_owner.isLicensed)
                    return;
                var actionType = v["action"].ToString();
                if (actionType == "high")
                {
                    _timer?.Dispose();
                    _timer = new SOLNOTECTimer(rampMS, true, true);
                    _timer.onTimedout += () =>
                    {
                        // Each tick adds one StepSize until Temp reaches Maximum; with a step of
                        // 100, a Temp of 3000 is sent as 3100.
                        if (Temp >= tempRange.Maximum)
                            return;
                        setTemperature(Temp + (long)tempRange.StepSize);
                    };
                }
                else if (actionType == "low")
                {
                    _timer?.Dispose();
                }
            };

            _owner.Actions["lightEmulatedColorTemperature:lower"] = new SOLNOTEC.SDK.SOLNOTECAction(_owner.Entity, "lightEmulatedColorTemperature:lower");
            _owner.Actions["lightEmulatedColorTemperature:lower"].AddParameter<CommandFunction>("action");
            _owner.Actions["lightEmulatedColorTemperature:lower"].Create(false, false);
            _owner.Actions["lightEmulatedColorTemperature:lower"].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) =>
            {
                if (!_owner.isLicensed)
                    return;
                var actionType = v["action"].ToString();
                if (actionType == "high")
                {
                    _timer?.Dispose();
                    _timer = new SOLNOTECTimer(rampMS, true, true);
                    _timer.onTimedout += () =>
                    {
                        // Mirrors the raise ramp: subtracts one StepSize per tick until Temp is at
                        // or below Minimum.
                        if (Temp <= tempRange.Minimum)
                            return;
                        setTemperature(Temp - (long)tempRange.StepSize);
                    };
                }
                else if (actionType == "low")
                {
                    _timer?.Dispose();
                }
            };
        }

        /// <summary>
        /// Temp always follows T, the level is published only while the light is on, and the tuning
        /// mode becomes White in every case.
        /// </summary>
        public void updateTemperature()
        {
            onConsole?.Invoke($"{Device}[{_device.Name}] updateTemperature {Temp}::{_device.T}::{_device.isOn}::C:[{tempRange.Minimum}]  W:[{tempRange.Maximum}] LCN:{_owner.isLicensed}] isOn:{_device.isOn}");
            if (_device.isOn)
                (_owner.Properties["lightEmulatedColorTemperature:level"] as SOLNOTECProperty<long>).Value = _device.T;
            Temp = _device.T;
            (_owner.Properties["lightTunable:mode"] as SOLNOTECProperty<Definitions.LightTunableTuningMode>).Value = Definitions.LightTunableTuningMode.White;
        }

        /// <summary>
        /// Stores the level, narrowed to short, and the transition on the device, publishes through
        /// updateTemperature and then calls setT.
        /// </summary>
        void setTemperature(long level, long? transitionTime = null)
        {
            try
            {
                onConsole?.Invoke($"{Device}[{_device.Name}] {"lightEmulatedColorTemperature:level"} L:{SOLNOTECAction.getLongDisplay(transitionTime)} LCN:{_owner.isLicensed}]");
                _device.T = (short)level;
                _device.TT = transitionTime.GetValueOrDefault();
                updateTemperature();
                _device.setT();
            }
            catch (Exception error)
            {
                onException?.Invoke($"CPLLCSDKDeviceLight[{_device.Name}] setTemperature", error);
            }
        }

        #endregion Temperature


    }

}
