/*
 * Raises configured events when the sun reaches set positions, using the azimuth and elevation
 * held by a sun device. The constructor builds twenty trigger-string attributes, i01 to i20, but
 * no events, because events depend on the parsed trigger list. Each configuration pass that leaves
 * eDict empty parses those strings into Trigger objects, rebuilds events e01 to e20 to match, and
 * republishes the definition. onUpdate then shows the sun position as status and fires each
 * matching trigger once, clearing all fired marks when the device reports a new cycle.
 */
using SOLNOTEC.SDK.Device;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.Definitions;
using Newtonsoft.Json;
using Crestron.DeviceDrivers.SDK.Extensions;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedSun : CPLLCSDKPlatformExtension
    {
        const string Paired = "CPLLCSDKPairedSun";
        /// <summary>
        /// No SDK helper object is used; attributes, properties and events are built by this class
        /// directly.
        /// </summary>
        SOLNOTECSunDevice _device { get; set; }


        public override string ToString()
        {
            return "CPLLCSDKPairedSun " + _device.Name;

        }

        public CPLLCSDKPairedSun(CPLLCSDKPlatform owner,
            SOLNOTECSunDevice device, bool testing = false) : base(owner, device.ID)
        {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Sensor;
            _device.debugPrefix = "CPLLCSDKSun";
            _device.ui = "TileOnly";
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
            _device.defTileOnly  = true;
            _device.defAuto = "Sun";

            _device.hasEvents = true;
            _device.hasActions = false;
            _device.isExtension = false;

            _device.isSerial = false;



            // establishEvents is not called here because it reads _triggers, which stays null
            // until ApplyConfigurationItems parses the trigger strings.
            establishAttributes();
            establishPropertiesMain();
            establishActions();
            establishEventsEnableDisable("Extension");
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            _device = (SOLNOTECSunDevice)device;
        }


        /// <summary>
        /// Link only sets _name in testing mode and attaches no handlers; onUpdate catches and
        /// reports its own exceptions.
        /// </summary>
        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            if (isTesting)
            {
                _name = _device.Name;
            }
        }



        void establishAttributes()
        {
            // The attribute definitions sit between beginExtension and endExtension; endExtension
            // receives ApplyConfigurationItems as the configuration callback.
            beginExtension();

            nd.addStep("SOLNOTEC");
            standardPromptsExtension();

            

            // The 00 format gives two-digit keys; with cBegin 1 and cLength 20 the loop runs i =
            // 1..20 inclusive, giving keys i01 to i20.
            for (int i = cBegin; i < cLength + cBegin; i++)
                nd.addString($"i{i:00}", $"Trigger {i:00} Command", cTrigger, "");

            endExtension(ApplyConfigurationItems);
        }

        /// <summary>
        /// First slot number, so keys and event names start at 01.
        /// </summary>
        const int cBegin = 1;
        /// <summary>
        /// Number of trigger slots; every loop runs from cBegin to cLength + cBegin, so attribute
        /// keys, parsing and event keys change together.
        /// </summary>
        const int cLength = 20;
        /// <summary>
        /// Text passed with every trigger attribute. The name|azimuth|elevation layout it describes
        /// is what ApplyConfigurationItems splits on.
        /// </summary>
        const string cTrigger = "Trigger command string is specially formatted string to trigger an action.\r\rThe string consists of 3 parts seperated by an or bar.  The three parts are the command name, azimuth, and elevation.  The elevation can be a positive or negative value,if negative, it indicates the trigger happens when the elevation is lower than the value";


        void establishProperties()
        {
            beginProperties();
        }


        void establishActions()
        {
            beginActions();
        }

        /// <summary>
        /// Rebuilds the event set from _triggers, so it must run after _triggers is assigned: Find
        /// on a null list would throw.
        /// </summary>
        void establishEvents()
        {
            beginEvents();
            for (int i = cBegin; i < cLength + cBegin; i++)
            {
                String e = $"e{i:00}";
                // Each e key is removed first, so a slot whose string was cleared or failed to
                // parse loses its old event. Only slots that parsed get one back; trigger i07 maps
                // to event e07.
                SOLNOTECEvent.Remove(Entity, Events, e);
                Trigger trig = _triggers.Find(y => y.index == i);
                if (trig != null)
                    Events[e] = new SOLNOTECEvent(Entity, e, trig.name ?? "", true);
            }
        }


        /// <summary>
        /// A parsed trigger: elevation is stored signed, isRising keeps its sign, and
        /// isTriggered blocks a second fire until a new cycle starts.
        /// </summary>
        class Trigger
        {
            /// <summary>
            /// Slot number from 1 to 20; it links the trigger to its e key when firing.
            /// </summary>
            public int index { get; set; }
            public string name { get; set; }
            /// <summary>
            /// A trigger is a candidate only once the device azimuth is at or above this value.
            /// </summary>
            public double azimuth { get; set; }
            public double elevation { get; set; }
            public bool isRising { get; set; }
            public bool isTriggered { get; set; }

        }

        /// <summary>
        /// Null until the first configuration pass completes; each pass replaces the list, which
        /// also resets every isTriggered mark.
        /// </summary>
        List<Trigger> _triggers { get; set; }

        protected override ConfigurationItemErrors ApplyConfigurationItems(
             DataDrivenConfigurationController.ApplyConfigurationAction action,
             string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // For step LMRQ the method returns null before the base handler runs.
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                // A fresh list on every completed pass, so earlier fired marks are dropped.
                _triggers = new List<Trigger>();
                for (int i = cBegin; i < cLength + cBegin; i++)
                {
                    string[] s = nd.getString($"i{i:00}").Split('|');
                    // Only strings with exactly three bar-separated parts are used; others are
                    // skipped quietly. For example "Dusk|180|-5" gives azimuth 180, elevation -5,
                    // isRising false.
                    if (s.Length == 3)
                    {
                        try
                        {
                            double az = Convert.ToDouble(s[1]);
                            double el = Convert.ToDouble(s[2]);
                            // Zero or positive elevation is a rising trigger and fires at or above
                            // that height; negative is a setting trigger and fires at or below it.
                            bool isRising = el >= 0;
                            _triggers.Add(new Trigger() { isRising = isRising, azimuth = az, elevation = el, isTriggered = false, index = i, name = s[0] });
                        }
                        catch
                        {
                        }
                    }
                }
                // Events are rebuilt only now that _triggers exists, and the definition change
                // that follows publishes the new event list.
                establishEvents();

                RaiseDefinitionChangedEvent();
                onEnd();

            }

            return handleApplyConfigurationItemsReturn();
        }


        public override void onInitialize()
        {
            onConsole($"{Paired}[{_device.Name}] onInitialize");
            // Setting this flag stops onUpdate from calling onInitialize again.
            isInitialized = true;
        }


        public override void onUpdate()
        {

            try
            {
                onConsole($"{Paired}[{_device.Name}] onUpdate");
                onConsole($"{Paired}[{_device.Name}] onUpdate HE:{_hasError} INZG:{initializing}  L:{isLicensed}  E:{isEnabled} ");
                onConsole($"{Paired}[{_device.Name}] onUpdate DAY:{_device.isDaylight}");


                // Nothing is updated, status included, while there is an error, initialization is
                // running, or the device is unlicensed.
                if (_hasError || initializing || !isLicensed)
                    return;

                if (!isInitialized)
                    onInitialize();

                // A disabled trigger set shows a yellow secondary icon and the text Disabled.
                // Otherwise both angles are rounded; for example azimuth 181.6 and elevation -4.4
                // give "A:182 E:-4".
                String icon = !isEnabled ? "icRemoteButtonYellow" : "";
                String status = !isEnabled ? "Disabled" :
                    $"A:{_device.azimuth:F0} E:{_device.elevation:F0}";

                // The three property changes are grouped in one batched update that ends when the
                // using block disposes it.
                using (PropertyChangeTracker.StartBatchedUpdate())
                {
                    ((SOLNOTECProperty<string>)Properties["mainIcon"]).Value = _device.isDaylight ? "icSun" : "icSleep";
                    ((SOLNOTECProperty<string>)Properties["secIcon"]).Value = icon;
                    ((SOLNOTECProperty<string>)Properties["mainStatus"]).Value = status;
                }


                // Candidates are unfired triggers whose azimuth the sun has reached. Before the
                // first configuration pass _triggers is null, so the ?. yields null and the update
                // ends here.
                List<Trigger> list = _triggers?.FindAll(f => f.azimuth <= _device.azimuth && !f.isTriggered);
                if (list == null)
                    return;
                onConsole($"&&&&&&&&&&&&&&&& {list.Count}");
                // A rising trigger fires when the elevation is at or above its limit: limit 30
                // fires at 30.0 or 31 but not at 29.9. The azimuth test from the candidate list
                // must hold in the same update.
                List<Trigger> rise = list.FindAll(r => r.isRising && r.elevation <= _device.elevation);
                foreach (var sl in rise)
                {
                    onConsole("Triggered " + sl.name);
                    // establishEvents created an e key with this two-digit index for every parsed
                    // trigger, so this lookup finds it.
                    Events[$"e{sl.index:00}"].Trigger();
                    // The mark keeps this trigger out of the candidate list until a new cycle
                    // clears it.
                    sl.isTriggered = true;
                }

                // Setting triggers fire once elevation falls to the limit. With limit -5, elevation
                // -5.2 fires, -4.8 does not.
                List<Trigger> set = list.FindAll(l => !l.isRising && _device.elevation <= l.elevation);
                foreach (var sl in set)
                {
                    onConsole("Triggered " + sl.name);
                    Events[$"e{sl.index:00}"].Trigger();
                    sl.isTriggered = true;
                }

                // All marks are cleared after this update's firings, so every trigger can fire
                // again in the new cycle.
                if (_device.newCycle)
                {
                    _triggers.ForEach(t => { t.isTriggered = false; });
                }
            }
            catch(Exception e) { onException($"{Paired}[{_device.Name}] onUpdate", e); }
        }
    }
}
