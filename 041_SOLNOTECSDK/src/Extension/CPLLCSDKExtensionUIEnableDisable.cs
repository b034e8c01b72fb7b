/*
 * Keeps the owner's enabled or disabled state. It stores that state as "savedEnabled", restores it
 * at start-up and exposes "enabled" and "disabled" actions. Each action handler sets
 * _owner.isEnabled, persists the new state, triggers the enableThis or disableThis event and
 * raises onStateChanged. The handlers index those events directly, so establishEvents must have
 * run before either action fires.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using System;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIEnableDisable : CPLLCSDKExtensionUIBase
    {

        private const string UIX = "CPLLCSDKXUIEnableDisable";
        private int _id { get; set; }

        /// <summary>
        /// This field is never set anywhere else in this class, so the log prefixes show empty
        /// brackets.
        /// </summary>
        string _relayType { get;  set; } = "";
        public System.Action<bool> onStateChanged;

        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner)
        { 
            _owner = owner;
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _relayType + "] establishProperties");
           
        }

        /// <summary>
        /// With no argument, the stored default is "enabled", so a fresh owner starts enabled when
        /// retrieveAttributes runs.
        /// </summary>
        public void establishAttributes(string value = "enabled")
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _relayType + "] establishAttributes " + value);

             _owner.nd.addData("savedEnabled", value);
        }


        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _relayType + "] retrieveAttributes");
           
            // "enabled", or "True" as the base's enable action saves it, counts as enabled; any other
            // stored value, including a missing one, counts as disabled.
            _owner.isEnabled = _owner.nd.getString("savedEnabled") == "enabled" || _owner.nd.getString("savedEnabled") == bool.TrueString;

            // Each trigger is guarded by ContainsKey, so calling this before establishEvents only
            // updates isEnabled and raises onStateChanged.
            if (_owner.isEnabled)
            {

                if (_owner.Events.ContainsKey("enableThis"))
                {
                    _owner.Events["enableThis"].Trigger();
                    

                }
            }
            else
            {
                if (_owner.Events.ContainsKey("disableThis"))
                {
                    _owner.Events["disableThis"].Trigger();
                    
                }
            }

            onStateChanged?.Invoke(_owner.isEnabled);
        }

        public void establishActions(string description = "Extension")
        {
            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _relayType + "] establishActions " + description);

            var enableAction = SOLNOTECAction.SQ(
                _owner.Entity,
                _owner.Actions,
                "enabled",
                description + " Enable"
                );

           enableAction.onExecuted += (a, v) =>
            {
                
                 onConsole?.Invoke($"{UIX} extensionEnabled L:{_owner.isLicensed} E:{_owner.isEnabled}" );
                  
                    // Requests are ignored while unlicensed or when the owner is already in the
                    // requested state, so a repeated enable neither re-saves nor re-triggers the
                    // event.
                    if (!_owner.isLicensed)
                        return;

                    if (_owner.isEnabled)
                        return;

                    saveEnableDisable(true);
                    // This is a direct index, with no ContainsKey guard as in retrieveAttributes.
                    _owner.Events["enableThis"].Trigger();
                    onStateChanged?.Invoke(true);
                 

            };

            var disableAction = SOLNOTECAction.SQ(
                _owner.Entity,
                _owner.Actions,
                "disabled",
                description + " Disable"
                );

                       disableAction.onExecuted += (a, v) =>
            {
                
                    onConsole?.Invoke($"{UIX} extensionDisabled L:{_owner.isLicensed} E:{_owner.isEnabled}" );
                  
                    if (!_owner.isLicensed)
                        return;

                    if (!_owner.isEnabled)
                        return;

                    saveEnableDisable(false);
                    _owner.Events["disableThis"].Trigger();

                onStateChanged?.Invoke(false);

            };
            return;
        }

        /// <summary>
        /// Writes "enabled" or "disabled", the same strings retrieveAttributes compares against on
        /// the next start.
        /// </summary>
        void saveEnableDisable(bool value)
        {
            _owner.isEnabled = value;

            string saveValue = _owner.isEnabled ? "enabled" : "disabled";

            CPLLCIO.SaveValue(_owner.ConfigurationController, "savedEnabled", saveValue);

           return;
        }

       
        public void establishEvents(string description = "Extension")
        {

            onConsole?.Invoke("CPLLCSDKXUIEnableDisable[" + _relayType + "] establishEvents " + description);

            // Only enableThis is checked. Once the events exist, later calls keep the first
            // description, and disableThis is assumed to have been created alongside it.
            if (_owner.Events.ContainsKey("enableThis"))
                return;

            _owner.Events["enableThis"] = new SOLNOTECEvent(_owner.Entity, "enableThis", description + " Enabled", true);
            _owner.Events["disableThis"] = new SOLNOTECEvent(_owner.Entity, "disableThis", description + " Disabled", true);
        }

    }
}
