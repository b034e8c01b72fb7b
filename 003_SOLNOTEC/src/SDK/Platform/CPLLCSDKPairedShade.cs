/*
 * Wraps a tri-state device as a shade entity with open, close and stop states. The constructor
 * sets labels, icons and timing options on the device, and copies the device's stop support into
 * the stop prompt. It then builds a CPLLCSDKDeviceTriState adapter that calls back into
 * ApplyConfigurationItems for each configuration step. Link forwards console and exception events
 * and links the adapter. Once the base class has handled a step and eDict is empty, the adapter
 * finishes setup and polling starts when enabled. Update, onInitialize and onUpdate each forward
 * to one adapter method.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedShade : CPLLCSDKPlatformExtension
    {
        private SOLNOTECTriStateDevice td;
        private CPLLCSDKDeviceTriState device;

        public CPLLCSDKPairedShade(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;

            td = device;
            this.Base = this;

            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Shade;

            // The device gets the same testing flag as the entity.
            td.isTesting = testing;

            td.debugPrefix = "CPLLCSDKPairedShade:";
            td.ui = "RgbShade";
            td.hasAuto = true;
            td.coverType = "Shade";
            td.uiTitle = "OPENING";
            td.isDevice = true;
            td.iconClose = "Shade-Close";
            td.textClose = "Close";
            td.uiClose = "CLOSE";
            td.uiCloseFeedback = "CLOSED"; //DEBUG used to display tile text
            td.uiClosing = "CLOSING"; //DEBUG used to display center text
            td.iconStop = "RedStop";
            td.textStop = "STOP";
            td.uiStop = "STOP";
            td.uiOpening = "OPENING"; //DEBUG used to display top text
            td.iconOpen = "Shade-Open";
            td.textOpen = "Open";
            td.uiOpen = "OPEN";
            td.uiOpenFeedback = "OPENED";
            td.promptScreen = true;
            td.promptTransition = true;
            // promptStop takes the device's hasStop value as it stands at construction; later
            // changes to hasStop do not reach it.
            td.promptStop = device.hasStop;
            td.isExtension = false;
            td.isMinutes = true;
            td.uiAutoMinutes = "OPEN IN MINUTES";
            td.uiAutoSeconds = "CLOSED IN SECONDS";

            // The adapter is built after all flags are set, so the device it receives already
            // carries them.
            this.device = new CPLLCSDKDeviceTriState(this.Base, td);
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishProperties();
        }

        public override string ToString() //DEBUG
        {
            return "CPLLCSDKPairedShade: " + td.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device) //DEBUG
        {
            // Only this field changes; this.Device and the adapter are left alone. A device of
            // another type makes the cast throw.
            td = (SOLNOTECTriStateDevice)device;
        }

        public override void Link() //DEBUG
        {
            onConsole(string.Format("{0} Link: isTesting={1}", "CPLLCSDKPairedShade:", isTesting));

            // Console output from nd and the adapter is forwarded only while testing. Exceptions
            // are forwarded on every call, and calling again adds duplicate handlers.
            if (isTesting)
            {
                _name = td.Name;
                nd.onConsole += onConsole;
                device.onConsole += onConsole;
            }

            nd.onException += onException;
            device.onException += onException;

            device.Link();

        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} ApplyConfigurationItems; device={1}; action={2}; stepId={3}", "CPLLCSDKPairedShade:", td.Name, action, stepId));
            // The closing step returns null at once and skips the base class.
            if (stepId == "SDK_DEVICE_DONE")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // When eDict is empty, setup runs in this order: attributes, actions, events,
            // initialization, definition change, onEnd, and then polling if enabled.
            if (eDict.Count == 0)
            {
                device.RetrieveAttributes();
                device.establishActions();
                device.establishEvents();
                device.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();

                if (td.hasPolling)
                    td.pollingUpdate();
            }

            return handleApplyConfigurationItemsReturn();
        }

        // A pushed state sets the tile's open/closed, position and tilt from the device, then the UI.
        public override void Update()
        {
            device.update();
        }

        /// <summary>
        /// onInitialize sends the initial UI state through the adapter, and onUpdate sends later
        /// refreshes.
        /// </summary>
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
