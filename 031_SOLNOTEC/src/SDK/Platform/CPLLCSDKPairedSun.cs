/*
 * Turns a sun-position device into a sensor entity that publishes day or night and the current
 * azimuth and elevation. It also fires up to twenty named events when the sun passes configured
 * positions. The constructor sets the device's prompt flags, builds twenty text prompts (e1 to
 * e20) and creates three string properties. Applying configuration parses each prompt into a
 * SOLNOTECSunTrigger in triggerList and builds a matching event, t1 to t20, for each trigger that
 * parsed. onUpdate compares the device's azimuth and elevation with every trigger and fires each
 * one once, then marks it until the device reports a new cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Definitions.Utility;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Definitions.UI;
using SOLNOTEC.SDK.Definitions.UI.Action;
using SOLNOTEC.SDK.Definitions.UI.Property;
namespace SOLNOTEC.SDK.Platform {
    public class CPLLCSDKPairedSun : CPLLCSDKPlatformExtension {


        #region Local Variables
        private SOLNOTECSunDevice _device;
        /// <summary>
        /// Stays null until configuration is applied, and onUpdate returns early while it is null;
        /// each entry's index ties prompt e{index} to event t{index}.
        /// </summary>
        private List<SOLNOTECSunTrigger> triggerList;
        #endregion


        #region Constructor

        public CPLLCSDKPairedSun(CPLLCSDKPlatform owner, SOLNOTECSunDevice device, bool testing = false) : base(owner, device.ID) {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = DeviceUxCategory.Sensor;

            _device.debugPrefix = "Sun";
            _device.ui = DeviceUI.mouse;
            _device.hasAuto = false;

            _device.promptScreen = true;
            _device.promptClick = false;
            _device.promptFields = false;
            _device.promptPin = false;
            _device.promptAuto = false;
            _device.promptFeedback = false;
            _device.promptTileOnly = false;
            _device.promptPolling = false;
            _device.promptIcons = false;
            _device.defClick = false;
            _device.defFeedback = false;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly = true;
            _device.defAuto = DeviceShowUi.showTrue;
            _device.hasEvents = true;
            _device.hasActions = false;
            _device.isExtension = false;
            _device.isSerial = false;

            // Initial Setup
            establishAttributes();
            establishPropertiesMain();
            establishProperties();
            establishActionsNone();
            establishEventsEnableDisable(SOLNOTECLanguage.ofEvent);

        }


        public override string ToString() {
            return "🌅 Paired Sun: " + _device.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device) {
            _device = (SOLNOTECSunDevice)device;
            return;
        }

        /// <summary>
        /// No helper or events are wired here; Link only logs and, in testing mode, copies the
        /// device name.
        /// </summary>
        public override void Link() {
            onConsole(string.Format("╠⇾ SDK {0} Link ({1})", "Sun", isTesting));
            if (isTesting) {
                _name = _device.Name;
            }
            return;
        }
        #endregion


        #region Handlers

        /// <summary>
        /// Builds the "SOLNOTEC" step, the standard extension prompts and twenty optional string
        /// prompts, e1 to e20.
        /// </summary>
        private void establishAttributes() {
            beginExtension();
            nd.addStep("SOLNOTEC");
            standardPromptsExtension();

            // Indices run from 1 to 20, the same range used when parsing triggers and building
            // events, so prompt e{i} always pairs with event t{i}.
            for (int i = 1; i < 21; i++) {
                nd.addString(
                    string.Format("e{0}", i),
                    string.Format("Trigger {0}", i),
                    "name|azimuth|elevation, e.g. dusk|200|-6 (setting below -6°) or morning|90|10 (rising above 10°)",
                    string.Empty,
                    false,
                    false
                );
            }

            endExtension(ApplyConfigurationItems);
        }

        /// <summary>
        /// The three properties onUpdate publishes: DAY/NIGHT, DISABLED when disabled, and the azimuth and elevation.
        /// </summary>
        private void establishProperties() {
            // All three hold strings; onUpdate fills codeEnabled with DAY or NIGHT, reasonEnabled
            // with an empty string or DISABLED, and state with the position or DISABLED.
            Properties["codeEnabled"] = new SOLNOTECProperty<string>(this, "codeEnabled", null, null, null, null, false, true, false);
            Properties["reasonEnabled"] = new SOLNOTECProperty<string>(this, "reasonEnabled", null, null, null, null, false, true, false);
            Properties["state"] = new SOLNOTECProperty<string>(this, "state", null, null, null, null, false, true, false);
        }

        /// <summary>
        /// Starts an action set and adds nothing to it, so the entity offers no actions.
        /// </summary>
        private void establishActionsNone() {
            beginActions(string.Empty);
        }

        /// <summary>
        /// Needs triggerList to be set already, because Find is called on it;
        /// ApplyConfigurationItems builds the list just before calling this.
        /// </summary>
        private void establishEvents() {
            beginEvents(string.Empty);

            for (int i = 1; i < 21; i++) {
                string eventName = string.Format("t{0}", i);

                // Any earlier event with this name is removed first, so a trigger cleared from its
                // prompt leaves no event behind.
                SOLNOTECEvent.Remove(Entity, Events, eventName);

                SOLNOTECSunTrigger tr = triggerList.Find(t => t.index == i);
                if (tr != null) {
                    // The event carries the trigger's name part, or an empty string if that part
                    // is null.
                    Events[eventName] = new SOLNOTECEvent(Entity, eventName, tr.data ?? string.Empty, true);
                }
            }
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
            onConsole(string.Format("╠╞ ApplyConfigurationItems({0}) {1} - {2}, {3}", "Sun", _device.Name, action, stepId));
            // A step named dummy returns null at once, so no triggers are parsed and no events are
            // rebuilt.
            if (stepId == "dummy") { return null; }
            base.ApplyConfigurationItems(action, stepId, values);

            // Additional Setup
            if (eDict.Count == 0) {
                // The list is rebuilt on every pass, so every trigger's fired flag starts false
                // again after reconfiguration.
                triggerList = new List<SOLNOTECSunTrigger>();
                for (int i = 1; i < 21; i++) {
                    string[] tString = nd.getString(string.Format("e{0}", i)).Split(new char[] { '|' });
                    // Only entries with exactly three parts are used; "dusk|200" has two parts and
                    // a blank prompt has one, so both are skipped.
                    if (tString.Length == 3) {
                        try {
                            double offset = Convert.ToDouble(tString[1]);
                            double elevation = Convert.ToDouble(tString[2]);
                            // The sign of the elevation gives the direction and the signed value is
                            // stored. For example, "dusk|200|-6" becomes setting, offset 200,
                            // elevation -6.
                            bool rising = elevation >= 0;

                            triggerList.Add(new SOLNOTECSunTrigger {
                                rising = rising,
                                offset = offset,
                                elevation = elevation,
                                state = false,
                                index = i,
                                data = tString[0]
                            });
                        } catch { };
                    }
                }

                // Events are rebuilt from the new list before the definition change is raised, so
                // the published definition includes them.
                establishEvents();
                RaiseDefinitionChangedEvent();
                onEnd();
            }
            return handleApplyConfigurationItemsReturn();
        }


        /// <summary>
        /// Only sets the flag; onUpdate calls this itself the first time it runs after
        /// initialization is clear.
        /// </summary>
        public override void onInitialize() {
            onConsole("╠« ⇾ " + _device.Name + " - Initialize");
            isInitialized = true;
        }

        public override void onUpdate() {
            try {
                onConsole("╠« ⇾ " + _device.Name + " - Update");
                onConsole(string.Format("-║⟞ ⟦ {0} {1} Status ⟧ | {2} | {3} | {4} | {5}", "Sun", _device.Name, _hasError, initializing, isLicensed, isEnabled));
                onConsole(string.Format("-║⟞ ⟦ {0} {1} Status ⟧ | {2}", "Sun", _device.Name, _device.isDaylight));

                // While there is an error, initialization is still running or no licence is held,
                // nothing is published and no trigger is checked.
                if (_hasError || initializing || !isLicensed) { return; }
                if (isInitialized == false) { onInitialize(); }

                // When disabled, reasonEnabled and state both read DISABLED while codeEnabled
                // still shows DAY or NIGHT; the triggers below are checked whether or not the
                // entity is enabled.
                string enableCode = (isEnabled ? string.Empty : "DISABLED");
                string reasonString = (isEnabled ? string.Format("{0}° 🆀•🅴 {1}°", _device.azimuth, _device.elevation) : "DISABLED");

                // All three values are written inside one batched update.
                using (PropertyChangeTracker.StartBatchedUpdate()) {
                    ((SOLNOTECProperty<string>)Properties["codeEnabled"]).Value = (_device.isDaylight ? "DAY" : "NIGHT");
                    ((SOLNOTECProperty<string>)Properties["reasonEnabled"]).Value = enableCode;
                    ((SOLNOTECProperty<string>)Properties["state"]).Value = reasonString;
                }

                // Candidates are triggers that have not fired yet and whose offset the azimuth has
                // reached; at azimuth 250, offsets 90 and 200 qualify but 300 does not.
                List<SOLNOTECSunTrigger> comboList = triggerList?.FindAll(s => s.offset <= _device.azimuth && s.state == false);
                if (comboList == null) { return; }
                onConsole(string.Format("-║⟞ ⟦ RESULTS - {0} ⟧", comboList.Count));

                // A rising trigger fires once the elevation reaches its stored value:
                // "morning|90|10" fires at azimuth 100 and elevation 12, because 90 <= 100 and 10
                // <= 12.
                List<SOLNOTECSunTrigger> upList = comboList.FindAll(s => (s.rising == true && s.elevation <= _device.elevation));
                foreach (SOLNOTECSunTrigger t in upList) {
                    onConsole("-║⟞ RISING: " + t.data);
                    // The event exists because establishEvents created t{index} for every trigger
                    // in this same list.
                    Events[string.Format("t{0}", t.index)].Trigger();
                    t.state = true;
                }

                // A setting trigger fires once the elevation is at or below its stored value.
                List<SOLNOTECSunTrigger> downList = comboList.FindAll(s => (s.rising == false && _device.elevation <= s.elevation));
                // For example, "dusk|200|-6" at azimuth 250 and elevation -7 fires, since 200 <=
                // 250 and -7 <= -6.
                foreach (SOLNOTECSunTrigger t in downList) {
                    onConsole("-║⟞ SETTING: " + t.data);
                    Events[string.Format("t{0}", t.index)].Trigger();
                    t.state = true;
                }
                // The reset runs after firing in the same call, so on a new-cycle update a trigger
                // fired just now is cleared and can fire again on a later update.
                if (_device.newCycle) {
                    triggerList.ForEach(x => x.state = false);
                }
            } catch (Exception ex) {
                // Any exception raised during the update is passed to onException rather than
                // leaving this method.
                onException("╠« ⇾ " + _device.Name + " - Update", ex);
            }
        }

        #endregion


        /// <summary>
        /// Holds one parsed prompt: index is its prompt and event number, data is its name, offset
        /// is the azimuth threshold, elevation is the signed threshold, rising is the direction
        /// taken from that sign, and state records whether it has fired in the current cycle.
        /// </summary>
        private sealed class SOLNOTECSunTrigger {
            public int index { get; set; }
            public string data { get; set; }
            public double offset { get; set; }
            public double elevation { get; set; }
            public bool rising { get; set; }
            public bool state { get; set; }
        }

    }
}
