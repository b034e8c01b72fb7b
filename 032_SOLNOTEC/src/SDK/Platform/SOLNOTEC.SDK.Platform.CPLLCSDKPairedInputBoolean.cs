/*
 * Shows a paired relay device as a boolean input tile with fields, click, pin and tile-only
 * options. The constructor sets these flags on the device, wraps it in a CPLLCSDKDeviceRelay
 * helper and sets up attributes and properties with this class's ApplyConfigurationItems as
 * callback. Link forwards logging and exceptions and links the helper. A configuration applied
 * after Step001 with an empty eDict updates auto and field handling, rebuilds actions, events and
 * initialization, and raises the definition change. Initialize and update are passed to the
 * helper.
 */
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedInputBoolean : CPLLCSDKPlatformExtension
    {
        #region Construct

        /// <summary>
        /// The base constructor reads device.ID, so a null device throws before this body runs.
        /// </summary>
        public CPLLCSDKPairedInputBoolean(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            RelayDevice(device);
            Base = this;
            Entity = this;
            isTesting = testing;
            // No enable/disable block on this tile: it is enabled (041's relay ignores presses and reports otherwise).
            isEnabled = true;
            UxCategory = Definitions.DeviceUxCategory.Sensor;

            RelayDevice().debugPrefix = "SDKPairedInputBoolean";

            RelayDevice().ui = Definitions.DeviceUiTypeTile;
            RelayDevice().hasAuto = false;
            // The input cover type is used with fields, click, pin and tile-only options turned
            // on, and click and tile-only are also on by default.
            RelayDevice().coverType = Definitions.DeviceCoverTypeInput;
            RelayDevice().uiTitle = Definitions.DeviceIONamePartial;
            RelayDevice().isDevice = true;
            RelayDevice().hasFields = true;
            RelayDevice().hasClick = true;
            RelayDevice().hasPin = true;
            RelayDevice().hasScreen = true;
            RelayDevice().hasTileOnly = true;
            RelayDevice().defClick = true;
            RelayDevice().defTileOnly = true;
            RelayDevice().hasFields = true;
            RelayDevice().hasEvents = true;
            RelayDevice().hasActions = true;
            RelayDevice().isExtension = false;
            RelayDevice().isMinutes = true;
            RelayDevice().uiAutoMinutes = Definitions.DeviceUiAutoMinutes;
            RelayDevice().uiAutoSeconds = Definitions.DeviceUiAutoSeconds;
            RelayDevice().URL = Definitions.DeviceSmartDocumentationRoot;

            // The helper is built from the fully flagged device, with this object as its base.
            PlatformDevice(new CPLLCSDKDeviceRelay(Base, RelayDevice()));

            // No addAttributes hook is attached, so the configuration fields come from the helper
            // alone.
            PlatformDevice().establishAttributes(ApplyConfigurationItems);
            PlatformDevice().establishProperties();
        }

        #endregion

        #region Attributes

        SOLNOTECRelayDevice bDevice;
        private SOLNOTECRelayDevice RelayDevice() { return bDevice; }
        private void RelayDevice(SOLNOTECRelayDevice b) { bDevice = b; }

        CPLLCSDKDeviceRelay bPlatformDevice;
        private CPLLCSDKDeviceRelay PlatformDevice() { return bPlatformDevice; }
        private void PlatformDevice(CPLLCSDKDeviceRelay b) { bPlatformDevice = b; }

        #endregion

        #region toString

        public override string ToString()
        {
            return "SDKPairedInputBoolean: " + RelayDevice().Name;
        }

        #endregion

        #region updateDevice

        /// <summary>
        /// The cast throws InvalidCastException for a device that is not a SOLNOTECRelayDevice;
        /// Device and the helper keep their current reference.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            RelayDevice((SOLNOTECRelayDevice)device); ;
        }

        #endregion

        #region LINK

        /// <summary>
        /// Console forwarding and the cached name depend on isTesting, and exception forwarding is
        /// always attached before the helper is linked.
        /// </summary>
        public override void Link()
        {
            onConsole(string.Format("{0}\r\n{1}", "BooleanInput", isTesting));
            if (isTesting)
            {
                _name = RelayDevice().Name;
                nd.onConsole += onConsole;
                PlatformDevice().onConsole += onConsole;
            }
            nd.onException += onException;
            PlatformDevice().onException += onException;
            PlatformDevice().Link();
        }

        #endregion

        #region Static inputed values

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0}\r\n{1}\r\nAction\r\n{2}\r\nStep\r\n{3}", "BooleanInput", RelayDevice().Name, action, stepId));
            // Step001 returns null without calling the base handler.
            if (stepId == "Step001")
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            if (eDict.Count == 0)
            {
                // Auto handling and field handling run before actions and events are rebuilt. Then
                // the definition change is raised and onEnd is called, and a polling device is
                // polled at once.
                PlatformDevice().handleHasAuto();

                PlatformDevice().handleFields();

                PlatformDevice().establishActions();
                PlatformDevice().establishEvents();
                PlatformDevice().handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (RelayDevice().hasPolling)
                {
                    RelayDevice().pollingUpdate();
                }
            }
            // This result is returned whether or not the follow-up ran.
            return handleApplyConfigurationItemsReturn();
        }

        #endregion

        #region OnInitialize - OnUpdate

        public override void onInitialize()
        {
            PlatformDevice().updateUIInitialize();
        }

        public override void onUpdate()
        {
            PlatformDevice().updateUI();
        }

        #endregion
    }
}
