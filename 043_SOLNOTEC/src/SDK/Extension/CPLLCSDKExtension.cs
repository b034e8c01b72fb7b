/*
 * Builds the driver's extension object and sets up the base device, test logging and licensing in
 * its constructor. It then reacts to configuration steps by passing the license key attribute to
 * the license object. While testing, console output goes through the logger, and the logger's
 * display messages are printed with the device's debug prefix. The license state is cached in
 * isLicensed before the onLicensed handler is attached. The handler compares against that cache,
 * so onIsLicensed, onLicenseExpired and licenseStateChanged run only when the state actually
 * flips. The invalid* helpers each record one keyed error in eDict, which ApplyConfigurationItems
 * checks before it touches the license.
 */
namespace SOLNOTEC.SDK.Extension {
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.Support;

    using Crestron.SimplSharp;

    using Crestron.DeviceDrivers.EntityModel;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    using SimplSharpNewtonsoft.JsonNet.Linq;

    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class CPLLCSDKExtension : CPLLCSDKExtensionBase {

        private License.LicenseKey currentLicenseKey = new License.LicenseKey(Assembly.GetExecutingAssembly(), 60);

        private SOLNOTECLogger currentLogger = new SOLNOTECLogger();

        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice startUp) : base(args, resources, "Enhancer")
        {
            // Any exception during setup is reported through onException instead of escaping the
            // constructor.
            try {
                Entity = this;
                Base = this;
                Device = startUp;
                // isTesting is set before the first onConsole call, because onConsole drops
                // messages while it is false.
                isTesting = CPLLCIO.isTesting();
                if (Device.hasUi == false) {
                    removePropertiesUI();
                }
                if (isTesting) {
                    logger.Start();
                    logger.displayMessage += Ls_displayMessage;
                }
                onConsole($"isTesting: {isTesting}");
                // Runs last, after Device is assigned, because it reads startUp.licenseKey.
                establishLicense(startUp);
            }
            catch (Exception e) {
                onException("Unhandled Error during Enhancer Start", e);
            }
        }

        internal License.LicenseKey licensekey { get => currentLicenseKey; set => currentLicenseKey = value; }

        internal SOLNOTECLogger logger { get => currentLogger; set => currentLogger = value; }

        protected void establishLicense(SOLNOTECBaseDevice startUp) {
            onConsole($"Is Licensed.. Before Update: {licensekey.isLicensed}");
            licensekey.setID(startUp.licenseKey);
            // Caches the state before subscribing, so Lk_onLicensed has a previous value to
            // compare with.
            isLicensed = licensekey.isLicensed;
            licensekey.onLicensed += Lk_onLicensed;
        }

        #region Attribute override

        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"Action {action} on {stepId}");
            // The start step returns null at once, without calling the base handler or looking at
            // the license.
            if (stepId == "start") {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // No errors on the Config.
            if (eDict.Count == 0) {
                onConsole("No errors on VIA Module's Config");
                // licenseKey
                if (Attributes.ContainsKey("SOLNOTEC_CAD_LicenseKey")) {
                    if (Attributes["SOLNOTEC_CAD_LicenseKey"].Changed) {
                        _licenseKey = nd.getString("SOLNOTEC_CAD_LicenseKey");
                        licensekey.Changed(_licenseKey);
                    }
                }
                else // License Key is missing.
                {
                    licensekey.ignoreLicense();
                }
            }
            onConsole("EXIT from - ApplyConfigurationItems");
            // Runs whether or not errors were found.
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// The ContainsKey check keeps each error key in eDict at most once, however often this is
        /// called. The three helpers below follow the same pattern.
        /// </summary>
        protected void invalidIPAddress()
        {
            onConsole("Invalid IP Address");
            if (eDict.ContainsKey("Invalid_IPAddress")) {
                // There exists the Invalid_IPAddress in the errors. Therefore just return.
                return;
            }
            // Just add the key entry with the string value.
            eDict.Add("Invalid_IPAddress", "Invalid IP Address. Cannot Proceed with control");
        }

        protected void invalidUsernamePassword()
        {
            onConsole("Invalid Username or Password");
            if (eDict.ContainsKey("Invalid_UsernameOrPassword")) {
                // There exists the Invalid_UsernameOrPassword in the errors. Therefore just return.
                return;
            }
            // Just add the key entry with the string value.
            eDict.Add("Invalid_UsernameOrPassword", "Invalid Username or Password");
        }

        protected void invalidToken()
        {
            onConsole("Invalid Token from Device");
            if (eDict.ContainsKey("Invalid_Token")) {
                // There exists the Invalid_Token in the errors. Therefore just return.
                return;
            }
            // Just add the key entry with the string value.
            eDict.Add("Invalid_Token", "Invalid Token from device. Cannot proceed with eControl");
        }

        protected void invalidURL()
        {
            onConsole("Invalid URL");
            if (eDict.ContainsKey("Invalid_URL")) {
                // There exists the Invalid_URL in the errors. Therefore just return.
                return;
            }
            // Just add the key entry with the string value.
            eDict.Add("Invalid_URL", "Invalid URL");
        }

        #endregion

        /// <summary>
        /// Outside testing, every message is discarded.
        /// </summary>
        public override void onConsole(string message)
        {
            if (isTesting == false) {
                return;
            }
            // Log only while testing
            logger.Log(message);
        }

        /// <summary>
        /// Attached to logger.displayMessage only when testing, so this prints only in that mode.
        /// </summary>
        private void Ls_displayMessage(string message)
        {
            CrestronConsole.PrintLine(Device.debugPrefix + " Alert -> " + message);
        }

        #region Events
        private void Lk_onLicensed()
        {
            onConsole($"Is Licensed.. After Update: {licensekey.isLicensed}, Previous Licensed: {isLicensed}");
            // Returns when the state matches the cache. For example, a change from false to true
            // calls onIsLicensed and then licenseStateChanged(true), while a repeated true does
            // nothing.
            if (isLicensed == licensekey.isLicensed) {
                return;
            }
            isLicensed = licensekey.isLicensed;
            if (isLicensed) {
                onIsLicensed();
            }
            else {
                onLicenseExpired();
            }
            licenseStateChanged(isLicensed);
        }
        #endregion Events
    }
}
