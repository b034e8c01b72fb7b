/*
 * Wraps an HVAC device as a platform extension entity. The constructor sets prompt and default
 * flags on the device. It then builds a CPLLCSDKDeviceHVAC adapter on that device and passes this
 * class's ApplyConfigurationItems to the adapter as its configuration callback. Link forwards
 * console and exception events and links the adapter. The base class handles each configuration
 * step first. Once eDict is empty, the adapter's attributes, actions, events and initialization
 * are set up, the definition change is raised, and polling starts if the device polls.
 * onInitialize and onUpdate push state to the UI through the adapter.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedHVAC : CPLLCSDKPlatformExtension
    {
        private CPLLCHVACDevice hd;
        private CPLLCSDKDeviceHVAC device;

        public CPLLCSDKPairedHVAC(CPLLCSDKPlatform owner, CPLLCHVACDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;

            hd = device;
            this.Base = this;

            Entity = this;
            isTesting = testing;

            // The testing flag is copied onto the device too, so the entity and the device object
            // both carry it.
            hd.isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Hvac;

            hd.debugPrefix = "CPLLCSDKPairedHVAC:";
            hd.hasAuto = false;
            // The cover type comes from the device's own name, not from a fixed string.
            hd.coverType = hd.Name;
            hd.promptScreen = true;
            hd.promptClick = false;
            hd.promptFields = false;
            hd.promptPin = true;
            hd.promptAuto = false;
            hd.promptFeedback = false;
            hd.promptTileOnly = false;
            hd.promptPolling = false;
            hd.promptIcons = false;
            hd.defClick = false;
            hd.defFeedback = false;
            hd.defHome = false;
            hd.defRoom = true;
            hd.defTileOnly = false;
            hd.isExtension = false;

            // The flags above are set first, so the device the adapter receives already carries
            // them. ApplyConfigurationItems is handed over as the callback, which routes later
            // configuration steps back into this class.
            this.device = new CPLLCSDKDeviceHVAC(this.Base, hd);
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishProperties();
            establishEventsEnableDisable("SDK_DEVICE");
        }

        public override string ToString() //DEBUG
        {
            return "CPLLCSDKPairedScene: " + hd.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device) //DEBUG
        {
            // Only the local field is replaced; this.Device and the adapter are not touched here.
            // The cast throws InvalidCastException for a device of another type.
            hd = (CPLLCHVACDevice)device;
        }

        public override void Link() //DEBUG
        {
            onConsole(string.Format("{0} Link: isTesting={1}", "CPLLCSDKPairedHVAC:", isTesting));

            // Console output is wired only while testing, but exception forwarding is wired in
            // every case. Each call adds the handlers again, so a second Link would deliver every
            // message twice.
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
            onConsole(string.Format("{0} ApplyConfigurationItems; device={1}; action={2}; stepId={3}", hd.debugPrefix, hd.Name, action, stepId));
            // The closing step returns null at once and skips both the base class and the setup
            // below.
            if (stepId == "SDK_DEVICE_DONE")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // Setup runs only when eDict is empty after the base call; otherwise the step's result
            // is returned with the device not yet set up. The definition change is raised after
            // actions and events exist, and polling starts last.
            if (eDict.Count == 0)
            {
                device.RetrieveAttributes();
                device.establishActions();
                device.establishEvents();
                device.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                onConsole(hd.debugPrefix + " " + hd.Name + ": host device is ready");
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
