/*
 * Exposes a SOLNOTEC light as a Crestron driver entity. Link registers properties and actions on
 * the owner: either a dimmer or an on/off switch, plus color-temperature and color groups when the
 * light supports them. It then publishes the definition, pushes the first state and starts
 * polling. Update copies the light's availability and levels into those properties in one batched
 * update, choosing the groups to refresh from the light's category. Set-style action handlers
 * write requested values and any transition time into the light's fields, call its set methods and
 * refresh the matching properties. Every action handler and Update do nothing while the owner is
 * unlicensed, and the cached Intensity and Temp share one timer for software ramps on lights
 * without a native ramp.
 */
using System;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using static SOLNOTEC.Definitions;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceLight : ICPLLCDevice
    {
        #region Constants

        /// <summary>
        /// Leading tag of most console and exception messages written by this class.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceLight";

        /// <summary>
        /// Entity property and action keys in capability:member form, plus bare action parameter
        /// names; the same strings register items in Link and are later used to look them up and
        /// cast them, so a key must match in every place it is used.
        /// </summary>
        private const string clColorMode = "lightTunable:mode";
        private const string clSetLevels = "lightTunable:setLevels";

        private const string clLevel = "level";
        private const string clLevelRange = "levelRange";

        private const string clHue = "hue";
        private const string clHueLight = "lightColor:hue";
        private const string clHueRange = "lightColor:hueRange";
        private const string clHueSet = "lightColor:setHue";

        private const string clSat = "saturation";
        private const string clSatLight = "lightColor:saturation";
        private const string clSatRange = "lightColor:saturationRange";
        private const string clSatSet = "lightColor:setSaturation";

        private const string clInt = "intensity";
        private const string clIntRange = "intensityRange";

        private const string clLDLevel = "lightDimmer:level";
        private const string clLDSet = "lightDimmer:setLevel";
        private const string clLDRange = "lightDimmer:levelRange";
        private const string clLDRaise = "lightDimmer:raise";
        private const string clLDLower = "lightDimmer:lower";

        private const string clTemp = "colorTemperature";
        private const string clTempRange = "lightColorTemperature:range";

        private const string clEmTemp = "emulatedColorTemperature";
        private const string clEmTempRange = "lightEmulatedColorTemperature:range";
        private const string clEMLevel = "lightEmulatedColorTemperature:level";
        private const string clEMLevelSet = "lightEmulatedColorTemperature:setLevel";
        private const string clEMLevelRaise = "lightEmulatedColorTemperature:raise";
        private const string clEMLevelLower = "lightEmulatedColorTemperature:lower";

        private const string clTransitionTime = "transitionTime";

        private const string clWarmDimMode = "warmDimMode";

        /// <summary>
        /// Unit names passed when Kelvin and millisecond parameters are registered.
        /// </summary>
        private const string clKelvin = "Kelvin";
        private const string clMilliseconds = "Milliseconds";

        private const string clAction = "action";

        private const string clIsOn = "light:isOn";
        private const string clOn = "light:on";
        private const string clOff = "light:off";

        /// <summary>
        /// Values of the CommandFunction parameter on raise and lower actions: high starts a ramp
        /// and low stops it; any other value falls through both switch cases and is ignored.
        /// </summary>
        private const string clHigh = "high";
        private const string clLow = "low";



        /// <summary>
        /// Names of the enum types registered for the tuning-mode property and for the raise/lower
        /// action parameter.
        /// </summary>
        private const string clEnumTuningMode = "lightTunable:TuningMode";
        private const string clEnumCmdFunc = "crestron:CommandFunction";

        #endregion Constants

        #region Properties

        public Action<double> onIntensityChanged;

        /// <summary>
        /// Optional logging sinks; every call site uses ?. so leaving them unset only silences
        /// output.
        /// </summary>
        public Action<String> onConsole;
        public Action<String, Exception> onException;
        /// <summary>
        /// Raised by updateSwitched after setOn or setOff has been called.
        /// </summary>
        public Action<bool> onStateChanged;

        /// <summary>
        /// Light model that carries requested values into its set methods and whose fields Update
        /// reads back.
        /// </summary>
        internal SOLNOTECLightDevice _device { get; set; }
        /// <summary>
        /// Owner holding the Properties and Actions dictionaries, the entity, licence state and
        /// polling control; every key read here must have been registered in Link first.
        /// </summary>
        internal ICPLLCOwner _owner { get; set; }

        /// <summary>
        /// Last Isdk seen by updateIntensity; the software intensity ramp steps from this value
        /// rather than from the level property, which reads 0 while the light is off.
        /// </summary>
        private double Intensity { get; set; }

        /// <summary>
        /// One timer shared by the intensity and temperature software ramps, so starting any ramp
        /// disposes whichever ramp was running.
        /// </summary>
        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Tick period of the software ramps in milliseconds.
        /// </summary>
        private const int rampMS = 250;

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Built in establishTemperature; it is published as a property, and its Minimum, Maximum
        /// and StepSize bound and step the temperature software ramp.
        /// </summary>
        private DriverEntityValueRange tempRange { get; set; }
        /// <summary>
        /// Last value taken from the light's T by updateTemperature, used as the starting point of
        /// each temperature ramp step.
        /// </summary>
        private long Temp { get; set; }
        /// <summary>
        /// Step size of tempRange in Kelvin, so each software ramp tick moves the temperature by
        /// 100.
        /// </summary>
        private const int ctDelta = 100;

        /// <summary>
        /// Only stores references; no properties or actions exist until Link runs.
        /// </summary>
        public CPLLCSDKDeviceLight( ICPLLCOwner owner, SOLNOTECLightDevice device)
        {
            _owner = owner;
            _device = device;
        }

        #endregion Constructor

        #region ICPLLCDevice

        /// <summary>
        /// Order matters here. The online, ready and tuning-mode properties come first because
        /// Update and the update helpers cast them unconditionally. The definition event is raised
        /// once after all registration, and then Update pushes initial values before polling
        /// starts. Any exception aborts the remaining steps and goes to onException.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] Link D:{2} C:{3}  T:{4}", Device, _device.Name, _device.isDimmable, _device.isColor, _device.isCCT));
            try
            {
                // The online indicator is later set from availability by Update, or from licence
                // state by licenseStateChanged.
                _owner.Properties["onlineIndicator:isOnline"] = new SOLNOTECProperty<bool>(_owner, "onlineIndicator:isOnline");
                _owner.Properties["readyIndicator:isReady"] = new SOLNOTECProperty<bool>(_owner, "readyIndicator:isReady") { Value = true };

                // Registered for every light; updateHue and updateSaturation set it to Color and
                // updateTemperature sets it to White.
                _owner.Properties[clColorMode] = new SOLNOTECProperty<Definitions.LightTunableTuningMode>(_owner, clColorMode, clEnumTuningMode);

                // A light is either dimmable or switched: the level property and dimmer actions
                // exist only in the first case, light:isOn and the on/off actions only in the
                // second.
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

                // setLevels serves both color and tunable-white lights, so it is registered once
                // when either flag is set.
                if ((_device.isCCT) || (_device.isColor))
                {
                    establishLightTunableSetLevels();

                }

                // Raised after every property and action above is in place, so the published
                // definition includes all of them.
                _owner.Entity.RaiseDefinitionChangedEvent();

                // Pushes current state into the new properties before polling begins.
                Update();

                _owner.startPolling();

            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] Link", e);
            }
        }

        /// <summary>
        /// Mirrors licence state onto the online indicator; while licensed, Update later overwrites
        /// it with the light's availability.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = state;
        }

        public void RetrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "]  Retrieve Attributes");
        }

        /// <summary>
        /// Stops the polling started in Link or handleInitialization.
        /// </summary>
        public void Dispose()
        {
            _owner.stopPolling();
        }

        /// <summary>
        /// Adds a polling entry built from the light's pollingSeconds to the owner's configuration;
        /// lights without polling add nothing. The nd calls must sit between beginExtension and
        /// endExtension, and func is handed to endExtension.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                if (!_device.hasPolling)
                {
                    return;
                }

                onConsole?.Invoke(String.Format("{0}[{1}] establishAttributes {2} [{3}]:[{4}]  {5}", Device, _device.Name, _owner.isTesting, _device.Model, _device.ID, _owner));

                _owner.beginExtension(false, false);
                _owner.nd.addStep("SOLNOTEC");

                _owner.nd.addPolling(_device.pollingSeconds, 0, 0);

                _owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] establishAttributes", e);
            }
        }

        public void establishActions()
        {

        }

        public void establishEvents()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] establishEvents  {2}", Device, _device.Name, _owner));
        }

        /// <summary>
        /// Link also calls startPolling, so polling is started from both places.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] handleInitialization");

                _owner.startPolling();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] handleInitialization", e);
            }

        }

        /// <summary>
        /// Logging only; the actual state push is done by Update.
        /// </summary>
        public void update()
        {
            try
            {
                onConsole?.Invoke(String.Format("{0}[{1}] update {2}", Device, _device.Name, _device.isOn));
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] update", e);
            }
        }

        /// <summary>
        /// Reads availability and levels from the light and writes them to the entity. Nothing
        /// happens while unlicensed, not even the online indicator.
        /// </summary>
        public void Update()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] Update C:[{2}] I:[{3}] L:[{4}] isON:[{5}] M:[{6}] isAv:[{7}]", Device, _device.Name, _device.Category, _device.I, _owner.isLicensed, _device.isOn, _device.Mode, _device.isAvailable));
            if (!_owner.isLicensed)
            {
                return;
            }
            try
            {
                // All property changes inside this using block are grouped; the early return below
                // still ends the batch, because leaving the block disposes it.
                using (_owner.Entity.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value = _device.isAvailable;
                    // An unavailable light only clears the online indicator; every other property
                    // keeps its last value.
                    if (!_device.isAvailable)
                    {
                        return;
                    }
                    // Category decides which property groups are refreshed; a category not listed
                    // here updates nothing beyond online state.
                    switch (_device.Category)
                    {
                        case SOLNOTECLightCat.switched:
                            ((SOLNOTECProperty<bool>)_owner.Properties[clIsOn]).Value = _device.isOn;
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
                            // Mode picks what a tunable color light reports: true refreshes hue
                            // and saturation, false refreshes color temperature, and each path
                            // also sets the tuning mode to match.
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
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] Update", e);
            }

        }
        #endregion ICPLLCDevice

        #region Extensions

        /// <summary>
        /// Registers lightTunable:setLevels with seven parameters: hue, saturation, intensity,
        /// colorTemperature, emulatedColorTemperature, transition time and warm-dim mode. Its
        /// handler turns one request into a single color, white or intensity command.
        /// </summary>
        private void establishLightTunableSetLevels()
        {
            onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] establishLightTunableSetLevels");
            _owner.Actions[clSetLevels] = new SOLNOTECAction(_owner, clSetLevels);

            _owner.Actions[clSetLevels].AddParameter<double>(clHue, null, clHueRange, null, true, true, null, null);
            _owner.Actions[clSetLevels].AddParameter<double>(clSat, clSatRange, null, null, true, true, null, null);
            _owner.Actions[clSetLevels].AddParameter<double>(clInt, null, clLDRange, null, true, true, null, null);
            _owner.Actions[clSetLevels].AddParameter<Int64>(clTemp, clTempRange, null, null, true, true, clKelvin, null);
            _owner.Actions[clSetLevels].AddParameter<Int64>(clEmTemp, clEmTempRange, null, null, true, true, clKelvin, null);
            _owner.Actions[clSetLevels].AddParameter<Int64>(clTransitionTime, null, null, null, true, true, clMilliseconds, null);
            _owner.Actions[clSetLevels].AddParameter<bool>(clWarmDimMode, null, null, null, true, true, null, null);


            _owner.Actions[clSetLevels].Create(false, false);

            _owner.Actions[clSetLevels].onExecuted += (n, v) =>
            {
                try
                {
                    // Each value is read as nullable, so a parameter the caller left out stays
                    // null and the matching field on the light is not touched.
                    Double? h = SOLNOTECAction.getDoubleNull(v, clHue);
                    Double? s = SOLNOTECAction.getDoubleNull(v, clSat);
                    Double? l = SOLNOTECAction.getDoubleNull(v, clInt);

                    Int64? T = SOLNOTECAction.getLongNull(v, clTemp);
                    Int64? E = SOLNOTECAction.getLongNull(v, clEmTemp);
                    Int64? tt = SOLNOTECAction.getLongNull(v, clTransitionTime);

                    Boolean? wm = SOLNOTECAction.getBoolNull(v, clWarmDimMode);

                    // The full request is logged only while the owner is in testing mode.
                    if (_owner.isTesting)
                    {
                        String aVal = "H:" + SOLNOTECAction.getDoubleDisplay(h) + " S:" + SOLNOTECAction.getDoubleDisplay(s) + " B:" + SOLNOTECAction.getDoubleDisplay(l) + " T:" + SOLNOTECAction.getLongDisplay(T) + " ET:" + SOLNOTECAction.getLongDisplay(E) + " TI:" + SOLNOTECAction.getLongDisplay(tt) + " WM:" + SOLNOTECAction.getBoolDisplay(wm) + " " + String.Format("LCN: {0}", _owner.isLicensed);
                        onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] lightTunable:setLevels " + aVal + ")");
                    }

                    if (!_owner.isLicensed)
                    {
                        return;
                    }

                    if (!((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value)
                    {
                        return;
                    }

                    // Drops a request for level 0 with transition time 0 on a light that is
                    // already off. Comparisons with null are false, so this fires only when both
                    // tt and l were supplied. For example, tt=0, l=0 and isOn=false returns here,
                    // while tt=null, l=0 goes on to setI.
                    if ((tt == 0L) && (l == 0.0 ) && !(_device.isOn))
                    {
                        return;
                    }

                    using (_owner.Entity.PropertyChangeTracker.StartBatchedUpdate(false))
                    {
                        // Transition time and intensity are stored before any set call, so they
                        // are in place when setHSV, setTV or setI runs.
                        if (tt != null)
                        {
                            _device.TTsdk = (Int64)tt;
                        }

                        if (l != null)
                        {
                            _device.Isdk = (Double)l;
                        }


                        // The branch depends on what was sent. Saturation means a color command,
                        // with hue optional, so a saturation-only change keeps the stored hue.
                        // Otherwise an emulated temperature means a white command, and otherwise
                        // only intensity is sent. For example, H=120, S=0.5, E=3000 takes the
                        // color branch and the 3000 is not used.
                        if (s != null)
                        {

                            if (h != null)
                            {
                                _device.Hsdk = (Double)h;
                            }

                            _device.Ssdk = (Double)s;

                            _device.setHSV();

                            updateHue();
                            updateSaturation();
                            updateIntensity();
                        }
                        else if (E != null)
                        {

                            // The long is narrowed to Int16 before being written to T; Kelvin
                            // values such as 2700 or 6500 fit unchanged.
                            _device.T = (Int16)E;

                            _device.setTV();

                            updateIntensity();
                            updateTemperature();
                        }
                        else
                        {

                            // With neither saturation nor temperature supplied, setI sends
                            // whatever Isdk now holds: the new intensity, or the previous one if l
                            // was null.
                            _device.setI();

                            updateIntensity();

                        }


                    }


                }
                catch (Exception e)
                {
                    onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "]  lightTunable:setLevels", e);
                }
            };
        }

        #region Color

        /// <summary>
        /// Creates the hue and saturation properties and their set actions. Each handler stores the
        /// level and optional transition time on the light, refreshes the property, then sends setS
        /// or setH.
        /// </summary>
        private void establishColor()
        {
            onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] establishColor");

            _owner.Properties[clSatLight] = new SOLNOTECProperty<Double>(_owner, clSatLight);

            _owner.Properties[clHueLight] = new SOLNOTECProperty<Double>(_owner, clHueLight);

            _owner.Actions[clSatSet] = new SOLNOTECAction(_owner, clSatSet);
            _owner.Actions[clSatSet].AddParameter<Double>(clLevel, null, clSatRange, null, false, false, null, null);
            _owner.Actions[clSatSet].AddParameter<Int64>(clTransitionTime, null, null, null, true, true, clMilliseconds, null);
            _owner.Actions[clSatSet].Create(false, false);
            _owner.Actions[clSatSet].onExecuted += (n, v) =>
            {
                try
                {
                    if (!_owner.isLicensed)
                    {
                        return;
                    }

                    // level is registered as a required parameter and read with the non-nullable
                    // getter.
                    Double aVal = SOLNOTECAction.getDouble(v, clLevel);
                    Int64? aTime = SOLNOTECAction.getLongNull(v, clTransitionTime);
                    onConsole?.Invoke(String.Format("{0}[{1}] {2}  L:{3} TT:{4} LCN:{5}", Device, _device.Name, clSatSet, SOLNOTECAction.getDoubleDisplay(aVal), SOLNOTECAction.getLongDisplay(aTime), _owner.isLicensed));

                    _device.Ssdk = aVal;

                    if (aTime != null)
                    {
                        _device.TTsdk = (Int64)aTime;
                    }

                    // The property and tuning mode are refreshed before the device command is
                    // sent, whereas setIntensity sends first and refreshes afterwards.
                    updateSaturation();

                    _device.setS();

                }
                catch (Exception e)
                {
                    onException?.Invoke("CPLLCSDKDeviceLight CPLLCommand setSaturation", e);
                }
            };

            _owner.Actions[clHueSet] = new SOLNOTECAction(_owner, clHueSet);
            _owner.Actions[clHueSet].AddParameter<Double>(clLevel, null, clHueRange, null, false, false, null, null);
            _owner.Actions[clHueSet].AddParameter<Int64>(clTransitionTime, null, null, null, true, true, clMilliseconds, null);
            _owner.Actions[clHueSet].Create(false, false);
            _owner.Actions[clHueSet].onExecuted += (n, v) =>
            {
                try
                {
                    if (!_owner.isLicensed)
                    {
                        return;
                    }

                    Double aVal = SOLNOTECAction.getDouble(v, clLevel);
                    Int64? aTime = SOLNOTECAction.getLongNull(v, clTransitionTime);
                    onConsole?.Invoke(String.Format("CPLLCSDKDeviceLight[{0}] {1}  L:{2} TT:{3} LCN:{4}", _device.Name, clHueSet, SOLNOTECAction.getDoubleDisplay(aVal), SOLNOTECAction.getLongDisplay(aTime), _owner.isLicensed));

                    _device.Hsdk = aVal;

                    if (aTime != null)
                    {
                        _device.TTsdk = (Int64)aTime;
                    }

                    updateHue();

                    _device.setH();

                }
                catch (Exception e)
                {
                    onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "]  setHue", e);
                }
            };
        }

        /// <summary>
        /// Writes Ssdk to the saturation property only while the light is on, so an off light keeps
        /// showing its last saturation; the tuning mode becomes Color either way.
        /// </summary>
        private void updateSaturation()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] updateSaturation {2:F3}::{3} LCN:{4} isOn:{5}", Device, _device.Name, _device.Ssdk, _device.isOn, _owner.isLicensed, _device.isOn));
            if (_device.isOn)
            {
                ((SOLNOTECProperty<Double>)_owner.Properties[clSatLight]).Value = _device.Ssdk;
            }
            ((SOLNOTECProperty<LightTunableTuningMode>)_owner.Properties[clColorMode]).Value = LightTunableTuningMode.Color;
        }

        /// <summary>
        /// Same rule as updateSaturation, applied to hue: the value is published only while on, and
        /// the mode always becomes Color.
        /// </summary>
        private void updateHue()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] updateHue {2:F3}::{3} LCN:{4} isOn:{5}", Device, _device.Name, _device.Hsdk,_device.isOn,_owner.isLicensed,_device.isOn));

            if (_device.isOn)
            {
                ((SOLNOTECProperty<Double>)_owner.Properties[clHueLight]).Value = _device.Hsdk;
            }
            ((SOLNOTECProperty<LightTunableTuningMode>)_owner.Properties[clColorMode]).Value = LightTunableTuningMode.Color;
        }

        #endregion Color

        #region Dimmable

        /// <summary>
        /// Creates the level property and the setLevel, raise and lower actions. Raise and lower
        /// use the light's own ramp when hasIntRamp is set, and otherwise a software ramp that
        /// steps Intensity by 0.01 every rampMS.
        /// </summary>
        private void establishDimmable()
        {
            onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] establishDimmable");

            _owner.Properties[clLDLevel] = new SOLNOTECProperty<Double>(_owner, clLDLevel, clIntRange);


            _owner.Actions[clLDSet] = new SOLNOTECAction(_owner, clLDSet);
            _owner.Actions[clLDSet].AddParameter<Double>(clLevel, null, clLevelRange, null, false, false, null, null);
            _owner.Actions[clLDSet].AddParameter<Int64>(clTransitionTime, null, null, null, true, true, clMilliseconds, null);
            _owner.Actions[clLDSet].Create(false, false);
            _owner.Actions[clLDSet].onExecuted += (n, v) =>
            {
                try
                {
                    // setLevel is ignored while offline or unlicensed; the raise and lower
                    // handlers below check only the licence.
                    if ((!((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value) || (!_owner.isLicensed))
                    {
                        return;
                    }

                    Double aVal = SOLNOTECAction.getDouble(v, clLevel);
                    Int64? aTime = SOLNOTECAction.getLongNull(v, clTransitionTime);
                    setIntensity(aVal, aTime);
                    
                }
                catch (Exception e)
                {
                    onException?.Invoke("setIntensity", e);
                }
            };

            _owner.Actions[clLDRaise] = new SOLNOTECAction(_owner, clLDRaise);
            _owner.Actions[clLDRaise].AddEnumParameter<Definitions.CommandFunction>(clAction, clEnumCmdFunc);
            _owner.Actions[clLDRaise].Create(false, false);
            _owner.Actions[clLDRaise].onExecuted += (n, v) =>
            {
                if (!_owner.isLicensed)
                {
                    return;
                }

                // The action value's string form is matched against high and low.
                switch (v[clAction].ToString())
                {
                    case clHigh:

                        if (_device.hasIntRamp)
                        {
                            _device.setIntUp();
                        }
                        else
                        {
                            // Without a native ramp, the press starts a repeating timer that adds
                            // 0.01 to the level every 250 ms, so a full 0 to 1 ramp takes about 25
                            // seconds. Each press disposes any previous timer before replacing the
                            // reference.
                            _timer?.Dispose();
                            _timer = new SOLNOTECTimer(rampMS, true, true);
                            _timer.onTimedout += () =>
                            {
                                // The bound is checked before each step. At the limit the timer
                                // keeps firing and doing nothing until a low release disposes it.
                                if (this.Intensity >= 1d) return;

                                setIntensity(this.Intensity + 0.01);
                            };
                        }
                        break;
                    case clLow:
                        if (_device.hasIntRamp)
                        {
                            _device.setIntStop();
                        }
                        else
                        {
                            // Releasing disposes the shared timer, whichever ramp created it.
                            _timer?.Dispose();
                        }
                        break;
                }
            };
            _owner.Actions[clLDLower] = new SOLNOTECAction(_owner, clLDLower);
            _owner.Actions[clLDLower].AddEnumParameter<Definitions.CommandFunction>(clAction, clEnumCmdFunc);
            _owner.Actions[clLDLower].Create(false, false);
            _owner.Actions[clLDLower].onExecuted += (n, v) =>
            {
                if (!_owner.isLicensed)
                {
                    return;
                }

                switch (v[clAction].ToString())
                {
                    case clHigh:

                        if (_device.hasIntRamp)
                        {
                            _device.setIntDown();
                        }
                        else
                        {
                            _timer?.Dispose();
                            _timer = new SOLNOTECTimer(rampMS, true, true);
                            _timer.onTimedout += () =>
                            {
                                // Mirror of the raise ramp: from 0.30 it takes about 30 ticks,
                                // roughly 7.5 seconds, to reach 0.
                                if (this.Intensity <= 0d) return;

                                setIntensity(this.Intensity - 0.01);
                            };
                        }
                        break;
                    case clLow:
                        if (_device.hasIntRamp)
                        {
                            _device.setIntStop();
                        }
                        else
                        {
                            _timer?.Dispose();
                        }
                        break;
                }
            };
        }

        /// <summary>
        /// Publishes Isdk as the level while on and 0 while off. It caches Isdk in Intensity even
        /// when off, so a software ramp steps from the stored level rather than from 0.
        /// </summary>
        public void updateIntensity()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] updateIntensity {2:F3}  LCN:{3} isOn:{4}", Device, _device.Name, _device.Isdk, _owner.isLicensed, _device.isOn));
            if (_device.isOn)
            {
                ((SOLNOTECProperty<Double>)_owner.Properties[clLDLevel]).Value = _device.Isdk;
            }
            else
            {
                ((SOLNOTECProperty<Double>)_owner.Properties[clLDLevel]).Value = 0.0d;
            }

            this.Intensity = _device.Isdk;

            this.onIntensityChanged?.Invoke((Double)(_device.I));
        }

        /// <summary>
        /// Stores the level and optional transition time on the light, sends setI, then republishes
        /// the level. The level is not clamped here; only the software ramp checks the 0 and 1
        /// bounds.
        /// </summary>
        private void setIntensity(Double level, Int64? transitionTime = null)
        {
            try
            {
                onConsole?.Invoke(String.Format("{0}[{1}] {2}  L:{3} TT:{4} LCN:{5}", Device, _device.Name, clLDSet, SOLNOTECAction.getDoubleDisplay(level), SOLNOTECAction.getLongDisplay(transitionTime), _owner.isLicensed));

                _device.Isdk = level;

                if (transitionTime != null)
                {
                    _device.TTsdk = (Int64)transitionTime;
                }

                _device.setI();


                updateIntensity();

            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight lightDimmer:setLevel", e);
            }
        }

        #endregion //Dimmable

        #region Switched

        /// <summary>
        /// Creates light:isOn and attaches handlers to the light:on and light:off actions returned
        /// by SOLNOTECAction.UI; both handlers go through updateSwitched.
        /// </summary>
        private void establishSwitched()
        {
            onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] establishSwitched");

            _owner.Properties[clIsOn] = new SOLNOTECProperty<bool>(_owner, clIsOn);


            SOLNOTECAction.UI(_owner, clOn).onExecuted += (n, v) =>
            {
                updateSwitched(true);
            };

            SOLNOTECAction.UI(_owner, clOff).onExecuted += (n, v) =>
            {
                updateSwitched(false);
            };

        }

        /// <summary>
        /// Publishes the requested state before sending the command, so light:isOn shows the
        /// request before the next Update reads the light back. The call is ignored while offline
        /// or unlicensed.
        /// </summary>
        private void updateSwitched(Boolean state)
        {
            try
            {
                onConsole?.Invoke(String.Format("{0}[{1}] {2}  D:{3} S:{4} LCN:{5}", Device, _device.Name, clIsOn,_device.isOn,state,_owner.isLicensed));
                if ((!((SOLNOTECProperty<bool>)_owner.Properties["onlineIndicator:isOnline"]).Value) || (!_owner.isLicensed))
                {
                    return;
                }
                ((SOLNOTECProperty<bool>)_owner.Properties[clIsOn]).Value = state;

                _device.TTsdk = 0; //cancel the ramp time

                if (state)
                {
                    _device.setOn();
                }
                else
                {
                    _device.setOff();
                }

                this.onStateChanged?.Invoke(state);

            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] light:isOn", e);
            }

        }


        #endregion //Switched

        #region Temperature

        /// <summary>
        /// Publishes the emulated temperature range and level, plus setLevel, raise and lower
        /// actions. The software ramp here shares _timer with the intensity ramp and steps by
        /// tempRange.StepSize.
        /// </summary>
        private void establishTemperature()
        {
            onConsole?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] establishTemperature");

            _owner.Properties[clEmTemp] = new SOLNOTECProperty<DriverEntityValueRange>(_owner, clEmTempRange);
            // With a step of ctDelta, a light whose range runs from 2700 to 6500 moves 100 K per
            // 250 ms tick, so a full sweep takes 38 ticks, about 9.5 seconds.
            tempRange = new DriverEntityValueRange(_device.Warm, _device.Cool, ctDelta);
            ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[clEmTemp]).Value = tempRange;

            _owner.Properties[clEMLevel] = new SOLNOTECProperty<Int64>(_owner, clEMLevel, clEmTempRange, null, clKelvin);

            _owner.Actions[clEMLevelSet] = new SOLNOTECAction(_owner, clEMLevelSet);
            _owner.Actions[clEMLevelSet].AddParameter<Int64>(clLevel, clEmTempRange, null, null, false, false, clKelvin, null);
            _owner.Actions[clEMLevelSet].AddParameter<Int64>(clTransitionTime, null, null, null, true, true, clMilliseconds, null);
            _owner.Actions[clEMLevelSet].Create(false, false);
            _owner.Actions[clEMLevelSet].onExecuted += (n, v) =>
            {
                if (!_owner.isLicensed)
                {
                    return;
                }

                // level is required and read with the non-nullable getter; transition time stays
                // null when omitted.
                Int64 aVal = SOLNOTECAction.getLong(v, clLevel);
                Int64? aTime = SOLNOTECAction.getLongNull(v, clTransitionTime);
                setTemperature(aVal, aTime);

            };

            _owner.Actions[clEMLevelRaise] = new SOLNOTECAction(_owner, clEMLevelRaise);
            _owner.Actions[clEMLevelRaise].AddEnumParameter<Definitions.CommandFunction>(clAction, clEnumCmdFunc);
            _owner.Actions[clEMLevelRaise].Create(false, false);
            _owner.Actions[clEMLevelRaise].onExecuted += (n, v) =>
            {
                if (!_owner.isLicensed)
                {
                    return;
                }

                switch (v[clAction].ToString())
                {
                    case clHigh:

                        if (_device.hasCCTRamp)
                        {
                            _device.setCCTUp();
                        }
                        else
                        {
                            _timer?.Dispose();
                            _timer = new SOLNOTECTimer(rampMS, true, true);
                            _timer.onTimedout += () =>
                            {
                                // Ticks stop changing the value once Temp reaches the range
                                // maximum, but the timer keeps running until a low release
                                // disposes it.
                                if (this.Temp >= tempRange.Maximum) return;

                                setTemperature(this.Temp + (long)tempRange.StepSize);
                            };
                        }
                        break;
                    case clLow:
                        if (_device.hasCCTRamp)
                        {
                            _device.setCCTStop();
                        }
                        else
                        {
                            _timer?.Dispose();
                        }
                        break;
                }
            };

            _owner.Actions[clEMLevelLower] = new SOLNOTECAction(_owner, clEMLevelLower);
            _owner.Actions[clEMLevelLower].AddEnumParameter<Definitions.CommandFunction>(clAction, clEnumCmdFunc);
            _owner.Actions[clEMLevelLower].Create(false, false);
            _owner.Actions[clEMLevelLower].onExecuted += (n, v) =>
            {
                if (!_owner.isLicensed)
                {
                    return;
                }

                switch (v[clAction].ToString())
                {
                    case clHigh:

                        if (_device.hasCCTRamp)
                        {
                            _device.setCCTDown();
                        }
                        else
                        {
                            _timer?.Dispose();
                            _timer = new SOLNOTECTimer(rampMS, true, true);
                            _timer.onTimedout += () =>
                            {
                                // Example: from 3000 with a minimum of 2700, three ticks reach
                                // 2700 and later ticks return early.
                                if (this.Temp <= tempRange.Minimum) return;

                                setTemperature(this.Temp - (long)tempRange.StepSize);
                            };
                        }
                        break;
                    case clLow:
                        if (_device.hasCCTRamp)
                        {
                            _device.setCCTStop();
                        }
                        else
                        {
                            _timer?.Dispose();
                        }
                        break;
                }
            };
        }

        /// <summary>
        /// Publishes T as the level only while on, always caches it in Temp for ramp steps, and
        /// sets the tuning mode to White.
        /// </summary>
        public void updateTemperature()
        {
            onConsole?.Invoke(String.Format("{0}[{1}] updateTemperature {2}::{3}::{4}::C:[{5}]  W:[{6}] LCN:{7}] isOn:{8}", Device, _device.Name, this.Temp,_device.T,_device.isOn,tempRange.Minimum, tempRange.Maximum,_owner.isLicensed,_device.isOn ));

            if (_device.isOn)
            {
                ((SOLNOTECProperty<Int64>)_owner.Properties[clEMLevel]).Value = _device.T;
            }

            this.Temp = (Int64)(_device.T);
            ((SOLNOTECProperty<LightTunableTuningMode>)_owner.Properties[clColorMode]).Value = LightTunableTuningMode.White;
        }

        /// <summary>
        /// Narrows the Kelvin level to Int16 for T and stores the optional transition time. It then
        /// republishes the level and mode, and only after that sends setT.
        /// </summary>
        private void setTemperature(Int64 level, Int64? transitionTime = null)
        {
            try
            {
                onConsole?.Invoke(String.Format("{0}[{1}] {2} L:{3} LCN:{4}]", Device, _device.Name, clEMLevel, SOLNOTECAction.getLongDisplay(transitionTime), _owner.isLicensed));

                _device.T = (Int16)level;

                if (transitionTime != null)
                {
                    _device.TTsdk = (Int64)transitionTime;
                }

                updateTemperature();

                _device.setT();

            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceLight[" + _device.Name + "] setTemperature", e);
            }
        }
        #endregion
        #endregion Extensions

    }

}
