/*
 * Presents a tri-state device as a lock entity with locked and unlocked states. The constructor
 * sets lock labels and capability flags, with auto, stop and transition off and multi-state on. It
 * then builds a tri-state SDK helper that registers attributes and properties, with
 * ApplyConfigurationItems as the callback. An error-free apply step runs auto and stop handling
 * and then sets up actions, events and initialization again before raising definition-changed.
 * Link sets up logging and exception forwarding, and the UI hooks pass work to the helper.
 */
namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System.Collections.Generic;

    public class CPLLCSDKPairedLock : CPLLCSDKPlatformExtension
    {
        private SOLNOTECTriStateDevice triStateDevice;
        private CPLLCSDKDeviceTriState triStateSDK;

        /// <summary>
        /// All device fields are set before triStateSDK is built, because the helper is constructed
        /// from this configured device.
        /// </summary>
        public CPLLCSDKPairedLock(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            triStateDevice = device;
            Base = this;
            Entity = this;

            isTesting = testing;
            triStateDevice.debugPrefix = "triStateDevice";
            triStateDevice.ui = "Tri-State";
            triStateDevice.hasAuto = false;
            triStateDevice.coverType = "Lock";
            triStateDevice.uiTitle = "Lock";
            // Close means Locked with the lock icon and Open means Unlocked with the open-lock
            // icon. uiClosing and uiOpening label the in-between states.
            triStateDevice.iconClose = "lock";
            triStateDevice.textClose = "Locked";
            triStateDevice.uiClose = "Locked";
            triStateDevice.uiClosing = "Closing";
            triStateDevice.hasStop = false;
            triStateDevice.textStop = "Stop";
            triStateDevice.uiStop = "Stopped";
            triStateDevice.uiOpening = "Opening";
            triStateDevice.iconOpen = "lock-open";
            triStateDevice.textOpen = "Unlocked";
            triStateDevice.uiOpen = "Unlocked";

            // Actions, events, click and tile-only are available, and pin is off. Room placement
            // is on by default, while home, click, feedback and tile-only defaults are off.
            triStateDevice.hasActions = true;
            triStateDevice.hasEvents = true;
            triStateDevice.hasClick = true;
            triStateDevice.hasTileOnly = true;
            triStateDevice.hasPin = false;
            triStateDevice.hasScreen = true;
            triStateDevice.hasStop = false;
            triStateDevice.hasTransition = false;
            triStateDevice.hasMultiState = true;
            triStateDevice.defHome = false;
            triStateDevice.defRoom = true;
            triStateDevice.defClick = false;
            triStateDevice.defFeedback = false;
            triStateDevice.defTileOnly = false;
            triStateDevice.isExtension = false;
            triStateDevice.isMinutes = true;
            triStateDevice.uiAutoMinutes = "Instant";
            triStateDevice.uiAutoSeconds = "automatically";
            triStateDevice.Model = device.Model;
            triStateDevice.Manufacturer = device.Manufacturer;
            triStateDevice.Name = device.Name;

            // Building the helper, then registering attributes and properties, follows the same
            // order as the other paired types.
            triStateSDK = new CPLLCSDKDeviceTriState(Base, triStateDevice);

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
        /// Console forwarding is added only when testing; exception forwarding from nd and the
        /// helper is always added.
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
        /// Returns null for the "InitialActionAddStep" step. Otherwise the base applies the values,
        /// and the follow-up runs only when eDict is empty.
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
                // handleHasAuto and handleHasStop are called even though both flags were set false
                // in the constructor.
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
