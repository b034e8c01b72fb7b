/*
 * Wraps a light device in a CPLLCSDKDeviceLight helper and clears the device's UI, click, pin,
 * tile-only, home and room flags. The helper's attributes, actions and events are all built in the
 * constructor. Link attaches log and exception handlers and links the helper, and Update forwards
 * to it only while licensed. The license hooks set the onlineIndicator:isOnline property, and
 * ApplyConfigurationItems adds only initialization and a first poll for polling devices.
 */
using SOLNOTEC.SDK.Device;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK.Platform;
using Crestron.DeviceDrivers.SDK.Extensions;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
    {
        const string Paired = "CPLLCSDKPairedLight";
        SOLNOTECLightDevice _device { get; set; }
        CPLLCSDKDeviceLight _light { get; set; }

        public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice device, bool testing = false) : base(owner, device.ID)
        {

            Device = device;
            _owner = owner;
            _device = device;
            Device = device;
            Entity = this;
            Base = this;


            Device.isExtension = false;
            Device.isSerial = false;
            _device.hasActions = true;
            _device.hasEvents = true;
            _device.hasUi = false;
            _device.hasClick= false;

            _device.hasTileOnly= false;
            _device.hasPin = false;

            _device.defHome= false;
            _device.defRoom= false;

            _device.defClick= false;
            _device.defFeedback= false;
            _device.defTileOnly= false;


            UxCategory = Definitions.DeviceUxCategory.Light;

            _device.isDevice =  device.isDevice;


            removePropertiesUI();

             // The helper receives this object and the flags set above. ApplyConfigurationItems
             // becomes its configuration callback, and actions and events are built immediately
             // rather than after configuration.
             _light = new CPLLCSDKDeviceLight(this, _device);
            _light.establishAttributes(ApplyConfigurationItems);
            _light.establishActions();
            _light.establishEvents();

       }


        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            // Only _device is reassigned; Device and _light are left as they were.
            _device = (SOLNOTECLightDevice)device;
        }

        public override void Link()
        {
            // Logs the dimmable, color and CCT flags at link time.
            onConsole($"Create Paired Light D:{_device.isDimmable} C:{_device.isColor}  T:{_device.isCCT}");

            // Any exception raised while wiring or linking is reported through onException instead
            // of leaving Link.
            try
            {
                if (isTesting)
                    _light.onConsole += onConsole;
                _light.onException += onException;
                // The nd handlers are attached only for polling devices.
                if(_device.hasPolling)
                {
                    if (isTesting) nd.onConsole += onConsole;
                    nd.onException += onException;
                }
                _light.Link();
            }   catch(Exception e) { onException("CPLLCSDKLight Link", e); }
        }

        /// <summary>
        /// Marks the light offline through the onlineIndicator:isOnline entry. The cast succeeds
        /// only if that entry is a SOLNOTECProperty&lt;bool&gt;.
        /// </summary>
        public override void onLicenseExpired()
        {
            ((SOLNOTECProperty<bool>)Properties["onlineIndicator:isOnline"]).Value = false;

        }


        /// <summary>
        /// Counterpart of onLicenseExpired: sets the same entry back to true.
        /// </summary>
        public override void onIsLicensed()
        {
            ((SOLNOTECProperty<bool>)Properties["onlineIndicator:isOnline"]).Value = true;
        }
        public override void Update()
        {

            onConsole($"{Paired}[{_device.Name}] Update C:[{_device.Category}] I:[{_device.I}] L:[{isLicensed}] isON:[{ _device.isOn }] M:[{ _device.Mode }] isAv:[{_device.isAvailable}]");

            // While unlicensed, Update logs its state line and returns without calling
            // _light.Update.
            if (!isLicensed)
                return;

            try
            {
                // Exceptions from the helper's update are reported and go no further.
                _light.Update();

            } catch (Exception e) { onException("CPLLCSDKLight Update", e); }
        }



        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId, IDictionary<string, DriverEntityValue?> values)
        {

            onConsole($"{Paired}[{_device.Name}] ApplyConfiguraitonItems {action}:{stepId}");
            // For step LMRQ the method returns null before the base handler runs.
            if (stepId == "LMRQ") return null;
            base.ApplyConfigurationItems(action, stepId, values);
            // After a base pass that leaves eDict empty, only polling devices are initialized and
            // polled right away; non-polling lights get no extra work here.
            if (eDict.Count == 0)
            {
                if (_device.hasPolling)
                {
                    _light.handleInitialization();
                    _device.pollingUpdate();
                }
            }
            return handleApplyConfigurationItemsReturn();
        }

    }
}
