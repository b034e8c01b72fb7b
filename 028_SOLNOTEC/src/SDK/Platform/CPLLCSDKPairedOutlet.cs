namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System.Collections.Generic;

    /// <summary>
    /// Presents a paired relay as an outlet. It keeps the relay helper but uses the tri-state field
    /// names.
    /// </summary>
    public class CPLLCSDKPairedOutlet : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice triStateDevice;
        private CPLLCSDKDeviceRelay triStateSDK;
        
        /// <summary>
        /// Every presentation field is set before the relay helper is built, so the helper sees
        /// them when it is constructed.
        /// </summary>
        public CPLLCSDKPairedOutlet(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            triStateDevice = device;
            Base = this;
            Entity = this;

            isTesting = testing;
            triStateDevice.debugPrefix = "triStateOutlet";
            triStateDevice.ui = "Relay";
            triStateDevice.hasAuto = false;
            triStateDevice.coverType = "Outlet";
            triStateDevice.uiTitle = "Outlet";
            // isDevice is set here and not in the sensor or switch.
            triStateDevice.isDevice = true;
            triStateDevice.iconClose = "text-closed";
            triStateDevice.textClose = "Closed";
            triStateDevice.uiClose = "Closed";
            triStateDevice.iconOpen = "text-open";
            triStateDevice.textOpen = "Open";
            triStateDevice.uiOpen = "Open";
            // Click, pin, screen and tile-only options are all enabled for the outlet.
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
        /// Console output is wired only in testing mode, and each call adds another exception
        /// subscription.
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
        /// The initial add step returns null without running the base pass.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} SOLNOTECBridgeDeviceExtensionPairedLock ApplyConfigurationItems {1} {2}", triStateDevice.Name, action, stepId));

            if (stepId == "InitialActionAddStep")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // The rebuild runs only when the base pass left eDict empty. A relay has no stop, so
            // only auto is handled before actions and events.
            if (eDict.Count == 0)
            {
                triStateSDK.handleHasAuto();
                triStateSDK.establishActions();
                triStateSDK.establishEvents();
                triStateSDK.handleInitialization();

                // The definition change is raised only after actions, events and initialization
                // are rebuilt.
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
