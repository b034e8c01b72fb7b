/*
 * Turns up to 20 configured sun positions into entity events that fire as the sun azimuth and
 * elevation reported by the device pass them. Configuration offers the text fields Event_1 to
 * Event_20, each holding name, azimuth and elevation separated by the pipe character.
 * ApplyConfigurationItems parses these into _sunEvents, and establishEvents rebuilds one event per
 * parsed slot. Once configured, licensed and error-free, onUpdate writes three status strings and
 * triggers each unfired event whose conditions now hold. A triggered event stays Fired until the
 * device reports a new cycle.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.Extensions;
using Crestron.DeviceDrivers.SDK.EntityModel;
using i365;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedSun : CPLLCSDKPlatformExtension
    {
        #region Fields and Properties
        private SOLNOTEC.BaseClass.SOLNOTECSunDevice _device;
        /// <summary>
        /// Parsed entries, rebuilt from scratch on every completed configuration, so all Fired
        /// flags start false again. The list stays null until the first completed configuration,
        /// and onUpdate checks for that.
        /// </summary>
        private List<SOLNOTECSun> _sunEvents;
        #endregion Fields

        #region Constructors

        public CPLLCSDKPairedSun(CPLLCSDKPlatform owner, SOLNOTEC.BaseClass.SOLNOTECSunDevice device, bool testing = false)
           : base(owner, device.ID)
        {
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Sensor;

            _device.debugPrefix = i.i("ShKuSJUXJRZAL");
            _device.ui = i.i("dfsazSxYTdgTn10iqdWsSqH");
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
            _device.defAuto = i.i("eNIC566caV2NgajoXOwKt7");
            _device.hasEvents = true;
            _device.hasActions = false;
            _device.isExtension = false;
            _device.isSerial = false;

            // The attributes and the empty action set are built here. Events are built only after
            // configuration, since they depend on _sunEvents.
            establishAttributes();
            establishPropertiesMain();
            establishActions();
            establishEventsEnableDisable(i.i("px8850hhgefyRa9zNt45"));
        }

        #endregion Constructors

        #region Overridable
        public override string ToString()
        {
            return i.i("gJPNyDUXlC7G07h") + _device.Name;
        }

        public override void updateDevice(BaseClass.SOLNOTECBaseDevice device)
        {
            _device = (SOLNOTEC.BaseClass.SOLNOTECSunDevice)device;
        }
        #endregion Overridable

        #region Which called
        public override void Link()
        {
            onConsole(string.Format("\u0001\u0001EntityDefinitionType={0} - IsTesting={1}", i.i("pbKCAshBGq5S2guat16bhBGw"), isTesting));

            // Link has no helper to wire; in testing it only caches the name.
            if (isTesting)
            {
                _name = _device.Name;
            }
        }

        private void establishAttributes()
        {
            beginExtension();

            // One configuration step holds the standard extension prompts plus the 20 event text
            // fields.
            nd.addStep(i.i("pPF15ndUDWBFFjzzWXG5DOwG"));

            standardPromptsExtension();

            // Loop bounds 1 to 20 give the field names Event_1 to Event_20.
            // ApplyConfigurationItems reads back exactly these names, and the Tag of each entry is
            // set from the same number.
            for (int b = 1; b < 21; b++)
            {
                nd.addString($"Event_{b}", $"Event_{b}", i.i("2yGTiknZ8LxGlyIV5D"), string.Empty, false, false);
            }

            // Passing ApplyConfigurationItems here routes this extension's configuration steps to
            // the override below.
            endExtension(ApplyConfigurationItems);
        }

        private void establishActions()
        {
            // The action section is started with nothing in it; this entity has hasActions false.
            beginActions(string.Empty);
        }

        /// <summary>
        /// Requires _sunEvents to be set; it is called only after ApplyConfigurationItems has
        /// filled the list.
        /// </summary>
        private void establishEvents()
        {
            beginEvents(string.Empty);

            for (int slot = 1; slot < 21; slot++)
            {
                string str = string.Format(i.i("QzoxUiY2HhWKTF2ofG7"), slot);
                // Each slot's event is first removed and then re-added only if a parsed entry has
                // that Tag. A cleared or malformed Event_ field therefore removes its event on the
                // next configuration.
                SOLNOTECEvent.Remove(Entity, Events, str);
                SOLNOTECSun sunEvent = _sunEvents.Find(x => x.Tag == slot);
                if (sunEvent != null)
                {
                    // A missing name becomes an empty label. The event key is built from the same
                    // format string and slot that onUpdate uses with Tag when triggering.
                    Events[str] = new SOLNOTECEvent(Entity, str, sunEvent.Name ?? string.Empty, true);
                }
            }
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{i.i("pbKCAshBGq5S2guat16bhBGw")} {_device.Name} {action} {stepId}");
            // This step id returns null immediately, leaving _sunEvents and the events as they
            // were.
            if (stepId == i.i("iJ8m4pm49RGE"))
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            if (eDict.Count == 0)
            {
                // The list is replaced before parsing, so entries from earlier configurations
                // never survive.
                _sunEvents = new List<SOLNOTECSun>();
                for (int ctr = 1; ctr < 21; ctr++)
                {
                    string[] sp = nd.getString($"Event_{ctr}").Split('|');
                    // Only values that split into exactly three parts are used. "Dusk|250" (two
                    // parts) and "a|b|c|d" (four parts) are skipped without any message.
                    if (sp.Length == 3)
                    {
                        try
                        {
                            double azimuth = Convert.ToDouble(sp[1]);
                            double elevation = Convert.ToDouble(sp[2]);
                            // The sign of the elevation picks the direction, and the signed value is
                            // stored. For example, "Dusk|250|-6" gives isSun false with Elevation
                            // -6, and "Morning|90|10" gives isSun true with Elevation 10.
                            var direction = elevation >= 0;
                            _sunEvents.Add(new SOLNOTECSun
                            {
                                isSun = direction,
                                Azimuth = azimuth,
                                Elevation = elevation,
                                Fired = false,
                                Tag = ctr,
                                Name = sp[0]
                            });
                        }
                        catch
                        {
                        }
                    }
                }
                // Events are rebuilt from the new list before the definition change is raised and
                // onEnd is called.
                establishEvents();
                RaiseDefinitionChangedEvent();
                onEnd();
            }
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            // Marks the instance as initialized, so onUpdate calls this method only once.
            onConsole($"{i.i("ShKuSJUXJRZAL")} {_device.Name} onInitialize() Called");
            isInitialized = true;
        }
        public override void onUpdate()
        {
            try
            {
                onConsole($"{i.i("ShKuSJUXJRZAL")} {_device.Name} onUpdate() Called ...");
                onConsole($"{i.i("pbKCAshBGq5S2guat16bhBGw")} {_device.Name} _hasError: {_hasError}, initializing: {initializing} isLicensed: {isLicensed} isEnabled: {isEnabled}");
                onConsole($"{i.i("pbKCAshBGq5S2guat16bhBGw")} {_device.Name} Is Daylight for displaying: {_device.isDaylight}");
                // Nothing is written or triggered while an error is flagged, during
                // initialization, or without a licence.
                if (_hasError || initializing || !isLicensed) return;
                if (!isInitialized) onInitialize();

                // The first status string depends only on the device's isDaylight flag. The other
                // two depend on isEnabled, and when the extension is enabled the third shows the
                // device's current azimuth and elevation.
                string sunDirection = _device.isDaylight ? i.i("NWpjXyu1IV") : i.i("S384mh5oULu21a45W6T5nAboO");
                string notEnabled = !isEnabled ? i.i("sgk2SMMLISrC585G7O0FAlbTm") : string.Empty;
                string UpdateNext = !isEnabled ? i.i("sQPcVsYnBIim356w1K90t8BtM") : $"{i.i("IjHuBBgcxZ2BoiwG09o8pBv7s")}{_device.azimuth} {i.i("jZBhpWBBdRKpnLmjfCU4bHcyc")}{_device.elevation}";
                // All three property writes happen inside one StartBatchedUpdate scope, which is
                // disposed after the last assignment.
                using (PropertyChangeTracker.StartBatchedUpdate())
                {
                    ((SOLNOTECProperty<string>)Properties[i.i("NWpjXyu1ID")]).Value = sunDirection;
                    ((SOLNOTECProperty<string>)Properties[i.i("NWpjXyu1IA")]).Value = notEnabled;
                    ((SOLNOTECProperty<string>)Properties[i.i("NWpjXyu1IU")]).Value = UpdateNext;
                }

                // The candidates are unfired entries whose azimuth the sun has reached. For
                // example, "Morning|90|10" qualifies while the device reports an azimuth of 95,
                // and stops qualifying once it has fired.
                List<SOLNOTECSun> trigger = _sunEvents?.FindAll(SunEvaulting);
                // A null result means no configuration has been applied yet, so nothing can fire.
                if (trigger == null) return;
                onConsole($"Trigger Results: {trigger.Count}");
                // Above-horizon entries fire once the reported elevation has reached theirs. For
                // "Morning|90|10" with azimuth 95, an elevation of 12 triggers it (10 ≤ 12), while
                // 8 keeps it waiting.
                List<SOLNOTECSun> beforeSunset = trigger.FindAll(BeforeSunset);
                foreach (SOLNOTECSun e in beforeSunset)
                {
                    onConsole(i.i("NakHeWRNcznOt0E3y37KNTv7L") + e.Name);
                    // The slot's event is looked up by Tag and triggered, and Fired then keeps the
                    // entry out of later candidate lists.
                    Events[string.Format(i.i("QzoxUiY2HhWKTF2ofG7"), e.Tag)].Trigger();
                    e.Fired = true;
                }
                // A below-horizon event fires once the sun has passed its azimuth and has dropped
                // to its elevation or lower. For "Dusk|250|-6", that is azimuth ≥ 250 and
                // elevation ≤ -6.
                List<SOLNOTECSun> afterSunset = trigger.FindAll(AfterSunset);
                foreach (SOLNOTECSun e in afterSunset)
                {
                    onConsole(i.i("NakHeWRNcznOt0E3y37KNTv7L") + e.Name);
                    Events[string.Format(i.i("QzoxUiY2HhWKTF2ofG7"), e.Tag)].Trigger();
                    e.Fired = true;
                }

                // The reset comes after this update's triggers. When newCycle is true, every
                // entry, including ones fired just now, can fire again from the next update.
                if (_device.newCycle)
                    _sunEvents.ForEach(x => x.Fired = false);
            }
            catch (Exception ex)
            {
                // Any exception during the update is reported through onException rather than
                // passed on.
                onException($"{i.i("ShKuSJUXJRZAL")} {_device.Name} onUpdate() Called ..." +
                    $"", ex);
            }
        }

        bool SunEvaulting(SOLNOTECSun item)
        {
            // An azimuth equal to the device's current azimuth already counts as reached.
            return item.Azimuth <= _device.azimuth && !item.Fired;
        }

        bool BeforeSunset(SOLNOTECSun item)
        {
            // Applies only to entries with isSun true, meaning their configured elevation was zero
            // or above.
            return item.isSun && item.Elevation <= _device.elevation;
        }

        bool AfterSunset(SOLNOTECSun item)
        {
            // Applies only to entries with isSun false. It is true once the reported elevation is
            // at or below the entry's elevation.
            return !item.isSun && _device.elevation <= item.Elevation;
        }
        #endregion Which called

        /// <summary>
        /// One configured event: its slot Tag (1 to 20), label, azimuth, signed elevation,
        /// direction (isSun true for non-negative input) and fired state.
        /// </summary>
        private sealed class SOLNOTECSun
        {
            /// <summary>
            /// Slot number from 1 to 20, used both to find the Event_ field and to build the event
            /// key.
            /// </summary>
            public int Tag { get; set; }
            public string Name { get; set; }
            public double Azimuth { get; set; }
            public double Elevation { get; set; }
            public bool isSun { get; set; }
            public bool Fired { get; set; }
        }
    }
}
