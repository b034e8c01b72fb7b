using System;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// This is the extension that gets and sets the state of device.isEnabled
    /// No Room display needed- and it doesn't create it's own UI (the device does!)
    /// </summary>
    public class CPLLCSDKExtensionUIEnableDisable : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIEnableDisable";

        public System.Action<bool> onStateChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner"></param>
        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner)
        {
            _owner = owner;
        }

        public override void establishProperties()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishProperties");
 
        }

        /// <summary>
        /// Defaults to "enabled". Any stored text other than "enabled" is later read as disabled.
        /// </summary>
        public void establishAttributes(string value = "enabled")
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishAttributes {value}");
            _owner.nd.addData<string>("savedEnabled", value);
        }

        /// <summary>
        /// This function will read the NVRam storage to know if this was off or on last boot
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_type}] retrieveAttributes");
            // Restores the state saved on the last run, then fires the matching event so handlers
            // match it without a button press.
            _owner.isEnabled = _owner.nd.getString("savedEnabled") == "enabled" ? true : false;
            // Force extension to activate or not reactivate (depending on value)- no localized button press from previous start
            if (_owner.isEnabled)
            {
                if (_owner.Events.ContainsKey($"enableThis"))
                { _owner.Events[$"enableThis"].Trigger(); }
            }
            else
            {
                if (_owner.Events.ContainsKey($"disableThis"))
                { _owner.Events[$"disableThis"].Trigger(); }
            }
            onStateChanged?.Invoke(_owner.isEnabled);
        }


        public void establishActions(string description = "Extension")
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishActions {description}");

            // Does nothing when the owner is unlicensed or already in the requested state, so the
            // event and the save happen only on a real change.
            SOLNOTECAction.SQ(_owner, "enabled", $"{description} Enable").onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{UIX} extensionEnabled L:{_owner.isLicensed} E:{_owner.isEnabled}");

                if (!_owner.isLicensed) {  return;    };      // not licensed!  - this is the ONLY allowed one!
                if (_owner.isEnabled) { return; }           // already enabled

                // Saves before triggering, so event handlers already see the new isEnabled value.
                saveEnableDisable(true);
                _owner.Events["enableThis"].Trigger();
                onStateChanged?.Invoke(true);
            };

            SOLNOTECAction.SQ(_owner, "disabled", $"{description} Disable").onExecuted += (a, v) =>
            {
                onConsole?.Invoke($"{UIX} extensionDisabled L:{_owner.isLicensed} E:{_owner.isEnabled}");

                if (!_owner.isLicensed) { return; } ;       // not licensed!  - this is the ONLY allowed one!
                if (!_owner.isEnabled) { return; }          // already disabled

                saveEnableDisable(false);
                _owner.Events["disableThis"].Trigger();
                onStateChanged?.Invoke(false);
            };
        }

        private void saveEnableDisable(bool value)
        {
            _owner.isEnabled = value;
            string tempStr = _owner.isEnabled ? "enabled" : "disabled";
            CPLLCIO.SaveValue(_owner.ConfigurationController, "savedEnabled", tempStr);
        }

        public void establishEvents(string description = "Extension")
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishEvents {description}");

            // Check for a pre-existing one (can be added multiple times by some devices)
            if (_owner.Events.ContainsKey($"enableThis")) return;
            // these enable/disable tells the device internally that it is enabled or disabled

            _owner.Events[$"enableThis"]
                = new SOLNOTECEvent(_owner, $"enableThis", $"{description} Enabled", true);
            _owner.Events[$"disableThis"]
                = new SOLNOTECEvent(_owner, $"disableThis", $"{description} Disabled", true);

        }
    }
}
