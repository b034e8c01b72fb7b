/*
 * Presents a relay device as a sensor-category entity that raises events but offers no actions. A
 * CPLLCSDKDeviceRelay helper is built from the device after the constructor sets its icons, texts,
 * feedback names and prompt flags. ApplyConfigurationItems completes the helper's setup once eDict
 * is empty. Link attaches handlers only to the helper, and the update hooks pass UI refreshes to
 * the helper, with onUpdate logging each call first.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using i365;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedPerson : CPLLCSDKPlatformExtension
    {
        #region Fields and Properties
        private SOLNOTEC.BaseClass.SOLNOTECRelayDevice _device;
        /// <summary>
        /// Relay helper that builds, links and refreshes this sensor's entity members from _device.
        /// </summary>
        private SOLNOTEC.SDK.Device.CPLLCSDKDeviceRelay _coverLike;
        #endregion Fields

        #region Constructors

        public CPLLCSDKPairedPerson(CPLLCSDKPlatform owner, SOLNOTEC.BaseClass.SOLNOTECRelayDevice device, bool testing = false)
           : base(owner, device.ID)
        {
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;
            // The device is categorized as a sensor, although it uses the same relay device type
            // and helper as the outlet and switch.
            UxCategory = Definitions.DeviceUxCategory.Sensor;

            _device.debugPrefix = i.i("n6iOXioJN9Jg");
            _device.ui = i.i("VM9thtdqmQZLkDftLTAkg");
            _device.hasAuto = false;

            _device.coverType = i.i("nwP9OTwFCvls1DUEaadzX1");

            _device.uiTitle = string.Empty;
            _device.iconClose = i.i("wGYmhRdlDl4SOdNC5w");
            _device.textClose = i.i("71DMAOEhDl4SOdNC5w");
            _device.uiClose = string.Empty;
            _device.uiCloseFeedback = i.i("qwhlbN5QCsSq7");

            _device.iconOpen = i.i("n3uEchAsO9yYn8i");
            _device.textOpen = i.i("rAhpIFSUfmGJuc3");
            _device.uiOpen = string.Empty;
            _device.uiOpenFeedback = i.i("afexWrccnZND45EqY4");

            // Only promptScreen and promptFields are enabled. Every other prompt flag is switched
            // off for this device.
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
            _device.defAuto = i.i("A8L9gliQBX0G8");
            // hasEvents is true and hasActions is false, so this entity reports state but is not
            // meant to be commanded. establishActions is still called during configuration.
            _device.hasEvents = true;
            _device.hasActions = false;
            _device.isExtension = false;

            // The helper gets this class's ApplyConfigurationItems, so configuration steps come
            // back to the override below.
            _coverLike = new SOLNOTEC.SDK.Device.CPLLCSDKDeviceRelay(Base, _device);
            _coverLike.establishAttributes(ApplyConfigurationItems);
            _coverLike.establishProperties();
            establishEventsEnableDisable(i.i("px8850hhgefyRa9zNt45"));
        }

        #endregion Constructors

        #region Overridable
        public override string ToString()
        {
            return i.i("SszCsIhgLnDOhPmFbPT") + _device.Name;
        }

        public override void updateDevice(BaseClass.SOLNOTECBaseDevice device)
        {
            // Only the local reference changes. The cast throws InvalidCastException for a device
            // that is not a relay device.
            _device = (SOLNOTEC.BaseClass.SOLNOTECRelayDevice)device;
        }
        #endregion Overridable

        #region Which called
        public override void Link()
        {
            onConsole(string.Format("\u0001\u0001EntityDefinitionType={0} - IsTesting={1}", i.i("nwqJ4OW9VWW"), isTesting));

            // Unlike the outlet and switch, Link attaches no handlers to nd, only to the helper:
            // console output in testing, exceptions always.
            if (isTesting)
            {
                _name = _device.Name;
                _coverLike.onConsole += onConsole;
            }
            _coverLike.onException += onException;
            _coverLike.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{i.i("nwqJ4OW9VWW")} {_device.Name} {action} {stepId}");
            // This step id returns null at once, skipping base handling and the rebuild.
            if (stepId == i.i("iJ8m4pm49RGE"))
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // When eDict is empty, the helper runs handleHasAuto and handleFields, builds actions
            // and events, and initializes. The definition-changed event, onEnd and an optional
            // polling update follow, in that order.
            if (eDict.Count == 0)
            {
                _coverLike.handleHasAuto();
                _coverLike.handleFields();
                _coverLike.establishActions();
                _coverLike.establishEvents();
                _coverLike.handleInitialization();
                RaiseDefinitionChangedEvent();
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
            _coverLike.updateUIInitialize();
        }

        public override void onUpdate()
        {
            // Each refresh is logged before the helper's updateUI runs.
            onConsole($"{i.i("nwqJ4OW9VWW")} {_device.Name} onUpdate() Called ...");
            _coverLike.updateUI();
        }

        #endregion Which called
    }
}
