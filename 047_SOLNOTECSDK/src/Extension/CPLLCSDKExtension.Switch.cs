/*
 * Gives an owner entity a named on/off switch. The constructor derives every property, action and
 * event key from the switch type, the establish methods register entries under those keys, and the
 * UI methods write values into the registered properties. Each action passes a requested state to
 * the supplied handler, and the handler's returned bool becomes the stored state that later
 * toggles and updateUI read. The establish and UI methods do nothing when the switch is not
 * needed, and initializeUI and updateUI need establishSwitchProperties to have run first.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionSwitch
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        ICPLLCOwner owner { get; set; }
        string prKey { get; set; }
        /// <summary>
        /// Called with the requested state; whatever it returns is stored as switchState, so the
        /// handler decides the state that is kept.
        /// </summary>
        handleSwitch handleFunc { get; set; }
        bool hasSwitch { get; set; }

        public string prIconToggle { get; set; }
        public string prLabelToggle { get; set; }
        public string prVisibleToggle { get; set; }

        public string acOn { get; set; }
        public string acOff { get; set; }
        public string acToggle { get; set; }
        public string acUiToggle { get; set; }

        public string evOn { get; set; }
        public string evOff { get; set; }

        /// <summary>
        /// Starts from the constructor's currentState, so the first toggle asks for its opposite.
        /// </summary>
        bool switchState { get; set; }

        // Constructor
        public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string switchType, bool needsSwitch, bool currentState, handleSwitch func)
            {
            this.owner = owner;
            this.prKey = switchType;
            this.handleFunc = func;
            this.hasSwitch = needsSwitch;
            this.switchState = currentState;
            //
            this.prIconToggle = $"{this.prKey}IconToggle";
            this.prLabelToggle = $"{this.prKey}LabelToggle";
            this.prVisibleToggle = $"{this.prKey}VisibleToggle";
            //
            this.acOn = $"{this.prKey}On";
            this.acOff = $"{this.prKey}Off";
            this.acToggle = $"{this.prKey}Toggle";
            // The ui action and event keys lowercase the switch type, so switchType must not be
            // null. For example, "Power" gives "uipowerToggle", "powerOnEvent" and
            // "powerOffEvent", while the other keys keep the case, as in "PowerIconToggle".
            this.acUiToggle = $"ui{this.prKey.ToLower()}Toggle";
            //
            this.evOn = $"{this.prKey.ToLower()}OnEvent";
            this.evOff = $"{this.prKey.ToLower()}OffEvent";
            }

        // Toggle Properties
        public void establishSwitchProperties()
            {
            onConsole?.Invoke("[SOLNOTECExtensionSwitch: establishSwitchProperties]");
            if (!this.hasSwitch) { return; }
            this.owner.Properties[this.prIconToggle] = new SOLNOTECProperty<string>(this.owner.Entity, this.prIconToggle);
            this.owner.Properties[this.prLabelToggle] = new SOLNOTECProperty<string>(this.owner.Entity, this.prLabelToggle);
            this.owner.Properties[this.prVisibleToggle] = new SOLNOTECProperty<bool>(this.owner.Entity, this.prVisibleToggle);
            }

        // Toggle Actions
        public void establishSwitchActions()
            {
            onConsole?.Invoke("[SOLNOTECExtensionSwitch: establishSwitchActions]");
            if (!this.hasSwitch) { return; }
            // Only acOn is checked, so if it already exists, none of the three actions are added.
            // A second call therefore attaches no duplicate handlers.
            if (!this.owner.Actions.ContainsKey(this.acOn))
                {
                SOLNOTECAction.SQ(this.owner.Entity, this.owner.Actions, this.acOn, "" + this.prKey + "")
                    .onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((b, e)
                        => { this.switchState = handleFunc(true); });
                SOLNOTECAction.SQ(this.owner.Entity, this.owner.Actions, this.acOff, "" + this.prKey + "")
                    .onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((b, e)
                        => { this.switchState = handleFunc(false); });
                // Toggling sends the opposite of the last stored state, not a value read back from
                // the device.
                SOLNOTECAction.SQ(this.owner.Entity, this.owner.Actions, this.acToggle, "" + this.prKey + "")
                    .onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((b, e)
                        => { this.switchState = handleFunc(!this.switchState); });
                }
            // Checked apart from the three actions above, so the ui toggle can be added even when
            // acOn already exists.
            if (!this.owner.Actions.ContainsKey(this.acUiToggle))
                {
                SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, this.acUiToggle)
                    .onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((b, e)
                        => { this.switchState = handleFunc(!this.switchState); });
                }
            }

        // Toggle Events
        public void establishSwitchEvents()
            {
            onConsole?.Invoke($"[SOLNOTECExtensionSwitch: establishSwitchEvents hasSwitch: {this.hasSwitch} Is Event?: {this.owner.Events.ContainsKey(this.evOff)}]");
            // evOff alone stands for both events. If it is already registered, evOn is not
            // re-created either.
            if (!this.hasSwitch || this.owner.Events.ContainsKey(this.evOff)) { return; }
            this.owner.Events[this.evOff] = new SOLNOTECEvent(this.owner.Entity, this.evOff, $"{this.prKey} is set to off;", true);
            this.owner.Events[this.evOn] = new SOLNOTECEvent(this.owner.Entity, this.evOn, $"{this.prKey} is set to on;", true);
            }
        /// <summary>
        /// Holds 0 before any event, 1 after on and 2 after off. Repeated calls in the same
        /// direction fire once: on, on, off fires evOn once, then evOff once.
        /// </summary>
        int lastEvent { get; set; }
        public void switchEventOn()
            {
            // Needs establishSwitchEvents to have registered evOn, because the entry is looked up
            // by key.
            if (this.lastEvent != 1) { this.owner.Events[this.evOn].Trigger(); }
            this.lastEvent = 1;
            }
        public void switchEventOff()
            {
            if (this.lastEvent != 2) { this.owner.Events[this.evOff].Trigger(); }
            this.lastEvent = 2;
            }

        // UI: Initialize
        public void initializeUI()
            {
            // Casts assume establishSwitchProperties already ran; without a switch no toggle
            // properties exist, so there is nothing to initialize.
            onConsole?.Invoke($"[SOLNOTECExtensionSwitch: initializeUI toggles:{this.prKey}");
            if (!this.hasSwitch) { return; }
            ((SOLNOTECProperty<bool>)this.owner.Properties[this.prVisibleToggle]).Value = this.hasSwitch;
            ((SOLNOTECProperty<string>)this.owner.Properties[this.prLabelToggle]).Value = this.prKey != null ? this.prKey : string.Empty;
            }

        // UI: Update
        public void updateUI()
            {
            onConsole?.Invoke($"[SOLNOTECExtensionSwitch: updateUI {this.switchState}]");
            if (!this.hasSwitch) { return; }
            ((SOLNOTECProperty<string>)this.owner.Properties[this.prIconToggle]).Value = this.switchState ? "Lightbulb_On" : "Lightbulb_Off";
            }
        }
}
