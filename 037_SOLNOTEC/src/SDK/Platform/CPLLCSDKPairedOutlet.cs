/*
 * Presents a relay device as an outlet entity driven by a CPLLCSDKDeviceRelay helper. The
 * constructor sets the device's open and close texts, icons, feedback names and prompt and default
 * flags, then has the helper build attributes and properties. Actions and events follow in
 * ApplyConfigurationItems once eDict is empty. Link wires console and exception events from nd and
 * the helper, and the update hooks pass UI refreshes to the helper.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using i365;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedOutlet : CPLLCSDKPlatformExtension
    {
        #region Fields and Properties
        private SOLNOTEC.BaseClass.SOLNOTECRelayDevice _device;
        /// <summary>
        /// Relay helper that reads the flags written onto _device and carries out configuration,
        /// linking and UI refresh for this outlet.
        /// </summary>
        private SOLNOTEC.SDK.Device.CPLLCSDKDeviceRelay _coverLike;
        #endregion Fields

        #region Constructors

        public CPLLCSDKPairedOutlet(CPLLCSDKPlatform owner, SOLNOTEC.BaseClass.SOLNOTECRelayDevice device, bool testing = false)
           : base(owner, device.ID)
        {
            // The same record is stored as Device and _device. Every field below is set before the
            // helper is created from it.
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Outlet;
            _device.debugPrefix = i.i("HbTCfvDn5Gw");
            _device.ui = i.i("VM9thtdqmQZLkDftLTAkg");
            _device.coverType = i.i("yHUDZ0iGDkZmTU3KmQ");
            _device.uiTitle = i.i("CobsLEkSQkHJLbSvE");
            _device.isDevice = true;

            _device.iconClose = i.i("sjJvEJarsUJ7LZC5OBKZSDi");
            _device.textClose = i.i("BrCVhMsjWd4Eq0N5AX");
            _device.uiClose = i.i("zveABNcmdGXF7EM2wJ2q");
            // Each side's feedback field is given the same value as its command field:
            // uiCloseFeedback matches uiClose, and uiOpenFeedback matches uiOpen.
            _device.uiCloseFeedback = i.i("zveABNcmdGXF7EM2wJ2q");
            _device.hasClose = true;

            _device.iconOpen = i.i("v7AoyOUtfmvlyeQ6kwpyLAv");
            _device.textOpen = i.i("A8L9gliQBX0G8");
            _device.uiOpen = i.i("Ai2m45h2cWqFaRG2cDQ");
            _device.uiOpenFeedback = i.i("Ai2m45h2cWqFaRG2cDQ");
            _device.hasOpen = true;

            // Prompt flags and def values are all written here, before the helper's
            // establishAttributes call below.
            _device.promptScreen = true;
            _device.promptClick = true;
            _device.promptFields = false;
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
            _device.defAuto = i.i("A8L9gliQBX0G8");
            _device.useOnlyFeedback = false;
            _device.forceFeedback = false;
            _device.isExtension = false;
            _device.isMinutes = true;
            _device.hasActions = true;
            _device.hasEvents = true;

            // The helper gets this class's ApplyConfigurationItems as its callback, so
            // configuration steps return to the override below.
            _coverLike = new SOLNOTEC.SDK.Device.CPLLCSDKDeviceRelay(Base, _device);
            _coverLike.establishAttributes(ApplyConfigurationItems);
            _coverLike.establishProperties();
            establishEventsEnableDisable(i.i("px8850hhgefyRa9zNt45"));
        }

        #endregion Constructors

        #region Overridable
        public override string ToString()
        {
            return i.i("H7fGIIXguWM0yVaWtxdXW") + _device.Name;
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
            onConsole(string.Format("\u0001\u0001EntityDefinitionType={0} - IsTesting={1}", i.i("HbTCfvDn5Gw"), isTesting));

            // In testing, _name is cached and console output is hooked on nd and the helper.
            // Exception handlers are attached in every mode before the helper links.
            if (isTesting)
            {
                _name = _device.Name;
                nd.onConsole += onConsole;
                _coverLike.onConsole += onConsole;
            }
            nd.onException += onException;
            _coverLike.onException += onException;
            _coverLike.Link();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{i.i("HbTCfvDn5Gw")} {_device.Name} {action} {stepId}");
            // This step id returns null immediately, so no base handling or rebuild happens for
            // it.
            if (stepId == i.i("iJ8m4pm49RGE"))
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // When eDict is empty, the helper runs handleHasAuto and handleFields before building
            // actions and events, then initializes. The definition change is announced only after
            // that, followed by onEnd and, for polled devices, a polling update.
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

        /// <summary>
        /// Each Update call runs both helper steps in order: updateUIInitialize first, then
        /// updateUI.
        /// </summary>
        public override void Update()
        {
            _coverLike.updateUIInitialize();
            _coverLike.updateUI();
        }

        public override void onInitialize()
        {
            // onInitialize and onUpdate each run only one of the two helper steps that Update
            // combines.
            _coverLike.updateUIInitialize();
        }

        public override void onUpdate()
        {
            _coverLike.updateUI();
        }

        #endregion Which called
    }
}
