/*
 * Presents one outlet device as a platform entity with a one-step configuration screen and its own
 * on and off texts. Link builds the screen of four text fields and registers a configuration
 * controller. That controller sends entered values to ApplyConfigurationItems, which stores them
 * in private fields. Link then creates the state properties and calls onUpdate, which turns the
 * device's isOn flag into icon, state and text properties. onUpdate uses the stored On and Off
 * texts when set and the Definitions defaults otherwise, while onClear marks the entity
 * uninitialized and shows a message.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;

using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Platform;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform.Base
{
    public class CPLLCSDKBase : CPLLCSDKPlatformExtension
    {
        #region Construct

        /// <summary>
        /// The base constructor reads device.ID, so a null device throws before this body runs.
        /// Base and Entity both point at this object, so the extension serves as its own base and
        /// entity.
        /// </summary>
        public CPLLCSDKBase(CPLLCSDKPlatform owner, SOLNOTECOutletDevice device, bool testing = false) : base(owner, device.ID)
        {
            OutletDevice(device);
            SetOwner(owner);
            Device = device;
            Base = this;
            Entity = this;
            isTesting = testing;
        }

        #endregion

        #region Attributes

        SOLNOTECBaseDevice cDevice;
        /// <summary>
        /// Returns the base-typed device. The constructor only ever stores a SOLNOTECOutletDevice,
        /// but the field can hold any SOLNOTECBaseDevice.
        /// </summary>
        internal SOLNOTECBaseDevice OutletDevice() { return cDevice; }
        internal void OutletDevice(SOLNOTECBaseDevice device) { cDevice = device; }

        #endregion

        #region LINK

        public override void Link()
        {
            // Logs the device's on state before any setup; this relies on the constructor having
            // stored the device through OutletDevice.
            onConsole(string.Format("Base\r\n{0}", OutletDevice().isOn));
            establishAttributes();
            establishPropertiesMain();

            establishActions();
            establishEvents();
        }

        private void establishAttributes()
        {
            // Builds the configuration definition on the shared Attributes and cfgArgs: one step,
            // Step001, with one screen and four text fields, each with a prompt and a default
            // value.
            nd = new CPLLCIO(Attributes, cfgArgs);
            nd.addStep("Step001");
            nd.addScreen(false, true, false);
            nd.addString("txtLabel", "Text", "Enter the display label", "{Device.Outlets.Outlet.1.Name}", true, false);
            nd.addString("txtOn", "Text", "Enter the text for the State that is On", "On", true, false);
            nd.addString("txtOff", "Text", "Enter the text for the State that is Off", "Off", true, false);
            nd.addString("txtTooltip", "Text", "Enter the tooltip", "", true, false);
            // The controller takes the collected arguments and calls ApplyConfigurationItems when
            // values are applied. Nothing is stored before that call, so the defaults given above
            // do not reach onUpdate until a value is applied.
            ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, ApplyConfigurationItems, null, null);
        }

        private void establishPropertiesMain()
        {
            try
            {
                // Runs the base setup first so that the general properties onUpdate writes already
                // exist; the two string properties added next are written there too.
                base.establishPropertiesMain();
                Properties["state"] = new SOLNOTECProperty<string>(this, "state", null, null, null, null, false, true, false);
                Properties["eventData"] = new SOLNOTECProperty<string>(this, "eventData", null, null, null, null, false, true, false);

                _onClick = false;
                _onlyTile = true;

                // The UI type is set before updateUiDefinition so the rebuilt definition uses the
                // control type.
                OutletDevice().ui = Definitions.DeviceUiTypeControl;
                updateUiDefinition();

                // Fills the state and general properties once, right away, so the entity has
                // values before any configuration arrives. Any exception above goes to onException
                // and the rest of this setup is skipped.
                onUpdate();
            }
            catch (Exception e)
            {
                onException("Base - Link - Exception", e);
            }
        }

        protected void establishActions()
        {
        }

        protected void establishEvents()
        {
            // The dictionary keys IsOn and IsOff differ from the ids On and Off passed to the
            // events; lookups in Events go by key.
            Events["IsOn"] = new SOLNOTECEvent(this, "On", "On", true);
            Events["IsOff"] = new SOLNOTECEvent(this, "Off", "Off", true);
        }

        /// <summary>
        /// Null until a value for the matching key is applied. onUpdate falls back to the
        /// Definitions texts while onValue or offValue is null.
        /// </summary>
        string labelValue;
        string onValue;
        string offValue;
        string tooltipValue;
        private string LabelValue() { return labelValue; }
        private void LabelValue(string value) { labelValue = value; }
        private string OnValue() { return onValue; }
        private void OnValue(string value) { onValue = value; }
        private string OffValue() { return offValue; }
        private void OffValue(string value) { offValue = value; }
        private string TooltipValue() { return tooltipValue; }
        private void TooltipValue(string value) { tooltipValue = value; }

        #endregion

        #region Static inputed values

        /// <summary>
        /// Matches only the keys txtLabel, txtOn, txtOff and txtTooltip. Any other key is
        /// logged and then ignored. Always returns null, whatever the base call produced.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // The base handler runs first, for every step id, before the four keys are read.
            base.ApplyConfigurationItems(action, stepId, values);

            foreach (var kvp in values)
            {
                // Each entry is logged before the null check, so entries without a value still
                // show in the log.
                onConsole(string.Format("AttributeName\r\n{0}\r\nValue\r\n{1}", kvp.Key, kvp.Value));
                // An entry without a value leaves its setting as it was; the others still apply.
                if (kvp.Value == null) continue;
                switch (kvp.Key)
                {
                    case "txtLabel":
                        // GetValue<string> reads the payload as text. For example, txtOn applied
                        // as Powered makes onUpdate show Powered while the device is on.
                        LabelValue(kvp.Value.Value.GetValue<string>());
                        break;
                    case "txtOn":
                        OnValue(kvp.Value.Value.GetValue<string>());
                        break;
                    case "txtOff":
                        OffValue(kvp.Value.Value.GetValue<string>());
                        break;
                    case "txtTooltip":
                        TooltipValue(kvp.Value.Value.GetValue<string>());
                        break;
                }
            }
            return null;
        }

        #endregion

        #region OnClear - OnUpdate

        /// <summary>
        /// There is no try block here, unlike onUpdate, so a missing property or one of another
        /// generic type throws to the caller. The next onUpdate sets initialized back to true.
        /// </summary>
        public override void onClear(string message)
        {
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralInitialized]).Value = false;
            ((SOLNOTECProperty<string>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralMessage]).Value = message;
        }

        /// <summary>
        /// Each call rewrites the properties from isOn. Example: isOn true with no txtOn applied
        /// gives state DeviceIconOpen, message and text DeviceUxOn, and icon bpSystemIconOpen. With
        /// txtOn applied as Powered, the message and text become Powered. eventData is reset to
        /// empty on every call.
        /// </summary>
        public override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate\r\nIsOn: {0}", OutletDevice().isOn));

                ((SOLNOTECProperty<string>)Properties["state"]).Value = OutletDevice().isOn ? Definitions.DeviceIconOpen : Definitions.DeviceIconClose;

                ((SOLNOTECProperty<string>)Properties["eventData"]).Value = string.Empty;

                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralName]).Value = OutletDevice().Name;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralMessage]).Value = OutletDevice().isOn ? OnValue() ?? Definitions.DeviceUxOn : OffValue() ?? Definitions.DeviceUxOff;

                ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralInitialized]).Value = true;

                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralIcon]).Value = OutletDevice().isOn ? bpSystemIconOpen : bpSystemIconClose;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralText]).Value = OutletDevice().isOn ? OnValue() ?? Definitions.DeviceUxOn : OffValue() ?? Definitions.DeviceUxOff;
            }
            catch (Exception e)
            {
                // An exception stops the remaining assignments. Properties after the failing one
                // keep their old values, and initialized stays false if onClear had cleared it.
                onException("Base - onUpdate - Exception", e);
            }
        }

        #endregion
    }
}
