/*
 * Exposes one SOLNOTECLightDevice to the owner's entity model as properties, actions and events.
 * Link reads the device's capability flags and builds the matching properties and actions in the
 * owner's dictionaries, then announces the new definition, pushes the first state with Update and
 * starts polling. Each action handler writes the requested values into the device's sdk fields,
 * calls a device set method, and then reads the device back through an update method so the
 * properties match. The fields target and temperature_value hold the last levels read in that
 * step, and the hold-to-ramp timers step from them. Link has to run first, because every later
 * call looks up dictionary entries that Link creates.
 */
namespace SOLNOTEC.SDK.Device
{
    using Crestron.DeviceDrivers.EntityModel.Data;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.Support;
    using System;

    /// <summary>
    /// Owns no dictionaries of its own. Every property, action and event it makes is stored on the
    /// owner and read back from there by key, so two lights given the same owner would overwrite
    /// each other's entries.
    /// </summary>
    public class CPLLCSDKDeviceLight : ICPLLCDevice
    {
        /// <summary>
        /// Only stores the two references. Nothing is registered until Link runs, so Update or any
        /// handler called earlier would look up keys that Link has not yet added.
        /// </summary>
        public CPLLCSDKDeviceLight(ICPLLCOwner owner, SOLNOTECLightDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        /// <summary>
        /// All three callbacks are invoked through null-conditional calls, so leaving any of them
        /// unset just drops those messages.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Raised only from setSwitch, with the state that was requested. It is not read back from
        /// the device.
        /// </summary>
        public Action<bool> onStateChanged;

        internal SOLNOTECLightDevice device { get; set; }
        internal ICPLLCOwner owner { get; set; }

        /// <summary>
        /// One timer shared by the Raise, Lower, Higher and Lower2 hold actions. Starting any ramp
        /// replaces whichever ramp was running.
        /// </summary>
        private SOLNOTECTimer timer { get; set; }

        /// <summary>
        /// Copied from device.Isdk by every updateIntensity call. The intensity ramps step from it,
        /// so each tick builds on the level read back from the device rather than on a private
        /// counter.
        /// </summary>
        private double target { get; set; }
        /// <summary>
        /// Built once by linkLight_temperature and left null on devices without the CCT flag.
        /// updateTemperature and both temperature ramps read it.
        /// </summary>
        private DriverEntityValueRange temperature_range { get; set; }
        /// <summary>
        /// Copied from device.T by every updateTemperature call. The temperature ramps step from
        /// it.
        /// </summary>
        private long temperature_value { get; set; }

        /// <summary>
        /// The capability flags decide which properties and actions exist for the rest of this
        /// object's life, because nothing else here adds or removes them. An exception anywhere in
        /// this sequence skips the remaining steps, including polling, and is reported with an
        /// empty suffix.
        /// </summary>
        public void Link()
        {
            onConsole?.Invoke(string.Format("SOLNOTEC.SDK.Light::Link::{0}::{1}::{2}::{3}::{4}", FN.DSC, device.Name, device.isDimmable, device.isColor, device.isCCT));

            try
            {
                owner.Properties[Definitions.P_IsAvailable] = new SOLNOTECProperty<bool>(owner.Entity, Definitions.P_IsAvailable);
                // IsOnline starts true and nothing here changes it. IsAvailable starts at the
                // type's default until Update or licenseStateChanged assigns it.
                owner.Properties[Definitions.P_IsOnline] = new SOLNOTECProperty<bool>(owner.Entity, Definitions.P_IsOnline) { Value = true };
                owner.Properties[Definitions.LP_TuningMode] = new SOLNOTECProperty<Definitions.LightTunableTuningMode>(owner.Entity, Definitions.LP_TuningMode);

                // The two choices exclude each other. A dimmable light gets an intensity property
                // with Set, Raise and Lower actions, and any other light gets an IsOn property
                // with TurnOn and TurnOff actions.
                if (device.isDimmable)
                    linkLight_intensity();
                else
                    linkLight_switched();

                if (device.isCCT)
                    linkLight_temperature();

                if (device.isColor)
                    linkLight_color();

                // The HSV action is shared by both kinds, because one call to it can carry either
                // hue and saturation or a temperature.
                if (device.isCCT || device.isColor)
                    linkLight_hsv();

                // Raised only after every property and action above exists, so the announced
                // definition already includes them.
                owner.Entity.RaiseDefinitionChangedEvent();

                // Update returns at once when the owner is unlicensed, so in that case every
                // property keeps the default it was created with.
                Update();

                // Polling is also started from handleInitialization. Dispose stops it.
                owner.startPolling(device);
            }
            catch (Exception e)
            {
                // F_PropertyException is a template whose %1 and %2 are replaced with the device
                // name and a context string. The file also uses it for plain console messages, not
                // only for exceptions.
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", string.Empty), e);
            }
        }

        /// <summary>
        /// Writes only IsAvailable. setSwitch, actionHSV and actionIntensity read this property as
        /// a gate, so a false state makes them return early. The next licensed Update overwrites
        /// the value with device.isAvailable.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            (owner.Properties[Definitions.P_IsAvailable] as SOLNOTECProperty<bool>).Value = state;
        }

