/*
 * Manages up to 20 configurable relay slots for a driver extension. The constructor builds
 * configuration, properties, actions and events in that order. The configuration defines a name
 * and a hidden saved boolean for each slot. Each time the configuration is applied,
 * ApplyConfigurationItems rebuilds ralleRexRelays from the slots that have a name, publishes those
 * names as available values, and then runs onInitialize. Actions reach sendRALLEREXRelayOn either
 * by relay name (on/off) or by slot number (set). That method changes the in-memory state, saves
 * it back to configuration, and calls onUpdate. onUpdate pushes the properties and raises one of
 * two events whenever the any-relay-on state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    public class Extension : CPLLCSDKExtension
    {
        /// <summary>
        /// A single static descriptor is shared by every instance of this class. It is passed to
        /// the base constructor and to each begin/end helper, so changes to it affect every
        /// Extension.
        /// </summary>
        private static readonly SOLNOTECBaseDevice baseDevice = new SOLNOTECBaseDevice
        {

            debugPrefix = Strings.driverCode1,
            licenseKey = Strings.driverCode3 + Strings.driverCode2.ToLower(),
            Name = Strings.driverCode0,
            requiredConfigurationVersion = CPLLCSDK.Strings.version2,

            URL = Strings.driverCode4, isExtension = true, 
            isSerial = false,  
            promptScreen = true, promptPin = true, promptClick = false,
            promptTileOnly = false, promptTransition = false,
            promptAuto = false, promptStop = false,
            promptFields = false, promptFeedback = false, promptIcons = true, promptPolling = false,
            defClick = false, defFeedback = false, defHome = false, defRoom = true, defTileOnly = false
        };

        /// <summary>
        /// Configuration must be built first so the later steps find the controller ready. Any
        /// exception goes to onException, so construction never throws out of this constructor.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, baseDevice)
        {
            try
            {
                addConfiguration();
                addProperties();
                addActions();
                addEvents();
            }
            catch (Exception e)
            {
                onException(Strings.exception31, e);
            }
        }
        private void setID(string value)
        {
            _license.setID(value);
        }
        private void addConfiguration()
        {
            try
            {
                // beginExtension opens the definition, and endExtension below closes it and
                // registers ApplyConfigurationItems as the apply handler. Items added between the
                // two belong to this step.
                beginExtension(baseDevice);
                nd.addStep(Strings.step0);
                standardPromptsExtension(baseDevice);

                // These two top-level strings are read back in ApplyConfigurationItems: config1
                // becomes globalScene and config8 becomes scenes.
                nd.addString(Strings.config1, Strings.config2, Strings.config3, string.Empty, true, false);
                nd.addString(Strings.config8, Strings.config9, Strings.config4, string.Empty, true, false);

                // Covers slots 1 to 20 inclusive. Each slot's name is keyed by config5a formatted
                // with i, and that key is what ApplyConfigurationItems reads.
                for (int i = 1; i < 21; i++)
                {
                    var id = string.Format(Strings.config5, i);
                    nd.addString(string.Format(Strings.config5a, i), string.Format(Strings.config5b, i), id, string.Empty, false, false);
                    // Hidden boolean per slot that holds the saved on/off state; sendRALLEREXRelayOn
                    // writes it through CPLLCIO.SaveValue and ApplyConfigurationItems reads it
                    // back.
                    nd.addData(string.Format(Strings.config5c, i), false);
                }

                endExtension(baseDevice, ApplyConfigurationItems);
            }
            catch (Exception e)
            {
                onException(Strings.exception26, e);
            }
        }
        private void addProperties()
        {
            try
            {
                beginProperties(baseDevice);

                // Three properties are created per slot, 60 in total. The properties3 bool carries
                // the active state, the properties2 string carries the name, and the properties1
                // bool is set false or true by onInitialize and to showControls by onUpdate.
                for (int i = 1; i < 21; i++)
                {
                    Properties[string.Format(Strings.properties3, i)] = new SOLNOTECProperty<bool>(this, string.Format(Strings.properties3, i));
                    Properties[string.Format(Strings.properties2, i)] = new SOLNOTECProperty<string>(this, string.Format(Strings.properties2, i));
                    Properties[string.Format(Strings.properties1, i)] = new SOLNOTECProperty<bool>(this, string.Format(Strings.properties1, i));
                }
            }
            catch (Exception e)
            {
                onException(Strings.exception23, e);
            }
        }
        private void addActions()
        {
            beginActions(baseDevice, baseDevice.debugPrefix);

            // Any existing actions under these keys are removed before the on/off actions are
            // re-created, so repeated calls do not leave duplicates.
            SOLNOTECAction.Remove(this, Actions, Strings.actions7);
            SOLNOTECAction.Remove(this, Actions, Strings.actions4);

            Actions[Strings.actions15] = new SOLNOTECAction(this, Strings.actions15, Strings.actions7);
            // The string parameter under actions2 is what doRelayOn and doRelayOff read. The same
            // key actions3 names the property that ApplyConfigurationItems fills with the
            // configured relay names.
            Actions[Strings.actions15].AddParameter<string>(Strings.actions2, null, null, Strings.actions3, false, false, null);
            Actions[Strings.actions15].Create();
            Actions[Strings.actions15].onExecuted += doRelayOn;

            Actions[Strings.actions16] = new SOLNOTECAction(this, Strings.actions4, Strings.actions4);
            Actions[Strings.actions16].AddParameter<string>(Strings.actions2, null, null, Strings.actions3, false, false, null);
            Actions[Strings.actions16].Create();
            Actions[Strings.actions16].onExecuted += doRelayOff;

            // One boolean action per slot; doRelaySet recovers the slot number from the action name.
            for (int i = 1; i < 21; i++)
            {
                // All 20 actions share one handler, and doRelaySet tells them apart by parsing the
                // slot number out of the action name it receives.
                SOLNOTECAction.set<bool>(Entity, Actions, string.Format(Strings.actions17, i)).onExecuted += doRelaySet;
            }
        }
        /// <summary>
        /// relayNumber is the 1-based slot number; the relay configured in that slot is switched.
        /// </summary>
        private void sendRALLEREXRelayOn(int relayNumber, bool on)
        {
            // If the slot number has no entry in ralleRexRelays (for example, slot 7 with an empty
            // name), Find returns null and setting active throws; onException then reports it.
            // Calls made while unlicensed or disabled return before anything changes.
            try
            {
                onConsole(string.Format(Strings.console5, relayNumber, isLicensed, isEnabled));
                if (!isLicensed || !isEnabled) return;

                timerStart();
                ralleRexRelays.Find(r => r.number == relayNumber).active = on;

                // The new state is saved under the slot's hidden config5c key, which is where
                // ApplyConfigurationItems reads it back, so the state survives a reapply.
                CPLLCIO.SaveValue(ConfigurationController, string.Format(Strings.config5c, relayNumber), string.Format(Strings.configBool, on));
                onUpdate();
            }
            catch (Exception e)
            {
                onException(Strings.exception24, e);
            }
        }

        private void addEvents()
        {
            beginEvents(baseDevice, baseDevice.debugPrefix);

            // events1 is raised when at least one relay turns on, and events3 when all are off.
            // onUpdate decides which one to raise.
            Events[Strings.events1] = new SOLNOTECEvent(Entity, Strings.events1, Strings.events0);
            Events[Strings.events3] = new SOLNOTECEvent(Entity, Strings.events3, Strings.events2);
        }

        /// <summary>
        /// Holds only the slots whose name is non-empty, in slot order. It is cleared and rebuilt
        /// on every apply.
        /// </summary>
        private List<RALLEREXRelay> ralleRexRelays = new List<RALLEREXRelay>();
        private string scenes { get; set; }
        private string globalScene { get; set; }

        /// <summary>
        /// Starts at 0, is set to 1 after events1 and to 2 after events3. Because it starts at 0,
        /// the first onUpdate always raises one event.
        /// </summary>
        private int lastTriggered { get; set; }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                // The base apply runs first so that nd returns the newly applied values below.
                base.ApplyConfigurationItems(action, stepId, values);

                ralleRexRelays.Clear();

                for (int i = 1; i < 21; i++)
                {
                    string name = nd.getString(string.Format(Strings.config5a, i));

                    if (!string.IsNullOrEmpty(name))
                    {
                        // The stored boolean restores the state written by sendRALLEREXRelayOn. In
                        // this branch enable is always true, because the name was already checked
                        // as non-empty.
                        var active = nd.getBool(string.Format(Strings.config5c, i));

                        var rallerex = new RALLEREXRelay
                        {
                            active = active,
                            enable = !string.IsNullOrEmpty(name),
                            number = i,
                            name = name
                        };
                        ralleRexRelays.Add(rallerex);
                    }
                }

                // The old list property is removed before it is re-created, so the available names
                // always match the current configuration.
                if (Properties.ContainsKey(Strings.actions3))
                    Properties[Strings.actions3].Remove();

                if (Properties.ContainsKey(Strings.actions2))
                    Properties[Strings.actions2].Remove();

                Properties[Strings.actions3] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(this, Strings.actions3);
                var aggregator = (SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)Properties[Strings.actions3];

                var relayNames = new List<DriverEntityAvailableValue>();
                // Example: with slots 2 and 5 named A and B, relayNames becomes [A, B] and the
                // other slots are left out.
                foreach (var rallerex in ralleRexRelays)
                {
                    if (!string.IsNullOrEmpty(rallerex.name))
                        relayNames.Add(CPLLCIO.CreateAvailableValue(rallerex.name, rallerex.name));
                }

                aggregator.Value = relayNames;

                scenes = nd.getString(Strings.config8);
                globalScene = nd.getString(Strings.config1);

                // The enable state is set before the definition-changed event is raised.
                // onInitialize then fills the properties from the rebuilt list.
                establishEnableDisableState();
                base.RaiseDefinitionChangedEvent();

                onInitialize();
                onEnd();
            }
            catch (Exception e)
            {
                onException(Strings.exception29, e);
            }

            // This return runs after the catch as well, so a failed apply still returns the base
            // result instead of throwing.
            return handleApplyConfigurationItemsReturn();
        }
        /// <summary>
        /// Resets every slot to hidden, then fills the properties of each configured relay's slot.
        /// </summary>
        public override void onInitialize()
        {
            try
            {
                onConsole(string.Format(Strings.console0, _hasError, initializing, isLicensed));
                // isInitialized stays false on these early returns, so a later onUpdate calls
                // onInitialize again.
                if (_hasError || initializing || !isLicensed) return;

                // All property changes inside this using block are sent as one batch when it is
                // disposed.
                using (var batchedUpdate = PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<string>)Properties[Strings.properties4]).Value = scenes;
                    ((SOLNOTECProperty<string>)Properties[Strings.properties6]).Value = string.Empty;

                    ((SOLNOTECProperty<string>)Properties[Strings.properties5]).Value = Strings.onInit1;
                    ((SOLNOTECProperty<string>)Properties[Strings.properties7]).Value = Strings.onInit1;

                    // Every slot is hidden first, and the loop below then shows only the
                    // configured ones, so slots removed from the configuration end up hidden.
                    for (int i = 1; i < 21; i++)
                    {
                        ((SOLNOTECProperty<bool>)Properties[string.Format(Strings.properties1, i)]).Value = false;
                    }

                    foreach (var ralleRex in ralleRexRelays)
                    {
                        ((SOLNOTECProperty<bool>)Properties[string.Format(Strings.properties3, ralleRex.number)]).Value = ralleRex.active;
                        ((SOLNOTECProperty<string>)Properties[string.Format(Strings.properties2, ralleRex.number)]).Value = ralleRex.name;
                        ((SOLNOTECProperty<bool>)Properties[string.Format(Strings.properties1, ralleRex.number)]).Value = true;
                    }
                }
                // Set only when the batch above finished without an exception.
                isInitialized = true;
            }
            catch (Exception e)
            {
                onException(Strings.exception30, e);
            }
        }

        /// <summary>
        /// Recomputes scene, status and per-relay state from ralleRexRelays, then raises at most one
        /// event per change of the any-on state.
        /// </summary>
        public override void onUpdate()
        {
            onConsole(string.Format(Strings.console1, _hasError, initializing, isLicensed));
            if (_hasError || initializing || !isLicensed) return;
            // Runs onInitialize lazily if no earlier call got through its guard.
            if (!isInitialized) onInitialize();

            bool any = ralleRexRelays.Any(a => a.active);

            // Example: if one relay is active, scene is globalScene and text is onUpdate2; if none
            // are, scene is scenes and text is onUpdate1.
            var scene = any ? globalScene : scenes;
            var text = any ? Strings.onUpdate2 : Strings.onUpdate1;
            // When disabled, state is onUpdate1 and status is onUpdate2, whatever the relays are
            // doing.
            var state = !isEnabled ? Strings.onUpdate1 : string.Empty;

            var status = !isEnabled ? Strings.onUpdate2 : text;

            onConsole(string.Format(Strings.console3, any, scene, text, status));

            using (var batchedUpdate = PropertyChangeTracker.StartBatchedUpdate(false))
            {
                setSections();
                ((SOLNOTECProperty<string>)Properties[Strings.properties4]).Value = scene;
                ((SOLNOTECProperty<string>)Properties[Strings.properties6]).Value = state;
                ((SOLNOTECProperty<string>)Properties[Strings.properties9]).Value = status;
                ((SOLNOTECProperty<string>)Properties[Strings.properties7]).Value = status;

                foreach (var ralleRex in ralleRexRelays)
                {
                    ((SOLNOTECProperty<bool>)Properties[string.Format(Strings.properties3, ralleRex.number)]).Value = ralleRex.active;
                    ((SOLNOTECProperty<bool>)Properties[string.Format(Strings.properties1, ralleRex.number)]).Value = showControls;
                }
            }
            // The event fires on an edge only: repeated updates with the same any value raise
            // nothing new.
            if (any)
            {
                if (lastTriggered != 1)
                    Events[Strings.events1].Trigger();

                lastTriggered = 1;
            }
            else
            {
                if (lastTriggered != 2)
                    Events[Strings.events3].Trigger();

                lastTriggered = 2;
            }
        }

        /// <summary>
        /// Looks up the relay by its configured name; Find returns null for an unknown name, which
        /// then throws on rallerex.number.
        /// </summary>
        private void doRelayOn(string action, IDictionary<string, DriverEntityValue> args)
        {
            // The parameter value is matched exactly against the configured names; the first relay
            // with that name is used.
            var id = args[Strings.actions2].GetValue<string>();
            var rallerex = ralleRexRelays.Find(l => l.name == id);

            sendRALLEREXRelayOn(rallerex.number, true);
        }
        private void doRelayOff(string action, IDictionary<string, DriverEntityValue> args)
        {
            // Uses the same lookup as doRelayOn, with an unknown name failing the same way, but
            // switches the relay off.
            var id = args[Strings.actions2].GetValue<string>();
            var rallerex = ralleRexRelays.Find(l => l.name == id);

            sendRALLEREXRelayOn(rallerex.number, false);
        }
        private void doRelaySet(string action, IDictionary<string, DriverEntityValue> args)
        {
            // Takes the two characters at index 4 and 5 of the action name as the slot number; for
            // example, "abcd12" gives 12. Non-digit characters make Convert.ToInt32 throw here.
            int relay = Convert.ToInt32(action.Substring(4,2));
            bool on = SOLNOTECAction.getBool(args, Strings.actions0);

            sendRALLEREXRelayOn(relay, on);
        }
        /// <summary>
        /// number is the 1-based slot, name is the configured name, active is the on/off state
        /// shown by the properties and saved to configuration, and enable is only ever set to true
        /// here.
        /// </summary>
        private sealed class RALLEREXRelay
        {
            public int number;
            public string name;
            public bool enable;
            public bool active; 

            public RALLEREXRelay()
            {
            }
        }
    }
}
