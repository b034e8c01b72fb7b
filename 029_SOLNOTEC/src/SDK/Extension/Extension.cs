/*
 * Defines a Crestron driver extension that plays chimes on a networked NAX device. The constructor
 * registers configuration prompts, an enable/disable control and a repeat-range property. After
 * configuration is applied without errors, ApplyConfigurationItems reads host and credentials and
 * links a CPLLCNAXChimes keeper. It then publishes the chime names as the presentValues property,
 * and only after that registers the chime action and events. The action finds the chosen chime in
 * the current keeper, replaces that keeper with a freshly linked one and plays the chime's slot
 * with the requested repeat count.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using SimplSharpHelperInterface;

namespace SOLNOTEC.SDK.Extension
{
    public class Extension : CPLLCSDKExtension
    {
        /// <summary>
        /// Prompt texts, property keys and action and parameter labels; the labels double as the
        /// keys in the action's argument dictionary.
        /// </summary>
        private const string cText = "Descriptive mode text.  If mode is not being used, leave blank";
        private const string cIcon = "Icon associated with the mode.  If mode is not being used, leave blank";
        private const string cpPresentValues = "presentValues";
        private const string cpChimes = "chimes";
        private const string cpSelectMode = "selectMode";
        private const string cpRepeatRange = "repeatRange";
        private const string caChimes = "Selected Chime";
        private const string caRepeat = "Repeat Chime Number (1-10)";
        private const string caSelectMode = "Select Chime";
        private const string caToggle = "toggle";

        /// <summary>
        /// Static because it is passed to the base constructor call, where instance members are not
        /// yet usable; every Extension instance shares this one object.
        /// </summary>
        private static SOLNOTECBaseDevice _device = new SOLNOTECBaseDevice
        {
            debugPrefix = "NAXChimes",
            licenseKey = "naxc",
            Name = "NAX Chimes",
            ui = "",
            URL = "https://products.example/nax-chimes/",
            isExtension = true,
            isSerial = false,
            promptScreen = false,
            promptPin = false,
            promptClick = false,
            promptTileOnly = false,
            promptTransition = false,
            promptAuto = false,
            promptStop = false,
            promptFields = false,
            promptFeedback = false,
            promptIcons = false,
            promptPolling = false,
            defClick = true,
            defFeedback = false,
            defHome = false,
            defRoom = true,
            defTileOnly = true,
            hasUi = false
        };
        private CPLLCSDKExtensionUIScreen _screen { get; set; }
        private CPLLCSDKExtensionUIEnableDisable _enabled { get; set; }

        /// <summary>
        /// Attributes are set up before properties; each of those methods catches and reports its
        /// own exceptions.
        /// </summary>
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
     : base(args, resources, _device)
        {
            try
            {
                this.Device = _device;
                establishAttributes();
                establishProperties();

            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }


        }

        private void establishLicense(string key)
        {
            _license.setID(key);
        }

        /// <summary>
        /// endExtension receives ApplyConfigurationItems, the override that later reacts to applied
        /// configuration.
        /// </summary>
        private void establishAttributes()
        {
            try
            {
                beginExtension(false, isTesting);
                nd.establishIP("", 80, "chdevice", "");
                nd.addStep("SOLNOTEC");
                standardPromptsExtension();
                // The enable/disable control adds its own prompts here and reads them back in
                // ApplyConfigurationItems through retrieveAttributes.
                _enabled = new CPLLCSDKExtensionUIEnableDisable(this);
                _enabled.establishAttributes();

                endExtension(ApplyConfigurationItems);
            }
            catch (Exception e)
            {
                onException("establishAttributes", e);
            }
        }


        private void establishProperties()
        {

            try
            {
                beginProperties("");

                // The range runs from 1 to 10 in steps of 1, matching the "(1-10)" label, and the
                // chime action's repeat parameter names this property as its range.
                Properties[cpRepeatRange] = new SOLNOTECProperty<DriverEntityValueRange>(this, cpRepeatRange, null, null, null, null, false, true, false, null);
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties[cpRepeatRange]).Value = new DriverEntityValueRange((double)1, (double)10, (double)1);

             }
            catch (Exception e)
            {
                onException("establishProperties", e);
            }

        }


        /// <summary>
        /// Runs again on every successful apply, so the existing chime action is removed before it
        /// is re-created.
        /// </summary>
        private void establishActions()
        {
            beginActions(_device.debugPrefix);

            SOLNOTECAction.Remove(this, caChimes);
            Actions[caChimes] = new SOLNOTECAction(this, caChimes, caSelectMode);
            // The chime parameter draws its choices from the presentValues property filled in
            // ApplyConfigurationItems.
            Actions[caChimes].AddParameter<string>(caChimes, null, null, cpPresentValues, false, false, null, null);
            Actions[caChimes].AddParameter<long>(caRepeat, cpRepeatRange, null, null, false, false, null, null);
            Actions[caChimes].Create(true, false);
            Actions[caChimes].onExecuted += (string s, IDictionary<string, DriverEntityValue> a) =>
            {
                try
                {
                    // When unlicensed or disabled, the action returns without playing anything or
                    // logging.
                    if (!isLicensed || !isEnabled)
                    {
                        return;
                    }

                    string chimeName = a[caChimes].GetValue<string>();
                    // The repeat count arrives as a long and is narrowed to int for playChime.
                    int repeatTimes = (int)a[caRepeat].GetValue<long>();

                    // Find returns null for an unknown name, which plays nothing.
                    SOLNOTEC.Devices.CPLLCNAXChime chime = _keeper.Chimes.Find(x => { return x.name == chimeName; });
                    if (chime == null)
                    {
                        onConsole($"unknown chime [{chimeName}]");
                        return;
                    }
                    onConsole($"&&&&&&&&&&&&&  {chimeName} {chime.slot}");
                    // The lookup above runs before the keeper is replaced. Each play opens a fresh
                    // link with the stored credentials.
                    _keeper?.Dispose();
                    _keeper = new Devices.CPLLCNAXChimes();
                    _keeper.onException += onException;
                    _keeper.Link(_ip, _un, _pw, false);
                    _keeper.playChime(chime.slot,  repeatTimes);
                }
                catch (Exception e)
                {
                    onException("establishActions", e);
                }
            };
        }

        private void establishEvents()
        {
            beginEvents(_device.debugPrefix);

        }

        /// <summary>
        /// Host and credentials read on each successful apply and reused by the chime action to
        /// relink the keeper.
        /// </summary>
        private string _ip { get; set; }
        private string _un { get; set; }
        private string _pw { get; set; }

        private SOLNOTEC.Devices.CPLLCNAXChimes _keeper { get; set; }

        /// <summary>
        /// The base handler runs first. Nothing below it runs unless eDict is empty afterward, and
        /// onEnd and the return value are reached in every case except an exception, which skips
        /// onEnd.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole($"CPLCLSDKExtension ApplyConfigurationItems [{action}]:[{stepId}] *** 2 ***");
                base.ApplyConfigurationItems(action, stepId, values);
                if (eDict.Count == 0)
                {
                    onConsole($"**** isTesting {isTesting}")  ;
                    _enabled.retrieveAttributes();
                    // Configuration values are read by their prompt keys.
                    _ip = nd.getString("_Host_");
                    _un = nd.getString("_Username_");
                    _pw = nd.getString("_Password_");

                    // A new keeper is created on every successful apply; the previous one is
                    // disposed first.
                    _keeper?.Dispose();
                    _keeper = new Devices.CPLLCNAXChimes();
                    // Keeper console output is only wired while testing; exceptions are always
                    // forwarded.
                    if (isTesting)
                    {
                        _keeper.onConsole += onConsole;
                    }
                    _keeper.onException += onException;
                    // If linking fails, no chime list, action or events are published for this
                    // apply.
                    if (_keeper.Link(_ip, _un, _pw, isTesting))
                    {
                        onConsole($"**** {_keeper.Chimes.Count}");
                        foreach (var chime in _keeper.Chimes)
                        {
                            onConsole($"{chime}");
                        }
                        // Existing chime properties are removed so that a repeated apply replaces
                        // them rather than adding a second copy.
                        if (Properties.ContainsKey(cpPresentValues))
                        {
                            Properties[cpPresentValues].Remove();
                        }
                        if (Properties.ContainsKey(cpChimes))
                        {
                            Properties[cpChimes].Remove();
                        }

                        Properties[cpPresentValues] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(this, cpPresentValues, null, null, null, null, false, true, false, null);
                        var property = (SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)Properties[cpPresentValues];
                        var chimes = new List<DriverEntityAvailableValue>();
                        foreach (var chime in _keeper.Chimes)
                        {
                            // Chimes with an empty or null name are left out; each remaining name
                            // is passed for both arguments of the available value.
                            if (!String.IsNullOrEmpty(chime.name))
                            {
                                chimes.Add(CPLLCIO.CreateAvailableValue(chime.name, chime.name));
                            }
                        }
                        property.Value = chimes;
                        // Actions are registered only after presentValues is filled, since the
                        // chime parameter refers to it.
                        establishActions();
                        establishEvents();
                    }
                }
                onEnd();
            }
            catch (Exception e)
            {
                onException("ConfigurationItemErrors", e);
            }
            // Reached even after an exception, so a result is always returned to the framework.
            return handleApplyConfigurationItemsReturn();


        }

        /// <summary>
        /// Does nothing while an error is pending, during initialization, or without a licence.
        /// Otherwise it sets the icons and the controls flag in one batched update and marks the
        /// extension initialized.
        /// </summary>
        public override void onInitialize()
        {
            try
            {
                onConsole($"onInitialize HE:{_hasError} INZG:{initializing}  L:{_license.isLicensed}");
                if (!_hasError && !initializing)
                {
                    if (!_license.isLicensed)
                    {
                        return;
                    }
                    using (PropertyChangeTracker.StartBatchedUpdate(false))
                    {
                        ((SOLNOTECProperty<string>)Properties["mainIcon"]).Value = "icArriveHome";
                        ((SOLNOTECProperty<string>)Properties["secIcon"]).Value = "";
                        ((SOLNOTECProperty<bool>)Properties["controls"]).Value = true;
                    }
                    isInitialized = true;
                }

            }
            catch (Exception e)
            {
                onException("onInitialize", e);
            }

        }

        /// <summary>
        /// The first licensed update without errors runs onInitialize if it has not completed.
        /// Every such update then sets the main icon again in a batched update.
        /// </summary>
        public override void onUpdate()
        {
            onConsole($"onUpdate HE:{_hasError} INZG:{initializing}  L:{_license.isLicensed}");
            if (!_hasError && !initializing)
            {
                if (!_license.isLicensed)
                {
                    return;
                }
                if (!isInitialized)
                {
                    onInitialize();
                }
                using (PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    ((SOLNOTECProperty<string>)Properties["mainIcon"]).Value = "icArriveHome";
                }

            }
        }



    }
}
