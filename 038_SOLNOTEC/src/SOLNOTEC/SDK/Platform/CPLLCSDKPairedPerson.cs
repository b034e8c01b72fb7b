/*
 * Presents a relay device as a presence sensor with Home and Away states. Its state is labelled
 * only through feedback text: uiClose, uiOpen and uiTitle are empty, hasActions is false, and
 * click, pin and auto prompts are off. The constructor configures the device and builds
 * CPLLCSDKDeviceRelay with ApplyConfigurationItems as its configuration callback. Each
 * configuration pass that leaves eDict empty rereads attributes, builds actions and events,
 * initializes state and republishes the definition. Link links the helper without attaching nd
 * handlers, and onUpdate logs each call before forwarding to the helper.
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
    public class CPLLCSDKPairedPerson : CPLLCSDKPlatformExtension
    {
        const string Paired = "CPLLCSDKPairedPerson";
        SOLNOTECRelayDevice _device { get; set; }
        CPLLCSDKDeviceRelay _sdk { get; set; }

        public override string ToString()
        {
            return "CPLLCSDKPairedPerson " + _device.Name;

        }

        public CPLLCSDKPairedPerson(CPLLCSDKPlatform owner,
            SOLNOTECRelayDevice device, bool testing = false) : base(owner,  device.ID)
        {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory= Definitions.DeviceUxCategory.Sensor;
            // The debug prefix differs from the Paired tag, so messages from the device side read
            // CPLLCSDKPerson.
            _device.debugPrefix = "CPLLCSDKPerson";
            _device.ui = "Relay";
            _device.hasAuto = false;

            _device.coverType = "Person";
            _device.uiTitle = "";


            _device.iconClose = "icArriveHome";
            _device.textClose = "Home";
            _device.uiClose = "";
            _device.uiCloseFeedback = "^Home";

            _device.iconOpen = "icLeaveHome";
            _device.textOpen = "Away";
            _device.uiOpen = "";
            _device.uiOpenFeedback = "^Away";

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
            _device.defTileOnly  = true;
            _device.defAuto = "Off";

            _device.hasEvents = true;
            _device.hasActions = false;
            _device.isExtension = false;

            // The helper is built after every device flag above is set and receives Base, which is
            // this object. Attributes are registered first with ApplyConfigurationItems as their
            // handler, then properties, then the enable/disable events.
            _sdk = new CPLLCSDKDeviceRelay(Base, _device);
            _sdk.establishAttributes(ApplyConfigurationItems);
            _sdk.establishProperties();
            establishEventsEnableDisable("Extension");
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only _device is reassigned; Device and _sdk keep what the constructor gave them.
            _device = (SOLNOTECRelayDevice)device;
        }


        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // In testing mode only the helper's console output is forwarded. Here, unlike the
            // relay pairings that link nd, nd gets no console or exception handler at all.
            if (isTesting)
            {
                _name = _device.Name;

                _sdk.onConsole += onConsole;

            }

            _sdk.onException += onException;

            // The helper is linked after its exception handler is attached.
            _sdk.Link();
        }

        string _closedIcon { get; set; }
        string _closedText { get; set; }
        string _openedIcon { get; set; }
        string _openedText { get; set; }

        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // For step LMRQ the method returns null at once, skipping the base handler and the
            // build-out.
            if (stepId == "LMRQ") return null;
            base.ApplyConfigurationItems(action, stepId, values);



            // This runs only when the base pass leaves eDict empty. Attributes are retrieved
            // before actions and events are established, then initialization runs. After that the
            // definition change is raised and onEnd is called.
            if (eDict.Count == 0)
            {
                _sdk.RetrieveAttributes();
                    _sdk.establishActions();
                    _sdk.establishEvents();
                    _sdk.handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();
                // Polling devices get a pollingUpdate call once setup is finished.
                if (_device.hasPolling) _device.pollingUpdate();
            }

            return handleApplyConfigurationItemsReturn();
        }
 


        public override void onInitialize()
        {
            // The helper's initial UI pass.
            _sdk.updateUIInitialize();
        }

        public override void onUpdate()
        {
            // Every refresh is logged before the helper updates the UI.
            onConsole($"{Paired}[{_device.Name}] onUpdate");
            _sdk.updateUI();
        }





    }
}
