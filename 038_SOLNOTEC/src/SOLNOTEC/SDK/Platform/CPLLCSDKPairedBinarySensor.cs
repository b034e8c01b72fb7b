/*
 * Wraps a relay device so the platform shows it as a binary sensor. The constructor fills the
 * device with sensor labels, icons, prompt flags and defaults, then builds a CPLLCSDKDeviceRelay
 * around it and registers attributes and properties, passing ApplyConfigurationItems as the
 * configuration callback. Link runs after construction: it attaches the console and exception
 * handlers and then links the SDK wrapper. When a configuration step leaves eDict empty,
 * ApplyConfigurationItems finishes setup in a fixed order, and onInitialize and onUpdate pass UI
 * refreshes to the wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SimplSharpNewtonsoft;


namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Prefix for this class's own console messages; the device's debugPrefix set in the
        /// constructor is a different string.
        /// </summary>
        private const string Paired = "CPLLCSDKPairedBinarySensor";
        /// <summary>
        /// updateDevice replaces only this field; the Device property set in the constructor keeps
        /// the first object.
        /// </summary>
        private SOLNOTECRelayDevice _device { get; set; }
        private CPLLCSDKDeviceRelay _sdk { get; set; }

        public override string ToString()
        {
            return "CPLLCSDKPairedBinarySensor " + _device.Name;
        }
        /// <summary>
        /// device must not be null, because device.ID is read for the base call before the body
        /// runs.
        /// </summary>
        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            _device = device;
            this.Base = this;
            Entity = this;
            this.isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Sensor;
            _device.debugPrefix = "CPLLCSDKBinarySensor";
            _device.ui = "Relay";
            _device.hasAuto = false;
            _device.coverType = "Binary Sensor";
            _device.uiTitle = "^BinarySensor";

            // The close side of the relay carries the Detected state and the open side carries
            // Clear, both as icon, text and feedback.
            _device.iconClose = "icPower";
            _device.textClose = "Detected";
            _device.uiClose = "Detected";
            _device.uiCloseFeedback = "Detected";
            _device.hasClose = true;

            _device.iconOpen = "icPowerDisabled";
            _device.textOpen = "Clear";
            _device.uiOpen = "Clear";
            _device.uiOpenFeedback = "Clear";
            _device.hasOpen = true;

            // Only the screen and field prompts are on, yet defTileOnly is still set true below.
            _device.promptScreen = true;
            _device.promptClick = false;
            _device.promptFields = true;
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
            _device.defAuto = "Off";

            _device.isExtension = false;


            // The wrapper is created only after every device field above is set, so it gets the
            // finished device; properties are set up after attributes.
            _sdk = new CPLLCSDKDeviceRelay(this.Base, _device);
            _sdk.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            _sdk.establishProperties();

            establishEventsEnableDisable("Extension");
        }

        /// <summary>
        /// The cast throws InvalidCastException if the new device is not a SOLNOTECRelayDevice.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            _device = (SOLNOTECRelayDevice)device;
        }

        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Console messages from nd and the wrapper are forwarded only in testing mode, but
            // exception forwarding is attached in every mode.
            if (isTesting)
            {
                _name = _device.Name;

                this.nd.onConsole += onConsole;
                this._sdk.onConsole += onConsole;
            }

            this.nd.onException += onException;
            this._sdk.onException += onException;

            // The wrapper is linked last, so both handlers are attached before it runs.
            _sdk.Link();
        }

        private string _closedIcon { get; set; }
        private string _closedText { get; set; }

        private String _openedIcon { get; set; }

        private String _openedText { get; set; }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // A step with id LMRQ returns null at once, skipping both the base handling and the
            // finishing work.
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);
            // The finishing work runs only when eDict is empty after the base call. Attributes are
            // read before actions and events are built, and the definition change is raised only
            // after initialization.
            if (eDict.Count == 0)
            {

                _sdk.RetrieveAttributes();

                _sdk.establishActions();
                _sdk.establishEvents();
                _sdk.handleInitialization();


                base.RaiseDefinitionChangedEvent();

                onEnd();

                if (_device.hasPolling)
                {
                    _device.pollingUpdate();
                }
            }

            // Every path except LMRQ returns the result of handleApplyConfigurationItemsReturn.
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            _sdk.updateUIInitialize();

        }

        public override void onUpdate()
        {
            onConsole($"{Paired}[{_device.Name}] onUpdate");

            _sdk.updateUI();
        }
    }
}
