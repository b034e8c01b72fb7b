namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System.Collections.Generic;

    /// <summary>
    /// Presents a paired relay as a switch, with the same option set as the outlet but without
    /// isDevice.
    /// </summary>
    public class CPLLCSDKPairedSwitch : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice triStateDevice;
        private CPLLCSDKDeviceRelay triStateSDK;

        /// <summary>
        /// Every presentation field is set before the relay helper is built, so the helper sees
        /// them when it is constructed.
        /// </summary>
        public CPLLCSDKPairedSwitch(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            triStateDevice = device;
            Base = this;
            Entity = this;

            isTesting = testing;
            triStateDevice.debugPrefix = "triStateSwitch";
            triStateDevice.ui = "Relay";
            triStateDevice.hasAuto = false;
            triStateDevice.coverType = "Switch";
            triStateDevice.uiTitle = "Switch";
            // The close state is labelled Open and the open state Closed, matching the sensor
            // rather than the outlet.
            triStateDevice.iconClose = "text-open";
            triStateDevice.textClose = "Open";
            triStateDevice.uiClose = "Open";
            triStateDevice.iconOpen = "text-closed";
            triStateDevice.textOpen = "Closed";
            triStateDevice.uiOpen = "Closed";
            triStateDevice.hasClick = true;
            triStateDevice.hasPin = true;
            triStateDevice.hasScreen = true;
            triStateDevice.hasTileOnly = true;
            triStateDevice.isExtension = false;
            triStateDevice.isMinutes = true;
            triStateDevice.uiAutoMinutes = "Instant";
            triStateDevice.uiAutoSeconds = "automatically";
            triStateDevice.URL = "https://www.vendor.example";
            triStateDevice.Model = device.Model;
            triStateDevice.Manufacturer = device.Manufacturer;
            triStateDevice.Name = device.Name;

            triStateSDK = new CPLLCSDKDeviceRelay(Base, triStateDevice);

            triStateSDK.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            triStateSDK.establishProperties();
        }

        public override string ToString()
        {
            return "SOLNOTECBridgeDeviceExtensionPairedLock: " + triStateDevice.Name;
        }

        /// <summary>
        /// Only the local reference is replaced. Device and triStateSDK keep the object passed to
        /// the constructor.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            triStateDevice = (SOLNOTECRelayDevice)device;
        }

        /// <summary>
        /// Console output is wired only in testing mode. Exception handlers are added on every
        /// call.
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
        /// The initial add step returns null before base processing.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} SOLNOTECBridgeDeviceExtensionPairedLock ApplyConfigurationItems {1} {2}", triStateDevice.Name, action, stepId));

            if (stepId == "InitialActionAddStep")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // The rebuild runs only when the base pass left eDict empty. Otherwise the errors are
            // returned and nothing is rebuilt.
            if (eDict.Count == 0)
            {
                triStateSDK.handleHasAuto();
                triStateSDK.establishActions();
                triStateSDK.establishEvents();
                triStateSDK.handleInitialization();

                // The definition change is raised after the rebuild completes.
                RaiseDefinitionChangedEvent();
                onEnd();
            }
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            triStateSDK.updateUIInitialize();
        }

        public override void onUpdate()
        {
            triStateSDK.updateUI();
        }
    }
}
