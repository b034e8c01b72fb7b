/*
 * Keeps the owner's enabled state, which other extensions check before they act, in step with a
 * saved setting. The setting is stored as the string enabled or disabled under extension
 * sdk::enable disable. retrieveAttributes loads it at startup, and the two SQ actions change it at
 * run time. Each change fires the matching enable or disable event and then onStateChanged.
 * establishEvents must run before either action, because their handlers index the events without
 * checking.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIEnableDisable : CPLLCSDKExtensionUIBase
    {
        public Action<bool> onStateChanged;

        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner)
        {
            SOLNOTECOwner = owner;
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIEnableDisable [" + SOLNOTECType + @"::establishProperties");
        }
        /// <summary>
        /// Registers the saved setting with enabled as its default.
        /// </summary>
        public void establishAttributes( string value = @"enabled")
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIEnableDisable [" + SOLNOTECType + @"] establishAttributes , value [" + value);
            SOLNOTECOwner.nd.addData(@"extension sdk::enable disable", value);
        }
        /// <summary>
        /// Only the exact string enabled counts as enabled; any other stored value, including null,
        /// disables. Events are fired only if they exist, so this may run before establishEvents.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIEnableDisable [" + SOLNOTECType + @"::retrieveAttributes");
            SOLNOTECOwner.isEnabled = (SOLNOTECOwner.nd.getString(@"extension sdk::enable disable") == @"enabled");
            if (SOLNOTECOwner.isEnabled)
            {
                if (SOLNOTECOwner.Events.ContainsKey(@"extension::enable"))
                    SOLNOTECOwner.Events[@"extension::enable"].Trigger();
            }
            else
            {
                if (SOLNOTECOwner.Events.ContainsKey(@"extension::disable"))
                    SOLNOTECOwner.Events[@"extension::disable"].Trigger();
            }
            if (onStateChanged != null)
                onStateChanged(SOLNOTECOwner.isEnabled);
        }

        public void establishActions(string description = @"Extension")
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIEnableDisable [" + SOLNOTECType + @"::establishActions::" + description);
            SOLNOTECAction.SQ(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, @"enabled", description + @"::set::enable::feedback").onExecuted += onEnabledExecuted;
            SOLNOTECAction.SQ(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, @"disabled", description + @"::set::disable::feedback").onExecuted += onDisabledExecuted;
        }
        /// <summary>
        /// Updates the in-memory flag and persists it as the same strings that retrieveAttributes
        /// compares against.
        /// </summary>
        private void saveEnableDisable(bool b)
        {
            SOLNOTECOwner.isEnabled = b;
            string str = SOLNOTECOwner.isEnabled ? @"enabled" : @"disabled";
            CPLLCIO.SaveValue(SOLNOTECOwner.ConfigurationController, @"extension sdk::enable disable", str);
        }

        /// <summary>
        /// Both events are created together, so checking the enable key alone keeps a second call
        /// from replacing them.
        /// </summary>
        public void establishEvents(string description = @"Extension")
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIEnableDisable [" + SOLNOTECType + @"::establishEvents" + description);
            if (SOLNOTECOwner.Events.ContainsKey(@"extension::enable")) return;
            SOLNOTECOwner.Events[@"extension::enable"] = new SOLNOTECEvent(SOLNOTECOwner.Entity, @"extension::enable", description + @"::feedback::enabled");
            SOLNOTECOwner.Events[@"extension::disable"] = new SOLNOTECEvent(SOLNOTECOwner.Entity, @"extension::disable", description + @"::feedback::disabled");
        }

        /// <summary>
        /// Ignored when unlicensed or already enabled, so a repeated enable neither saves nor fires
        /// the event again.
        /// </summary>
        private void onEnabledExecuted(string t, IDictionary<string, DriverEntityValue> u)
        {
            onConsole?.Invoke(string.Format(@"{0}::licensed::{1}::enabled::{2}", @"CPLLCSDKExtensionUIEnableDisable.onExecuted", SOLNOTECOwner.isLicensed, SOLNOTECOwner.isEnabled));
            if (!SOLNOTECOwner.isLicensed || SOLNOTECOwner.isEnabled) return;
            saveEnableDisable(true);
            SOLNOTECOwner.Events[@"extension::enable"].Trigger();
            if (onStateChanged != null)
                onStateChanged(true);
        }
        /// <summary>
        /// Mirror of the enable handler: it acts only when licensed and currently enabled.
        /// </summary>
        private void onDisabledExecuted(string t, IDictionary<string, DriverEntityValue> u)
        {
            onConsole?.Invoke(string.Format(@"{0}::licensed::{1}::enabled::{2}", @"CPLLCSDKExtensionUIEnableDisable.onExecuted", SOLNOTECOwner.isLicensed, SOLNOTECOwner.isEnabled));
            if (!SOLNOTECOwner.isLicensed || !SOLNOTECOwner.isEnabled) return;
            saveEnableDisable(false);
            SOLNOTECOwner.Events[@"extension::disable"].Trigger();
            if (onStateChanged != null)
                onStateChanged(false);
        }
    }
}
