/*
 * Presents a relay device as a presence sensor that shows HOME or AWAY. The constructor sets
 * labels and flags on the relay, enables events but not actions, and builds a CPLLCSDKDeviceRelay
 * adapter that calls back into ApplyConfigurationItems for each configuration step. Link forwards
 * only the adapter's console and exception events before linking it. Once the base class has
 * handled a step and eDict is empty, the adapter's attributes, actions, events and initialization
 * are set up. The definition change is then raised, and polling starts when enabled. onInitialize
 * and onUpdate refresh the UI.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedPerson : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice prd;
        private CPLLCSDKDeviceRelay device;

        public CPLLCSDKPairedPerson(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;

            prd = device;
            this.Base = this;

            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Sensor;

            prd.debugPrefix = "CPLLCSDKPairedPerson:";
            prd.ui = "ShowBoolean";
            prd.hasAuto = false;
            // Only the feedback texts carry HOME and AWAY. The button texts uiOpen and uiClose are
            // empty, as is uiTitle.
            prd.coverType = "Presence";
            prd.uiTitle = "";
            prd.iconClose = "N/A";
            prd.textClose = "AWAY";
            prd.uiClose = "";
            prd.uiCloseFeedback = "AWAY";
            prd.iconOpen = "Person";
            prd.textOpen = "HOME";
            prd.uiOpen = "";
            prd.uiOpenFeedback = "HOME";
            prd.promptScreen = true;
            prd.promptClick = false;
            prd.promptFields = true;
            prd.promptPin = false;
            prd.promptAuto = false;
            prd.promptFeedback = false;
            prd.promptTileOnly = false;
            prd.promptPolling = false;
            prd.promptIcons = false;
            prd.defClick = false;
            prd.defFeedback = false;
            prd.defHome = false;
            prd.defRoom = true;
            prd.defTileOnly = true;
            prd.defAuto = "Tile";
            prd.hasEvents = true;
            prd.hasActions = false;
            prd.isExtension = false;

            // Every flag is set before the adapter is created, so the relay passed in already
            // carries them.
            this.device = new CPLLCSDKDeviceRelay(this.Base, prd);
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishProperties();
            establishEventsEnableDisable("SDK_DEVICE");
        }

        public override string ToString() //DEBUG
        {
            return "CPLLCSDKPairedPerson: " + prd.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device) //DEBUG
        {
            // Only the local field is replaced; this.Device and the adapter keep their objects.
            // The cast throws for a non-relay device.
            prd = (SOLNOTECRelayDevice)device;
        }

        public override void Link() //DEBUG
        {
            onConsole(string.Format("{0} Link: isTesting={1}", "CPLLCSDKPairedPerson:", isTesting));

            // Console forwarding is added only while testing. Here nd gets no handlers; only the
            // adapter's events are forwarded.
            if (isTesting)
            {
                _name = prd.Name;
                device.onConsole += onConsole;
            }

            device.onException += onException;

            device.Link();
        }

        string _tag;
        string _group;
        string _subgroup;
        string _description;

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} ApplyConfigurationItems; device={1}; action={2}; stepId={3}", "CPLLCSDKPairedPerson:", prd.Name, action, stepId));
            // The closing step returns null without calling the base class.
            if (stepId == "SDK_DEVICE_DONE")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // Setup runs only when eDict is empty after the base call. Polling is started last,
            // only when hasPolling is set.
            if (eDict.Count == 0)
            {
                device.RetrieveAttributes();
                device.establishActions();
                device.establishEvents();
                device.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (prd.hasPolling)
                    prd.pollingUpdate();
            }

            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize() //DEBUG
        {
            device.updateUIInitialize();
        }

        public override void onUpdate()
        {
            // Each refresh is logged with the relay's name before the adapter updates the UI.
            onConsole("--CPLLCSDKPairedPerson.update: " + prd.Name + " ACTIONS");
            device.updateUI();
        }
    }
}
