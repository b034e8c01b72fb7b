/*
 * Presents a relay device as an outlet entity with Closed and Open states. The constructor sets
 * labels, capability flags and isDevice, then builds a relay SDK helper that registers attributes
 * and properties, with ApplyConfigurationItems as the callback. An error-free apply step runs auto
 * handling, sets up actions, events and initialization again, and raises definition-changed. Link
 * handles logging and exception forwarding, and onInitialize and onUpdate pass UI drawing to the
 * helper.
 */
namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System.Collections.Generic;

    public class CPLLCSDKPairedOutlet : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice relayDevice;
        private CPLLCSDKDeviceRelay relaySDK;
        
        /// <summary>
        /// The base takes device.ID. Every relay field is set before relaySDK is constructed from
        /// the device.
        /// </summary>
        public CPLLCSDKPairedOutlet(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            relayDevice = device;
            Base = this;
            Entity = this;

            isTesting = testing;
            relayDevice.debugPrefix = "triStateOutlet";
            relayDevice.ui = "Relay";
            relayDevice.hasAuto = false;
            relayDevice.coverType = "Outlet";
            relayDevice.uiTitle = "Outlet";
            // isDevice is set only on this paired relay type, not on the switch or the sensor.
            relayDevice.isDevice = true;
            // Close means Closed and Open means Open, the reverse of the switch and sensor label
            // pairing.
            relayDevice.iconClose = "text-closed";
            relayDevice.textClose = "Closed";
            relayDevice.uiClose = "Closed";
            relayDevice.iconOpen = "text-open";
            relayDevice.textOpen = "Open";
            relayDevice.uiOpen = "Open";
            // Click, pin, screen and tile-only are all on, so the outlet can be controlled as well
            // as shown.
            relayDevice.hasClick = true;
            relayDevice.hasPin = true;
            relayDevice.hasScreen = true;
            relayDevice.hasTileOnly = true;
            relayDevice.isExtension = false;
            relayDevice.isMinutes = true;
            relayDevice.uiAutoMinutes = "Instant";
            relayDevice.uiAutoSeconds = "automatically";
            relayDevice.URL = "https://www.vendor.example";
            relayDevice.Model = device.Model;
            relayDevice.Manufacturer = device.Manufacturer;
            relayDevice.Name = device.Name;

            relaySDK = new CPLLCSDKDeviceRelay(Base, relayDevice);

            relaySDK.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            relaySDK.establishProperties();
        }


        public override string ToString()
        {
            return "SOLNOTECBridgeDeviceExtensionPairedLock: " + relayDevice.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            relayDevice = (SOLNOTECRelayDevice)device;
        }

        /// <summary>
        /// Console forwarding from nd and the helper is added only when testing; exception
        /// forwarding is always added.
        /// </summary>
        public override void Link()
        {
            onConsole(string.Format("Link isTesting: {0}", isTesting));
            if (isTesting)
            {
                _name = relayDevice.Name;
                nd.onConsole += onConsole;
                relaySDK.onConsole += onConsole;
            }
            nd.onException += onException;
            relaySDK.onException += onException;
        }

        /// <summary>
        /// Returns null for the "InitialActionAddStep" step. For other steps the base applies the
        /// values, and the follow-up runs only if eDict is empty.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} SOLNOTECBridgeDeviceExtensionPairedLock ApplyConfigurationItems {1} {2}", relayDevice.Name, action, stepId));

            if (stepId == "InitialActionAddStep")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                // Auto handling runs before actions and events are set up; there is no stop
                // handling for a relay.
                relaySDK.handleHasAuto();
                relaySDK.establishActions();
                relaySDK.establishEvents();
                relaySDK.handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Hands first-time UI drawing to the relay helper.
        /// </summary>
        public override void onInitialize()
        {
            relaySDK.updateUIInitialize();
        }

        /// <summary>
        /// Hands UI refresh to the relay helper.
        /// </summary>
        public override void onUpdate()
        {
            relaySDK.updateUI();
        }
    }
}
