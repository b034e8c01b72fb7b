/*
 * Wraps a CPLLCHVACDevice as an HVAC entity. The constructor copies the testing flag onto the
 * device, sets the prompt flags and defaults without any button labels, then builds a
 * CPLLCSDKDeviceHVAC and registers attributes and properties, with ApplyConfigurationItems as the
 * configuration callback. Link wires console and exception handlers and links the wrapper. When
 * configuration leaves eDict empty, ApplyConfigurationItems completes setup, logs a second message
 * after onEnd and starts polling if the device has it.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;


namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedHVAC : CPLLCSDKPlatformExtension
    {
        private const string Paired = "CPLLCSDKPairedHVAC";
        private CPLLCHVACDevice _device { get; set; }
        private CPLLCSDKDeviceHVAC _sdk { get; set; }


        public override string ToString()
        {
            return "CPLLCSDKPairedHVAC " + _device.Name;
        }
        /// <summary>
        /// device must not be null, because device.ID is read for the base call.
        /// </summary>
        public CPLLCSDKPairedHVAC(CPLLCSDKPlatform owner, CPLLCHVACDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            _device = device;
            this.Base = this;
            Entity = this;
            isTesting = testing;
            // The testing flag is also copied to the device itself, which only this paired type
            // does.
            _device.isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Hvac;
            _device.debugPrefix = Paired;
            _device.hasAuto = false;
            // coverType takes the device's own name rather than a fixed label, so it holds
            // whatever Name is at construction.
            _device.coverType = _device.Name;

            _device.promptScreen = true;
            _device.promptClick = false;
            _device.promptFields = false;
            _device.promptPin = true;
            _device.promptAuto = false;
            _device.promptFeedback = false;
            _device.promptTileOnly = false;
            _device.promptPolling = false;
            _device.promptIcons = false;

            // Only screen and PIN prompts are offered, and defAuto keeps whatever value the device
            // already holds.
            _device.defClick = false;
            _device.defFeedback = false;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly = false;

             _device.isExtension = false;



            _sdk = new CPLLCSDKDeviceHVAC(this.Base, _device);

            _sdk.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            _sdk.establishProperties();

            establishEventsEnableDisable("Extension");
        }

        /// <summary>
        /// The cast throws InvalidCastException for any device that is not a CPLLCHVACDevice.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            _device = (CPLLCHVACDevice)device;
        }

        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Console forwarding from nd and the wrapper is attached only when testing; exception
            // forwarding is attached in every mode.
            if (isTesting)
            {
                _name = _device.Name;

                this.nd.onConsole += onConsole;
                this._sdk.onConsole += onConsole;
            }

            this.nd.onException += onException;
            this._sdk.onException += onException;

            _sdk.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // Messages here use the device's debugPrefix, which the constructor set to the same
            // value as Paired.
            onConsole($"{_device.debugPrefix}[{_device.Name}] ApplyConfigurationItems {action}:{stepId} *** 2 ***");
            // A step with id LMRQ returns null and skips the base call.
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);
            // Attributes are read before actions and events are built, and the definition change
            // is raised before onEnd and the second log line.
            if (eDict.Count == 0)
            {

                _sdk.RetrieveAttributes();
                _sdk.establishActions();
                _sdk.establishEvents();
                _sdk.handleInitialization();

                base.RaiseDefinitionChangedEvent();

                onEnd();
                onConsole($"{_device.debugPrefix}[{_device.Name}] ApplyConfigurationItems Configuration *** 2 ***");

                if (_device.hasPolling)
                {
                    _device.pollingUpdate();
                }
            }

            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            _sdk.updateUIInitialize();
        }

        public override void onUpdate()
        {
            _sdk.updateUI();
        }
    }
}
