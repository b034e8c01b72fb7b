/*
 * Shows a paired button device as a sensor-category entity with events and actions. The
 * constructor sets the button device's flags and wraps it in a CPLLCSDKDeviceButton helper. It
 * then attaches an empty addAttributes hook and sets up attributes and properties with this
 * class's ApplyConfigurationItems as callback. Link forwards logging and exceptions and then links
 * the helper. A configuration applied after Step001 with an empty eDict redraws the entity,
 * rebuilds actions and events and raises the definition change, while initialize and update go to
 * the helper.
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
    public class CPLLCSDKPairedButton : CPLLCSDKPlatformExtension
    {
        #region Construct

        /// <summary>
        /// The base constructor reads device.ID, so a null device throws before this body runs.
        /// </summary>
        public CPLLCSDKPairedButton(CPLLCSDKPlatform owner, SOLNOTECButtonDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            ButtonDevice(device);
            Base = this;
            Entity = this;
            isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Sensor;

            ButtonDevice().debugPrefix = "SDKPairedButton";

            // ui gets the button cover type constant, the same value assigned to coverType next.
            ButtonDevice().ui = Definitions.DeviceCoverTypeButton;
            ButtonDevice().coverType = Definitions.DeviceCoverTypeButton;
            ButtonDevice().hasClick = false;
            ButtonDevice().hasPin = false;
            ButtonDevice().hasScreen = true;
            ButtonDevice().hasTileOnly = false;
            ButtonDevice().hasEvents = true;
            ButtonDevice().hasActions = false;
            ButtonDevice().defHome = false;
            ButtonDevice().defRoom = true;
            ButtonDevice().defClick = true;
            ButtonDevice().defFeedback = false;
            ButtonDevice().defTileOnly = true;
            ButtonDevice().isExtension = false;
            // These are set again after the defaults above, so the device ends with actions and
            // events enabled.
            ButtonDevice().hasActions = true;
            ButtonDevice().hasEvents = true;
            ButtonDevice().isDevice = true;
            ButtonDevice().URL = Definitions.DeviceSmartDocumentationRoot;

            PlatformDevice(new CPLLCSDKDeviceButton(Base, ButtonDevice()));

            // The hook adds no fields, but it is attached before establishAttributes all the same.
            PlatformDevice().addAttributes += addAttributes;

            PlatformDevice().establishAttributes(ApplyConfigurationItems);
            PlatformDevice().establishProperties();
        }

        #endregion

        #region Attributes

        SOLNOTECButtonDevice bDevice;
        private SOLNOTECButtonDevice ButtonDevice() { return bDevice; }
        private void ButtonDevice(SOLNOTECButtonDevice b) { bDevice = b; }

        CPLLCSDKDeviceButton bPlatformDevice;
        private CPLLCSDKDeviceButton PlatformDevice() { return bPlatformDevice; }
        private void PlatformDevice(CPLLCSDKDeviceButton b) { bPlatformDevice = b; }

        #endregion

        #region toString

        public override string ToString()
        {
            return "SDKPairedButton: " + ButtonDevice().Name;
        }

        #endregion

        #region updateDevice

        /// <summary>
        /// The cast throws InvalidCastException for a device that is not a SOLNOTECButtonDevice;
        /// Device and the helper keep their current reference.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            ButtonDevice((SOLNOTECButtonDevice)device);
        }

        #endregion

        #region LINK

        /// <summary>
        /// Console forwarding and the cached name depend on isTesting, and exception forwarding is
        /// always attached before the helper is linked.
        /// </summary>
        public override void Link()
        {
            onConsole(string.Format("{0}\r\n{1}", "Button", isTesting));
            if (isTesting)
            {
                _name = ButtonDevice().Name;
                nd.onConsole += onConsole;
                PlatformDevice().onConsole += onConsole;
            }
            nd.onException += onException;
            PlatformDevice().onException += onException;
            PlatformDevice().Link();
        }

        #endregion

        #region Static definitions

        private void addAttributes()
        {
        }

        #endregion

        #region Static inputed values

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0}\r\n{1}\r\nAction\r\n{2}\r\nStep\r\n{3}", "Button", ButtonDevice().Name, action, stepId));
            // Step001 returns null without calling the base handler.
            if (stepId == "Step001")
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            if (eDict.Count == 0)
            {
                // Unlike the sensor and cover wrappers, every apply that reaches here clears
                // isInitialized and redraws before rebuilding actions and events. A polling device
                // is then polled at once.
                isInitialized = false;
                onUpdate();
                PlatformDevice().establishActions();
                PlatformDevice().establishEvents();
                PlatformDevice().handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (ButtonDevice().hasPolling)
                {
                    ButtonDevice().pollingUpdate();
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
