/*
 * Runs a tile that offers up to ten named modes and tracks which one is selected. The constructor
 * registers the configuration items and creates the entity properties. Each configuration apply
 * rebuilds the ten ModeItem entries from the attributes and, when any mode is named, rebuilds
 * actions and events and refreshes the properties. Selecting a mode, through an executed action or
 * a changed SOLNOTEC_SDK_Modes value, fires the previous mode's onMode event and the new mode's
 * onModeOn event, saves the number and pushes the new name and index out through onUpdate. Modes,
 * Selected, SelectedName and SelectedIndex are the state these paths share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public partial class Extension : CPLLCSDKExtension
    {
        /// <summary>
        /// Static, so every Extension in the process passes this same descriptor object to the base
        /// constructor.
        /// </summary>
        private static SOLNOTECBaseDevice _baseDevice = new SOLNOTECBaseDevice()
        {
            debugPrefix = "(string){*SOLNOTEC.SDK.Tile.Modes*}",
            licenseKey = "(string){*LICENSE_KEY*}",
            Name = "(string){*SOLNOTEC_SDK_UITile_Modes*}",
            ui = "(string){Version: 1.9.9.74}",
            URL = "(string){https://modes.example/}",
        };

        #region properties

        /// <summary>
        /// Name of the selected mode, copied in onSelected and written to the SOLNOTEC_SDK_Modes
        /// property by onInitialize and onUpdate.
        /// </summary>
        private string SelectedName { get; set; }

        /// <summary>
        /// Index of the selected mode, written to the RTSProject property by those same two
        /// methods.
        /// </summary>
        private string SelectedIndex { get; set; }

        /// <summary>
        /// Number of the selected mode, 1 to 10; it stays 0 until the first selection, and
        /// onSelected treats 0 as having no previous mode.
        /// </summary>
        private int Selected { get; set; }

        /// <summary>
        /// Rebuilt on each configuration apply to hold ten entries numbered 1 to 10 in order,
        /// disabled ones included.
        /// </summary>
        private List<ModeItem> Modes { get; set; } = new List<ModeItem>();

        /// <summary>
        /// Write-only: assigning it just passes the value to the license's setID.
        /// </summary>
        private string DeviceID { set { cplssdp.setID(value); } }

        /// <summary>
        /// The order is fixed: the previous mode's event must fire before Selected is overwritten,
        /// since both lookups go through Selected. Example: with Selected 2 and value 5, onMode2
        /// fires, "5" is saved, Selected becomes 5, onModeOn5 fires, and mode 5's name and index
        /// reach onUpdate. When unlicensed, nothing changes, not even the saved value.
        /// </summary>
        private void onSelected(int value)
        {
            try
            {
                onConsole($"_selected |{Selected}| to |{value}|, isLicensed |{isLicensed}|");

                if (!isLicensed) return;

                if (Selected != 0)
                {
                    ModeItem previousMode = Modes.Find((_) => { return _.Number == Selected; });
                    // Guarded because events exist only for the modes doEvents chose.
                    if (Events.ContainsKey($"onMode{previousMode.Number}")) Events[$"onMode{previousMode.Number}"].Trigger();
                }

                // Persists the number under the key initCustom declares as a long data item, so a
                // later apply can restore the selection.
                CPLLCIO.SaveValue(ConfigurationController, "SOLNOTEC_SDK_Modes", $"{value}");

                Selected = value;

                ModeItem selectedMode = Modes.Find((_) => { return _.Number == Selected; });
                if (Events.ContainsKey($"onModeOn{selectedMode.Number}")) Events[$"onModeOn{selectedMode.Number}"].Trigger();

                SelectedName = selectedMode.Name;
                SelectedIndex = selectedMode.Index;

                // onUpdate writes nothing while there is an error, while initializing or while
                // unlicensed.
                onUpdate();
            }
            catch (Exception e) { onException($"on_selected", e); }
        }

        #endregion

        #region fields

        /// <summary>
        /// Declares everything the configuration shows and stores, then creates the controller
        /// whose apply callback is ApplyConfigurationItems.
        /// </summary>
        private void initCustom()
        {
            try
            {
                cplio = new CPLLCIO(Attributes, cfgArgs);
                cplio.onConsole += onConsole;
                cplio.onException += onException;
                cplio.addStep("Modes");
                cplio.addLM("LM003MULTI");
                cplio.addScreen(false, true, false);
                cplio.addFeedback(false);
                cplio.addClick(true);
                cplio.addTileOnly(false);
                // properties
                for (int i = 1; i < 11; i++)
                {
                    // Keys run from SOLNOTEC_SDK_Mode1_Name to SOLNOTEC_SDK_Mode10_Index;
                    // ApplyConfigurationItems and establishEntity build the same keys, so the
                    // three loops must change together.
                    cplio.addString($"SOLNOTEC_SDK_Mode{i}_Name", $"Mode {i} Name", "", string.Empty, false);
                    cplio.addString($"SOLNOTEC_SDK_Mode{i}_Index", $"Mode {i} Index", "Unused", string.Empty, false);
                }
                // Holds the selected mode number, starting at 1; onSelected writes it back as
                // text.
                cplio.addData<long>("SOLNOTEC_SDK_Modes", 1L);

                cplio.addSaveEnabled();
                cplio.establishLMRequired();
                CPLLCIO.fillIn(cplio.Args.Definition.Items, GetType().Assembly);

                // Created last, after every item has been added through cplio.
                ConfigurationController = new DelegateDataDrivenConfigurationController(cplio.Args, ApplyConfigurationItems);
            }
            catch (Exception e) { onException($"initCustom", e); }
        }

        #endregion

        #region entity

        /// <summary>
        /// Creates the fixed properties plus three per mode for 1 to 10; onInitialize looks them up
        /// by ModeItem.Number, so each number in Modes needs its set here.
        /// </summary>
        private void establishEntity()
        {
            try
            {
                onConsole($"entity");

                establishPropertiesMain();

                Properties[$"SOLNOTEC_SDK_Modes"] = new SOLNOTECProperty<string>(this, $"SOLNOTEC_SDK_Modes");
                Properties["SOLNOTEC_SDK_Modes_INFO"] = new SOLNOTECProperty<string>(this, "SOLNOTEC_SDK_Modes_INFO");
                Properties["SOLNOTEC_SDK_ADVANCED"] = new SOLNOTECProperty<string>(this, "SOLNOTEC_SDK_ADVANCED");
                Properties["RTSProject"] = new SOLNOTECProperty<string>(this, "RTSProject");
                Properties["SOLNOTEC_EnableDisable"] = new SOLNOTECProperty<bool>(this, "SOLNOTEC_EnableDisable");
                for (int i = 1; i < 11; i++)
                {
                    Properties[$"SOLNOTEC_SDK_Mode{i}_Name"] = new SOLNOTECProperty<string>(this, $"SOLNOTEC_SDK_Mode{i}_Name");
                    Properties[$"SOLNOTEC_SDK_Mode{i}_Index"] = new SOLNOTECProperty<string>(this, $"SOLNOTEC_SDK_Mode{i}_Index");
                    Properties[$"SOLNOTEC_SDK_Mode{i}_IsEnabled"] = new SOLNOTECProperty<bool>(this, $"SOLNOTEC_SDK_Mode{i}_IsEnabled");
                }
            }
            catch (Exception e) { onException("entity", e); }
        }

        /// <summary>
        /// Builds one select action and one UI action for each enabled mode, removing earlier
        /// actions of every mode first so that reapplying does not duplicate or keep them.
        /// </summary>
        private void doActions()
        {
            onConsole("doActions");

            establishActionsEnableDisable("SOLNOTEC_EnableDisable");

            foreach (ModeItem item in Modes)
            {
                if (Actions.ContainsKey($"SelectMode{item.Number}")) Actions[$"SelectMode{item.Number}"].Remove();
                if (Actions.ContainsKey($"{item.Number}")) Actions[$"{item.Number}"].Remove();
                if (item.IsEnabled)
                {
                    // A C# foreach gives each iteration its own item variable, so every handler
                    // selects its own mode number. A null index is passed as an empty string.
                    SOLNOTECAction.SQ(this, Actions, $"SelectMode{item.Number}", item.Index ?? string.Empty).onExecuted += (_, __) => { onSelected(item.Number); };
                    // The UI action is keyed by the bare number, e.g. "3" for mode 3, and logs any
                    // "UI" argument before selecting.
                    SOLNOTECAction.UI(this, Actions, $"{item.Number}").onExecuted += (_, __) => { if (__.ContainsKey("UI")) onLog.Invoke(__["UI"].ToString()); onSelected(item.Number); };
                }
            }
        }

        /// <summary>
        /// A mode without an index gets no events, so selecting it fires no events.
        /// </summary>
        private void doEvents()
        {
            onConsole("doEvents");

            establishEventsEnableDisable("SOLNOTEC_EnableDisable");

            // Enabled means the mode has a non-empty name.
            IEnumerable<ModeItem> items = Modes.Where((_) => { return _.IsEnabled; });

            foreach (ModeItem item in items)
            {
                if (!string.IsNullOrEmpty(item.Index))
                {
                    // The old pair is removed before the new pair is stored under the same keys.
                    if (Events.ContainsKey($"onModeOn{item.Number}")) { SOLNOTECEvent.Remove(this, Events, $"onModeOn{item.Number}"); SOLNOTECEvent.Remove(this, Events, $"onMode{item.Number}"); }
                    // Example: index "Stage" gives the texts "Stage power is on." and "Stage power
                    // is off."
                    Events[$"onModeOn{item.Number}"] = new SOLNOTECEvent(this, $"onModeOn{item.Number}", item.Index + " power is on.");
                    Events[$"onMode{item.Number}"] = new SOLNOTECEvent(this, $"onMode{item.Number}", item.Index + " power is off.");
                }
            }
        }

        #endregion

        /// <summary>
        /// initCustom runs before establishEntity; an exception from either is logged through
        /// onException and not rethrown.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, _baseDevice)
        {
            try
            {
                initCustom();
                establishEntity();
            }
            catch (Exception e) { onException("on_constructor", e); }
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                // The base call comes before the attributes below are read.
                base.ApplyConfigurationItems(action, stepId, values);

                // Clearing first keeps exactly ten entries, numbered 1 to 10, however often
                // configuration is applied.
                Modes.Clear();

                for (Int32 i = 1; i < 11; i++)
                {
                    string name = ((SOLNOTECAttribute<string>)(Attributes[$"SOLNOTEC_SDK_Mode{i}_Name"])).Value;
                    string originalName = ((SOLNOTECAttribute<string>)(Attributes[$"SOLNOTEC_SDK_Mode{i}_Name"])).Original;
                    string index = ((SOLNOTECAttribute<string>)(Attributes[$"SOLNOTEC_SDK_Mode{i}_Index"])).Value;
                    string originalIndex = ((SOLNOTECAttribute<string>)(Attributes[$"SOLNOTEC_SDK_Mode{i}_Index"])).Original;
                    bool changed = Attributes[$"SOLNOTEC_SDK_Mode{i}_Name"].Changed || Attributes[$"SOLNOTEC_SDK_Mode{i}_Index"].Changed;
                    // A non-empty name alone enables a mode; e.g. name "Movie" with an empty index
                    // is enabled and gets actions but no events.
                    Modes.Add(new ModeItem()
                    {
                        Number = i,
                        Name = name,
                        Index = index,
                        IsEnabled = !string.IsNullOrEmpty(name),
                        Changed = changed,
                        OriginalName = originalName,
                        OriginalIndex = originalIndex
                    });
                }

                // With no named mode, actions, events and the definition stay as they were, and
                // onInitialize is not called from here.
                if (Modes.Any((_) => { return _.IsEnabled; }))
                {
                    doActions();
                    doEvents();

                    establishEnableDisableState();

                    // Raised after actions and events are rebuilt, so the published definition
                    // includes them.
                    RaiseDefinitionChangedEvent();

                    onInitialize();
                }

                // The selection is applied only when the stored mode number changed in this apply;
                // the long value is narrowed to int.
                if (Attributes["SOLNOTEC_SDK_Modes"].Changed)
                {
                    int value = (int)((SOLNOTECAttribute<long>)(Attributes["SOLNOTEC_SDK_Modes"])).Value;
                    onConsole($"on_modes changed |{value}|");
                    onSelected(value);
                }

                onEnd();
            }
            catch (Exception e) { onException("ApplyConfigurationItems", e); }
            // Reached after an exception too, so the controller always gets a result.
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Writes every property in one batch and marks the entity initialized; onUpdate calls it
        /// while that mark is missing.
        /// </summary>
        public override void onInitialize()
        {
            try
            {
                onConsole($"init: hasError |{_hasError}|, initializing |{initializing}|, isLicensed |{cplssdp.isLicensed}|");

                // Returning here leaves isInitialized unset, so the next onUpdate tries again.
                if (_hasError || initializing || !cplssdp.isLicensed) return;

                // The writes inside the using block form one batched update that ends when the
                // block is disposed.
                using (PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<string>)(Properties["SOLNOTEC_SDK_Modes"])).Value = SelectedName;

                    ((SOLNOTECProperty<string>)(Properties["SOLNOTEC_SDK_Modes_INFO"])).Value = string.Empty;
                    ((SOLNOTECProperty<string>)(Properties["SOLNOTEC_SDK_ADVANCED"])).Value = "T-10";

                    ((SOLNOTECProperty<string>)(Properties["RTSProject"])).Value = SelectedIndex;

                    ((SOLNOTECProperty<bool>)(Properties["SOLNOTEC_EnableDisable"])).Value = true;

                    // Modes holds numbers 1 to 10, matching the per-mode property keys created in
                    // establishEntity.
                    foreach (ModeItem item in Modes)
                    {
                        ((SOLNOTECProperty<string>)(Properties[$"SOLNOTEC_SDK_Mode{item.Number}_Name"])).Value = item.Name;
                        ((SOLNOTECProperty<string>)(Properties[$"SOLNOTEC_SDK_Mode{item.Number}_Index"])).Value = item.Index;
                        ((SOLNOTECProperty<bool>)(Properties[$"SOLNOTEC_SDK_Mode{item.Number}_IsEnabled"])).Value = item.IsEnabled;
                    }
                }

                // Set only after every write finished without an exception.
                isInitialized = true;
            }
            catch (Exception e) { onException("on_initialize", e); }
        }

        /// <summary>
        /// Refreshes just the two selection properties, running onInitialize first if it has not
        /// completed.
        /// </summary>
        public override void onUpdate()
        {
            onConsole($"update: hasError |{_hasError}|, initializing |{initializing}|, isLicensed |{cplssdp.isLicensed}|");

            if (_hasError || initializing || !cplssdp.isLicensed) return;

            if (!isInitialized) onInitialize();
            using (PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)(Properties["SOLNOTEC_SDK_Modes"])).Value = SelectedName;
                ((SOLNOTECProperty<string>)(Properties["RTSProject"])).Value = SelectedIndex;
            }
        }
    }
}
