using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Driver entry point for the list-of-toggles tile; it fills the device settings and then
    /// drives a CPLLCSDKDeviceListRelays.
    /// </summary>
    public class Extension : CPLLCSDKExtension
    {
        private SOLNOTECListButtonsDevice _device { get; set; }

        private CPLLCSDKDeviceListRelays _sdk { get; set; }

        /// <summary>
        /// Static so it can be passed to the base constructor before instance fields exist; it
        /// supplies the debug prefix and licence key.
        /// </summary>
        static private readonly SOLNOTECBaseDevice _startUp = new SOLNOTECBaseDevice() { debugPrefix = "SOLNOTECTestListRelays", licenseKey = "tltoggles" };

        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
            : base(args, resources, _startUp)
        {
            try
            {
                _device = new SOLNOTECListButtonsDevice();
                Device = _device;

                this.Base = this;
                this.Entity = this;

                /*
                 * Extension specific variables. Typically this is where you define what category you want this to go into.
                 * and what you want to prompt for on screen. Please reference the SOLNOTECBaseDevice.cs file for variables available.
                 */

                _device.debugPrefix = _startUp.debugPrefix;
                _device.Name = _startUp.debugPrefix;

                _device.coverType = "Toggles";
                _device.ui = "Relay";
                _device.hasUi = true;
                _device.hasClose = true;
                _device.hasOpen = true;

                _device.promptScreen = true; // prompt for Screen Size definition
                _device.promptClick = false; // prompt for Click Enable ie. Flasher Light Switch
                _device.promptFields = false; // prompt for Custom Button Titles and Icons
                _device.promptPin = true;  // prompt for Pin Capability
                _device.promptAuto = false; // prompt for Auto Off
                _device.promptFeedback = false; // prompt for Feedback only use
                _device.promptTileOnly = false;  // prompt for Tile Only use
                _device.promptPolling = false;  // prompt for Passive Polling
                _device.promptIcons = true; // prompt for icon fields

                _device.defClick = false; // default value if not prompted
                _device.defFeedback = false; // default value if not prompted
                _device.defHome = false; // default value if not prompted
                _device.defRoom = true; // default value if not prompted
                _device.defTileOnly = false; // default value if not prompted
                _device.defAuto = "Off"; // default value if not prompted

                _device.isExtension = true; // Enables Touch Sample Calculations

                _device.isMinutes = true;  // use minutes or seconds for queries

                _device.isDevice = false;  // TM-RMS paints devices default or override if needed.
                _device.isTesting = isTesting;  // turn on logging and testing
                _device.usePress = false; // use press or touch of buttons or tiles
                _device.hasActive = true; // hide Extension and force use of standard Entity SetVisiblity Action
                _device.hasInactive = true; // hide standard entity SetVisiblity Action and use Extension
                _device.URL = "https://vendor.example/product/ui-tile-list-of-toggles/";
                _device.useSaveState = true;

                // The SDK is linked before attributes and properties are set up, so its handlers
                // exist by the time the properties are first written.
                _sdk = new CPLLCSDKDeviceListRelays(Base, _device, 10);
                if (isTesting)
                {
                    _sdk.onConsole += onConsole;
                }
                _sdk.onException += onException;
                _sdk.Link();
                _sdk.establishAttributes(ApplyConfigurationItems);
                _sdk.establishProperties();
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }

        }

        protected override Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors ApplyConfigurationItems(
            Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole(_device.debugPrefix + "[" + _device.Name + "] ApplyConfigurationItems " + action + ":" + stepId + " *** 2 ***");
                // Step "LMRQ" returns at once with no errors and skips base handling.
                if (stepId == "LMRQ")
                {
                    return (null);
                }
                base.ApplyConfigurationItems(action, stepId, values);
                // Actions, events and the definition-changed event are set up only once the base
                // applied the configuration with no errors in eDict.
                if (eDict.Count() == 0)
                {
                    onConsole(_device.debugPrefix + "[" + _device.Name + "] ApplyConfigurationItems Configuration *** 2 ***");
                    _sdk.RetrieveAttributes();
                    _sdk.handleInitialization();
                    _sdk.establishActions();
                    _sdk.establishEvents();
                    RaiseDefinitionChangedEvent();
                    onEnd();
                    onConsole(_device.debugPrefix + "[" + _device.Name + "] ApplyConfigurationItems Done +++ 2 ***");
                }
            }
            catch (Exception e)
            {

                onException("ConfigurationItemErrors", e);
            }
            return (handleApplyConfigurationItemsReturn());
        }

        public override void onInitialize()
        {
            _sdk.updateUIInitialize();
        }

        public override void onUpdate()
        {
            _sdk.updateUI();
        }

        public override void licenseStateChanged(bool state)
        {
            _sdk.licenseStateChanged(state);
        }
    }

    /// <summary>
    /// One toggle entry: its on/off state, a unit count and whether it is set by feedback.
    /// </summary>
    public class toggle
    {
        public Boolean state { get; set; }
        public long units { get; set; }
        public Boolean feedback { get; set; }

        public toggle() { }
    }

}
