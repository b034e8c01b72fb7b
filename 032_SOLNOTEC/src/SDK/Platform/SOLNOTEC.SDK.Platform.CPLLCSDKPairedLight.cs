/*
 * Wraps a paired light device as a Light-category entity gated by licensing. The constructor turns
 * off the light's UI, screen, click and tile options and removes the UI properties. It then wraps
 * the device in a CPLLCSDKDeviceLight helper and sets up attributes, actions and events at once.
 * Link attaches exception and console forwarding to the helper, and to nd only for a polling
 * light, then links the helper. Update passes to the helper only while licensed, and the license
 * callbacks flip the ExtInstalled property.
 */
using System;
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
    public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
    {
        #region Construct

        /// <summary>
        /// The base constructor reads device.ID, so a null device throws before this body runs.
        /// </summary>
        public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            SetOwner(owner);
            LightDevice(device);
            Device = device;

            Entity = this;

            Base = this;

            Device.isExtension = false;
            Device.isSerial = false;

            LightDevice().hasActions = true;
            LightDevice().hasEvents = true;
            // Every UI, screen, click, pin and tile flag is off, while actions and events stay on.
            LightDevice().hasUi = false;
            LightDevice().hasScreen = false;
            LightDevice().hasClick = false;
            LightDevice().hasTileOnly = false;
            LightDevice().hasPin = false;
            LightDevice().defHome = false;
            LightDevice().defRoom = false;
            LightDevice().defClick = false;
            LightDevice().defFeedback = false;
            LightDevice().defTileOnly = false;
            UxCategory = Definitions.DeviceUxCategory.Light;

            LightDevice().isDevice = device.isDevice;

            // The UI properties are removed before the helper is created.
            removePropertiesUI();

            PlatformDevice(new CPLLCSDKDeviceLight(this, LightDevice()));

            // Attributes, actions and events are set up here only once; ApplyConfigurationItems
            // does not rebuild actions or events.
            PlatformDevice().establishAttributes(ApplyConfigurationItems);
            PlatformDevice().establishActions();
            PlatformDevice().establishEvents();
        }

        #endregion

        #region Attributes

        SOLNOTECLightDevice bDevice;
        private SOLNOTECLightDevice LightDevice() { return bDevice; }
        private void LightDevice(SOLNOTECLightDevice b) { bDevice = b; }

        CPLLCSDKDeviceLight bPlatformDevice;
        private CPLLCSDKDeviceLight PlatformDevice() { return bPlatformDevice; }
        private void PlatformDevice(CPLLCSDKDeviceLight b) { bPlatformDevice = b; }

        #endregion

        #region updateDevice

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            LightDevice((SOLNOTECLightDevice)device);
        }

        #endregion

        #region LINK

        public override void Link()
        {
            onConsole(string.Format("isDimmable\r\n{0}\r\nisColor\r\n{1}\r\nisCCT\r\n{2}", LightDevice().isDimmable, LightDevice().isColor, LightDevice().isCCT));
            try
            {
                if (isTesting)
                {
                    PlatformDevice().onConsole += onConsole;
                }
                PlatformDevice().onException += onException;
                // The nd handlers are attached only for a polling light. Console forwarding, for
                // both nd and the helper, also depends on isTesting.
                if (LightDevice().hasPolling)
                {
                    if (isTesting)
                    {
                        nd.onConsole += onConsole;
                    }
                    nd.onException += onException;
                }
                PlatformDevice().Link();
            }
            catch (Exception e)
            {
                // Any exception during linking, including one from the helper's Link, is reported
                // through onException instead of thrown.
                onException("BaseLightDiscreteAndPWM - Link - Exception", e);
            }
        }
        #endregion

        #region onLicenseExpired - onIsLicensed

        /// <summary>
        /// Only the ExtInstalled property changes here; Update checks isLicensed, not this
        /// property.
        /// </summary>
        public override void onLicenseExpired()
        {
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralExtInstalled]).Value = false;
        }

        public override void onIsLicensed()
        {
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlatformExtensionMisc.propGeneralExtInstalled]).Value = true;
        }

        #endregion

        #region Update

        public override void Update()
        {
            onConsole(string.Format("{0} - Update\r\nName - {1}\r\nCategory - {2}\r\nI - {3}\r\nisLicensed - {4}\r\nisOn - {5}\r\nMode - {6}\r\nisAvailable - {7}", "BaseLightDiscreteAndPWM", LightDevice().Name, LightDevice().Category, LightDevice().I, isLicensed, LightDevice().isOn, LightDevice().Mode, LightDevice().isAvailable));
            // When unlicensed, the state is still logged above, but the method returns without
            // updating the helper.
            if (!isLicensed)
            {
                return;
            }
            try
            {
                PlatformDevice().Update();
            }
            catch (Exception e)
            {
                onException("BaseLightDiscreteAndPWM - Update - Exception", e);
            }
        }

        #endregion

        #region Static inputed values

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0}\r\n{1}\r\nAction\r\n{2}\r\nStep\r\n{3}", "BaseLightDiscreteAndPWM", LightDevice().Name, action, stepId));
            if (stepId == "Step001")
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            if (eDict.Count == 0)
            {
                // Only a polling light is reinitialized and polled; other lights go straight to
                // the return.
                if (LightDevice().hasPolling)
                {
                    PlatformDevice().handleInitialization();
                    LightDevice().pollingUpdate();
                }
            }
            // This result is returned whether or not the follow-up ran.
            return handleApplyConfigurationItemsReturn();
        }

        #endregion
    }
}
