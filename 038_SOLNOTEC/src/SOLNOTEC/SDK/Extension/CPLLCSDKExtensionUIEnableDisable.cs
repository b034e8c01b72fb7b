/*
 * Keeps an owner's enabled or disabled state, saved under "savedEnabled" as "enabled" or
 * "disabled", and exposes it through two actions and two events. establishEvents must run before
 * either action fires, because the action handlers index the events directly, while
 * retrieveAttributes checks that they exist first. Each change sets _owner.isEnabled, which the
 * drop-down's handleSelection checks before acting, and then raises onStateChanged.
 */
namespace SOLNOTEC.SDK.Extension
{
    using System;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using Crestron.DeviceDrivers.EntityModel.Data;

    public class CPLLCSDKExtensionUIEnableDisable : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIEnableDisable";
        public System.Action<bool> onStateChanged;
        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner)
        {
            _owner = owner;
        }

        //
        //  Establish Properties
        //

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _type + "] establishProperties");
        }

        //
        // Establish Attributes
        //

        public void establishAttributes(string value = "enabled")
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _type + "] establishAttributes " + value);
            _owner.nd.addData("savedEnabled", value);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _type + "] retrieveAttributes");
            // Any stored value other than exactly "enabled" counts as disabled.
            _owner.isEnabled = _owner.nd.getString("savedEnabled") == "enabled";
            if (_owner.isEnabled)
            {
                if (_owner.Events.ContainsKey("enableThis"))
                    _owner.Events["enableThis"].Trigger();
            }
            else
            {
                if (_owner.Events.ContainsKey("disableThis"))
                    _owner.Events["disableThis"].Trigger();
            }
            onStateChanged?.Invoke(_owner.isEnabled);
        }

        //
        //  Establish Actions
        //

        public void establishActions(string description = "Extension")
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _type + "] establishActions " + description);
            SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, "enabled", description + " Enable").onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{UIX} extensionEnabled L:{_owner.isLicensed} E:{_owner.isEnabled}");
                // Only acts when the owner is licensed and currently disabled, so a repeated
                // enable saves nothing and triggers nothing.
                if (_owner.isLicensed && !_owner.isEnabled)
                {
                    saveEnableDisable(true);
                    _owner.Events["enableThis"].Trigger();
                    onStateChanged?.Invoke(true);
                }
            };
            SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, "disabled", description + " Disable").onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{UIX} extensionDisabled L:{_owner.isLicensed} E:{_owner.isEnabled}");
                // Mirror of the enable check: it needs a licence and an owner that is currently
                // enabled.
                if (_owner.isLicensed && _owner.isEnabled)
                {
                    saveEnableDisable(false);
                    _owner.Events["disableThis"].Trigger();
                    onStateChanged?.Invoke(false);
                }
            };
        }

        private void saveEnableDisable(bool value)
        {
            // The flag is set first, and the saved string is then derived from it.
            _owner.isEnabled = value;
            string savevalue = (_owner.isEnabled) ? "enabled" : "disabled";
            CPLLCIO.SaveValue(_owner.ConfigurationController, "savedEnabled", savevalue);
        }

        //
        //  Establish Events
        //

        public void establishEvents(string description = "Extension")
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _type + "] establishEvents " + description);
            // Both events are created together, so finding the first means both exist, and a
            // second call keeps the original descriptions.
            if (_owner.Events.ContainsKey("enableThis"))
                return;
            _owner.Events["enableThis"] = new SOLNOTECEvent(_owner.Entity, "enableThis", description + " Enabled");
            _owner.Events["disableThis"] = new SOLNOTECEvent(_owner.Entity, "disableThis", description + " Disabled");
        }
    }
}
