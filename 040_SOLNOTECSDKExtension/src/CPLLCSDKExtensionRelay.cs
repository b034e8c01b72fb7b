/*
 * Exposes one relay-style cover (open, close, toggle) on an owning entity under names derived from
 * the device's cover type, or under fixed default names. The establish methods add properties,
 * actions and events to the owner's dictionaries. Action handlers send a requested on/off state to
 * the handleRelay callback passed to the constructor. initializeUI and updateUI copy device state
 * into the properties. establishRelayProperties must run before initializeUI or updateUI, because
 * those cast entries it creates; establishRelayEvents must run before toggleEvent can fire
 * anything.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Toolbox.Core.SDK;
using Toolbox.Core.UI;
using Toolbox.SDK.Common;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionRelay
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// Owner whose Properties, Actions and Events dictionaries receive every name built in the
        /// constructor.
        /// </summary>
        private ICPLLCOwner owner;
        private SOLNOTECRelayDevice device;
        /// <summary>
        /// Receives the requested state from all six action handlers; the second and third
        /// arguments are always 0 and false here.
        /// </summary>
        private handleRelay onStateChanged;
        /// <summary>
        /// When false, only the two enable properties are created, and the actions, initializeUI
        /// and updateUI do nothing.
        /// </summary>
        private bool hasRelay;

        public string prIconOpen { get; set; }
        public string prIconClose { get; set; }
        public string prLabelOpen { get; set; }
        public string prLabelClose { get; set; }
        public string prVisibleOpen { get; set; }
        public string prVisibleClose { get; set; }
        public string prEnableOpen { get; set; }
        public string prEnableClose { get; set; }

        public string acOpen { get; set; }
        public string acClose { get; set; }
        public string acToggle { get; set; }
        public string acuiOpen { get; set; }
        public string acuiClose { get; set; }
        public string acuiToggle { get; set; }

        public string evOpened { get; set; }
        public string evClosed { get; set; }

        public CPLLCSDKExtensionRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device, bool needsRelay, bool isDefault, handleRelay func)
        {
            this.owner = owner;
            this.device = device;
            onStateChanged = func;
            hasRelay = needsRelay;
            // Cover type with EXSTR.PROP_ removed and lowercased. For example, a coverType of
            // "Blind" without that text gives "blind", so a non-default prIconOpen is PR.icons +
            // "blind" + PR.OPEN. Two relays on one owner need different cover types, or at most
            // one default, or their names collide.
            var text = this.device.coverType.Replace(EXSTR.PROP_, string.Empty).ToLower();

            prIconOpen = isDefault ? PR.iconOpen : $"{PR.icons}{text}{PR.OPEN}";
            prIconClose = isDefault ? PR.iconClose : $"{PR.icons}{text}{PR.CLOSE}";
            prLabelOpen = isDefault ? PR.labelOpen : $"{PR.labels}{text}{PR.OPEN}";
            prLabelClose = isDefault ? PR.labelClose : $"{PR.labels}{text}{PR.CLOSE}";
            prVisibleOpen = isDefault ? PR.visibleOpen : $"{PR.visible}{text}{PR.OPEN}";
            prVisibleClose = isDefault ? PR.visibleClose : $"{PR.visible}{text}{PR.CLOSE}";
            prEnableOpen = isDefault ? PR.enableOpen : $"{PR.enable}{text}{PR.OPEN}";
            prEnableClose = isDefault ? PR.enableClose : $"{PR.enable}{text}{PR.CLOSE}";

            acOpen = isDefault ? AC.open : $"{AC.ac}{text}{AC.OPEN}";
            acClose = isDefault ? AC.close : $"{AC.ac}{text}{AC.CLOSE}";
            acToggle = isDefault ? AC.toggle : $"{AC.ac}{text}{AC.TOGGLE}";
            acuiOpen = isDefault ? AC.uiOpen : $"{AC.aui}{text}{AC.OPEN}";
            acuiClose = isDefault ? AC.uiClose : $"{AC.aui}{text}{AC.CLOSE}";
            acuiToggle = isDefault ? AC.uiToggle : $"{AC.aui}{text}{AC.TOGGLE}";

            // The event names reuse AC.OPEN and AC.CLOSE as suffixes, not EV constants.
            evOpened = isDefault ? EV.opened : $"{EV.sys}{text}{AC.OPEN}";
            evClosed = isDefault ? EV.closed : $"{EV.sys}{text}{AC.CLOSE}";
        }

        /// <summary>
        /// Each call replaces any existing entries under these names with new, empty properties.
        /// </summary>
        public void establishRelayProperties()
        {
            onConsole?.Invoke("{\"kind\":\"message\",\"name\":\"" + device.Name + "\",\"func\":\"establishRelayProperties\"}");
            if (hasRelay)
            {
                owner.Properties[prIconOpen] = new SOLNOTECProperty<string>(owner.Entity, prIconOpen, null, null, null, null, false, true, false);
                owner.Properties[prIconClose] = new SOLNOTECProperty<string>(owner.Entity, prIconClose, null, null, null, null, false, true, false);
                owner.Properties[prLabelOpen] = new SOLNOTECProperty<string>(owner.Entity, prLabelOpen, null, null, null, null, false, true, false);
                owner.Properties[prLabelClose] = new SOLNOTECProperty<string>(owner.Entity, prLabelClose, null, null, null, null, false, true, false);
                owner.Properties[prVisibleOpen] = new SOLNOTECProperty<bool>(owner.Entity, prVisibleOpen, null, null, null, null, false, true, false);
                owner.Properties[prVisibleClose] = new SOLNOTECProperty<bool>(owner.Entity, prVisibleClose, null, null, null, null, false, true, false);
            }
            // The enable pair is created even without a relay, although only updateUI with
            // hasRelay set writes it.
            owner.Properties[prEnableOpen] = new SOLNOTECProperty<bool>(owner.Entity, prEnableOpen, null, null, null, null, false, true, false);
            owner.Properties[prEnableClose] = new SOLNOTECProperty<bool>(owner.Entity, prEnableClose, null, null, null, null, false, true, false);
        }

        /// <summary>
        /// Stays false until establishRelayActions runs with hasRelay set; the relay open and close
        /// handlers read it.
        /// </summary>
        bool toggleIsRelay;
        /// <summary>
        /// With the default true, the open action requests false and the close action requests
        /// true; passing false swaps them.
        /// </summary>
        public void establishRelayActions(bool toggleIsRelay = true)
        {
            onConsole?.Invoke(string.Format("{{\"func\":\"establishRelayActions\",\"kind\":\"message\",\"name\":\"{0}\",\"relay\":{1},\"toggleIsRelay\":{2}}}",
                device.Name, device.hasActions, toggleIsRelay));
            if (!hasRelay)
                return;
            this.toggleIsRelay = toggleIsRelay;
            // Only acOpen is checked, because the three actions are always added together. The
            // check keeps a repeat call from attaching the handlers a second time.
            if (!owner.Actions.ContainsKey(acOpen) && device.hasActions)
            {
                // Each action is labelled with the cover type, EXSTR.PROP_ and the device's open,
                // close or toggle text.
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, acOpen, device.coverType + EXSTR.PROP_ + device.textOpen).onExecuted += relayOpenEventExecuted;
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, acClose, device.coverType + EXSTR.PROP_ + device.textClose).onExecuted += relayCloseEventExecuted;
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, acToggle, device.coverType + EXSTR.PROP_ + device.textToggle).onExecuted += relayToggleEventExecuted;
            }
            if (!owner.Actions.ContainsKey(acuiOpen) && device.hasActions)
            {
                SOLNOTECAction.UI(owner.Entity, owner.Actions, acuiOpen).onExecuted += uiOpenEventExecuted;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, acuiClose).onExecuted += uiCloseEventExecuted;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, acuiToggle).onExecuted += uiToggleEventExecuted;
            }
        }

        public void establishRelayEvents()
        {
            onConsole?.Invoke(string.Format("{{\"func\":\"establishRelayEvents\",\"kind\":\"message\",\"name\":\"{0}\",\"events\":{1}}}",
                device.Name, device.hasEvents));
            // Events are created only once per owner; the presence of evOpened stands for both.
            if (owner.Events.ContainsKey(evOpened) || !device.hasEvents)
                return;
            owner.Events[evOpened] = new SOLNOTECEvent(owner.Entity, evOpened, $"{device.coverType}{EXSTR.level}{device.textOpen}", true);
            owner.Events[evClosed] = new SOLNOTECEvent(owner.Entity, evClosed, $"{device.coverType}{EXSTR.level}{device.textClose}", true);
        }

        /// <summary>
        /// Records which event fired last: 0 for none yet, 1 for closed, 2 for opened.
        /// </summary>
        int toggleEventType = 0;
        /// <summary>
        /// Maps device.isOn to an event: true fires evClosed and false fires evOpened. Only
        /// evClosed is checked, since establishRelayEvents adds both together.
        /// </summary>
        public void toggleEvent()
        {
            onConsole?.Invoke(string.Format("{{\"func\":\"toggleEvent\",\"kind\":\"message\",\"name\":\"{0}\",\"closedExisted\":{1},\"events\":{2},\"isOn\":{3}}}",
                device.Name, owner.Events.ContainsKey(evClosed), device.hasEvents, device.isOn));

            if (!owner.Events.ContainsKey(evClosed) || !device.hasEvents)
                return;
            if (device.isOn)
                toggleEventClosed();
            else
                toggleEventOpened();
        }

        public void toggleEventClosed()
        {
            onConsole?.Invoke("{\"kind\":\"message\",\"name\":\"" + device.Name + "\",\"func\":\"toggleEventClosed\",\"message\":\"Triggering event because toggling is happening multiple times\"}");

            // Triggers the evClosed entry, so the name that is looked up is the one that was
            // registered.
            if (toggleEventType != 1)
                owner.Events[evClosed].Trigger();
            // Set even when nothing was triggered, so repeated calls in the same state fire only
            // once. After closed, the next trigger can come only from toggleEventOpened.
            toggleEventType = 1;
        }

        public void toggleEventOpened()
        {
            onConsole?.Invoke("{\"kind\":\"message\",\"name\":\"" + device.Name + "\",\"func\":\"toggleEventOpened\",\"message\":\"Triggering event because toggling is happening multiple times\"}");

            // Fires only when the last triggered event was not opened, so three calls with isOn
            // false fire evOpened once.
            if (toggleEventType != 2)
                owner.Events[evOpened].Trigger();
            toggleEventType = 2;
        }

        public void initializeUI()
        {
            onConsole?.Invoke("{\"kind\":\"message\",\"name\":\"" + device.Name + "\",\"func\":\"initializeUI\"}");
            // Without a relay these string properties were never created, so the casts below would
            // fail.
            if (!hasRelay)
                return;
            ((SOLNOTECProperty<string>)owner.Properties[prIconClose]).Value = device.iconClose;
            ((SOLNOTECProperty<string>)owner.Properties[prIconOpen]).Value = device.iconOpen;
            ((SOLNOTECProperty<string>)owner.Properties[prLabelClose]).Value = device.uiClose;
            ((SOLNOTECProperty<string>)owner.Properties[prLabelOpen]).Value = device.uiOpen;
        }

        /// <summary>
        /// Sets enable open to isOn and enable close to its opposite. Each visible flag also
        /// requires owner.Base.showControls, so hasOpen true with showControls false hides the open
        /// control.
        /// </summary>
        public void updateUI()
        {
            onConsole?.Invoke("{\"kind\":\"message\",\"name\":\"" + device.Name + "\",\"func\":\"updateUI\"}");
            if (!hasRelay)
                return;
            ((SOLNOTECProperty<bool>)owner.Properties[prEnableOpen]).Value = device.isOn;
            ((SOLNOTECProperty<bool>)owner.Properties[prEnableClose]).Value = !device.isOn;
            ((SOLNOTECProperty<bool>)owner.Properties[prVisibleClose]).Value = device.hasClose && owner.Base.showControls;
            ((SOLNOTECProperty<bool>)owner.Properties[prVisibleOpen]).Value = device.hasOpen && owner.Base.showControls;
        }

        #region General internal event methods
        void relayOpenEventExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            // Ignores the action's name and data. With toggleIsRelay true this requests false.
            onStateChanged(!toggleIsRelay, 0, false);
        }

        void relayCloseEventExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            onStateChanged(toggleIsRelay, 0, false);
        }

        void relayToggleEventExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            // Asks for the opposite of the device's current state, read when the action fires.
            onStateChanged(!device.isOn, 0, false);
        }

        void uiOpenEventExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            onStateChanged(false, 0, false);
        }

        void uiCloseEventExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            onStateChanged(true, 0, false);
        }

        void uiToggleEventExecuted(string name, IDictionary<string, DriverEntityValue> data)
        {
            // A UI toggle is ignored unless the device accepts clicks; the UI open and close
            // actions have no such check.
            if (!device.hasClick)
                return;
            onStateChanged(!device.isOn, 0, false);
        }
        #endregion
    }
}
