/*
 * Presents a relay device as an outlet entity with open and close states and minute-based timing.
 * The constructor fixes labels, icons, prompts, defaults and feedback flags on the relay. It then
 * builds a CPLLCSDKDeviceRelay adapter that calls back into ApplyConfigurationItems for each
 * configuration step. Link wires console and exception events and links the adapter. Once the base
 * class has handled a step and eDict is empty, the adapter's attributes, actions, events and
 * initialization are set up, and polling starts when enabled. Update and onUpdate both refresh the
 * UI, and onInitialize sends the initial UI state.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedOutlet : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice rd;
        private CPLLCSDKDeviceRelay device;

        public CPLLCSDKPairedOutlet(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;

            rd = device;

            isTesting = testing;
            this.Base = this;

            Entity = this;
            // The relay gets the same testing flag as the entity.
            rd.isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Outlet;

            rd.debugPrefix = "CPLLCSDKPairedOutlet:";
            rd.ui = "ShowBoolean";
            rd.coverType = "Outlet";
            rd.uiTitle = "CLOSING";
            rd.isDevice = true;
            rd.iconClose = "RedStop";
            rd.textClose = "STOP";
            rd.uiClose = "DONE";
            rd.uiCloseFeedback = "DONE";
            rd.hasClose = true;
            rd.iconOpen = "Shade-Open";
            rd.textOpen = "Tile";
            rd.uiOpen = "PENDING";
            rd.uiOpenFeedback = "PENDING";
            rd.hasOpen = true;
            rd.promptScreen = true;
            rd.promptClick = true;
            rd.promptFields = false;
            rd.promptPin = true;
            rd.promptAuto = true;
            rd.promptFeedback = false;
            rd.promptTileOnly = true;
            rd.promptPolling = false;
            rd.promptIcons = false;
            rd.defClick = true;
            rd.defFeedback = false;
            rd.defHome = false;
            rd.defRoom = true;
            rd.defTileOnly = true;
            rd.defAuto = "Tile";
            // Both feedback flags are cleared explicitly, alongside the prompt and default
            // settings above.
            rd.useOnlyFeedback = false;
            rd.forceFeedback = false;
            //Extension
            rd.isExtension = false;
            rd.isMinutes = true;
            rd.hasActions = true;
            rd.hasEvents = true;

            // The adapter is created after every flag is set, so the relay it receives already
            // carries them.
            this.device = new CPLLCSDKDeviceRelay(this.Base, rd);
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishProperties();
            establishEventsEnableDisable("SDK_DEVICE");
        }

        public override string ToString() //DEBUG
        {
            return "CPLLCSDKPairedOutlet: " + rd.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device) //DEBUG
        {
            // Only this field is reassigned; this.Device and the adapter are unchanged. A
            // non-relay device makes the cast throw.
            rd = (SOLNOTECRelayDevice)device;
        }

        public override void Link() //DEBUG
        {
            onConsole(string.Format("{0} Link: isTesting={1}", "CPLLCSDKPairedOutlet:", isTesting));

            // Console output from nd and the adapter is forwarded only while testing. Exceptions
            // are forwarded in every case, and repeated calls add duplicate handlers.
            if (isTesting)
            {
                _name = rd.Name;
                nd.onConsole += onConsole;
                device.onConsole += onConsole;
            }

            nd.onException += onException;
            device.onException += onException;

            device.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} ApplyConfigurationItems; device={1}; action={2}; stepId={3}", "CPLLCSDKPairedOutlet:", rd.Name, action, stepId));
            // The closing step returns null straight away, bypassing the base class and the setup
            // block.
            if (stepId == "SDK_DEVICE_DONE")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // The setup steps run only when eDict is empty after the base call. The definition
            // change is raised after actions and events are established, and polling starts last.
            if (eDict.Count == 0)
            {
                device.RetrieveAttributes();
                device.establishActions();
                device.establishEvents();
                device.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (rd.hasPolling)
                    rd.pollingUpdate();
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Update and onUpdate both end in updateUI, so either entry point refreshes the UI the
        /// same way.
        /// </summary>
        public override void Update()
        {
            device.updateUI();
        }

        public override void onInitialize() //DEBUG
        {
            device.updateUIInitialize();
        }

        public override void onUpdate()
        {
            device.updateUI();
        }

    }
}
