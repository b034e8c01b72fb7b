using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Wraps a paired fireplace in the fireplace adapter: its tile switches the fireplace on and off and holds its
    /// flame height, fan and fan speed controls (and its lights' where the device has them).
    /// </summary>
    public class CPLLCSDKPairedFirePlace : CPLLCSDKPlatformExtension
    {
        private SOLNOTECFirePlaceDevice fd;
        private CPLLCSDKDeviceFirePlace device;

        /// <summary>
        /// Device, fd and the wrapper built below all start from this one device. The base is keyed
        /// by its ID.
        /// </summary>
        public CPLLCSDKPairedFirePlace(CPLLCSDKPlatform owner, SOLNOTECFirePlaceDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            fd = device;
            isTesting = testing;
            this.Base = this;
            Entity = this;
            fd.isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Outlet;

            fd.debugPrefix = "CPLLCSDKPairedFirePlace:";
            fd.ui = "ShowBoolean";
            fd.coverType = "Fireplace";
            fd.uiTitle = "^Fireplace";
            fd.isDevice = true;
            // The close side is the fireplace's On and the open side its Off. ui* fields take the
            // ^ texts and text* fields the plain words.
            fd.iconClose = "icFireplaceOn";
            fd.textClose = "On";
            fd.uiClose = "^On";
            fd.uiCloseFeedback = "^On";
            fd.hasClose = true;
            fd.iconOpen = "icFireplaceOff";
            fd.textOpen = "Off";
            fd.uiOpen = "^Off";
            fd.uiOpenFeedback = "^Off";
            fd.hasOpen = true;
            fd.promptScreen = true;
            fd.promptClick = true;
            fd.promptPin = true;
            fd.promptAuto = true;
            fd.promptTileOnly = true;
            fd.defClick = true;
            fd.defRoom = true;
            fd.defTileOnly = true;
            fd.defAuto = "Off";
            fd.isExtension = false;
            fd.isMinutes = true;
            fd.hasActions = true;
            fd.hasEvents = true;

            // Made only after every fd setting above is in place, so the wrapper is built from the
            // finished device.
            this.device = new CPLLCSDKDeviceFirePlace(this.Base, fd);
            // The wrapper's attributes call back into ApplyConfigurationItems below.
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishProperties();
            establishEventsEnableDisable("SDK_DEVICE");
            // The adapter sets up its PIN block as it links, before its events are made.
            establishEventsPinUnlockedLocked();
        }

        public override string ToString()
        {
            return "CPLLCSDKPairedFirePlace: " + fd.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only fd is replaced here. Device and the wrapper keep the object they were given.
            fd = (SOLNOTECFirePlaceDevice)device;
        }

        public override void Link()
        {
            // Console output is hooked only while testing; exceptions are always reported.
            if (isTesting)
            {
                _name = fd.Name;
                nd.onConsole += onConsole;
                device.onConsole += onConsole;
            }
            nd.onException += onException;
            device.onException += onException;
            device.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            // The closing step is accepted without applying anything.
            if (stepId == "SDK_DEVICE_DONE") return null;

            base.ApplyConfigurationItems(action, stepId, values);

            // Runs only when eDict is still empty after the base apply. Attributes are read before
            // actions and events are built from them, and the definition change is raised last.
            if (eDict.Count == 0)
            {
                device.RetrieveAttributes();
                device.establishActions();
                device.establishEvents();
                device.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
            }

            return handleApplyConfigurationItemsReturn();
        }

        // A pushed state sets every control from the device, then the UI.
        public override void Update()
        {
            device.update();
        }

        public override void onInitialize()
        {
            device.updateUIInitialize();
        }

        public override void onUpdate()
        {
            device.updateUI();
        }
    }
}
