/*
 * Presents a relay device as a boolean sensor entity whose two states are labelled ON and OFF on a
 * toggle tile. The constructor fixes display, prompt and default flags on the relay. It then
 * builds a CPLLCSDKDeviceRelay adapter and gives it ApplyConfigurationItems as the configuration
 * callback. Link wires console and exception events, then links the adapter. When a configuration
 * step leaves eDict empty, the adapter's actions, events and initialization are set up, the
 * definition change is raised, and polling starts if enabled. onInitialize and onUpdate refresh
 * the UI through the adapter.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedInputBoolean : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice hd;
        private CPLLCSDKDeviceRelay device;

        public CPLLCSDKPairedInputBoolean(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;

            hd = device;
            this.Base = this;

            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Sensor;

            // Open maps to ON and close maps to OFF, each with its own icon, button text and
            // feedback text. hasOpen and hasClose enable both states.
            hd.debugPrefix = "CPLLCSDKPairedInputBoolean:";
            hd.ui = "ShowBoolean";
            hd.hasAuto = false;
            hd.coverType = "SensorBoolean";
            hd.uiTitle = "Toggle";
            hd.isDevice = true;
            hd.iconClose = "RedStop";
            hd.textClose = "OFF";
            hd.uiClose = "OFF";
            hd.uiCloseFeedback = "OFF";
            hd.hasClose = true;
            hd.iconOpen = "Shade-Open";
            hd.textOpen = "ON";
            hd.uiOpen = "ON";
            hd.uiOpenFeedback = "ON";
            hd.hasOpen = true;
            hd.promptScreen = true;
            hd.promptClick = true;
            hd.promptFields = true;
            hd.promptPin = true;
            hd.promptAuto = true;
            hd.promptFeedback = false;
            hd.promptTileOnly = true;
            hd.promptPolling = false;
            hd.promptIcons = true;
            hd.defClick = true;
            hd.defFeedback = false;
            hd.defHome = false;
            hd.defRoom = true;
            hd.defTileOnly = true;
            hd.defAuto = "Tile";
            hd.isExtension = false;

            // The adapter is built only after all flags are set, so the relay it receives already
            // carries them. Its attributes use ApplyConfigurationItems as the callback for
            // configuration steps.
            this.device = new CPLLCSDKDeviceRelay(this.Base, hd);
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishProperties();
            establishEventsEnableDisable("SDK_DEVICE");
        }

        public override string ToString() //DEBUG
        {
            return "CPLLCSDKPairedOutlet: " + hd.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device) //DEBUG
        {
            // Only the local field is replaced; this.Device and the adapter keep what they were
            // given. A device of another type makes the cast throw InvalidCastException.
            hd = (SOLNOTECRelayDevice)device;
        }

        public override void Link() //DEBUG
        {
            onConsole(string.Format("{0} Link: isTesting={1}", "CPLLCSDKPairedInputBoolean:", isTesting));

            // While testing, console output from the poller nd and from the adapter is forwarded.
            // Exceptions from both are forwarded in every case, and each call adds the handlers
            // again.
            if (isTesting)
            {
                _name = hd.Name;
                nd.onConsole += onConsole;
                device.onConsole += onConsole;
            }

            nd.onException += onException;
            device.onException += onException;

            device.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} ApplyConfigurationItems; device={1}; action={2}; stepId={3}", "CPLLCSDKPairedInputBoolean:", hd.Name, action, stepId));
            // The closing step returns null immediately, without the base call or the setup below.
            if (stepId == "SDK_DEVICE_DONE")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // This setup block starts at establishActions and makes no RetrieveAttributes call.
            // Definition change and onEnd follow initialization, and polling starts last, only
            // when hasPolling is set.
            if (eDict.Count == 0)
            {
                device.establishActions();
                device.establishEvents();
                device.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (hd.hasPolling)
                    hd.pollingUpdate();
            }

            return handleApplyConfigurationItemsReturn();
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
