/*
 * Presents a relay device as an outlet-category switch entity driven by a CPLLCSDKDeviceRelay
 * helper. The constructor sets the device's texts, icons, click, PIN and tile flags and a URL,
 * then has the helper build its attributes and properties. Actions and events are built in
 * ApplyConfigurationItems once eDict is empty. Link hooks console and exception events from nd and
 * the helper, and the update hooks pass UI refreshes to the helper.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using i365;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedSwitch : CPLLCSDKPlatformExtension
    {
        private SOLNOTEC.BaseClass.SOLNOTECRelayDevice _device;
        /// <summary>
        /// Relay helper that builds, links and refreshes the switch's entity members from _device.
        /// </summary>
        private SOLNOTEC.SDK.Device.CPLLCSDKDeviceRelay _coverLike;

        public CPLLCSDKPairedSwitch(CPLLCSDKPlatform owner, SOLNOTEC.BaseClass.SOLNOTECRelayDevice device, bool testing = false)
           : base(owner, device.ID)
        {
            // Device and _device share one record. All flags and texts below are set before the
            // helper is created from it.
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Outlet;
            _device.debugPrefix = i.i("lyMJ1fWmq4fg4LFHcVRXseG");
            _device.ui = i.i("VM9thtdqmQZLkDftLTAkg");
            _device.hasAuto = false;

            _device.coverType = i.i("KzsaXwn9RnX1bxjO354Xl");

            _device.uiTitle = i.i("46raBlSzbydH66hi3XQDV");
            _device.iconClose = i.i("sjJvEJarsUJ7LZC5OBKZSDi");
            _device.textClose = i.i("BrCVhMsjWd4Eq0N5AX");
            _device.uiClose = i.i("zveABNcmdGXF7EM2wJ2q");

            _device.iconOpen = i.i("v7AoyOUtfmvlyeQ6kwpyLAv");
            _device.textOpen = i.i("A8L9gliQBX0G8");
            _device.uiOpen = i.i("Ai2m45h2cWqFaRG2cDQ");

            // Unlike the outlet, the switch sets hasClick, hasPin and hasTileOnly directly instead
            // of setting prompt flags.
            _device.hasClick = true;
            _device.hasPin = true;
            _device.hasTileOnly = true;
            _device.isExtension = false;

            _device.isMinutes = true;

            _device.uiAutoMinutes = i.i("nLWLLBp2euBey3ZYRty");
            _device.uiAutoSeconds = i.i("xpShDOKIvlELqG5JAuox");

            _device.URL = i.i("GIB98fCnPD2kQuDxrxWfP5c");

            // The helper gets this class's ApplyConfigurationItems, so configuration steps route
            // back to the override below.
            _coverLike = new SOLNOTEC.SDK.Device.CPLLCSDKDeviceRelay(Base, _device);
            _coverLike.establishAttributes(ApplyConfigurationItems);
            _coverLike.establishProperties();
            establishEventsEnableDisable(i.i("px8850hhgefyRa9zNt45"));
        }

        public override string ToString()
        {
            return i.i("EtHOVnMZolgwYtroOwwsnvU59") + _device.Name;
        }

        public override void updateDevice(BaseClass.SOLNOTECBaseDevice device)
        {
            // Only the local reference changes. The cast throws InvalidCastException for a device
            // that is not a relay device.
            _device = (SOLNOTEC.BaseClass.SOLNOTECRelayDevice)device;
        }

        public override void Link()
        {
            onConsole(string.Format("\u0001\u0001EntityDefinitionType={0} - IsTesting={1}", i.i("lyMJ1fWmq4fg4LFHcVRXseG"), isTesting));

            // In testing, _name is cached and console output is wired on nd and the helper.
            // Exception handlers are attached in every mode.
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
            onConsole($"{i.i("lyMJ1fWmq4fg4LFHcVRXseG")} {_device.Name} {action} {stepId}");
            // This step id returns null at once, skipping base handling and the rebuild.
            if (stepId == i.i("iJ8m4pm49RGE"))
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // When eDict is empty, the helper runs handleHasAuto, builds actions and events, and
            // initializes, with no handleFields step. The definition-changed event, onEnd and, for
            // polled devices, a polling update follow.
            if (eDict.Count == 0)
            {
                _coverLike.handleHasAuto();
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
            // onInitialize uses the helper's updateUIInitialize, while onUpdate uses updateUI.
            _coverLike.updateUIInitialize();
        }

        public override void onUpdate()
        {
            _coverLike.updateUI();
        }
    }
}
