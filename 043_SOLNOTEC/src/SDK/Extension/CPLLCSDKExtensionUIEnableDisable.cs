/*
 * Keeps the parent device's enabled state for an extension. The state is kept in the configuration
 * value "enableValue", either "enabled" or "disabled". Two actions switch it, and each switch
 * saves the new state, fires the enabled or disabled event and calls onStateChanged.
 * retrieveAttributes rebuilds the state from the saved value at load time.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIEnableDisable : CPLLCSDKExtensionUIBase
    {
        public Action<Boolean> onStateChanged = null;

        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner)
        {
            parent(owner);
        }

        #region Core

        public override void establishProperties()
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable properties created");
        }

        public void establishAttributes(string value = "enabled")
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable attributes created (value: " + value + ")");
            // The default is "enabled", so a fresh configuration starts enabled.
            parent().nd.addData<string>("enableValue", value);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable attributes retrieved");
            // Only the exact text "enabled" enables; any other stored value, including a missing
            // one, disables.
            parent().isEnabled = parent().nd.getString("enableValue") == "enabled";
            if (parent().isEnabled)
            {
                // The events may not be registered yet at load time, so they are fired only if
                // present.
                if (parent().Events.ContainsKey("evEnabled"))
                    parent().Events["evEnabled"].Trigger();
            }
            else
            {
                if (parent().Events.ContainsKey("evDisabled"))
                    parent().Events["evDisabled"].Trigger();
            }
            onStateChanged?.Invoke(parent().isEnabled);
        }

        public void establishActions(string description = "Extension")
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable actions created (description:" + description + ")");

            // The action named "enabled" runs the enable handler and the one named "disabled" runs
            // disable. Each command name is the description followed by "Enable" or "Disable".
            SOLNOTECAction.SQ(parent(), "enabled", description + "Enable").onExecuted += enable;
            SOLNOTECAction.SQ(parent(), "disabled", description + "Disable").onExecuted += disable;
        }

        /// <summary>
        /// Sets the flag and saves it as "enabled" or "disabled", so retrieveAttributes reads back
        /// the same state.
        /// </summary>
        void enable(bool b)
        {
            parent().isEnabled = b;
            string state = parent().isEnabled ? "enabled" : "disabled";
            CPLLCIO.SaveValue(parent().ConfigurationController, "enableValue", state);
        }

        public void establishEvents(string description = "Extension")
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable events and feedbacks created (description: " + description + ")");
            // The enabled and disabled events are created together, so if the enabled event
            // already exists both are in place and nothing is added again.
            if (parent().Events.ContainsKey("evEnabled"))
                return;

            parent().Events["evEnabled"] = new SOLNOTECEvent(parent(), "evEnabled", description + "Enabled", true);
            parent().Events["evDisabled"] = new SOLNOTECEvent(parent(), "evDisabled", description + "Disabled", true);
        }

        void enable(string action, IDictionary<string, DriverEntityValue> driverValue)
        {
            onConsole?.Invoke(string.Format("[{0}] .. enable driver loaded (license: {1}, enabled: {2})", "enable", parent().isLicensed, parent().isEnabled));

            // Does nothing when unlicensed or already enabled, so repeated presses do not fire the
            // event twice.
            if (!parent().isLicensed || parent().isEnabled)
                return;

            enable(true);

            // Assumes establishEvents has registered the events first.
            parent().Events["evEnabled"].Trigger();
            onStateChanged?.Invoke(true);
        }

        void disable(string action, IDictionary<string, DriverEntityValue> driverValue)
        {
            onConsole?.Invoke(string.Format("[{0}] .. disable driver loaded (license: {1}, enabled: {2})", "disable", parent().isLicensed, parent().isEnabled));

            // The mirror case: disabling needs a licensed, currently enabled parent.
            if (!parent().isLicensed || !parent().isEnabled)
                return;

            enable(false);

            parent().Events["evDisabled"].Trigger();
            onStateChanged?.Invoke(false);

        }
        #endregion
    }
}
