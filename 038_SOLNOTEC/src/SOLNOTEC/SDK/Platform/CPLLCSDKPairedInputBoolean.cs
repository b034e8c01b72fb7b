/*
 * Presents a relay device as a two-state sensor whose closed state reads "Detected" and open state
 * "Clear". The constructor writes display, prompt and default settings onto the device, then
 * builds a CPLLCSDKDeviceRelay helper from that same device. Configuration arrives through
 * ApplyConfigurationItems, which is handed to the helper as its callback. Once a base pass leaves
 * eDict empty, actions, events and initial state are built and the definition is republished. Link
 * attaches the log and exception handlers and links _sdk, while onInitialize and onUpdate only
 * forward to the helper's UI refresh.
 */
using SOLNOTEC.SDK.Device;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Utilities;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.Property;
using Crestron.DeviceDrivers.SDK.Requests;
using Crestron.DeviceDrivers.SDK.Sync;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.Definitions;
using Crestron.SimplSharp;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedInputBoolean : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Tag placed at the start of this class's console messages.
        /// </summary>
        const string Paired = "CPLLCSDKPairedInputBoolean";
        SOLNOTECRelayDevice _device { get; set; }
        CPLLCSDKDeviceRelay _sdk { get; set; }

        public override string ToString()
        {
            return "CPLLCSDKPairedInputBoolean " + _device.Name;

        }

        public CPLLCSDKPairedInputBoolean(CPLLCSDKPlatform owner,
            SOLNOTECRelayDevice device, bool testing = false) : base(owner,  device.ID)
        {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Sensor;
            // The debug prefix differs from the Paired tag, so messages from the device side read
            // CPLLCSDKInputBoolean.
            _device.debugPrefix = "CPLLCSDKInputBoolean";
            _device.ui = "Relay";
            _device.hasAuto = false;

            _device.coverType = "Toggle";
            _device.uiTitle = "^Toggle";
            _device.isDevice = true;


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

            _device.promptScreen = true;
            _device.promptClick = true;
            _device.promptFields = true;
            _device.promptPin = true;
            _device.promptAuto = true;
            _device.promptFeedback = false;
            _device.promptTileOnly = true;
            _device.promptPolling = false;
            _device.promptIcons = true;

            _device.defClick = true;
            _device.defFeedback = false;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly  = true;


            _device.defAuto = "Off";


            _device.isExtension = false;

            // The helper is created only after every device flag above is set, and it receives
            // Base, which is this object. Attributes are registered before properties, and
            // ApplyConfigurationItems becomes the handler for later configuration steps.
            _sdk = new CPLLCSDKDeviceRelay(Base, _device);
            _sdk.establishAttributes(ApplyConfigurationItems);
            _sdk.establishProperties();
            establishEventsEnableDisable("Extension");
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only _device is reassigned here; Device and _sdk are not touched.
            _device = (SOLNOTECRelayDevice)device;
        }


        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Console forwarding and _name are set only in testing mode; the exception forwarding
            // below is always attached.
            if (isTesting)
            {
                _name = _device.Name;
                nd.onConsole += onConsole;
                _sdk.onConsole += onConsole;
            }

            nd.onException += onException;
            _sdk.onException += onException;

            // The helper is linked last, after its handlers are attached, so anything it reports
            // while linking reaches this object.
            _sdk.Link();

        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // For step LMRQ the method returns null at once, skipping both the base handler and
            // the build-out below.
            if (stepId == "LMRQ") return null;
            base.ApplyConfigurationItems(action, stepId, values);



            // The build-out runs only when the base pass leaves eDict empty; otherwise the call
            // just returns the base result. Actions and events are created before
            // handleInitialization, and RaiseDefinitionChangedEvent then publishes the finished
            // definition.
            if (eDict.Count == 0)
            {
                    _sdk.establishActions();
                    _sdk.establishEvents();
                    _sdk.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                // Polling devices get a pollingUpdate call right after setup completes.
                if (_device.hasPolling) _device.pollingUpdate();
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
