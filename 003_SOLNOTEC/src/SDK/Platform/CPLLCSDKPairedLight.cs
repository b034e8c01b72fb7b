/*
 * Exposes a light device as a platform extension entity. Unlike the other paired adapters, its
 * actions and events are set up in the constructor rather than after configuration. The
 * constructor clears UI, click, tile and pin options, removes the UI properties, and builds a
 * CPLLCSDKDeviceLight adapter with ApplyConfigurationItems as its callback. Link hooks the
 * adapter, and hooks the poller nd only when the light polls. Licence changes switch the
 * onlineIndicator:isOnline property, and Update reaches the adapter only while licensed. Once
 * eDict is empty after the base class handles a step, a polling light gets initialization and a
 * first poll.
 */
using System;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
    {
        SOLNOTECLightDevice d;
        CPLLCSDKDeviceLight device;

        public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice device, bool testing = false) : base(owner, device.ID)
        {
            this.Device = device;

            currentPlatform = owner;
            d = device;
            this.Device = device;
            Entity = this;
            this.Base = this;
            this.Device.isExtension = false;
            this.Device.isSerial = false;

            d.hasActions = true;
            d.hasEvents = true;
            d.hasUi = false;
            d.hasClick = false;
            d.hasTileOnly = false;
            d.hasPin = false;
            d.defHome = false;
            d.defRoom = false;
            d.defClick = false;
            d.defFeedback = false;
            d.defTileOnly = false;

            UxCategory = Definitions.DeviceUxCategory.Light;
            d.isDevice = device.isDevice;

            removePropertiesUI();

            // Actions and events are established here, right after the attributes. In the other
            // paired adapters this happens in ApplyConfigurationItems.
            this.device = new CPLLCSDKDeviceLight(this, d);
            this.device.establishAttributes(ApplyConfigurationItems);
            this.device.establishActions();
            this.device.establishEvents();
        }

        public override void updateDevice(SOLNOTECBaseDevice device) //DEBUG
        {
            // Only this field is swapped; this.Device and the adapter are left as they were. A
            // non-light device makes the cast throw InvalidCastException.
            d = (SOLNOTECLightDevice)device;
        }

        public override void Link() //DEBUG
        {
            onConsole(string.Format("CPLLCSDKPairedLight.Link; dimer={0}; color={1}; cct={2}", d.isDimmable, d.isColor, d.isCCT));
            // Any exception raised while wiring or linking is reported through onException and
            // does not reach the caller.
            try
            {
                if (isTesting)
                {
                    device.onConsole += onConsole;
                }
                device.onException += onException;
                // The poller nd gets handlers only when the light polls; a non-polling light
                // leaves nd unhooked here.
                if (d.hasPolling)
                {
                    if (isTesting)
                        nd.onConsole += onConsole;
                    nd.onException += onException;
                }
                device.Link();
            }
            catch (Exception e)
            {
                onException("CPLLCSDKPairedLight.Link.Exception", e);
            }
        }

        /// <summary>
        /// The licence state shows on the light's online indicator, the property the light adapter registers for it.
        /// </summary>
        public override void onLicenseExpired()
        {
            ((SOLNOTECProperty<bool>)Properties["onlineIndicator:isOnline"]).Value = false;
        }

        /// <summary>
        /// Counterpart of onLicenseExpired: it sets the same property back to true. The cast
        /// expects that entry to be a SOLNOTECProperty&lt;bool&gt;.
        /// </summary>
        public override void onIsLicensed()
        {
            ((SOLNOTECProperty<bool>)Properties["onlineIndicator:isOnline"]).Value = true;
        }

        public override void Update()
        {
            onConsole(string.Format("{0} Update; device={1}; group={2}; tag={3}; isLicensed={4}; isOn={5}; mode={6}, isAvailable={7}", "CPLLCSDKPairedLight:", d.Name, d.Category, d.I, this.isLicensed, d.isOn, d.Mode, d.isAvailable));
            // The call is logged first, with name, category, licence, on state, mode and
            // availability. An unlicensed light then stops here, so nothing reaches the adapter.
            if (!isLicensed)
                return;
            try
            {
                // Exceptions from the adapter's update are caught and reported under their own tag
                // instead of propagating.
                device.Update();
            }
            catch (Exception e)
            {
                onException("SOLNOTECPairedLight.Update", e);
            }
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} ApplyConfigurationItems; device={1}; action={2}; stepId={3}", "CPLLCSDKPairedLight:", d.Name, action, stepId));
            // The closing step returns null without the base call.
            if (stepId == "SDK_DEVICE_DONE")
                return null;

            base.ApplyConfigurationItems(action, stepId, values);

            // Only a polling light does more here: handleInitialization, then an immediate
            // pollingUpdate. A non-polling light gets just the base handling and the return value.
            if (eDict.Count == 0)
            {
                if (d.hasPolling)
                {
                    device.handleInitialization();
                    d.pollingUpdate();
                }
            }

            return handleApplyConfigurationItemsReturn();
        }
    }

}
