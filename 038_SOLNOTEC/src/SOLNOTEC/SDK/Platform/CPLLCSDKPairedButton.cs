/*
 * Wraps a button device so the platform shows it as a press-only control. The constructor sets
 * press labels, prompt flags and defaults, then builds a CPLLCSDKDeviceButton. It attaches the
 * local addAttributes handler before registering attributes and properties, with
 * ApplyConfigurationItems as the configuration callback. Link wires console and exception handlers
 * and then links the wrapper. When configuration leaves eDict empty, ApplyConfigurationItems
 * clears isInitialized and refreshes the UI before it builds actions and events, initializes, and
 * raises the definition change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SimplSharpNewtonsoft;


namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedButton : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Prefix for this class's console messages; the device's debugPrefix is set separately to
        /// CPLLCSDKButton.
        /// </summary>
        private const string Paired = "CPLLCSDKPairedButton";
        private SOLNOTECButtonDevice _device { get; set; }
        private CPLLCSDKDeviceButton _sdk { get; set; }


        public override string ToString()
        {
            return "CPLLCSDKPairedButton " + _device.Name;
        }
        /// <summary>
        /// device must not be null, because device.ID is read for the base call.
        /// </summary>
        public CPLLCSDKPairedButton(CPLLCSDKPlatform owner, SOLNOTECButtonDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            _device = device;
            this.Base = this;
            Entity = this;


            _device.pressIcon = "icQuickAction";
            _device.pressText = "Press";
            _device.pressUI = "^Press";
            _device.pressFeedback = "^Pressed";

            _device.hasActions = true;
            _device.hasEvents = true;


            isTesting = testing;
            // Buttons use the Sensor UX category, the same category as the binary sensor.
            UxCategory = Definitions.DeviceUxCategory.Sensor;
            _device.debugPrefix = "CPLLCSDKButton";
            _device.ui = "Button";
            _device.coverType = "Button";
            _device.pressIcon = "icQuickAction";
            _device.pressUI = "^Press";

            // Click, PIN and tile-only prompts are offered for buttons, and click and tile-only
            // default to on.
            _device.promptScreen = true;
            _device.promptClick = true;
            _device.promptFields = false;
            _device.promptPin = true;
            _device.promptAuto = false;
            _device.promptFeedback = false;
            _device.promptTileOnly = true;
            _device.promptPolling = false;
            _device.promptIcons = false;

            _device.defClick = true;
            _device.defFeedback = false;
            _device.defHome = false;
            _device.defRoom = true;
            _device.defTileOnly = true;
            _device.defAuto = "Off";

            _device.hasActions = true;
            _device.hasEvents = true;

            // Only a press is offered; release is turned off.
            _device.hasPress = true;
            _device.hasRelease = false;

            _device.isExtension = false;

            _sdk = new CPLLCSDKDeviceButton(this.Base, _device);
            // The handler is attached before establishAttributes, so it is already subscribed when
            // attributes are set up.
            _sdk.addAttributes += addAttributes;

            _sdk.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            _sdk.establishProperties();

            establishEventsEnableDisable("Extension");
        }

        /// <summary>
        /// The cast throws InvalidCastException for any device that is not a SOLNOTECButtonDevice;
        /// the Device property is not changed.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            _device = (SOLNOTECButtonDevice)device;
        }

        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Console messages are forwarded only when testing, and exceptions are forwarded in
            // every mode.
            if (isTesting)
            {
                _name = _device.Name;

                this.nd.onConsole += onConsole;
                this._sdk.onConsole += onConsole;
            }

            this.nd.onException += onException;
            this._sdk.onException += onException;

            _sdk.Link();
        }

        void addAttributes()
        {
        }

        private string _closedIcon { get; set; }
        private string _closedText { get; set; }

        private String _openedIcon { get; set; }

        private String _openedText { get; set; }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfigurationItems {action}:{stepId}");
            // A step with id LMRQ returns null and skips all further work.
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);
            if (eDict.Count == 0)
            {

                _sdk.RetrieveAttributes();


                // Clearing isInitialized and calling onUpdate here pushes a UI refresh through the
                // wrapper before actions and events exist. Of the paired types shown, only this
                // one does that.
                isInitialized = false;
                onUpdate();
                _sdk.establishActions();
                _sdk.establishEvents();
                _sdk.handleInitialization();


                base.RaiseDefinitionChangedEvent();

                onEnd();

                if (_device.hasPolling)
                {
                    _device.pollingUpdate();
                }
            }

            // Every path except LMRQ returns the result of handleApplyConfigurationItemsReturn.
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            _sdk.updateUIInitialize();

        }

        /// <summary>
        /// Unlike the binary sensor, this refresh writes no console message.
        /// </summary>
        public override void onUpdate()
        {
            _sdk.updateUI();
        }

    }
}
