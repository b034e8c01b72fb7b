/*
 * Presents a relay device as an outlet entity with a full-width cover tile titled Switch,
 * clickable OPEN and CLOSE controls, PIN and icon prompts, and both actions and events. The
 * constructor sets these device flags, then hands the device to a CPLLCSDKDeviceRelay helper. That
 * helper builds prompts and properties and calls back through ApplyConfigurationItems. Link wires
 * the helper's console and exception events. ApplyConfigurationItems runs the helper's setup in a
 * fixed order when eDict is empty, and onInitialize and onUpdate leave all UI refresh to the
 * helper.
 */
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.SchemaModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Definition;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Definitions.UI;
using SOLNOTEC.SDK.Definitions.Utility;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions.UI.Property;
using SOLNOTEC.SDK;
namespace SOLNOTEC.SDK.Platform {
    public class CPLLCSDKPairedSwitch : CPLLCSDKPlatformExtension {


        #region Local Variables

        /// <summary>
        /// Relay device behind this entity; the constructor passes it to _sdk, and updateDevice can
        /// replace this field.
        /// </summary>
        private SOLNOTECRelayDevice _device;
        /// <summary>
        /// Helper that does the prompt, property, action, event and UI work; the handlers below
        /// forward to it.
        /// </summary>
        private CPLLCSDKDeviceRelay _sdk;
        #endregion


        #region Prompted UI Variables
        #endregion

        #region Constructor

        public CPLLCSDKPairedSwitch(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID) {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = DeviceUxCategory.Outlet;

            _device.debugPrefix = "Switch";
            _device.ui = DeviceUI.cover;
            _device.hasAuto = false;
            _device.coverType = DeviceCoverType.fullwidth;
            _device.uiTitle = "Switch";
            _device.iconClose = "toggle-switch";
            _device.textClose = "CLOSE";
            _device.uiClose = "CLOSE";
            _device.iconOpen = "toggle-switch-off";
            _device.textOpen = "OPEN";
            _device.uiOpen = "OPEN";

            _device.promptScreen = true;
            _device.promptClick = true;
            _device.promptFields = true;
            _device.promptPin = true;
            _device.promptAuto = false;
            _device.promptFeedback = false;
            _device.promptTileOnly = true;
            _device.promptPolling = false;
            _device.promptIcons = true;
            _device.defClick = true;
            _device.defFeedback = false;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly = true;
            _device.defAuto = DeviceShowUi.showFalse;
            _device.isExtension = false;
            _device.isMinutes = true;
            _device.uiAutoMinutes = "minutes";
            _device.uiAutoSeconds = "seconds";
            _device.hasActions = true;
            _device.hasEvents = true;
            _device.URL = "solnotec-relay-device";

            // The helper is built only after every device flag above is set, and it receives
            // ApplyConfigurationItems as the callback for the prompt step it creates.
            _sdk = new CPLLCSDKDeviceRelay(Base, _device);
            _sdk.establishAttributes(ApplyConfigurationItems);
            _sdk.establishProperties();
            establishEventsEnableDisable(SOLNOTECLanguage.ofEvent);

        }


        public override string ToString() {
            return "📺 Paired Switch: " + _device.Name;
        }

        /// <summary>
        /// Only the _device field is replaced; Device and the device held by _sdk are not
        /// reassigned here.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device) {
            _device = (SOLNOTECRelayDevice)device;
            return;
        }

        /// <summary>
        /// Helper console output is forwarded only in testing mode, while exceptions are always
        /// forwarded, and both are wired before the helper links.
        /// </summary>
        public override void Link() {
            onConsole(string.Format("╠⇾ SDK {0} Link ({1})", "Switch", isTesting));
            if (isTesting) {
                _name = _device.Name;
                _sdk.onConsole += onConsole;
            }
            _sdk.onException += onException;
            _sdk.Link();
            return;
        }
        #endregion

        #region Handlers


        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
            onConsole(string.Format("╠╞ ApplyConfigurationItems({0}) {1} - {2}, {3}", "Switch", _device.Name, action, stepId));
            // A step named dummy returns null at once, skipping the base handling and the setup
            // below.
            if (stepId == "dummy") { return null; }
            base.ApplyConfigurationItems(action, stepId, values);

            // Additional Setup
            if (eDict.Count == 0) {
                // Runs only when eDict is empty after the base call. Stored attributes are read
                // back first, then auto, actions, events and initialization are built; no field
                // step runs for this entity.
                _sdk.RetrieveAttributes();
                _sdk.handleHasAuto();
                _sdk.establishActions();
                _sdk.establishEvents();
                _sdk.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                // Polling is refreshed only when the device reports hasPolling, after the
                // definition change has been raised.
                if (_device.hasPolling) {
                    _device.pollingUpdate();
                }
            }
            return handleApplyConfigurationItemsReturn();
        }


        /// <summary>
        /// The helper sets the starting UI state.
        /// </summary>
        public override void onInitialize() {
            _sdk.updateUIInitialize();

        }

        /// <summary>
        /// Unlike the other handlers, updates are not logged here; the helper pushes the relay's
        /// current state straight to the UI.
        /// </summary>
        public override void onUpdate() {
            _sdk.updateUI();

        }

        #endregion

    }
}
