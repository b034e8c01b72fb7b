/*
 * Presents a tri-state device as a raise and lower cover with stop and auto support. The
 * constructor sets the labels and icons, builds a tri-state SDK helper and registers attributes
 * and properties, with ApplyConfigurationItems as the configuration callback. On an error-free
 * apply step it runs the auto and stop handling, sets up actions, events and initialization again,
 * and raises definition-changed. Link, onInitialize and onUpdate pass logging and UI work to the
 * helper.
 */
namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System.Collections.Generic;

    public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension
    {
        private SOLNOTECTriStateDevice triStateDevice;
        private CPLLCSDKDeviceTriState triStateSDK;

        /// <summary>
        /// The device fields must be set before triStateSDK is built. hasAuto is true here, and
        /// hasStop is not set, so it keeps the device's existing value.
        /// </summary>
        public CPLLCSDKPairedCover(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            triStateDevice = device;
            Base = this;
            Entity = this;

            isTesting = testing;
            triStateDevice.debugPrefix = "triStateDevice";
            triStateDevice.ui = "Tri-State";
            triStateDevice.hasAuto = true;
            triStateDevice.coverType = "Cover";
            triStateDevice.uiTitle = "Cover";
            // Close means lowered with a down arrow and Open means raised with an up arrow.
            // uiClosing and uiOpening label the moving states, and Stop uses the pause icon.
            triStateDevice.iconClose = "arrow-downward";
            triStateDevice.textClose = "Lowered";
            triStateDevice.uiClose = "Lowered";
            triStateDevice.uiClosing = "Lowering";
            triStateDevice.iconStop = "pause";
            triStateDevice.textStop = "Stop";
            triStateDevice.uiStop = "Stopped";
            triStateDevice.uiOpening = "Raising";
            triStateDevice.iconOpen = "arrow-upward";
            triStateDevice.textOpen = "Raised";
            triStateDevice.uiOpen = "Raised";
            triStateDevice.isExtension = false;
            triStateDevice.isMinutes = true;
            triStateDevice.uiAutoMinutes = "Instant";
            triStateDevice.uiAutoSeconds = "automatically";
            triStateDevice.Model = device.Model;
            triStateDevice.Manufacturer = device.Manufacturer;
            triStateDevice.Name = device.Name;

            triStateSDK = new CPLLCSDKDeviceTriState(Base, triStateDevice);

            // Registers attributes with ApplyConfigurationItems as the callback, then properties.
            triStateSDK.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            triStateSDK.establishProperties();
        }

        public override string ToString()
        {
            return "SOLNOTECBridgeDeviceExtensionPairedLock: " + triStateDevice.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            triStateDevice = (SOLNOTECTriStateDevice)device;
        }

        /// <summary>
        /// Console forwarding from nd and the helper is added only when testing; exception
        /// forwarding is always added. Because += is used, each extra call to Link adds the
        /// handlers again.
        /// </summary>
        public override void Link()
        {
            onConsole(string.Format("Link isTesting: {0}", isTesting));
            if (isTesting)
            {
                _name = triStateDevice.Name;
                nd.onConsole += onConsole;
                triStateSDK.onConsole += onConsole;
            }
            nd.onException += onException;
            triStateSDK.onException += onException;
        }

        /// <summary>
        /// The "InitialActionAddStep" step returns null without processing. For any other step the
        /// base applies the values first, and the follow-up below runs only when eDict is empty.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} SOLNOTECBridgeDeviceExtensionPairedLock ApplyConfigurationItems {1} {2}", triStateDevice.Name, action, stepId));

            if (stepId == "InitialActionAddStep")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                // Auto and stop handling run before actions and events are set up, in the order
                // shown.
                triStateSDK.handleHasAuto();
                triStateSDK.handleHasStop();
                triStateSDK.establishActions();
                triStateSDK.establishEvents();
                triStateSDK.handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();
            }
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Hands first-time UI drawing to the tri-state helper.
        /// </summary>
        public override void onInitialize()
        {
            triStateSDK.updateUIInitialize();
        }

        /// <summary>
        /// Hands UI refresh to the tri-state helper.
        /// </summary>
        public override void onUpdate()
        {
            triStateSDK.updateUI();
        }
    }
}
