/*
 * Builds the relay controls of an owner entity for one relay device: its UI properties, the two
 * action sets and the opened/closed events, under names taken from the device's cover type unless
 * isDefault is set. Actions feed a boolean relay state into the injected handleRelay delegate, and
 * events fire on state changes with a guard that drops repeats. initializeUI and updateUI cast
 * entries that establishRelayProperties created, and toggleEvent needs establishRelayEvents to
 * have run, so the establish calls must come first.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Holds one device's generated key names and wires them into the owner's Properties, Actions
    /// and Events dictionaries.
    /// </summary>
    public class CPLLCSDKExtensionRelay
    {
        #region Values: Delegates: Relay

        /// <summary>
        /// Optional trace sink; most methods log through it with a null-conditional call, so
        /// leaving it null is allowed.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        #endregion

        #region Values: Entity: Relay

        /// <summary>
        /// Supplies the Properties, Actions and Events dictionaries this class fills, plus Entity
        /// and Base.showControls.
        /// </summary>
        private ICPLLCOwner owner;
        private SOLNOTECRelayDevice device;
        private handleRelay handler;
        /// <summary>
        /// When false, only the two Enable properties are created, and establishRelayActions,
        /// initializeUI and updateUI return early.
        /// </summary>
        private bool needsRelay;

        #endregion

        #region Values: UI: Relay

        /// <summary>
        /// Key names for the owner dictionaries, filled once by the constructor.
        /// </summary>
        public string prIconOpen { get; set; }
        public string prIconClose { get; set; }
        public string prLabelOpen { get; set; }
        public string prLabelClose { get; set; }
        public string prVisibleOpen { get; set; }
        public string prVisibleClose { get; set; }
        public string prEnableOpen { get; set; }
        public string prEnableClose { get; set; }

        #endregion

        #region Values: Action: Relay

        public string acOpen { get; set; }
        public string acClose { get; set; }
        public string acToggle { get; set; }
        public string acuiOpen { get; set; }
        public string acuiClose { get; set; }
        public string acuiToggle { get; set; }

        #endregion

        #region Values: Events: Relay

        public string evOpened { get; set; }
        public string evClosed { get; set; }

        #endregion

        #region Method: Constructor: Relay

        /// <summary>
        /// Example: coverType "Roller_Blind" gives propertyString "rollerblind", so prIconOpen
        /// becomes "pr_rollerblind_IconOpen" and acToggle becomes "ac_rollerblind_Toggle"; with
        /// isDefault every key has a fixed name, so two default instances on one owner would write
        /// the same keys.
        /// </summary>
        public CPLLCSDKExtensionRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device, bool needsRelay, bool isDefault, handleRelay func)
        {
            this.owner = owner;
            this.device = device;
            this.handler = func;
            this.needsRelay = needsRelay;

            //prepare uiString
            string propertyString = device.coverType.Replace("_", string.Empty).ToLower();

            //prepare Names
            prIconOpen = isDefault ? "prIconOpen" : "pr_" + propertyString + "_IconOpen";
            prIconClose = isDefault ? "prIconClose" : "pr_" + propertyString + "_IconClose";
            prLabelOpen = isDefault ? "prLabelOpen" : "pr_" + propertyString + "_LabelOpen";
            prLabelClose = isDefault ? "prLabelClose" : "pr_" + propertyString + "_LabelClose";
            prVisibleOpen = isDefault ? "prVisibleOpen" : "pr_" + propertyString + "_VisibleOpen";
            prVisibleClose = isDefault ? "prVisibleClose" : "pr_" + propertyString + "_VisibleClose";
            prEnableOpen = isDefault ? "prEnableOpen" : "pr_" + propertyString + "_EnableOpen";
            prEnableClose = isDefault ? "prEnableClose" : "pr_" + propertyString + "_EnableClose";
            // Scene actions (ac) and UI actions (acui) get separate names because they send
            // different relay values.
            acOpen = isDefault ? "acOpen" : "ac_" + propertyString + "_Open";
            acClose = isDefault ? "acClose" : "ac_" + propertyString + "_Close";
            acToggle = isDefault ? "acToggle" : "ac_" + propertyString + "_Toggle";
            acuiOpen = isDefault ? "acuiOpen" : "acui_" + propertyString + "_Open";
            acuiClose = isDefault ? "acuiClose" : "acui_" + propertyString + "_Close";
            acuiToggle = isDefault ? "acuiToggle" : "acui_" + propertyString + "_Toggle";
            // Event names share the cover-type prefix, so each device on an owner keeps its own
            // opened/closed pair.
            evOpened = isDefault ? "evOpened" : "ev_" + propertyString + "_Opened";
            evClosed = isDefault ? "evClosed" : "ev_" + propertyString + "_Closed";
        }

        #endregion

        #region Method: Core: Relay

        public void establishRelayProperties()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Create Relay Properties");

            // Icon, label and visibility properties exist only for relays that need them.
            if (needsRelay)
            {
                //create ui device properties
                owner.Properties[prIconOpen] = new SOLNOTECProperty<string>(owner.Entity, prIconOpen, null, null, null, null, false, true);
                owner.Properties[prIconClose] = new SOLNOTECProperty<string>(owner.Entity, prIconClose, null, null, null, null, false, true);
                owner.Properties[prLabelOpen] = new SOLNOTECProperty<string>(owner.Entity, prLabelOpen, null, null, null, null, false, true);
                owner.Properties[prLabelClose] = new SOLNOTECProperty<string>(owner.Entity, prLabelClose, null, null, null, null, false, true);
                owner.Properties[prVisibleOpen] = new SOLNOTECProperty<bool>(owner.Entity, prVisibleOpen, null, null, null, null, false, true);
                owner.Properties[prVisibleClose] = new SOLNOTECProperty<bool>(owner.Entity, prVisibleClose, null, null, null, null, false, true);
            }

            // Both Enable properties are created whatever needsRelay is, but updateUI writes them
            // only when needsRelay is true.
            owner.Properties[prEnableOpen] = new SOLNOTECProperty<bool>(owner.Entity, prEnableOpen, null, null, null, null, false, true);
            owner.Properties[prEnableClose] = new SOLNOTECProperty<bool>(owner.Entity, prEnableClose, null, null, null, null, false, true);
        }

        /// <summary>
        /// Remains false until establishRelayActions runs with needsRelay true; Do_acOpen and
        /// Do_acClose read it to choose their relay value.
        /// </summary>
        private bool toggleIsRelay { get; set; }

        /// <summary>
        /// With the default true, acOpen sends false and acClose sends true, which matches acuiOpen
        /// and acuiClose; passing false swaps them.
        /// </summary>
        public void establishRelayActions(bool toggleIsRelay = true)
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Create Relay Actions -> hasActions {device.hasActions} -> toggleIsRelay {toggleIsRelay}");

            //assure func is assigned
            if(!needsRelay)
                return;

            //assign
            this.toggleIsRelay = toggleIsRelay;

            //create actionbank space if needed
            if (!owner.Actions.ContainsKey(acOpen) && device.hasActions)
            {
                // Only acOpen's key is checked, so the three scene actions are created together or
                // not at all; each is labelled coverType + "_" + device text.
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, acOpen, device.coverType + "_" + device.textOpen).onExecuted += Do_acOpen;
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, acClose, device.coverType + "_" + device.textClose).onExecuted += Do_acClose;
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, acToggle, device.coverType + "_" + device.textToggle).onExecuted += Do_acToggle;
            }

            //create actionbank space if needed
            if (!owner.Actions.ContainsKey(acuiOpen) && device.hasActions)
            {
                // The UI actions are created without a label and are checked as a group by
                // acuiOpen alone.
                SOLNOTECAction.UI(owner.Entity, owner.Actions, acuiOpen).onExecuted += Do_acuiOpen;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, acuiClose).onExecuted += Do_acuiClose;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, acuiToggle).onExecuted += Do_acuiToggle;
            }
        }

        /// <summary>
        /// The check on evOpened guards both events, so a second call creates nothing.
        /// </summary>
        public void establishRelayEvents()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Create Relay Events -> hasEvents {device.hasEvents}");

            //create eventbank space if exist
            if (owner.Events.ContainsKey(evOpened) || !device.hasEvents)
                return;

            //open
            owner.Events[evOpened] = new SOLNOTECEvent(owner.Entity, evOpened, device.coverType + "_" + device.textOpen, true);

            //closed
            owner.Events[evClosed] = new SOLNOTECEvent(owner.Entity, evClosed, device.coverType + "_" + device.textClose, true);
        }

        /// <summary>
        /// Maps device state to events: isOn true fires Closed, false fires Opened.
        /// </summary>
        public void toggleEvent()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Toggle Event -> isClosedEvent {owner.Events.ContainsKey(evClosed)} -> hasEvents {device.hasEvents} -> isOn {device.isOn}");

            //assure excited
            if (!owner.Events.ContainsKey(evClosed) || !device.hasEvents)
                return;

            //open or close
            if (device.isOn) toggleEventClosed();
            else toggleEventOpened();
        }

        /// <summary>
        /// Records the last event fired: 0 for none yet, 1 for Closed, 2 for Opened. Example:
        /// Closed, Closed, Opened fires Closed, skips the second Closed, then fires Opened.
        /// </summary>
        private int triggerPreventionEventCount { get; set; }

        /// <summary>
        /// Public and unchecked, so evClosed must already be in owner.Events before this is called
        /// directly.
        /// </summary>
        public void toggleEventClosed()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Event Closed");

            //prevent tap loop spam
            if (triggerPreventionEventCount != 1)
                owner.Events[evClosed].Trigger();

            //assign
            triggerPreventionEventCount = 1;
        }

        public void toggleEventOpened()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Event Opened");

            //prevent tap loop spam
            if (triggerPreventionEventCount != 2)
                owner.Events[evOpened].Trigger();

            //assign
            triggerPreventionEventCount = 2;
        }

        /// <summary>
        /// Copies the device's icon and label texts into the properties created by
        /// establishRelayProperties.
        /// </summary>
        public void initializeUI()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Initialize UI");

            //assure func is assigned
            if (!needsRelay)
                return;

            ((SOLNOTECProperty<string>)owner.Properties[prIconClose]).Value = device.iconClose;
            ((SOLNOTECProperty<string>)owner.Properties[prIconOpen]).Value = device.iconOpen;
            ((SOLNOTECProperty<string>)owner.Properties[prLabelClose]).Value = device.uiClose;
            ((SOLNOTECProperty<string>)owner.Properties[prLabelOpen]).Value = device.uiOpen;
        }

        /// <summary>
        /// Example: isOn true sets EnableOpen true and EnableClose false; each Visible is true only
        /// when both the device flag and owner.Base.showControls are set.
        /// </summary>
        public void updateUI()
        {
            //log
            onConsole?.Invoke($"SOLNOTECExtensionRelay -> Device Name -> {device.Name} -> Update UI");

            //assure func is assigned
            if (!needsRelay)
                return;
         
            ((SOLNOTECProperty<bool>)owner.Properties[prEnableOpen]).Value = device.isOn;
            ((SOLNOTECProperty<bool>)owner.Properties[prEnableClose]).Value = !device.isOn;
            ((SOLNOTECProperty<bool>)owner.Properties[prVisibleClose]).Value = device.hasClose && owner.Base.showControls;
            ((SOLNOTECProperty<bool>)owner.Properties[prVisibleOpen]).Value = device.hasOpen && owner.Base.showControls;
        }

        #endregion

        #region Core: Behavior: Relay

        /// <summary>
        /// Every handler call passes 0 and false as its last two arguments; only the boolean relay
        /// state varies.
        /// </summary>
        private void Do_acOpen(string a, IDictionary<string, DriverEntityValue> e)
        {
            handler.Invoke(!toggleIsRelay, 0, false);
        }

        private void Do_acClose(string a, IDictionary<string, DriverEntityValue> e)
        {
            handler.Invoke(toggleIsRelay, 0, false);
        }

        /// <summary>
        /// Inverts the current device state, whatever toggleIsRelay is.
        /// </summary>
        private void Do_acToggle(string a, IDictionary<string, DriverEntityValue> e)
        {
            handler.Invoke(!device.isOn, 0, false);
        }

        /// <summary>
        /// UI open always sends false and UI close always sends true, independent of toggleIsRelay.
        /// </summary>
        private void Do_acuiOpen(string a, IDictionary<string, DriverEntityValue> e)
        {
            handler.Invoke(false, 0, false);
        }

        private void Do_acuiClose(string a, IDictionary<string, DriverEntityValue> e)
        {
            handler.Invoke(true, 0, false);
        }

        /// <summary>
        /// Unlike acToggle, the UI toggle does nothing when the device has no click support.
        /// </summary>
        private void Do_acuiToggle(string a, IDictionary<string, DriverEntityValue> e)
        {
            //assure ui needed

            if (!device.hasClick)
                return;

            //move relay
            handler.Invoke(!device.isOn, 0, false);
        }

        #endregion
    }
}
