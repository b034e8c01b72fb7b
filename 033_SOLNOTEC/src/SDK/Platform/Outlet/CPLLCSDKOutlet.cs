/*
 * Exposes one outlet device as a platform entity that has on, off and toggle actions plus matching
 * on and off events. The constructor builds the entity in a fixed order: the configuration step,
 * then the properties, then the actions and events, and only then does it raise the
 * definition-changed event. onUpdate copies the device's isOn state and name into status
 * properties in one batch and fires the event that matches the state. Each action handler checks
 * the licence and then calls the device directly; new feedback arrives only through a later
 * onUpdate.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform.Outlet
{
    public class CPLLCSDKOutlet : CPLLCSDKPlatformExtension
    {
        public CPLLCSDKOutlet(CPLLCSDKPlatform owner, SOLNOTECOutletDevice device) : base(owner.driver, owner.interfaceEntity, device.ID)
        {
            this.device = device;
            this.owner = owner;
            onConsole(string.Format("Creating: CPLLCSDKOutlet=>isOn:{0}", this.device.isOn));
            Configure_IO();
            Configure_Main();
            Configure_Actions();
            Configure_Events();
            // This is raised last so that the announced definition contains every property, action
            // and event added above.
            RaiseDefinitionChangedEvent();
        }
        internal SOLNOTECOutletDevice device { get; set; }
        private void Configure_IO()
        {
            CPLLCIO io = new CPLLCIO(new Dictionary<string, ICPLLCAttribute>(), deviceEntity);
            io.addStep("Main");
            // The controller sends every applied configuration value to ApplyConfigurationItems
            // below.
            IoController = new DelegateDataDrivenConfigurationController(io.Args, new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems), null, null);
        }
        private void Configure_Main()
        {
            try
            {
                establishPropertiesMain();
                // HighLimit and LowLimit must exist before onUpdate runs at the end of this
                // method, because onUpdate casts and writes both of them.
                Properties[PropertyDefinitions.HighLimit] = new SOLNOTECProperty<string>(this, "HighLimit", null, null, null, null, false, true, false);
                Properties[PropertyDefinitions.LowLimit] = new SOLNOTECProperty<string>(this, "LowLimit", null, null, null, null, false, true, false);
                setLastProperty(true);
                setSelectedProperty(true);
                setHiddenProperty(false);
                setVisibleProperty(true);
                setGroupNameProperty("Outlet");
                setDefaultProperties();
                // The first onUpdate call fills the status properties from the device's state as
                // it is when the entity is built.
                onUpdate();
            }
            catch (Exception ex)
            {
                onException("Configure_Main", ex);
            }
        }
        private void Configure_Actions()
        {
            Actions["TurnOnOutlet"] = new SOLNOTECAction(this, "TurnOnOutlet", "turning on outlet");
            Actions["TurnOnOutlet"].Create(true, false);
            Actions["TurnOnOutlet"].onExecuted += on_SetOn;
            Actions["TurnOffOutlet"] = new SOLNOTECAction(this, "TurnOffOutlet", "turning off outlet");
            Actions["TurnOffOutlet"].Create(true, false);
            Actions["TurnOffOutlet"].onExecuted += on_SetOff;
            Actions["ToggleTurnOutlet"] = new SOLNOTECAction(this, "ToggleTurnOutlet", "Toggle outlet function");
            Actions["ToggleTurnOutlet"].Create(true, false);
            Actions["ToggleTurnOutlet"].onExecuted += on_SetToggle;
        }
        private void Configure_Events()
        {
            Events["TurnOnOutlet"] = new SOLNOTECEvent(this, "TurnOnOutlet", "turning on outlet", true);
            Events["TurnOffOutlet"] = new SOLNOTECEvent(this, "TurnOffOutlet", "turning off outlet", true);
        }
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,IDictionary<string, DriverEntityValue?> values)
        {
            // The action and each received item are written to the console, and null is returned.
            onConsole(string.Format("ioxxx:{0}-{1}", stepId, action));
            foreach (KeyValuePair<string, DriverEntityValue?> item in values)
            {
                onConsole(string.Format(@"setxxx_{0}_{1}:{2}", stepId, item.Key, item.Value));
            }
            return null;
        }
        protected override void onClear(string message)
        {
            ((SOLNOTECProperty<bool>)Properties[PropertyDefinitions.Online]).Value = false;
            ((SOLNOTECProperty<string>)Properties["ErrorMessage"]).Value = message;
        }
        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("CPLLCSDKOutlet=>onUpdate:isOn={0}",device.isOn));
                // The batch groups the property writes below into one update.
                using (PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<string>)Properties["CommunicationErrorDetails"]).Value = (device.isOn ? "onUpdate() Communication Normal." : "onUpdate() no Communication.");
                    ((SOLNOTECProperty<string>)Properties["ConnectionErrorDetails"]).Value = string.Empty;
                    ((SOLNOTECProperty<string>)Properties["FriendlyName"]).Value = device.Name;
                    ((SOLNOTECProperty<string>)Properties["ErrorMessage"]).Value = (device.isOn ? "onUpdate() Communication Normal." : "onUpdate() no Communication.");
                    ((SOLNOTECProperty<bool>)Properties["Online"]).Value = true;
                    ((SOLNOTECProperty<string>)Properties["HighLimit"]).Value = (device.isOn ? "OutletIsOn" : "OutletIsOff");
                    ((SOLNOTECProperty<string>)Properties["LowLimit"]).Value = (device.isOn ? "OutletIsOff" : "OutletIsOn");
                }
                // An event fires on every onUpdate, even when isOn has not changed since the last
                // call.
                if (device.isOn)
                {
                    Events["TurnOnOutlet"].Trigger();
                }
                else
                {
                    Events["TurnOffOutlet"].Trigger();
                }
            }
            catch (Exception ex)
            {
                onException("onUpdate", ex);
            }
        }
        private void on_SetOn(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(string.Format("===================================isLicensed:{0}", isLicensed));
            // An unlicensed entity logs the state and then ignores the command.
            if (!isLicensed) return;
            device.setOn();
        }
        private void on_SetOff(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(string.Format("===================================isLicensed:{0}", isLicensed));
            if (!isLicensed) return;
            device.setOff();
        }
        private void on_SetToggle(string name, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(string.Format(@"===================================device.isOn:{0}-isLicensed:{1}", device.isOn, isLicensed));
            if (!isLicensed) return;
            // The toggle works from the cached isOn value, so it sends the opposite of the last
            // known state.
            if (device.isOn)
            {
                device.setOff();
                return;
            }
            device.setOn();
        }
    }
}
