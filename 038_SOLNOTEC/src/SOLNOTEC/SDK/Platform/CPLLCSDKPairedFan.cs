/*
 * Wraps a fan device as an on/off fan control with an auto setting. The constructor fills the
 * device with labels, prompt flags, defaults and feedback options, then builds a CPLLCSDKDeviceFan
 * and registers attributes and properties, with ApplyConfigurationItems as the configuration
 * callback. Link wires only the wrapper's console and exception events before linking it. When
 * configuration leaves eDict empty, setup finishes in the same order as the other paired types.
 * Update runs the initial UI refresh and then the regular one.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SimplSharpNewtonsoft;


namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedFan : CPLLCSDKPlatformExtension
    {
        private const string Paired = "CPLLCSDKPairedFan";
        private SOLNOTECFanDevice _device { get; set; }
        private CPLLCSDKDeviceFan _sdk { get; set; }

        public override string ToString()
        {
            return "CPLLCSDKPairedFan " + _device.Name;
        }
        /// <summary>
        /// device must not be null, because device.ID is read for the base call.
        /// </summary>
        public CPLLCSDKPairedFan(CPLLCSDKPlatform owner, SOLNOTECFanDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            _device = device;
            this.Base = this;
            Entity = this;
            this.isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Fan;
            // The device's debug prefix is the same string as this class's console prefix.
            _device.debugPrefix = Paired;
            _device.ui = "Fan";
            _device.coverType = "Fan";
            _device.uiTitle = "^Fan";
            _device.isDevice = true;

            // The close side of the device carries On and the open side carries Off, so a close
            // command turns the fan on.
            _device.iconClose = "icFanOn";
            _device.textClose = "On";
            _device.uiClose = "^On";
            _device.uiCloseFeedback = "^On";
            _device.hasClose = true;

            _device.iconOpen = "icFanOff";
            _device.textOpen = "Off";
            _device.uiOpen = "^Off";
            _device.uiOpenFeedback = "^Off";
            _device.hasOpen = true;

            _device.promptScreen = true;
            _device.promptClick = true;
            _device.promptFields = false;
            // The fan offers the click, PIN, auto and tile-only prompts; auto defaults to Off.
            _device.promptPin = true;
            _device.promptAuto = true;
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
            // All three feedback and save-state options are switched off for fans.
            _device.useOnlyFeedback = false;
            _device.forceFeedback = false;
            _device.useSaveState = false;

            _device.isExtension = false;
            // isMinutes is set together with hasAuto below.
            _device.isMinutes = true;

            _device.hasActions = true;
            _device.hasEvents = true;
            _device.hasAuto = true;

            // The wrapper is created after all device fields are set, so it gets the finished
            // device; properties follow attributes.
            _sdk = new CPLLCSDKDeviceFan(this.Base, _device);
            _sdk.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));



            _sdk.establishProperties();

            establishEventsEnableDisable("Extension");
        }

        /// <summary>
        /// The cast throws InvalidCastException for any device that is not a SOLNOTECFanDevice.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            _device = (SOLNOTECFanDevice)device;
        }

        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Unlike the other paired types, only the wrapper's events are wired here and nd is
            // not touched; console forwarding still happens only in testing mode.
            if (isTesting)
            {
                _name = _device.Name;

                this._sdk.onConsole += onConsole;
            }

            this._sdk.onException += onException;

            _sdk.Link();
        }


        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // A step with id LMRQ returns null at once.
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);
            // Attributes are read before actions and events are built, and polling starts only
            // after onEnd and only if the device has it.
            if (eDict.Count == 0)
            {

                _sdk.RetrieveAttributes();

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

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Calls the initial UI refresh and then the regular one, which combines onInitialize and
        /// onUpdate in that order.
        /// </summary>
        public override void Update()
        {
            _sdk.updateUIInitialize();
            _sdk.updateUI();
        }
         

        public override void onInitialize()
        {
            _sdk.updateUIInitialize();
        }

        public override void onUpdate()
        {
            _sdk.updateUI();
        }
    }

}
