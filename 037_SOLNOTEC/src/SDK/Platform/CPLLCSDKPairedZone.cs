/*
 * Wraps one SOLNOTECRelayDevice as a platform extension and presents it as a shade-style relay
 * tile. The constructor fills in the device's UI and prompt settings, then builds a
 * CPLLCSDKDeviceRelay around it and hands it this class's ApplyConfigurationItems as the
 * configuration callback. Link chains the relay's exception output, and in test mode its console
 * output, into this extension's events before linking the relay. When a configuration pass
 * finishes with eDict empty, the relay's actions, events and initial state are set up and the
 * definition change is raised. onInitialize and onUpdate forward to the relay's UI refresh.
 */
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedZone : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice _RelayDevice;
        private CPLLCSDKDeviceRelay _Zone;

        public CPLLCSDKPairedZone(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            RelayDevice = device;
            // Base is passed to the relay constructor below, so it must be assigned before Zone is
            // created.
            this.Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = DeviceUxCategory.Sensor;
            // virtual device settings
            RelayDevice.debugPrefix = "[SOLNOTEC.PairedShade]";
            RelayDevice.ui = "blinds";
            RelayDevice.hasAuto = false;
            RelayDevice.coverType = "SINGLE";
            RelayDevice.uiTitle = string.Empty;
            RelayDevice.iconClose = "fa-solid fa-square-large-caret-down";
            RelayDevice.textClose = "Close";
            RelayDevice.uiClose = string.Empty;
            RelayDevice.uiCloseFeedback = "";
            RelayDevice.iconOpen = "fa-solid fa-square-large-caret-up";
            RelayDevice.textOpen = "Open";
            RelayDevice.uiOpen = string.Empty;
            RelayDevice.uiOpenFeedback = "";
            RelayDevice.promptScreen = true;
            RelayDevice.promptClick = false;
            RelayDevice.promptFields = true;
            RelayDevice.promptPin = false;
            RelayDevice.promptAuto = false;
            RelayDevice.promptFeedback = false;
            RelayDevice.promptTileOnly = false;
            RelayDevice.promptPolling = false;
            RelayDevice.promptIcons = false;
            RelayDevice.defClick = false;
            RelayDevice.defFeedback = false;
            RelayDevice.defHome = false;
            RelayDevice.defRoom = true;
            RelayDevice.defTileOnly = true;
            RelayDevice.defAuto = "fa-solid fa-cog";
            RelayDevice.hasEvents = true;
            RelayDevice.hasActions = false;
            RelayDevice.isExtension = false;
            // create the device as a relay
            Zone = new CPLLCSDKDeviceRelay(this.Base, RelayDevice);
            // Configuration steps reach this class through the callback passed here, so the
            // override below decides what the relay does on each step.
            Zone.establishAttributes(ApplyConfigurationItems);
            Zone.establishProperties();
            establishEventsEnableDisable("Show/Hide paired shade");
        }

        private SOLNOTECRelayDevice RelayDevice { get => _RelayDevice; set => _RelayDevice = value; }
        private CPLLCSDKDeviceRelay Zone { get => _Zone; set => _Zone = value; }

        public override string ToString()
        {
            return "Paired Shade: " + RelayDevice.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only this class's reference is replaced; nothing here passes the new device to Zone.
            RelayDevice = (SOLNOTECRelayDevice)device;
        }

        public override void Link()
        {
            onConsole(string.Format("{0} Starting Link(ised: ({1})", "[Platform.CPLLCSDKPairedZone]", isTesting));
            // Relay console output is chained only in test mode, but relay exceptions are always
            // chained.
            if (isTesting)
            {
                _name = RelayDevice.Name;
                Zone.onConsole += onConsole;
            }
            Zone.onException += onException;
            Zone.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} {1} ApplyConfigurationItems (action({2}) stepId({3}))", "[Platform.CPLLCSDKPairedZone]", RelayDevice.Name, action, stepId));
            // On the platform:start step the method returns no errors and skips both the base pass
            // and the relay setup.
            if (stepId == "platform:start")
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // Relay setup runs only when eDict has no entries after the base pass; otherwise only
            // the error result is returned.
            if (eDict.Count == 0)
            {
                Zone.handleHasAuto();
                Zone.handleFields();
                Zone.establishActions();
                Zone.establishEvents();
                Zone.handleInitialization();
                // The definition change is raised after actions and events are established, so it
                // follows their registration.
                RaiseDefinitionChangedEvent();
                onEnd();
                // A polling update runs once at the end of setup, and only for devices that poll.
                if (RelayDevice.hasPolling)
                {
                    RelayDevice.pollingUpdate();
                }
            }
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            Zone.updateUIInitialize();
        }

        public override void onUpdate()
        {
            onConsole("[Platform.CPLLCSDKPairedZone] " + RelayDevice.Name + " Update()");
            Zone.updateUI();
        }
    }
}