        /// <summary>
        /// Stops the owner's polling for this device, which Link and handleInitialization start.
        /// </summary>
        public void Dispose()
        {
            owner.stopPolling(device);
        }

        /// <summary>
        /// Adds a configuration extension only for devices that poll. The extension holds one step
        /// and a polling interval of device.pollingSeconds, and endExtension receives func. A
        /// device without polling contributes nothing.
        /// </summary>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                if (!device.hasPolling)
                    return;

                onConsole?.Invoke(string.Format("SOLNOTEC.SDK.Light::establishAttributes::{0}::{1}::{2}::{3}::{4}::{5}", FN.DSC, device.Name, owner.isTesting, device.Model, device.ID, owner));

                // beginExtension and endExtension bracket the calls on owner.nd. An exception
                // between them skips endExtension and goes to onException with the
                // establishAttributes suffix.
                owner.beginExtension(device);
                owner.nd.addStep("@Light~Update, no parameters");
                owner.nd.addPolling(device.pollingSeconds);
                owner.endExtension(device, func);
            }
            catch (Exception e)
            {
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "establishAttributes"), e);
            }
        }

        /// <summary>
        /// Adds nothing here. Link registers this light's actions, choosing them from the
        /// capability flags.
        /// </summary>
        public void establishActions()
        {

        }

        /// <summary>
        /// Creates the two events that onChange triggers, under the same keys onChange uses. This
        /// must happen before any path reaches onChange with device.hasChanged set.
        /// </summary>
        public void establishEvents()
        {
            onConsole?.Invoke(string.Format("SOLNOTEC.SDK.Light::establishEvents::{0}::{1}", device.Name, owner));

            owner.Events[Definitions.E_IsOn] =
                new SOLNOTECEvent(owner.Entity, Definitions.E_IsOn, "Is On Changed", true);
            owner.Events[Definitions.P_IsOff] =
                new SOLNOTECEvent(owner.Entity, Definitions.P_IsOff, "Is Off Changed", true);
        }

        /// <summary>
        /// The console message is built from the exception template. On failure the same text is
        /// passed to onException along with the exception.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::Polling Initialized"));

                owner.startPolling(device);
            }
            catch (Exception e)
            {
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::Polling Initialized"), e);
            }
        }

        /// <summary>
        /// Fires at most one event per change: E_IsOn when device.isOn is true, otherwise the off
        /// event. The flag is cleared whether or not an event fired. For example, after
        /// setSwitch(true) with hasChanged set, E_IsOn fires, and an updateIntensity call right
        /// after it fires nothing.
        /// </summary>
        void onChange()
        {
            if (device.hasChanged)
            {
                if (device.isOn)
                    owner.Events[Definitions.E_IsOn].Trigger();
                else
                    owner.Events[Definitions.P_IsOff].Trigger();
            }
            device.hasChanged = false;
        }

        /// <summary>
        /// Copies device state into the entity properties inside one batched update. When the owner
        /// is unlicensed nothing is written at all, not even IsAvailable.
        /// </summary>
        public void Update()
        {
            onConsole?.Invoke(string.Format("SOLNOTECLightDevice::Update::{0}::{1}::{2}::{3}::{4}::{5}::{6}", device.Name, device.Category, device.I, owner.isLicensed, device.isOn, device.Mode, device.isAvailable));

            if (!owner.isLicensed) return;

            try
            {
                using (owner.Entity.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    (owner.Properties[Definitions.P_IsAvailable] as SOLNOTECProperty<bool>).Value = device.isAvailable;

                    // Returning inside the using block still ends the batch, so the false
                    // IsAvailable value is committed while the other properties keep their last
                    // values.
                    if (!device.isAvailable)
                        return;

                    // The category picks which update methods run. Each update method except
                    // updateIntensity also sets TuningMode, so the path taken here decides whether
                    // TuningMode reads Color or White. The dimmable path leaves TuningMode
                    // untouched.
                    switch (device.Category)
                    {
                        case SOLNOTECLightCat.switched:
                            (owner.Properties[Definitions.P_IsOn] as SOLNOTECProperty<bool>).Value = device.isOn;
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
                            updateColor();
                            break;
                        case SOLNOTECLightCat.colorHSVTunable:
                            // For colorHSVTunable, device.Mode picks the path. True refreshes hue
                            // and saturation and sets TuningMode to Color. False refreshes the
                            // temperature and sets TuningMode to White.
                            if (device.Mode)
                            {
                                updateIntensity();
                                updateHue();
                                updateColor();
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
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::Update::"), e);
            }
        }

        /// <summary>
        /// Adds Saturation and Hue properties, plus one single-value action for each that also
        /// takes a CycleTime parameter. Their handlers are actionSat and actionHue.
        /// </summary>
        void linkLight_color()
        {
            onConsole?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::linkLight_color"));

            owner.Properties[Definitions.LP_Saturation] = new SOLNOTECProperty<double>(owner.Entity, Definitions.LP_Saturation);
            owner.Properties[Definitions.LP_Hue] = new SOLNOTECProperty<double>(owner.Entity, Definitions.LP_Hue);
            owner.Actions[Definitions.A_HSVSat] = new SOLNOTECAction(owner.Entity, Definitions.A_HSVSat);
            owner.Actions[Definitions.A_HSVSat].AddParameter<double>(Definitions.P_Value, null, "Sat", null, false, false, null);
            owner.Actions[Definitions.A_HSVSat].AddParameter<long>(Definitions.P_CycleTime, null, null, null, true, true, Definitions.P_TuneMode);
            owner.Actions[Definitions.A_HSVSat].Create(false);
            owner.Actions[Definitions.A_HSVSat].onExecuted += actionSat;
            owner.Actions[Definitions.A_HSVHue] = new SOLNOTECAction(owner.Entity, Definitions.A_HSVHue);
            owner.Actions[Definitions.A_HSVHue].AddParameter<double>(Definitions.P_Value, null, "Hue", null, false, false, null);
            owner.Actions[Definitions.A_HSVHue].AddParameter<long>(Definitions.P_CycleTime, null, null, null, true, true, Definitions.P_TuneMode);
            owner.Actions[Definitions.A_HSVHue].Create(false);
            owner.Actions[Definitions.A_HSVHue].onExecuted += actionHue;
        }
        /// <summary>
        /// One action holds every optional parameter. actionHSV chooses what to do from which
        /// arguments arrive.
        /// </summary>
        void linkLight_hsv()
        {
            onConsole?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::linkLight_hsv"));

            owner.Actions[Definitions.A_HSV] = new SOLNOTECAction(owner.Entity, Definitions.A_HSV);
            owner.Actions[Definitions.A_HSV].AddParameter<double>(Definitions.P_Hue, null, "Hue", null, true, true, null);
            owner.Actions[Definitions.A_HSV].AddParameter<double>(Definitions.P_Saturation, "Sat", null, null, true, true, null);
            owner.Actions[Definitions.A_HSV].AddParameter<double>(Definitions.P_Intensity, null, "Intensity", null, true, true, null);
            owner.Actions[Definitions.A_HSV].AddParameter<long>(Definitions.P_FadeTime, "Fade", null, null, true, true, Definitions.TT_Normal);
            owner.Actions[Definitions.A_HSV].AddParameter<long>(Definitions.P_Temperature, Definitions.LP_Temperature, null, null, true, true, Definitions.TT_Normal);
            owner.Actions[Definitions.A_HSV].AddParameter<long>(Definitions.P_CycleTime, null, null, null, true, true, Definitions.P_TuneMode);
            owner.Actions[Definitions.A_HSV].AddParameter<bool>(Definitions.A_Immediate, null, null, null, true, true, null);
            owner.Actions[Definitions.A_HSV].Create(false);
            owner.Actions[Definitions.A_HSV].onExecuted += actionHSV;
        }
        /// <summary>
        /// Saturation is written only while the light is on, so an off light keeps showing its last
        /// saturation. TuningMode becomes Color whether the light is on or off.
        /// </summary>
        void updateColor()
        {
            onConsole?.Invoke(string.Format("SOLNOTECLightDevice::updateColor::{0}::{1}::{2}::{3}::{4}", device.Name, device.Ssdk, device.isOn, owner.isLicensed, device.isOn));

            if (device.isOn)
                (owner.Properties[Definitions.LP_Saturation] as SOLNOTECProperty<double>).Value = device.Ssdk;

            (owner.Properties[Definitions.LP_TuningMode] as SOLNOTECProperty<Definitions.LightTunableTuningMode>).Value = Definitions.LightTunableTuningMode.Color;
        }
        /// <summary>
        /// Handles hue the same way updateColor handles saturation: the value is written only while
        /// on, and TuningMode is set to Color in both cases.
        /// </summary>
        void updateHue()
        {
            onConsole?.Invoke(string.Format("SOLNOTECLightDevice::updateHue::{0}::{1}::{2}::{3}::{4}", device.Name, device.Hsdk, device.isOn, owner.isLicensed, device.isOn));

            if (device.isOn)
                (owner.Properties[Definitions.LP_Hue] as SOLNOTECProperty<double>).Value = device.Hsdk;

            (owner.Properties[Definitions.LP_TuningMode] as SOLNOTECProperty<Definitions.LightTunableTuningMode>).Value = Definitions.LightTunableTuningMode.Color;
        }

        /// <summary>
        /// Raise and Lower take a CommandFunction argument, which their handlers compare by its
        /// string form with Start and Stop.
        /// </summary>
        void linkLight_intensity()
        {
            onConsole?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::linkLight_intensity"));

            // The third argument ties the intensity property to the A_SetIntensity action, which
            // is created just below.
            owner.Properties[Definitions.LP_Intensity] = new SOLNOTECProperty<double>(owner.Entity, Definitions.LP_Intensity, Definitions.A_SetIntensity);

            owner.Actions[Definitions.A_SetIntensity] = new SOLNOTECAction(owner.Entity, Definitions.A_SetIntensity);
            owner.Actions[Definitions.A_SetIntensity].AddParameter<double>(Definitions.P_Value, null, "INTENSITY", null, false, false, null);
            owner.Actions[Definitions.A_SetIntensity].AddParameter<long>(Definitions.P_CycleTime, null, null, null, true, true, Definitions.P_TuneMode);
            owner.Actions[Definitions.A_SetIntensity].Create(false);
            owner.Actions[Definitions.A_SetIntensity].onExecuted += actionIntensity;

            owner.Actions[Definitions.A_Raise] = new SOLNOTECAction(owner.Entity, Definitions.A_Raise);
            owner.Actions[Definitions.A_Raise].AddParameter<Definitions.CommandFunction>(Definitions.P_Function, null, null, null, false, false, null);
            owner.Actions[Definitions.A_Raise].Create(false);
            owner.Actions[Definitions.A_Raise].onExecuted += actionRaise;

            owner.Actions[Definitions.A_Lower] = new SOLNOTECAction(owner.Entity, Definitions.A_Lower);
            owner.Actions[Definitions.A_Lower].AddParameter<Definitions.CommandFunction>(Definitions.P_Function, null, null, null, false, false, null);
            owner.Actions[Definitions.A_Lower].Create(false);
            owner.Actions[Definitions.A_Lower].onExecuted += actionLower;
        }

        /// <summary>
        /// onChange runs first, so the on or off event fires before the level is written. An off
        /// light reports 0, but target still takes device.Isdk. For example, off with Isdk 0.6
        /// gives the property 0 and target 0.6, so a Raise tick would then send 0.61.
        /// </summary>
        public void updateIntensity()
        {
            onConsole?.Invoke(string.Format("SOLNOTECLight::updateIntensity::{0}::{1}::{2}::{3}", device.Name, device.Isdk, owner.isLicensed, device.isOn));

            onChange();

            if (device.isOn)
                (owner.Properties[Definitions.LP_Intensity] as SOLNOTECProperty<double>).Value = device.Isdk;
            else
                (owner.Properties[Definitions.LP_Intensity] as SOLNOTECProperty<double>).Value = 0;

            // Set temp value for function
            target = device.Isdk;
        }

        /// <summary>
        /// Writes the level and the transition into the device before device.setI, then reads back
        /// through updateIntensity so the property and target agree with the device. A null t sends
        /// 0. Errors are reported with only the action name as text.
        /// </summary>
        void setIntensity(double intensity, long? t)
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTECLight::setIntensity::{0}::{1}::{2}::{3}::{4}", device.Name, Definitions.A_SetIntensity, SOLNOTECAction.getDoubleDisplay(intensity), SOLNOTECAction.getLongDisplay(t), owner.isLicensed));

                device.Isdk = intensity;
                device.TTsdk = t.GetValueOrDefault(0);

                device.setI();

                updateIntensity();
            }
            catch (Exception e)
            {
                onException?.Invoke(Definitions.A_SetIntensity, e);
            }
        }

        /// <summary>
        /// Registers the handlers on the actions returned by SOLNOTECAction.UI, one action for each
        /// switch direction.
        /// </summary>
        void linkLight_switched()
        {
            onConsole?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::linkLight_switched"));

            owner.Properties[Definitions.P_IsOn] = new SOLNOTECProperty<bool>(owner.Entity, Definitions.P_IsOn);
            // Add entity actions.
            SOLNOTECAction.UI(owner.Entity, owner.Actions, Definitions.A_TurnOn).onExecuted += actionTurnOn;
            SOLNOTECAction.UI(owner.Entity, owner.Actions, Definitions.A_TurnOff).onExecuted += actionTurnOff;
        }

        /// <summary>
        /// Checks availability, then the license, and then writes IsOn before the device call. The
        /// property therefore shows the requested state even if setOn or setOff throws, and in that
        /// case onChange and onStateChanged are skipped.
        /// </summary>
        void setSwitch(bool state)
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTECLight::setSwitch::{0}::{1}::{2}::{3}::{4}", device.Name, Definitions.P_IsOn, device.isOn, state, owner.isLicensed));

                if (!(owner.Properties[Definitions.P_IsAvailable] as SOLNOTECProperty<bool>).Value)
                    return;

                if (!owner.isLicensed) return;

                (owner.Properties[Definitions.P_IsOn] as SOLNOTECProperty<bool>).Value = state;
                // Clears any cycle time left in TTsdk by an earlier intensity, hue or saturation
                // action, so switching uses 0.
                device.TTsdk = 0;

                if (state)
                    device.setOn();
                else
                    device.setOff();

                onChange();

                onStateChanged?.Invoke(state);
            }
            catch (Exception e)
            {
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "setSwitch::"), e);
            }
        }

        /// <summary>
        /// Publishes the range from device.Warm to device.Cool with a step of 100. It adds a value
        /// property and a set action, plus Higher and Lower2 hold actions that ramp through that
        /// range.
        /// </summary>
        void linkLight_temperature()
        {
            onConsole?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::linkLight_temperature"));

            owner.Properties[Definitions.P_Temperature] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, Definitions.LP_Temperature);
            // For example, Warm 2700 and Cool 6500 give a range from 2700 to 6500 with step 100,
            // and each Higher tick adds 100, so 2700 becomes 2800.
            temperature_range = new DriverEntityValueRange(device.Warm, device.Cool, 100);
            (owner.Properties[Definitions.P_Temperature] as SOLNOTECProperty<DriverEntityValueRange>).Value = temperature_range;
            owner.Properties[Definitions.LP_Temperature_Value] = new SOLNOTECProperty<long>(owner.Entity, Definitions.LP_Temperature_Value, Definitions.LP_Temperature, null, Definitions.TT_Normal);
            owner.Actions[Definitions.LA_Temperature] = new SOLNOTECAction(owner.Entity, Definitions.LA_Temperature);
            owner.Actions[Definitions.LA_Temperature].AddParameter<long>(Definitions.P_Value, Definitions.LP_Temperature, null, null, false, false, Definitions.TT_Normal);
            owner.Actions[Definitions.LA_Temperature].AddParameter<long>(Definitions.P_CycleTime, null, null, null, true, true, Definitions.P_TuneMode);
            owner.Actions[Definitions.LA_Temperature].Create(false);
            owner.Actions[Definitions.LA_Temperature].onExecuted += actionTemperature;

            owner.Actions[Definitions.A_Higher] = new SOLNOTECAction(owner.Entity, Definitions.A_Higher);
            owner.Actions[Definitions.A_Higher].AddParameter<Definitions.CommandFunction>(Definitions.P_Function, null, null, null, false, false, null);
            owner.Actions[Definitions.A_Higher].Create(false);
            owner.Actions[Definitions.A_Higher].onExecuted += actionHigher;
            owner.Actions[Definitions.A_Lower2] = new SOLNOTECAction(owner.Entity, Definitions.A_Lower2);
            owner.Actions[Definitions.A_Lower2].AddParameter<Definitions.CommandFunction>(Definitions.P_Function, null, null, null, false, false, null);
            owner.Actions[Definitions.A_Lower2].Create(false);
            owner.Actions[Definitions.A_Lower2].onExecuted += actionLowerTemperature;
        }

        /// <summary>
        /// The value property is written only while the light is on. temperature_value is copied
        /// from device.T every time, so a ramp continues from the device's value even while the
        /// light is off. TuningMode becomes White.
        /// </summary>
        public void updateTemperature()
        {
            onConsole?.Invoke(string.Format("SOLNOTECLight::updateTemperature::{0}::{1}::{2}::{3}::{4}::{5}::{6}", device.Name, temperature_value, device.T, device.isOn, temperature_range.Minimum, temperature_range.Maximum, owner.isLicensed, device.isOn));

            if (device.isOn)
                (owner.Properties[Definitions.LP_Temperature_Value] as SOLNOTECProperty<long>).Value = device.T;

            temperature_value = device.T;

            (owner.Properties[Definitions.LP_TuningMode] as SOLNOTECProperty<Definitions.LightTunableTuningMode>).Value = Definitions.LightTunableTuningMode.White;
        }

        /// <summary>
        /// Unlike setIntensity, the property is refreshed before device.setT runs, so it already
        /// shows the request if setT throws. The cast to short wraps out-of-range input: 40000
        /// becomes -25536. This setter writes device.TT, not TTsdk.
        /// </summary>
        void setTemperature(long temperature, long? t)
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTECLight::setTemperature::{0}::{1}::{2}::{3}", device.Name, Definitions.LP_Temperature_Value, SOLNOTECAction.getLongDisplay(t), owner.isLicensed));

                device.T = (short)temperature;
                device.TT = t.GetValueOrDefault(0);

                updateTemperature();

                device.setT();
            }
            catch (Exception e)
            {
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::setTemperature::"), e);
            }
        }

        /// <summary>
        /// Every argument is read as nullable, so a missing one can be told apart from zero. The
        /// assembled message is logged only when the owner is testing.
        /// </summary>
        void actionHSV(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            try
            {
                double? dHue = SOLNOTECAction.getDoubleNull(args, Definitions.P_Hue);
                double? dSat = SOLNOTECAction.getDoubleNull(args, Definitions.P_Saturation);
                double? dIntensity = SOLNOTECAction.getDoubleNull(args, Definitions.P_Intensity);
                long? nFadeTime = SOLNOTECAction.getLongNull(args, Definitions.P_FadeTime);
                long? nTemperature = SOLNOTECAction.getLongNull(args, Definitions.P_Temperature);
                long? nCycleTime = SOLNOTECAction.getLongNull(args, Definitions.P_CycleTime);
                bool? bImmediate = SOLNOTECAction.getBoolNull(args, Definitions.A_Immediate);

                if (owner.isTesting)
                {
                    string message = string.Empty +
                        "H:" + SOLNOTECAction.getDoubleDisplay(dHue) +
                        ",S:" + SOLNOTECAction.getDoubleDisplay(dSat) +
                        ",Intensity:" + SOLNOTECAction.getDoubleDisplay(dIntensity) +
                        ",Fade:" + SOLNOTECAction.getLongDisplay(nFadeTime) +
                        ",Temperature:" + SOLNOTECAction.getLongDisplay(nTemperature) +
                        ",Cycle:" + SOLNOTECAction.getLongDisplay(nCycleTime) +
                        ",Immediate:" + SOLNOTECAction.getBoolDisplay(bImmediate) +
                        ",CPL:" + string.Format("Licensed::{0}", owner.isLicensed);
                    onConsole?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::actionHSV::") + (message));
                }

                if (!owner.isLicensed) return;

                if (!(owner.Properties[Definitions.P_IsAvailable] as SOLNOTECProperty<bool>).Value)
                    return;

                // Nothing is sent when both cycle time and intensity are 0 and the light is
                // already off. A comparison with a missing value is false, so if either argument
                // is absent this shortcut is not taken.
                if (nCycleTime == 0 && dIntensity == 0 && !device.isOn)
                    return;

                using (owner.Entity.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // A missing intensity keeps the level already held on the device. In every
                    // branch below, an HSV or temperature call without an Intensity argument sends
                    // that level to the fixture.
                    device.TTsdk = nCycleTime.GetValueOrDefault(0);
                    device.Isdk = dIntensity.GetValueOrDefault(device.Isdk);

                    // Saturation takes priority: when it is present the color path runs and any
                    // temperature is ignored, and a missing hue becomes 0. Otherwise a temperature
                    // selects the white path. With neither present, only the intensity is sent.
                    if (dSat.HasValue)
                    {
                        device.Hsdk = dHue.GetValueOrDefault(0);
                        device.Ssdk = dSat.GetValueOrDefault(0);

                        device.setHSV();

                        updateHue();
                        updateColor();
                        updateIntensity();
                    }
                    else if (nTemperature.HasValue)
                    {

                        // The same short cast as in setTemperature, so values outside the short
                        // range wrap.
                        device.T = (short)nTemperature.GetValueOrDefault(0);

                        device.setTV();

                        updateIntensity();
                        updateTemperature();
                    }
                    else
                    {
                        device.setI();
                        updateIntensity();
                    }
                }

                // Runs after the batch has closed. The updateIntensity calls inside the batch have
                // already cleared hasChanged, so this fires only if the flag was set again after
                // them.
                onChange();
            }
            catch (Exception e)
            {
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::HSVI::"), e);
            }
        }
        /// <summary>
        /// Gated on the license only, not on IsAvailable. updateColor runs before device.setS, and
        /// the Saturation property changes only while the light is on.
        /// </summary>
        void actionSat(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            try
            {
                if (!owner.isLicensed) return;

                double Sat = SOLNOTECAction.getDouble(args, Definitions.P_Value);
                long? iF = SOLNOTECAction.getLongNull(args, Definitions.P_CycleTime);

                onConsole?.Invoke(string.Format("SOLNOTECLight::setIntensity::{0}::{1}::{2}::{3}::{4}", device.Name, Definitions.A_HSVSat, SOLNOTECAction.getDoubleDisplay(Sat), SOLNOTECAction.getLongDisplay(iF), owner.isLicensed));

                device.Ssdk = Sat;
                device.TTsdk = iF.GetValueOrDefault(0);

                updateColor();

                device.setS();
            }
            catch (Exception e)
            {
                onException?.Invoke("::Sat::", e);
            }
        }
        /// <summary>
        /// Follows the same order as actionSat: license check, write Hsdk and TTsdk, refresh the
        /// Hue property, then device.setH.
        /// </summary>
        void actionHue(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            try
            {
                if (!owner.isLicensed) return;

                double Hue = SOLNOTECAction.getDouble(args, Definitions.P_Value);
                long? iF = SOLNOTECAction.getLongNull(args, Definitions.P_CycleTime);

                onConsole?.Invoke(string.Format("SOLNOTECLight::setIntensity::{0}::{1}::{2}::{3}::{4}", device.Name, Definitions.A_HSVHue, SOLNOTECAction.getDoubleDisplay(Hue), SOLNOTECAction.getLongDisplay(iF), owner.isLicensed));

                device.Hsdk = Hue;
                device.TTsdk = iF.GetValueOrDefault(0);

                updateHue();

                device.setH();
            }
            catch (Exception e)
            {
                onException?.Invoke(Definitions.F_PropertyException.Replace("%1", device.Name).Replace("%2", "::actionHue::"), e);
            }
        }
        /// <summary>
        /// Checks availability first and then the license. Value is read with the non-nullable
        /// getter, while CycleTime may be missing and becomes 0 in setIntensity.
        /// </summary>
        void actionIntensity(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            try
            {
                if (!(owner.Properties[Definitions.P_IsAvailable] as SOLNOTECProperty<bool>).Value)
                    return;

                if (!owner.isLicensed) return;

                double Intensity = SOLNOTECAction.getDouble(args, Definitions.P_Value);
                long? iF = SOLNOTECAction.getLongNull(args, Definitions.P_CycleTime);

                setIntensity(Intensity, iF);
            }
            catch (Exception e)
            {
                onException?.Invoke("::actionIntensity::", e);
            }
        }

        /// <summary>
        /// Ignores its arguments; only the action decides the state.
        /// </summary>
        void actionTurnOn(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            setSwitch(true);
        }
        void actionTurnOff(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            setSwitch(false);
        }
        /// <summary>
        /// Gated on the license only. setTemperature catches its own errors, but this method has no
        /// try block of its own.
        /// </summary>
        void actionTemperature(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            if (!owner.isLicensed) return;

            long Temperature = SOLNOTECAction.getLong(args, Definitions.P_Value);
            long? F = SOLNOTECAction.getLongNull(args, Definitions.P_CycleTime);

            setTemperature(Temperature, F);
        }
        /// <summary>
        /// Any Function value other than Start or Stop is ignored. The license is checked only when
        /// the action arrives, and the ticks that follow do not check it again.
        /// </summary>
        void actionRaise(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            if (!owner.isLicensed) return;

            string status = args[Definitions.P_Function].ToString();

            switch (status)
            {
                case "Start":
                    {
                        // Each Start disposes the timer before it and then makes a new one, and
                        // Raise, Lower, Higher and Lower2 all share this one field. Stop therefore
                        // disposes the only timer still running.
                        timer?.Dispose();
                        timer = new SOLNOTECTimer(250, true);
                        timer.onTimedout += () =>
                        {
                            // Each tick adds 0.01 to target, which is then re-read from
                            // device.Isdk. For example, target 0.97 steps to 0.98, then 0.99, then
                            // about 1.00, and the ramp goes quiet without being disposed until
                            // Stop or the next Start.
                            if (target >= 1.00)
                                return;

                            setIntensity(target + 0.01, null);
                        };
                    }
                    break;
                case "Stop":
                    {
                        timer?.Dispose();
                    }
                    break;
            }
        }
        /// <summary>
        /// Mirrors actionRaise, but each tick subtracts 0.01 and the ramp halts once target reaches
        /// 0.00 or below.
        /// </summary>
        void actionLower(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            if (!owner.isLicensed) return;

            string status = args[Definitions.P_Function].ToString();

            switch (status)
            {
                case "Start":
                    {
                        timer?.Dispose();
                        timer = new SOLNOTECTimer(250, true);
                        timer.onTimedout += () =>
                        {
                            if (target <= 0.00)
                                return;

                            setIntensity(target - 0.01, null);
                        };
                    }
                    break;
                case "Stop":
                    {
                        timer?.Dispose();
                    }
                    break;
            }
        }
        /// <summary>
        /// Steps temperature_value up by the range's step size, which is 100 as set in
        /// linkLight_temperature. The timer shares the field with the intensity ramps, so starting
        /// this ramp ends any intensity ramp.
        /// </summary>
        void actionHigher(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            if (!owner.isLicensed) return;

            string status = args[Definitions.P_Function].ToString();

            switch (status)
            {
                case "Start":
                    {
                        timer?.Dispose();
                        timer = new SOLNOTECTimer(250, true);
                        timer.onTimedout += () =>
                        {
                            // Compared before stepping. At or above Maximum the tick does nothing,
                            // but the timer keeps running until Stop.
                            if (temperature_value >= temperature_range.Maximum)
                                return;

                            setTemperature(temperature_value + (long)temperature_range.StepSize.Value, null);
                        };
                    }
                    break;
                case "Stop":
                    {
                        timer?.Dispose();
                    }
                    break;
            }
        }
        /// <summary>
        /// Mirrors actionHigher downward. Each tick subtracts the step size and does nothing once
        /// temperature_value is at or below the range's Minimum.
        /// </summary>
        void actionLowerTemperature(string key, System.Collections.Generic.IDictionary<string, DriverEntityValue> args)
        {
            if (!owner.isLicensed) return;

            string status = args[Definitions.P_Function].ToString();

            switch (status)
            {
                case "Start":
                    {
                        timer?.Dispose();
                        timer = new SOLNOTECTimer(250, true);
                        timer.onTimedout += () =>
                        {
                            if (temperature_value <= temperature_range.Minimum)
                                return;

                            setTemperature(temperature_value - (long)temperature_range.StepSize.Value, null);
                        };
                    }
                    break;
                case "Stop":
                    {
                        timer?.Dispose();
                    }
                    break;
            }
        }
    }
}
