/*
 * Connects one light device model to a driver entity. Link registers properties and actions on the
 * owner according to the device's dimmable, colour and CCT flags, then pushes the first state and
 * starts polling. Update copies the device's state into those properties after a poll, choosing
 * the properties by the device's Category. Action handlers write the requested values into the
 * device's Isdk, Hsdk, Ssdk, T and TTsdk fields, call the matching device set method and refresh
 * the entity. Every property is fetched by name from the owner, so each lookup relies on Link
 * having registered that name first.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Data;

using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Holds no state of its own beyond the repeat timer and the last intensity and temperature it
    /// reported; the owner holds the entity, property and action tables, and the device holds the
    /// light's values.
    /// </summary>
    public class CPLLCSDKDeviceLight : ICPLLCDevice
    {
        #region Internal Methods

        /// <summary>
        /// Only stores the two references; nothing is registered on the entity until Link runs.
        /// </summary>
        public CPLLCSDKDeviceLight(ICPLLCOwner owner, SOLNOTECLightDevice device)
        {
            this.owner = owner;
            this.device = device;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Optional hooks: each call site checks for null first, so leaving one unset just drops
        /// that output. onIntensityChanged receives device.I, not the Isdk value written to the
        /// Intensity property.
        /// </summary>
        public Action<double> onIntensityChanged;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onStateChanged;

        /// <summary>
        /// Shared with the device's own set methods: handlers fill its Isdk/Hsdk/Ssdk/T/TTsdk
        /// fields and then call a set method, so those fields must be written before the call.
        /// </summary>
        internal SOLNOTECLightDevice device { get; set; }
        internal ICPLLCOwner owner { get; set; }

        /// <summary>
        /// One timer serves all four increment and decrement actions; starting any ramp disposes
        /// the one before it, so only one ramp runs at a time.
        /// </summary>
        private SOLNOTECTimer timer { get; set; }
        /// <summary>
        /// Last Isdk passed through updateIntensity, even while the light is off; the intensity
        /// ramps step from this value rather than from the entity property.
        /// </summary>
        private double intensityActual { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Links from the device controller into the SDK device
        /// </summary>
        public void Link()
        {
            if (this.onConsole != null)
                this.onConsole(string.Format("{0} - {1}: isDimmable = {2} | isColor = {3} | isCCT = {4}", "CPLLCSDKDevice Light", device.Name, device.isDimmable, device.isColor, device.isCCT));

            try
            {
                // Is Available is created with no value here; the Update call at the end of Link,
                // or licenseStateChanged, sets it.
                owner.Properties["Is Available"] = new SOLNOTECProperty<bool>(owner.Entity, "Is Available");
                owner.Properties["Is Online"] = new SOLNOTECProperty<bool>(owner.Entity, "Is Online") { Value = true };

                // Tuning Mode is registered for every light, because updateHue, updateSaturation
                // and updateTemperature all write it whatever the flags are.
                owner.Properties["Tuning Mode"]= new SOLNOTECProperty<Definitions.LightTunableTuningMode>(owner.Entity,"Tuning Mode", "Tuning Mode of the LIGHT.");
                // Dimmable lights get Intensity and its actions; others get Is On with
                // Toggle/Untoggle. Update later picks properties by Category, so Category must
                // agree with these flags or its lookups find no registered property.
                if (device.isDimmable)
                    establishIntensity();
                else
                    establishIsOn();

                // CCT adds the Temperature range, Temperature Actual and the temperature actions;
                // colour adds Hue, Saturation and their actions.
                if (device.isCCT)
                    establishTemperature();

                if (device.isColor)
                    establishHsSaturation();

                // Set Color is shared by both colour and CCT lights, and all registration ends
                // before the definition-changed event that follows.
                if (device.isCCT || device.isColor)
                    establishColor();

                ((BaseDriverEntity)this.owner.Entity).RaiseDefinitionChangedEvent();
                // Pushes the first state only after the definition event, so the values land on
                // properties that are already published; polling then keeps calling for refreshes.
                Update();

                this.owner.startPolling();
            }
            catch (Exception e)
            {
                // Any failure during registration is only reported; the properties and actions
                // registered up to that point stay on the owner.
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Link device ! - Name = " + device.Name, e);
            }
        }
        /// <summary>
        /// Is Available follows the license here, but the next Update overwrites it with
        /// device.isAvailable whenever the owner is licensed.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)owner.Properties["Is Available"]).Value = state;
        }
        /// <summary>
        /// Retrieve Attributes from the device
        /// </summary>
        public void RetrieveAttributes()
        {
            // Only logs; no attributes are read from the device.
            if (this.onConsole != null)
                this.onConsole("SOLNOTECDevice Light Error - Cannot Retrieve Attributes ! - Name = " + this.device.Name + " - Not implemented in the SDK device !");
        }
        /// <summary>
        /// Dispose SDK device contruct
        /// </summary>
        public void Dispose()
        {
            // Only stops the owner's polling; actions stay registered and the repeat timer is left
            // as it is.
            this.owner.stopPolling();
        }
        /// <summary>
        /// Establish Attributes of the device
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                // Devices without polling add no extension at all, so func is not passed to
                // endExtension for them.
                if (!this.device.hasPolling)
                    return;

                if (this.onConsole != null)
                    this.onConsole(string.Format("{0} - {1}: isTesting = {2} | Model = {3}-{4} | Polling = {5}", "CPLLCSDKDevice Light", this.device.Name, this.owner.isTesting, this.device.Model, this.device.ID, this.owner));

                // The extension is opened first, a Readback_R1 step and the device's
                // pollingSeconds interval are added, and endExtension then receives the
                // configuration callback; the steps must come between begin and end.
                this.owner.beginExtension(false);

                this.owner.nd.addStep("Readback_R1");
                this.owner.nd.addPolling(this.device.pollingSeconds);

                this.owner.endExtension(func);
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Establish Attributes ! - Name = " + this.device.Name, e);
            }
        }
        /// <summary>
        /// Establish Actions of the device
        /// </summary>
        public void establishActions()
        {
        }
        /// <summary>
        /// Establish Events of the device
        /// </summary>
        public void establishEvents()
        {
            // Only logs: no events are registered for this light.
            if (this.onConsole != null)
                this.onConsole(string.Format("{0} - {1}: Polling = {2}", "CPLLCSDKDevice Light", this.device.Name, this.owner));
        }
        /// <summary>
        /// Handles the initialisation needs of the device and runs all process reliant on that path
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                if (this.onConsole != null)
                    this.onConsole("SOLNOTECDevice Light Error - Cannot Handle Initialization ! - Name = " + this.device.Name + " - Not implemented in the SDK device !");

                // Starts polling even though Link has also called startPolling.
                this.owner.startPolling();
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Handle Initialization ! - Name = " + this.device.Name + " - Not implemented in the SDK device !", e);
            }
        }
        /// <summary>
        /// Update Entity and its elements
        /// </summary>
        public void Update()
        {
            if (this.onConsole != null)
                this.onConsole(string.Format("{0} - {1}: Category = {2} | Intensity = {3} ||| isLicensed = {4} | isOn = {5} | Mode = {6}", "CPLLCSDKDevice Light", this.device.Name, this.device.Category, this.device.I, this.owner.isLicensed, this.device.isOn, this.device.Mode, this.device.isAvailable));

            // Without a license nothing is written, not even Is Available, so the entity keeps its
            // last values.
            if (!this.owner.isLicensed)
                return;

            try
            {
                // Every write inside this block is batched as one change; the using block closes
                // the batch on every exit, including the early return for an unavailable device.
                using (var changeBlock = ((BaseDriverEntity)this.owner.Entity).PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<bool>)owner.Properties["Is Available"]).Value = this.device.isAvailable;
                    // An unavailable device gets only Is Available refreshed; its other properties
                    // keep their earlier values.
                    if (!this.device.isAvailable)
                        return;

                    // Update
                    switch (this.device.Category)
                    {
                        // Switched lights report only Is On, which exists only when Link saw the
                        // device as not dimmable.
                        case SOLNOTECLightCat.switched:
                            ((SOLNOTECProperty<bool>)owner.Properties["Is On"]).Value = this.device.isOn;
                            break;
                        case SOLNOTECLightCat.dimmable:
                            updateIntensity();
                            break;
                        // dimmableTunable refreshes intensity, then temperature, so Tuning Mode
                        // ends as White.
                        case SOLNOTECLightCat.dimmableTunable:
                            updateIntensity();
                            updateTemperature();
                            break;
                        // colorHSV ends with updateSaturation, leaving Tuning Mode at Color.
                        case SOLNOTECLightCat.colorHSV:
                            updateIntensity();
                            updateHue();
                            updateSaturation();
                            break;
                        case SOLNOTECLightCat.colorHSVTunable:
                            // For colorHSVTunable, device.Mode picks the branch: true refreshes
                            // hue and saturation (Tuning Mode Color), false refreshes temperature
                            // (Tuning Mode White); only the active mode's values are updated.
                            if (this.device.Mode)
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
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Update Attributes ! - Name = " + this.device.Name, e);
            }
        }

        #endregion

        #region Methods (Handlers)

        /// <summary>
        /// Registers one Set Color action that can carry colour, intensity, temperature, transition
        /// time and a Force flag, all read as possibly absent by the handler.
        /// </summary>
        private void establishColor()
        {
            if (this.onConsole != null)
                this.onConsole("SOLNOTECDevice Light Error - Cannot Establish Color ! - Name = " + this.device.Name + " - The simpl device does not support this command !");

            this.owner.Actions["Set Color"] = new SOLNOTECAction(this.owner.Entity, "Set Color");
            this.owner.Actions["Set Color"].AddParameter<double>("Hue", null, "Hue in %", null, true, true, null, null);
            this.owner.Actions["Set Color"].AddParameter<double>("Saturation", "Saturation in %", null, null, true, true, null, null);
            this.owner.Actions["Set Color"].AddParameter<double>("Intensity", null, "Intensity in %", null, true, true, null, null);
            // T and Temperature are both long Kelvin parameters, but only Temperature changes the
            // device; the handler reads T and Force just for the test log.
            this.owner.Actions["Set Color"].AddParameter<long>("T", "Temperature in Kelvin", null, null, true, true, "Kelvin", null);
            this.owner.Actions["Set Color"].AddParameter<long>("Temperature", "Temperature", null, null, true, true, "Kelvin", null);
            this.owner.Actions["Set Color"].AddParameter<long>("Tt", null, null, null, true, true, "Time in tenths of second", null);
            this.owner.Actions["Set Color"].AddParameter<bool>("Force", null, null, null, true, true, null, null);
            this.owner.Actions["Set Color"].Create();
            // The handler is attached after Create, so it is only subscribed once the action
            // exists on the entity.
            owner.Actions["Set Color"].onExecuted += Entity_OnActionEstablishColor;
        }
        private void Entity_OnActionEstablishColor(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                // Each value is read as nullable so the handler can tell an omitted parameter from
                // zero; the branches below depend on HasValue.
                var hue = SOLNOTECAction.getDoubleNull(parameters, "Hue");
                var saturation = SOLNOTECAction.getDoubleNull(parameters, "Saturation");
                var intensity = SOLNOTECAction.getDoubleNull(parameters, "Intensity");
                var kelvin = SOLNOTECAction.getLongNull(parameters, "T");
                var temperature = SOLNOTECAction.getLongNull(parameters, "Temperature");
                var TTsdk = SOLNOTECAction.getLongNull(parameters, "Tt");
                var force = SOLNOTECAction.getBoolNull(parameters, "Force");

                // In testing mode every received value is logged before the license and
                // availability checks, so rejected calls still appear in the log.
                if (this.owner.isTesting)
                {
                    var text = "Hue = " + SOLNOTECAction.getDoubleDisplay(hue) + " | Saturation = " + SOLNOTECAction.getDoubleDisplay(saturation) + " | Intensity = " + SOLNOTECAction.getDoubleDisplay(intensity) + " | T = " + SOLNOTECAction.getLongDisplay(kelvin) + " | Temperature = " + SOLNOTECAction.getLongDisplay(temperature) + " | Transition Time = " + SOLNOTECAction.getLongDisplay(TTsdk) + " | Force = " + SOLNOTECAction.getBoolDisplay(force) + " ||| " + string.Format("isLicensed = {0}", this.owner.isLicensed);

                    if (this.onConsole != null)
                        this.onConsole("SOLNOTECDevice Light - Set Color ! - Name = " + this.device.Name + " - " + text);
                }

                if (!this.owner.isLicensed)
                    return;

                // Reads the entity's Is Available property, not the device flag, so the last value
                // written by Update or licenseStateChanged decides.
                if (!((SOLNOTECProperty<bool>)owner.Properties["Is Available"]).Value)
                    return;

                // Only explicit zeros match: a missing Tt or Intensity is null, and null == 0 is
                // false. Example: Tt = 0, Intensity = 0 on a light that is off returns without
                // sending anything.
                if (TTsdk == 0 && intensity == 0 && !this.device.isOn)
                    return;

                using (var changeBlock = ((BaseDriverEntity)this.owner.Entity).PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // Transition time and intensity are stored before any branch runs, so every
                    // branch sends them. An omitted time becomes 0; an omitted intensity keeps the
                    // level.
                    device.TTsdk = TTsdk.GetValueOrDefault();
                    device.Isdk = intensity.GetValueOrDefault(device.Isdk);

                    // Saturation, not Hue, selects colour mode: a call with only Hue falls through
                    // to the Temperature or intensity branch, and Saturation without Hue sends hue
                    // 0.
                    if (saturation.HasValue)
                    {
                        // Example: Hue omitted, Saturation 0.4 sets Hsdk = 0 and Ssdk = 0.4 before
                        // setHSV.
                        device.Hsdk = hue.GetValueOrDefault();
                        device.Ssdk = saturation.GetValueOrDefault();
                        device.setHSV();

                        updateHue();
                        updateSaturation();
                        updateIntensity();
                    }
                    else if (temperature.HasValue)
                    {
                        // Temperature is cast to short, so the Kelvin value must fit in that range
                        // to reach the device unchanged; for example 2700 stays 2700.
                        device.T = (short)temperature.GetValueOrDefault();
                        device.setTV();

                        updateIntensity();
                        updateTemperature();
                    }
                    else
                    {
                        // With neither saturation nor temperature, only the stored intensity and
                        // transition time are sent.
                        device.setI();

                        updateIntensity();
                    }
                }
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Execute Set Color ! - Name = " + this.device.Name, e);
            }
        }
        /// <summary>
        /// Adds Hue and Saturation properties and two single-value actions; each action changes one
        /// component and reuses the other as the device already holds it.
        /// </summary>
        private void establishHsSaturation()
        {
            if (this.onConsole != null)
                this.onConsole("SOLNOTECDevice Light Error - Cannot establish Hs saturation ! - Name = " + this.device.Name + " - The simpl device does not support this command ! Extrapolating from the color command as saturation !");

            this.owner.Properties["Saturation"] = new SOLNOTECProperty<double>(this.owner.Entity, "Saturation");
            this.owner.Properties["Hue"] = new SOLNOTECProperty<double>(this.owner.Entity, "Hue");
            
            // The colour value is mandatory in both actions, while Tt is optional and becomes 0
            // when omitted.
            this.owner.Actions["Set Hs Saturation"] = new SOLNOTECAction(this.owner.Entity, "Set Hs Saturation");
            this.owner.Actions["Set Hs Saturation"].AddParameter<double>("Saturation", null, "Saturation in %", null, false, false, null, null);
            this.owner.Actions["Set Hs Saturation"].AddParameter<long>("Tt", null, null, null, true, true, "Time in tenths of second", null);
            this.owner.Actions["Set Hs Saturation"].Create();
            owner.Actions["Set Hs Saturation"].onExecuted += Entity_OnActionEstablishHsSaturation;

            this.owner.Actions["Set Hs Hue"] = new SOLNOTECAction(this.owner.Entity, "Set Hs Hue");
            this.owner.Actions["Set Hs Hue"].AddParameter<double>("Hue", null, "Hue in %", null, false, false, null, null);
            this.owner.Actions["Set Hs Hue"].AddParameter<long>("Tt", null, null, null, true, true, "Time in tenths of second", null);
            this.owner.Actions["Set Hs Hue"].Create();
            owner.Actions["Set Hs Hue"].onExecuted += Entity_OnActionEstablishHsHue;

        }

        /// <summary>
        /// The Saturation property only changes while the device is on, but Tuning Mode is set to
        /// Color in either case.
        /// </summary>
        void updateSaturation()
        {
            if (this.onConsole != null)
                this.onConsole(string.Format("{0} - {1}: isOn = {2} | isLicensed = {3} | isOn = {4}", "CPLLCSDKDevice Light", this.device.Name, this.device.Ssdk, this.device.isOn, this.owner.isLicensed, this.device.isOn));

            // When the light is off the property keeps its old value, while device.Ssdk holds the
            // new one for the next refresh.
            if (this.device.isOn)
                ((SOLNOTECProperty<double>)owner.Properties["Saturation"]).Value = this.device.Ssdk;
            ((SOLNOTECProperty<Definitions.LightTunableTuningMode>)owner.Properties["Tuning Mode"]).Value = Definitions.LightTunableTuningMode.Color;
        }
        /// <summary>
        /// Same rule as updateSaturation: Hue is only written while on, and Tuning Mode always
        /// becomes Color.
        /// </summary>
        void updateHue()
        {
            if (this.onConsole != null)
                this.onConsole(string.Format("{0} - {1}: isOn = {2} | isLicensed = {3} | isOn = {4}", "CPLLCSDKDevice Light", this.device.Name, this.device.Hsdk, this.device.isOn, this.owner.isLicensed, this.device.isOn));

            if (this.device.isOn)
                ((SOLNOTECProperty<double>)owner.Properties["Hue"]).Value = this.device.Hsdk;
            ((SOLNOTECProperty<Definitions.LightTunableTuningMode>)owner.Properties["Tuning Mode"]).Value = Definitions.LightTunableTuningMode.Color;
        }

        /// <summary>
        /// Checks only the license, not Is Available, before sending saturation.
        /// </summary>
        void Entity_OnActionEstablishHsSaturation(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                if (!this.owner.isLicensed)
                    return;

                var Ssdk = SOLNOTECAction.getDouble(parameters, "Saturation");
                var TTsdk = SOLNOTECAction.getLongNull(parameters, "Tt");

                if (this.onConsole != null)
                    this.onConsole(string.Format("{0} - {1}: {2} = {3} | Transition Time = {4} ||| isLicensed = {5}", "CPLLCSDKDevice Light", this.device.Name, "Set Hs Saturation", SOLNOTECAction.getDoubleDisplay(Ssdk), SOLNOTECAction.getLongDisplay(TTsdk), this.owner.isLicensed));

                device.Ssdk = Ssdk;
                device.TTsdk = TTsdk.GetValueOrDefault();

                // The entity property is updated before device.setS runs, so if setS throws the
                // property already shows the new saturation.
                updateSaturation();
                device.setS();
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Execute Set Hs Saturation !", e);
            }
        }
        /// <summary>
        /// Mirrors the saturation handler for hue: license check, store Hsdk and TTsdk, refresh,
        /// then send with setH.
        /// </summary>
        void Entity_OnActionEstablishHsHue(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                if (!this.owner.isLicensed)
                    return;

                var Hsdk = SOLNOTECAction.getDouble(parameters, "Hue");
                var TTsdk = SOLNOTECAction.getLongNull(parameters, "Tt");

                if (this.onConsole != null)
                    this.onConsole(string.Format("CPLLCSDKDevice Light - {0}: {1} = {2} | Transition Time = {3} ||| isLicensed = {4}", this.device.Name, "Set Hs Hue", SOLNOTECAction.getDoubleDisplay(Hsdk), SOLNOTECAction.getLongDisplay(TTsdk), this.owner.isLicensed));

                device.Hsdk = Hsdk;
                device.TTsdk = TTsdk.GetValueOrDefault();

                // As with saturation, the Hue property changes before setH is called.
                updateHue();
                device.setH();
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Execute Set Hs Hue ! - Name = " + this.device.Name, e);
            }
        }
        
        /// <summary>
        /// Registers the Intensity property, Set Intensity and the two repeat actions that ramp
        /// intensity while held.
        /// </summary>
        private void establishIntensity()
        {
            if (this.onConsole != null)
                this.onConsole("SOLNOTECDevice Light Error - Cannot Establish Intensity ! - Name = " + this.device.Name + " - The simpl device supports this command !");

            this.owner.Properties["Intensity"] = new SOLNOTECProperty<double>(this.owner.Entity, "Intensity", "Intensity of the model");

            this.owner.Actions["Set Intensity"] = new SOLNOTECAction(this.owner.Entity, "Set Intensity");
            this.owner.Actions["Set Intensity"].AddParameter<double>("Intensity", null, "Intensity in %", null, false, false, null, null);
            this.owner.Actions["Set Intensity"].AddParameter<long>("Tt", null, null, null, true, true, "Time in tenths of second", null);
            this.owner.Actions["Set Intensity"].Create();
            owner.Actions["Set Intensity"].onExecuted += Entity_OnActionEstablishIntensity;

            // Increment and Decrement both take a CommandFunction parameter; only the values
            // "Start" and "Stop" do anything in the handlers.
            this.owner.Actions["Intensity Increment"] = new SOLNOTECAction(this.owner.Entity, "Intensity Increment");
            this.owner.Actions["Intensity Increment"].AddEnumParameter<Definitions.CommandFunction>("Function", "Command of increment/decrement repeat");
            this.owner.Actions["Intensity Increment"].Create();
            owner.Actions["Intensity Increment"].onExecuted += Entity_OnActionIntensityIncrement;

            this.owner.Actions["Intensity Decrement"] = new SOLNOTECAction(this.owner.Entity, "Intensity Decrement");
            this.owner.Actions["Intensity Decrement"].AddEnumParameter<Definitions.CommandFunction>("Function", "Command of increment/decrement repeat");
            this.owner.Actions["Intensity Decrement"].Create();
            owner.Actions["Intensity Decrement"].onExecuted += Entity_OnActionIntensityDecrement;
        }
        /// <summary>
        /// Public so Update and the action handlers share one path: the property shows Isdk while
        /// on and 0.0 while off, and the ramp base and the intensity hook are refreshed either way.
        /// </summary>
        public void updateIntensity()
        {
            if (this.onConsole != null)
                this.onConsole(string.Format("{0} - {1}: Intensity Sdk = {2} ||| isLicensed = {3} | isOn = {4}", "CPLLCSDKDevice Light", this.device.Name, this.device.Isdk, this.owner.isLicensed, this.device.isOn));

            // Example: Isdk = 0.6 with isOn false writes 0.0 to the property but still stores 0.6
            // in intensityActual, so a later ramp continues from 0.6.
            if (this.device.isOn)
                ((SOLNOTECProperty<double>)owner.Properties["Intensity"]).Value = this.device.Isdk;
            else
                ((SOLNOTECProperty<double>)owner.Properties["Intensity"]).Value = 0.0;

            intensityActual = this.device.Isdk;

            if (this.onIntensityChanged != null)
                this.onIntensityChanged(device.I);
        }

        /// <summary>
        /// Common path for Set Intensity and the ramp timeouts: store the level and transition
        /// time, work out on/off, send, then refresh the entity.
        /// </summary>
        private void setIntensity(double intensity, long? transitionTime)
        {
            try
            {
                if (this.onConsole != null)
                    this.onConsole(string.Format("{0} - {1}: {2} = {3} | Transition Time = {4} ||| isLicensed = {5}", "CPLLCSDKDevice Light", this.device.Name, "Set Intensity", SOLNOTECAction.getDoubleDisplay(intensity), SOLNOTECAction.getLongDisplay(transitionTime), this.owner.isLicensed));

                device.Isdk = intensity;
                // A null transition time becomes 0, so each ramp step sends with no transition.
                device.TTsdk = transitionTime.GetValueOrDefault(0);

                // isOn is worked out from device.I after Isdk is stored, so it tracks the device's
                // own intensity reading rather than the argument directly.
                device.isOn = device.I == 0 ? false : true;
                device.setI();

                // updateIntensity runs after setI, so the entity reflects the isOn value just
                // worked out.
                updateIntensity();
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Execute Dynamic Load Command ! - Name = ", e);
            }
        }

        private void Entity_OnActionEstablishIntensity(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                // Both the entity's availability and the license must hold; otherwise the call is
                // dropped silently.
                if (!((SOLNOTECProperty<bool>)owner.Properties["Is Available"]).Value || !this.owner.isLicensed)
                    return;

                var Isdk = SOLNOTECAction.getDouble(parameters, "Intensity");
                var TTsdk = SOLNOTECAction.getLongNull(parameters, "Tt");

                setIntensity(Isdk, TTsdk);
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Execute Establish Intensity !", e);
            }
        }

        /// <summary>
        /// "Start" replaces any running timer with a new one that raises
        /// onTimeoutIntensityIncrement; "Stop" disposes the current timer whichever action started
        /// it. Other values are ignored.
        /// </summary>
        private void Entity_OnActionIntensityIncrement(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            if (!this.owner.isLicensed)
                return;

            // The parameter is compared as text, so the ToString form of the value must match
            // "Start" or "Stop" exactly.
            var function = parameters["Function"].ToString();

            if (function == "Start")
            {
                // Disposing first keeps an earlier ramp, of either intensity or temperature, from
                // running alongside the new one.
                timer?.Dispose();
                timer = new SOLNOTECTimer(250, true, true);
                timer.onTimedout += onTimeoutIntensityIncrement;
            }
            else if (function == "Stop")
                timer?.Dispose();
        }
        /// <summary>
        /// Each timeout steps intensity up by 0.01 from intensityActual until it reaches 1.0.
        /// Example: 0.50 becomes 0.51, and setIntensity then updates intensityActual for the next
        /// tick.
        /// </summary>
        private void onTimeoutIntensityIncrement()
        {
            // The check runs before the step, so the last step taken can start at any value just
            // below 1.0.
            if (intensityActual  >= 1.0)
                return;

            setIntensity(intensityActual + 0.01, null);
        }

        /// <summary>
        /// Same Start/Stop handling as the increment action, but subscribes
        /// onTimeoutIntensityDecrement.
        /// </summary>
        private void Entity_OnActionIntensityDecrement(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            if (!this.owner.isLicensed)
                return;

            var function = parameters["Function"].ToString();

            if (function == "Start")
            {
                timer?.Dispose();
                timer = new SOLNOTECTimer(250, true, true);
                timer.onTimedout += onTimeoutIntensityDecrement;
            }
            else if (function == "Stop")
                timer?.Dispose();
        }
        /// <summary>
        /// Steps down by 0.01 per timeout and stops once intensityActual is 0.0 or below; when
        /// setIntensity leaves device.I at 0, isOn becomes false.
        /// </summary>
        private void onTimeoutIntensityDecrement()
        {
            if (intensityActual <= 0.0)
                return;

            setIntensity(intensityActual - 0.01, null);
        }

        /// <summary>
        /// Toggle always switches on and Untoggle always switches off; neither flips the current
        /// state.
        /// </summary>
        private void Entity_OnValueToggle(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            setIsOn(true);
        }
        
        private void Entity_OnValueUntoggle(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            setIsOn(false);
        }

        /// <summary>
        /// Writes Is On before sending setOn or setOff, then raises onStateChanged with the
        /// requested state.
        /// </summary>
        private void setIsOn(bool state)
        {
            try
            {
                if (this.onConsole != null)
                    this.onConsole(string.Format("{0} - {1}: {2} = {3} | State = {4} ||| isLicensed = {5}", "CPLLCSDKDevice Light", this.device.Name, "Is On", this.device.isOn, state, this.owner.isLicensed));

                // Is Available is checked before the license here, the reverse of the other
                // handlers; both must hold to continue.
                if (!((SOLNOTECProperty<bool>)owner.Properties["Is Available"]).Value)
                    return;

                if (!this.owner.isLicensed)
                    return;

                ((SOLNOTECProperty<bool>)owner.Properties["Is On"]).Value = state;
                
                // TTsdk is forced to 0 so switching on or off never reuses a transition time left
                // by an earlier action.
                device.TTsdk = 0;
                if (state)
                    device.setOn();
                else
                    device.setOff();
                if (this.onStateChanged != null)
                    this.onStateChanged(state);
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Execute Input Selection Command ! - Name = " + this.device.Name, e);
            }
        }
        /// <summary>
        /// Used only for lights that are not dimmable; Is On is the state that Update writes for
        /// the switched category.
        /// </summary>
        private void establishIsOn()
        {
            if (this.onConsole != null)
                this.onConsole("SOLNOTECDevice Light Error - Cannot Establish ON/OFF ! - Name = " + this.device.Name + " - The simpl device supports this command !");

            this.owner.Properties["Is On"] = new SOLNOTECProperty<bool>(this.owner.Entity, "Is On", null, null, null, null, false, true, false);

            // The Toggle and Untoggle actions come from SOLNOTECAction.UI on the owner's action
            // table; only their onExecuted events are subscribed here.
            SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "Toggle").onExecuted += Entity_OnValueToggle;
            SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "Untoggle").onExecuted += Entity_OnValueUntoggle;
        }

        /// <summary>
        /// Built once in establishTemperature from device.Warm and device.Cool; its Minimum,
        /// Maximum and StepSize bound and size the temperature ramps.
        /// </summary>
        DriverEntityValueRange temperatureRange;
        /// <summary>
        /// Last device.T passed through updateTemperature, kept even while the light is off; the
        /// temperature ramps step from it.
        /// </summary>
        long temperatureActual;

        /// <summary>
        /// Publishes the Warm-to-Cool range as a property, a Temperature Actual value in Kelvin, a
        /// Set Temperature action and the repeat actions.
        /// </summary>
        private void establishTemperature()
        {
            if (this.onConsole != null)
                this.onConsole("SOLNOTECDevice Light Error - Cannot Establish Temperature ! - Name = " + this.device.Name + " - The simpl device supports this command !");
            

            this.owner.Properties["Temperature"] = new SOLNOTECProperty<DriverEntityValueRange>(this.owner.Entity, "Temperature", null, null, null, null, false, true, false);
            // StepSize of this range is the amount each ramp tick adds or removes; for example,
            // with a StepSize of 100, 2700 K steps to 2800 K.
            temperatureRange = new DriverEntityValueRange(device.Warm, device.Cool, 100);
            ((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties["Temperature"]).Value = temperatureRange; ;

            // Temperature Actual is the value refreshed by updateTemperature; the Temperature
            // property only carries the range.
            this.owner.Properties["Temperature Actual"] = new SOLNOTECProperty<long>(this.owner.Entity, "Temperature Actual", "Temperature", null, "Kelvin", null, false, true, false);

            this.owner.Actions["Set Temperature. Actual in Kelvin"] = new SOLNOTECAction(this.owner.Entity, "Set Temperature. Actual in Kelvin");
            this.owner.Actions["Set Temperature. Actual in Kelvin"].AddParameter<long>("Temperature", "Temperature", null, null, false, false, "Kelvin", null);
            this.owner.Actions["Set Temperature. Actual in Kelvin"].AddParameter<long>("Tt", null, null, null, true, true, "Time in tenths of second", null);
            this.owner.Actions["Set Temperature. Actual in Kelvin"].Create();
            owner.Actions["Set Temperature. Actual in Kelvin"].onExecuted += Entity_OnActionEstablishTemperature;

            this.owner.Actions["Temperature Increment"] = new SOLNOTECAction(this.owner.Entity, "Temperature Increment");
            this.owner.Actions["Temperature Increment"].AddEnumParameter<Definitions.CommandFunction>("Function", "Command of increment/decrement repeat");
            this.owner.Actions["Temperature Increment"].Create();
            owner.Actions["Temperature Increment"].onExecuted += Entity_OnActionTemperatureIncrement;

            this.owner.Actions["Temperature Decrement"] = new SOLNOTECAction(this.owner.Entity, "Temperature Decrement");
            this.owner.Actions["Temperature Decrement"].AddEnumParameter<Definitions.CommandFunction>("Function", "Command of increment/decrement repeat");
            this.owner.Actions["Temperature Decrement"].Create();
            owner.Actions["Temperature Decrement"].onExecuted += Entity_OnActionTemperatureDecrement;


        }
        /// <summary>
        /// Public for the same reason as updateIntensity: Update, Set Color and setTemperature all
        /// refresh temperature through it, and it always leaves Tuning Mode at White.
        /// </summary>
        public void updateTemperature()
        {
            if (this.onConsole != null)
                this.onConsole(string.Format("{0} - {1}: temperatureActual = {2}, Temperature = {3} | isOn = {4} ||| Warm = {5} | Cool = {6}|| isLicensed = {7} | isOn = {8}", "CPLLCSDKDevice Light", this.device.Name, temperatureActual, this.device.T, this.device.isOn, temperatureRange.Minimum, temperatureRange.Maximum, this.owner.isLicensed, this.device.isOn));

            // When off, the property keeps its old value while temperatureActual still takes
            // device.T.
            if(this.device.isOn)
                ((SOLNOTECProperty<long>)owner.Properties["Temperature Actual"]).Value = this.device.T;

            temperatureActual = this.device.T;


            ((SOLNOTECProperty<Definitions.LightTunableTuningMode>)owner.Properties["Tuning Mode"]).Value = Definitions.LightTunableTuningMode.White;
        }

        /// <summary>
        /// Only the license is checked here; the Kelvin value is passed to setTemperature, which
        /// casts it to short.
        /// </summary>
        private void Entity_OnActionEstablishTemperature(string name, System.Collections.Generic.IDictionary<string, DriverEntityValue> parameters)
        {
            if (!this.owner.isLicensed)
                return;

            var T = SOLNOTECAction.getLong(parameters, "Temperature");
            var TTsdk = SOLNOTECAction.getLongNull(parameters, "Tt");

            setTemperature(T, TTsdk);
        }

        /// <summary>
        /// Same Start/Stop pattern as the intensity ramps, sharing the single timer, so starting a
        /// temperature ramp stops any intensity ramp.
        /// </summary>
        private void Entity_OnActionTemperatureIncrement(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!this.owner.isLicensed)
                return;

            var function = parameters["Function"].ToString();

            if (function == "Start")
            {
                timer?.Dispose();
                timer = new SOLNOTECTimer(250, true, true);
                timer.onTimedout += onTimeoutTemperatureIncrement;
            }
            else if (function == "Stop")
                timer?.Dispose();
        }
        /// <summary>
        /// Example: with Maximum 6500 and StepSize 100, a temperatureActual of 6400 steps to 6500
        /// and the next tick returns at the guard.
        /// </summary>
        private void onTimeoutTemperatureIncrement()
        {
            if (temperatureActual >= temperatureRange.Maximum)
                return;

            // StepSize is read with .Value, so the range must carry a step size for the ramp to
            // work.
            setTemperature(temperatureActual + (long)temperatureRange.StepSize.Value, null);
        }

        private void Entity_OnActionTemperatureDecrement(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            if (!this.owner.isLicensed)
                return;

            var function = parameters["Function"].ToString();

            if (function == "Start")
            {
                timer?.Dispose();
                timer = new SOLNOTECTimer(250, true, true);
                timer.onTimedout += onTimeoutTemperatureDecrement;
            }
            else if (function == "Stop")
                timer?.Dispose();
        }
        /// <summary>
        /// Mirrors the increment: stops at Minimum and otherwise lowers the temperature by StepSize
        /// through setTemperature.
        /// </summary>
        private void onTimeoutTemperatureDecrement()
        {
            if (temperatureActual <= temperatureRange.Minimum)
                return;

            setTemperature(temperatureActual - (long)temperatureRange.StepSize.Value, null);
        }

        /// <summary>
        /// Shared by the Set Temperature action and both ramps: store T and TTsdk, refresh the
        /// entity, then send with setT.
        /// </summary>
        private void setTemperature(long temperature, long? ttsdk)
        {
            try
            {
                if (this.onConsole != null)
                    this.onConsole(string.Format("{0} - {1}: {2} = {3} ||| isLicensed = {4}", "CPLLCSDKDevice Light", this.device.Name, "Temperature Actual", SOLNOTECAction.getLongDisplay(ttsdk), this.owner.isLicensed));

                // The short cast applies to every caller, ramp steps included.
                device.T = (short)temperature;
                device.TTsdk = ttsdk.GetValueOrDefault();

                // updateTemperature runs before setT, so the entity and temperatureActual already
                // show the new value even if setT then throws.
                updateTemperature();
                device.setT();
            }
            catch (Exception e)
            {
                if (this.onException != null)
                    this.onException("SOLNOTECDevice Light Error - Cannot Execute Dynamic Load Command ! - Name = " + this.device.Name, e);
            }
        }
        
        #endregion

    }
}
