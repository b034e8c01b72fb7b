/*
 * Wraps a tri-state device as a shade. The constructor sets labels for open, stop and close, their
 * moving states and the auto timer, then builds a CPLLCSDKDeviceTriState and registers attributes
 * and properties, with ApplyConfigurationItems as the configuration callback. Link attaches
 * console and exception handlers before it links the wrapper. Once a configuration step leaves
 * eDict empty, ApplyConfigurationItems retrieves attributes, builds actions and events,
 * initializes, raises the definition change and starts polling if the device has it.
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
    public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension
    {
        private const string Paired = "CPLLCSDKPairedCover";
        private SOLNOTECTriStateDevice _device { get; set; }
        private CPLLCSDKDeviceTriState _sdk { get; set; }

        public override string ToString()
        {
            return "CPLLCSDKPairedCover " + _device.Name;
        }
        /// <summary>
        /// device must not be null, because device.ID is read for the base call.
        /// </summary>
        public CPLLCSDKPairedCover(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;
            _device = device;
            this.Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Shade;
            _device.debugPrefix = "CPLLCSDKCover";
            _device.ui = "TriState";
            _device.hasAuto = true;
            _device.coverType = "Shade";
            _device.uiTitle = "^Shade";

            _device.iconClose = "icShadesClosed";
            _device.textClose = "Close";
            _device.uiClose = "^Close";
            // uiClosing and uiOpening supply text for the two moving states, next to the close,
            // stop and open commands.
            _device.uiClosing = "^Closing";

            _device.iconStop = "icStop";
            _device.textStop = "Stop";
            _device.uiStop = "^Stop";

            _device.uiOpening = "^Opening";

            _device.iconOpen = "icShadesOpen";
            _device.textOpen = "Open";
            _device.uiOpen = "^Open";
            _device.isExtension = false;
            // Auto is enabled for shades, and isMinutes is set with labels for both the minute and
            // the second form of the auto-off time.
            _device.isMinutes = true;
            _device.uiAutoMinutes = "^AutoOffM";
            _device.uiAutoSeconds = "^AutoOffS";

            _sdk = new CPLLCSDKDeviceTriState(this.Base, _device);
            _sdk.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            // The constructor ends here, without the establishEventsEnableDisable call that the
            // binary sensor, button, fan and HVAC constructors make.
            _sdk.establishProperties();

        }

        /// <summary>
        /// The cast throws InvalidCastException for any other device type; only this field is
        /// replaced.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            _device = (SOLNOTECTriStateDevice)device;
        }

        public override void Link()
        {
            onConsole($"{Paired} Link {isTesting}");

            // Console forwarding is attached only in testing mode, and exception forwarding in
            // every mode, both before the wrapper is linked.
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

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // A step with id LMRQ returns null and skips both the base handling and the finishing
            // steps.
            if (stepId == "LMRQ") return null;

            base.ApplyConfigurationItems(action, stepId, values);
            // The finishing steps run only when eDict is empty after the base call; attributes are
            // read before actions and events are built.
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
