/*
 * Connects a light device record to the SDK entity model through a CPLLCSDKDeviceLight helper,
 * which builds the attributes, actions and events in the constructor. Link wires the helper's
 * console and exception events into this class, then links the helper. Update passes refreshes to
 * the helper only while licensed. ApplyConfigurationItems finishes setup for polled devices by
 * running the helper's initialization and a polling update once eDict is empty.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using i365;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
    {
        private SOLNOTEC.BaseClass.SOLNOTECLightDevice _device;
        /// <summary>
        /// Helper that owns the light's entity members. The constructor creates it, so Link and
        /// Update always have an instance to call.
        /// </summary>
        private SOLNOTEC.SDK.Device.CPLLCSDKDeviceLight _light;

        public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTEC.BaseClass.SOLNOTECLightDevice device, bool testing = false)
           : base(owner, device.ID)
        {
            Device = device;
            regularConstructor(owner);
            _device = device;
            Device = device;

            Entity = this;
            Base = this;
            Device.isExtension = false;
            Device.isSerial = false;
            _device.hasActions = true;
            _device.hasEvents = true;
            _device.hasUi = false;
            _device.hasClick = false;
            _device.hasTileOnly = false;
            _device.hasPin = false;
            _device.defHome = false;
            _device.defRoom = false;
            _device.defClick = false;
            _device.defFeedback = false;
            _device.defTileOnly = false;
            UxCategory = Definitions.DeviceUxCategory.Light;
            _device.isDevice = device.isDevice;

            removePropertiesUI();

            // The helper gets this extension and the device. Its establishAttributes receives this
            // class's ApplyConfigurationItems, so configuration steps come back here. Actions and
            // events are built right away here, not after configuration is applied.
            _light = new SOLNOTEC.SDK.Device.CPLLCSDKDeviceLight(this, _device);
            _light.establishAttributes(ApplyConfigurationItems);
            _light.establishActions();
            _light.establishEvents();
        }

        public override void updateDevice(BaseClass.SOLNOTECBaseDevice device)
        {
            // Only the local reference is replaced. The cast throws InvalidCastException if a
            // device of another type is passed.
            _device = (SOLNOTEC.BaseClass.SOLNOTECLightDevice)device;
        }

        public override void Link()
        {
            onConsole($"Device is Dimmer: {_device.isDimmable}, Device is Color: {_device.isColor} Device is CCT: {_device.isCCT}");
            try
            {
                // Console output is wired only in testing, but exception handlers are always
                // attached. Handlers on nd are added only for devices with polling.
                if (isTesting)
                {
                    _light.onConsole += onConsole;
                }
                _light.onException += onException;
                if (_device.hasPolling)
                {
                    if (isTesting)
                    {
                        nd.onConsole += onConsole;
                    }
                    nd.onException += onException;
                }
                _light.Link();
            }
            catch (Exception e)
            {
                // Any failure while wiring or linking is reported through onException, so Link
                // itself does not throw.
                onException("Error: Pharos Light Device Link() :", e);
            }
        }

        /// <summary>
        /// Licence changes are mirrored into a single boolean property: false here and true in
        /// onIsLicensed.
        /// </summary>
        public override void onLicenseExpired()
        {
            ((SOLNOTECProperty<bool>)Properties[i.i("CBButton,CBButtonDho23m")]).Value = false;
        }

        public override void onIsLicensed()
        {
            ((SOLNOTECProperty<bool>)Properties[i.i("CBButton,CBButtonDho23m")]).Value = true;
        }

        public override void Update()
        {
            onConsole($"{i.i("02H7Rhx3WpmVl")} Update() Called, Name: {_device.Name}, Category: {_device.Category}, I: {_device.I}, Licensed: {isLicensed}, On: {_device.isOn}, Mode: {_device.Mode}, Available: {_device.isAvailable}");
            // An unlicensed instance still logs the call but skips the helper refresh.
            if (!isLicensed)
            {
                return;
            }
            try
            {
                _light.Update();
            }
            catch (Exception e)
            {
                // Exceptions from the helper's Update are reported instead of being passed on to
                // the caller.
                onException("Update", e);
            }
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"{i.i("02H7Rhx3WpmVl")} {_device.Name} {action} {stepId}");
            // For this one step id the method returns null at once, so neither the base handling
            // nor the initialization below runs.
            if (stepId == i.i("iJ8m4pm49RGE"))
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // Initialization and the polling update run only when eDict is empty and the device
            // polls. In every other case only the handleApplyConfigurationItemsReturn result comes
            // back.
            if (eDict.Count == 0 && _device.hasPolling)
            {
                _light.handleInitialization();
                _device.pollingUpdate();
            }
            return handleApplyConfigurationItemsReturn();
        }
    }
}
