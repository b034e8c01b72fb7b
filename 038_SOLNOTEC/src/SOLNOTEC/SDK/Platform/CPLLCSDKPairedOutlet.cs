/*
 * Presents a relay device as a switched outlet with On and Off states shown by power icons. The
 * constructor writes labels, prompt choices and defaults onto the device, including action and
 * event support, then builds CPLLCSDKDeviceRelay from it with ApplyConfigurationItems as the
 * configuration callback. A configuration pass that leaves eDict empty rereads attributes, builds
 * actions, events and initial state, republishes the definition and starts a poll for polling
 * devices. Update runs the initial and the regular UI refresh back to back, while onInitialize and
 * onUpdate each run only one of them.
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
    public class CPLLCSDKPairedOutlet : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Tag used at the start of this class's console messages and as the device's debug prefix.
        /// </summary>
        const string Paired = "CPLLCSDKPairedOutlet";
        SOLNOTECRelayDevice _device { get; set; }
        CPLLCSDKDeviceRelay _sdk { get; set; }

        public override string ToString()
        {
            return "CPLLCSDKPairedOutlet " + _device.Name;

        }

        public CPLLCSDKPairedOutlet(CPLLCSDKPlatform owner,
            SOLNOTECRelayDevice device, bool testing = false) : base(owner,  device.ID)
        {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Outlet;
            _device.debugPrefix = Paired;
            _device.ui = "Relay";

            _device.coverType = "Outlet";
            _device.uiTitle = "^Outlet";
            _device.isDevice = true;


            _device.iconClose = "icPower";
            _device.textClose = "On";
            _device.uiClose = "^On";
            _device.uiCloseFeedback = "^On";
            _device.hasClose = true;

            _device.iconOpen = "icPowerDisabled";
            _device.textOpen = "Off";
            _device.uiOpen = "^Off";
            _device.uiOpenFeedback = "^Off";
            _device.hasOpen = true;

            _device.promptScreen = true;
            _device.promptClick = true;
            _device.promptFields = false;
            _device.promptPin = true;
            _device.promptAuto = true;
            _device.promptFeedback = false;
            _device.promptTileOnly = true;
            _device.promptPolling = false;
            _device.promptIcons = false;

            _device.defClick = true;
            _device.defFeedback = false;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly  = true;
            _device.defAuto = "Off";
            _device.useOnlyFeedback = false;
            _device.forceFeedback = false;
            _device.isExtension = false;
            _device.isMinutes = true;
            
            // Action and event support is set on the device before the helper below is constructed
            // from it.
            _device.hasActions= true;
            _device.hasEvents= true;
            // The helper receives Base, which is this object, and the fully configured device.
            // Attributes are registered first with ApplyConfigurationItems as their handler, then
            // properties, then the enable/disable events.
            _sdk = new CPLLCSDKDeviceRelay(Base, _device);
            _sdk.establishAttributes(ApplyConfigurationItems);
            _sdk.establishProperties();
            establishEventsEnableDisable("Extension");
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only _device is reassigned; Device and _sdk are not changed.
            _device = (SOLNOTECRelayDevice)device;
        }


        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Console forwarding and _name are set only in testing mode; exception forwarding is
            // always attached.
            if (isTesting)
            {
                _name = _device.Name;
                nd.onConsole += onConsole;
                _sdk.onConsole += onConsole;
            }

            nd.onException += onException;
            _sdk.onException += onException;

            // The helper is linked after its handlers are attached, so reports raised during
            // linking reach this object.
            _sdk.Link();


        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId, IDictionary<string, DriverEntityValue?> values)
        {

            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // For step LMRQ the method returns null before the base handler runs.
            if (stepId == "LMRQ") return null;
            base.ApplyConfigurationItems(action, stepId, values);

            // This runs only when the base pass leaves eDict empty. Attributes are retrieved,
            // actions and events are established, then initialization runs. Then the definition
            // change is raised and onEnd is called, in that order.
            if (eDict.Count == 0)
            {
                _sdk.RetrieveAttributes();
                _sdk.establishActions();
                _sdk.establishEvents();
                _sdk.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                // Polling devices get a pollingUpdate call right after setup.
                if (_device.hasPolling) _device.pollingUpdate();
            }
          
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Does in one call the same helper work as onInitialize followed by onUpdate: the initial
        /// UI pass first, then the regular refresh.
        /// </summary>
        public override void Update()
        {
            _sdk.updateUIInitialize();
            _sdk.updateUI();
        }



        /// <summary>
        /// The helper's initial UI pass on its own.
        /// </summary>
        public override void onInitialize()
        {
            _sdk.updateUIInitialize();
        }

        /// <summary>
        /// The helper's regular UI refresh on its own.
        /// </summary>
        public override void onUpdate()
        {
            _sdk.updateUI();
        }





    }
}
