/*
 * Shows a relay device, tagged Zone in debug output, as a sensor entity with a pill-style cover
 * tile whose feedback reads STATUS and NAME, with no click, auto mode or actions. The constructor
 * sets the device's flags and then creates a CPLLCSDKDeviceRelay helper, which builds prompts and
 * properties and reports prompt changes back through ApplyConfigurationItems. Link connects the
 * helper's console and exception events. ApplyConfigurationItems drives the helper's setup in a
 * set order when eDict is empty, and onInitialize and onUpdate pass UI refresh to the helper.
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
    public class CPLLCSDKPairedZone : CPLLCSDKPlatformExtension {


        #region Local Variables

        /// <summary>
        /// Relay device behind this entity; it is also given to _sdk in the constructor, and
        /// updateDevice can replace this field.
        /// </summary>
        private SOLNOTECRelayDevice _device;
        /// <summary>
        /// Helper that handles prompts, properties, actions, events and UI refresh; the handlers
        /// below forward to it.
        /// </summary>
        private CPLLCSDKDeviceRelay _sdk;
        #endregion


        #region Prompted UI Variables
        private string _ui;
        private string _position;
        private string _uiCloseFeedback;
        private string _uiOpenFeedback;
        #endregion


        #region Constructor

        public CPLLCSDKPairedZone(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID) {

            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = DeviceUxCategory.Sensor;

            // All flags are written before the helper is created and asked for attributes, so
            // whatever the helper reads from the device already holds them.
            _device.debugPrefix = "Zone";
            _device.ui = DeviceUI.cover;
            _device.hasAuto = false;
            _device.coverType = DeviceCoverType.pills;
            _device.uiTitle = string.Empty;
            _device.iconClose = "toggle-switch";
            _device.textClose = "CLOSE";
            _device.uiClose = string.Empty;
            _device.uiCloseFeedback = "STATUS";
            _device.iconOpen = "toggle-switch-off";
            _device.textOpen = "OPEN";
            _device.uiOpen = string.Empty;
            _device.uiOpenFeedback = "NAME";
            _device.promptScreen = true;
            _device.promptClick = false;
            _device.promptFields = true;
            _device.promptPin = false;
            _device.promptAuto = false;
            _device.promptFeedback = false;
            _device.promptTileOnly = false;
            _device.promptPolling = false;
            _device.promptIcons = false;
            _device.defClick = false;
            _device.defFeedback = false;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly = true;
            _device.defAuto = DeviceShowUi.showFalse;
            _device.hasEvents = true;
            _device.hasActions = false;
            _device.isExtension = false;

            // ApplyConfigurationItems is passed into the helper so the prompt step it builds calls
            // back into this class.
            _sdk = new CPLLCSDKDeviceRelay(Base, _device);
            _sdk.establishAttributes(ApplyConfigurationItems);
            _sdk.establishProperties();
            establishEventsEnableDisable(SOLNOTECLanguage.ofEvent);

        }

        public override string ToString() {
            return "📀 Paired Person: " + _device.Name;
        }

        /// <summary>
        /// Only the _device field is swapped; Device and the device held by _sdk are left as they
        /// were.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device) {
            _device = (SOLNOTECRelayDevice)device;
            return;
        }

        /// <summary>
        /// Exceptions from the helper are always forwarded, but console output only in testing
        /// mode; both handlers are attached before the helper links.
        /// </summary>
        public override void Link() {
            onConsole(string.Format("╠⇾ SDK {0} Link ({1})", "Person", isTesting));
            if (isTesting) {
                _name = _device.Name;
                _sdk.onConsole += onConsole;
            }
            _sdk.onException += onException;
            _sdk.Link();
            return;
        }
        #endregion


        #region Feedback Functions
        private string ui() {
            return _ui;
        }
        private void ui(string val) {
            _ui = val;
        }
        private string position() {
            return _position;
        }
        private void position(string val) {
            _position = val;
        }
        private string uiCloseFeedback() {
            return _uiCloseFeedback;
        }
        private void uiCloseFeedback(string val) {
            _uiCloseFeedback = val;
        }
        private string uiOpenFeedback() {
            return _uiOpenFeedback;
        }
        private void uiOpenFeedback(string val) {
            _uiOpenFeedback = val;
        }
        #endregion


        #region Handlers

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
            onConsole(string.Format("╠╞ ApplyConfigurationItems({0}) {1} - {2}, {3}", "Person", _device.Name, action, stepId));
            // A step named dummy returns null immediately, so neither the base handling nor the
            // setup below runs.
            if (stepId == "dummy") { return null; }
            base.ApplyConfigurationItems(action, stepId, values);

            // Additional Setup
            if (eDict.Count == 0) {
                // Setup happens only when eDict is empty after the base call. Attributes are read
                // back before auto, fields, actions, events and initialization are built, and the
                // definition change is raised last.
                _sdk.RetrieveAttributes();
                _sdk.handleHasAuto();
                _sdk.handleFields();
                _sdk.establishActions();
                _sdk.establishEvents();
                _sdk.handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                // A polling refresh runs only if the device reports hasPolling.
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
        /// Each update is logged, then the helper pushes the relay's current state to the UI.
        /// </summary>
        public override void onUpdate() {
            onConsole("╠« ⇾ " + _device.Name + " - Update");
            _sdk.updateUI();

        }

        #endregion

    }
}
