/*
 * Shows a paired tri-state device as a shade tile that can close, stop and open. The constructor
 * sets the device's icon, text and UI label for each state plus auto timing in minutes. It wraps
 * the device in a CPLLCSDKDeviceTriState helper and sets up attributes and properties with this
 * class's ApplyConfigurationItems as callback. Link forwards logging and exceptions and links the
 * helper. A configuration applied after Step001 with an empty eDict updates auto and stop
 * handling, rebuilds actions, events and initialization, and raises the definition change.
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
    public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension
    {
        #region Construct

        /// <summary>
        /// The base constructor reads device.ID, so a null device throws before this body runs.
        /// </summary>
        public CPLLCSDKPairedCover(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            TriStateDevice(device);
            Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Shade;

            TriStateDevice().debugPrefix = "SDKPairedTriState";

            TriStateDevice().ui = Definitions.DeviceUiTypeTile;
            // Auto is on and counted in minutes, with the Definitions labels for minutes and
            // seconds set below.
            TriStateDevice().hasAuto = true;
            TriStateDevice().coverType = Definitions.DeviceCoverTypeRollershade;
            TriStateDevice().uiTitle = Definitions.DeviceHostNamePartial;
            TriStateDevice().iconClose = Definitions.DeviceIconClose;
            TriStateDevice().textClose = Definitions.DeviceUxClose;
            TriStateDevice().uiClose = Definitions.DeviceUiClose;
            TriStateDevice().uiClosing = Definitions.DeviceUiClosing;
            TriStateDevice().iconStop = Definitions.DeviceIconStop;
            TriStateDevice().textStop = Definitions.DeviceUxStop;
            TriStateDevice().uiStop = Definitions.DeviceUiStop;
            TriStateDevice().uiOpening = Definitions.DeviceUiOpening;
            TriStateDevice().iconOpen = Definitions.DeviceIconOpen;
            TriStateDevice().textOpen = Definitions.DeviceUxOpen;
            TriStateDevice().uiOpen = Definitions.DeviceUiOpen;
            TriStateDevice().isExtension = false;
            TriStateDevice().isMinutes = true;
            TriStateDevice().uiAutoMinutes = Definitions.DeviceUiAutoMinutes;
            TriStateDevice().uiAutoSeconds = Definitions.DeviceUiAutoSeconds;

            // No addAttributes hook is attached here, unlike the sensor wrapper, so no extra
            // fields are added.
            PlatformDevice(new CPLLCSDKDeviceTriState(Base, TriStateDevice()));

            PlatformDevice().establishAttributes(ApplyConfigurationItems);
            PlatformDevice().establishProperties();
        }

        #endregion

        #region Attributes

        SOLNOTECTriStateDevice bDevice;
        private SOLNOTECTriStateDevice TriStateDevice() { return bDevice; }
        private void TriStateDevice(SOLNOTECTriStateDevice b) { bDevice = b; }

        CPLLCSDKDeviceTriState bPlatformDevice;
        private CPLLCSDKDeviceTriState PlatformDevice() { return bPlatformDevice; }
        private void PlatformDevice(CPLLCSDKDeviceTriState b) { bPlatformDevice = b; }

        #endregion

        #region toString

        public override string ToString()
        {
            return "SDKPairedTriState: " + TriStateDevice().Name;
        }

        #endregion

        #region updateDevice

        /// <summary>
        /// The cast throws InvalidCastException for a device that is not a SOLNOTECTriStateDevice;
        /// Device and the helper keep their current reference.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            TriStateDevice((SOLNOTECTriStateDevice)device);
        }

        #endregion

        #region LINK

        /// <summary>
        /// Console forwarding and the cached name depend on isTesting, and exception forwarding is
        /// always attached before the helper is linked.
        /// </summary>
        public override void Link()
        {
            onConsole(string.Format("{0}\r\n{1}", "TriState", isTesting));
            if (isTesting)
            {
                _name = TriStateDevice().Name;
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
            onConsole(string.Format("{0}\r\n{1}\r\nAction\r\n{2}\r\nStep\r\n{3}", "TriState", TriStateDevice().Name, action, stepId));
            // Step001 returns null without calling the base handler.
            if (stepId == "Step001")
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            if (eDict.Count == 0)
            {
                // Auto and stop handling are refreshed first, then actions, events and
                // initialization. After that the definition change is raised and onEnd is called,
                // and a polling device is polled at once.
                PlatformDevice().handleHasAuto();

                PlatformDevice().handleHasStop();

                PlatformDevice().establishActions();
                PlatformDevice().establishEvents();
                PlatformDevice().handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (TriStateDevice().hasPolling)
                {
                    TriStateDevice().pollingUpdate();
                }
            }
            // This result is returned whether or not the follow-up ran.
            return handleApplyConfigurationItemsReturn();
        }

        #endregion

        #region OnInitialize - OnUpdate

        /// <summary>
        /// Initialize and update both go straight to the helper; this class keeps no UI state of
        /// its own.
        /// </summary>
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
