/*
 * Builds one named on/off switch on an owner device. The switch type string goes into the names of
 * three UI properties, four actions and two events, and each part is registered on the owner only
 * when needsSwitch is set. The establish methods must run first, because initializeUI, updateUI
 * and the event senders index the owner's dictionaries by those names. Every on, off or toggle
 * action passes the wanted state to the handleSwitch callback and stores what it returns as
 * currentState, so the callback decides the real state.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionSwitch
    {
        #region --
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        #endregion

        private ICPLLCOwner owner { get; set; }
        private string switchType { get; set; }
        private handleSwitch func { get; set; }
        private bool needsSwitch { get; set; }
        public string prIconToggle { get; set; }
        public string prLabelToggle { get; set; }
        public string prVisibleToggle { get; set; }
        public string acOn { get; set; }
        public string acOff { get; set; }
        public string acToggle { get; set; }
        public string acUiToggle { get; set; }
        public string evOn { get; set; }
        public string evOff { get; set; }
        private bool currentState { get; set; }
        /// <summary>
        /// Remembers the last event sent: 0 before any, 1 after on, 2 after off. Repeated reports
        /// of the same state therefore trigger nothing.
        /// </summary>
        private int switchEventSent { get; set; }

        public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string switchType, bool needsSwitch, bool currentState, handleSwitch func)
        {
            this.owner = owner;
            this.switchType = switchType;
            this.func = func;
            this.needsSwitch = needsSwitch;
            this.currentState = currentState;

            // With a switchType of "Pump" these become prIconPumpToggle, prLabelPumpToggle and
            // prVisiblePumpToggle.
            prIconToggle = "prIcon" + switchType + "Toggle";
            prLabelToggle = "prLabel" + switchType + "Toggle";
            prVisibleToggle = "prVisible" + switchType + "Toggle";

            acOn = "ac" + switchType + "On";
            acOff = "ac" + switchType + "Off";
            acToggle = "ac" + switchType + "Toggle";
            // Only the UI toggle action and the two event names use the lower-cased type. For
            // "Pump", acUiToggle is acpumpUiToggle while acToggle stays acPumpToggle.
            acUiToggle = "ac" + switchType.ToLower() + "UiToggle";

            evOn = "ev" + switchType.ToLower() + "On";
            evOff = "ev" + switchType.ToLower() + "Off";
        }

        public void establishSwitchProperties()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch :: establishSwitchProperties()");
            // Without a switch no properties are added, and initializeUI then reads none.
            if (!needsSwitch) return;

            owner.Properties[prIconToggle] = new SOLNOTECProperty<string>(owner, prIconToggle);
            owner.Properties[prLabelToggle] = new SOLNOTECProperty<string>(owner, prLabelToggle);
            owner.Properties[prVisibleToggle] = new SOLNOTECProperty<bool>(owner, prVisibleToggle);
        }

        public void establishSwitchActions()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch :: establishSwitchActions()");
            if (!needsSwitch) return;

            // The on, off and toggle actions are added as a group, checked only by acOn, so a
            // second call adds no second handler to any of them.
            if (!owner.Actions.ContainsKey(acOn))
            {
                SOLNOTECAction.Set(owner, acOn, switchType + " On").onExecuted += SwitchOn;
                SOLNOTECAction.Set(owner, acOff, switchType + " Off").onExecuted += SwitchOff;
                SOLNOTECAction.Set(owner, acToggle, switchType + " Toggle").onExecuted += SwitchToggle;
            }
            if (!owner.Actions.ContainsKey(acUiToggle))
            {
                SOLNOTECAction.UI(owner, acUiToggle).onExecuted += UiSwitchToggle;
            }
        }

        public void establishSwitchEvents()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionSwitch :: establishSwitchEvents() | needsSwitch = {needsSwitch} | Events Contains Key = {owner.Events.ContainsKey(evOff)}");
            // evOff alone marks that both events already exist, since they are always added
            // together.
            if (!needsSwitch || owner.Events.ContainsKey(evOff)) return;

            if (owner.Events.ContainsKey(evOff)) return;

            owner.Events[evOff] = new SOLNOTECEvent(owner, evOff, $"{switchType} Off", true);
            owner.Events[evOn] = new SOLNOTECEvent(owner, evOn, $"{switchType} On", true);
        }

        public void switchEventOn()
        {
            // Tracing on, on, off: the first call triggers evOn and the second is skipped because
            // the flag is already 1. The off call triggers evOff and sets the flag to 2. Both
            // events must already have been added by establishSwitchEvents.
            if (switchEventSent != 1)
            {
                owner.Events[evOn].Trigger();
            }
            switchEventSent = 1;
        }

        public void switchEventOff()
        {
            if (switchEventSent != 2)
            {
                owner.Events[evOff].Trigger();
            }
            switchEventSent = 2;
        }

        public void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKExtensionSwitch :: initializeUI() | switchType = " + switchType);
            // The casts below rely on establishSwitchProperties having stored these keys with
            // exactly these generic types.
            if (!needsSwitch) return;
            ((SOLNOTECProperty<bool>)owner.Properties[prVisibleToggle]).Value = needsSwitch;
            ((SOLNOTECProperty<string>)owner.Properties[prLabelToggle]).Value = switchType ?? string.Empty;
        }

        public void updateUI()
        {
            onConsole?.Invoke($"CPLLCSDKExtensionSwitch :: updateUI() | currentState = {currentState}");
            // The icon follows the cached currentState. The action handlers do not call this, so
            // the icon changes only when the owner calls updateUI.
            if (!needsSwitch) return;
            ((SOLNOTECProperty<string>)owner.Properties[prIconToggle]).Value = currentState ? "<v2>" : "<v3>";
        }

        private void SwitchOn(string uiId, IDictionary<string, DriverEntityValue> data)
        {
            currentState = func(true);
        }

        private void SwitchOff(string uiId, IDictionary<string, DriverEntityValue> data)
        {
            currentState = func(false);
        }

        private void SwitchToggle(string uiId, IDictionary<string, DriverEntityValue> data)
        {
            // Toggle inverts the cached state rather than reading the device, so it is only as
            // accurate as the last value func returned.
            currentState = func(!currentState);
        }

        private void UiSwitchToggle(string uiId, IDictionary<string, DriverEntityValue> data)
        {
            // Behaves the same as SwitchToggle but is reached through the UI-only action
            // registered under acUiToggle.
            currentState = func(!currentState);
        }
    }
}
