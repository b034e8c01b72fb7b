/*
 * Wraps a light device as a platform entity with no configuration callback of its own. The
 * constructor marks the device as neither extension nor serial, removes the properties UI and
 * creates a light SDK helper. Link hooks up exception forwarding, and console output only when
 * testing, then links the helper. The license callbacks set the strIsLicensed property, and Update
 * forwards to the helper only while licensed.
 */
namespace SOLNOTEC.SDK.Platform
{
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using System;

    public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
    {
        private SOLNOTECLightDevice lightDevice;
        private CPLLCSDKDeviceLight lightSDK;

        public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            this.owner = owner;
            
            Device = device;
            
            Entity = this;
            Base = this;
            
            Device.isExtension = false;
            Device.isSerial = false;
            // Runs before the light helper is created.
            removePropertiesUI();

            lightDevice = device;

            lightSDK = new CPLLCSDKDeviceLight(this, lightDevice);
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            lightDevice = (SOLNOTECLightDevice)device;
        }

        public override void Link()
        {
            onConsole(string.Format("lightDevice isDimmer:{0} isColor:{1} isCCT:{2}", 
                lightDevice.isDimmable, 
                lightDevice.isColor, 
                lightDevice.isCCT));
            // Any exception from hooking up or linking the helper is reported through onException
            // with the "CSDKLight:" tag and is not rethrown.
            try
            {
                if (isTesting)
                {
                    lightSDK.onConsole += onConsole;
                }
                lightSDK.onException += onException;
                lightSDK.Link();
            }
            catch (Exception ex)
            {
                onException("CSDKLight:", ex);
            }

        }

        /// <summary>
        /// Pushes false into the strIsLicensed property; the cast assumes that entry is a
        /// SOLNOTECProperty&lt;bool&gt;.
        /// </summary>
        public override void onLicenseExpired()
        {
            ((SOLNOTECProperty<bool>)Properties[strIsLicensed]).Value = false;
        }

        /// <summary>
        /// Pushes true into the same licensed property.
        /// </summary>
        public override void onIsLicensed()
        {
            ((SOLNOTECProperty<bool>)Properties[strIsLicensed]).Value = true;
        }

        public override void Update()
        {
            onConsole(string.Format("lightDevice name:{0} category: {1} ID:{2} licensed:{3} isON:{4} mode:{5} isAvailable:{6}",
                    lightDevice.Name,
                    lightDevice.Category,
                    lightDevice.I,
                    isLicensed,
                    lightDevice.isOn,
                    lightDevice.Mode,
                    lightDevice.isAvailable)
                );
            // While unlicensed, Update only logs and returns, so no light state reaches the
            // helper.
            if (!isLicensed)
            {
                return;
            }
            try
            {
                lightSDK.Update();
            }
            catch (Exception ex)
            {
                // A failure in the helper's Update is reported and not rethrown.
                onException("CSDKLight.Update", ex);
            }
        }
    }
}
