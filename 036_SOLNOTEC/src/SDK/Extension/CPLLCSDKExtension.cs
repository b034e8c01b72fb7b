/*
 * Serves as the driver base that SOLNOTEC controllers derive from, tying together the device
 * description, test-mode logging and licensing when it is built. The constructor binds Entity,
 * Base and Device and decides test mode, then calls establishLicense, which sets the starting
 * isLicensed value and answers later license changes by calling the licensed or expired hooks.
 * During configuration, ApplyConfigurationItems runs the base processing. If the invalid* helpers
 * have put no message into eDict, it then passes a changed license key to the license object.
 * onConsole writes only in test mode, so diagnostic text from these classes is dropped otherwise.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.Support;

/*
 * CPLLCSDKExtensions
 *  
 *   The CPLLCSDKExtensions is the base class for SOLNOTEC controller development.
 *   It provides a variety of utility and support functionality for controllers.
 */

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        /// <summary>
        /// Created once per instance from the executing assembly; establishLicense later gives it
        /// the device's key.
        /// </summary>
        internal License.LicenseKey _license { get; set; } = new License.LicenseKey(Assembly.GetExecutingAssembly(), 60);
        internal SOLNOTECLogger _logger { get; set; } = new SOLNOTECLogger();

        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice startUp) : base(args, resources, "$root")
        {
            try
            {
                Entity = this;
                Base = this;
                Device = startUp;

                // Test mode is decided before any logging, because onConsole checks isTesting and
                // the logger is started only in test mode.
                isTesting = CPLLCIO.isTesting();

                if (!Device.hasUi)
                {
                    removePropertiesUI();
                }

                if (isTesting)
                {
                    _logger.Start();

                    // Logger output reaches the Crestron console prefixed with the device's
                    // debugPrefix; outside test mode no handler is attached.
                    _logger.displayMessage += message =>
                    {
                        CrestronConsole.PrintLine(Device.debugPrefix + " " + message);
                    };
                }
                onConsole($"CPLLCSDKExtension Constructor isTesting:{isTesting}");
                // Runs last, so its onConsole messages go to the logger started above.
                establishLicense(startUp);
            }
            catch (Exception ex)
            {
                // A failure in any step above is reported instead of thrown, so the instance is
                // still created, but the steps after the failing one are skipped.
                onException("CPLLCSDKExtension Constructor", ex);
            }
        }

        protected void establishLicense(SOLNOTECBaseDevice startUp)
        {
            onConsole($"CPLLCSDKExtension establishLicense {_license.isLicensed}");
            _license.setID(startUp.licenseKey);
            // isLicensed starts from the current state, so the handler below reacts only to real
            // changes.
            isLicensed = _license.isLicensed;

            _license.onLicensed += () =>
            {
                onConsole($"CPLLCSDKExtension establishLicense {_license.isLicensed}:{isLicensed}");

                // Notifications that repeat the same state are ignored, so the hooks run once per
                // transition, e.g. false to true calls onIsLicensed and licenseStateChanged(true)
                // once.
                if (isLicensed == _license.isLicensed)
                {
                    return;
                }
                isLicensed = _license.isLicensed;

                if (isLicensed)
                {
                    onIsLicensed();
                }
                else
                {
                    onLicenseExpired();
                }

                licenseStateChanged(isLicensed);
            };
        }

        //Configuration Steps
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"CPLCLSDKExtension ApplyConfigurationItems [{action}]:[{stepId}] *** 1 ***");

            // The LMRQ step returns at once with no errors and skips both the base processing and
            // the license handling below.
            if (stepId == "LMRQ") { return null; }

            // Base processing comes first; the license key is handled only when eDict, which the
            // invalid* helpers fill, holds no messages.
            base.ApplyConfigurationItems(action, stepId, values);

                //Local Control
                if (eDict.Count == 0)
                {
                    onConsole("CPLCLSDKExtension ApplyConfigurationItems Configuration *** 1 ***");

                    //License Key
                    if (Attributes.ContainsKey("licenseKey"))
                    {
                        // The license object is told only when the attribute changed, so applying
                        // the same key again does nothing.
                        if (Attributes["licenseKey"].Changed)
                        {
                            _licenseKey = nd.getString("licenseKey");
                            _license.Changed(_licenseKey);
                        }
                    }
                    else
                    {
                    // Without a licenseKey attribute the license check is switched off through
                    // ignoreLicense.
                    _license.ignoreLicense();
                    }
                }
                onConsole("CPLCLSDKExtension ApplyConfigurationItems Done *** 1 ***");

            return handleApplyConfigurationItemsReturn();
        }

        #region Validation

        /// <summary>
        /// Keys under which validation messages are stored in eDict, one per field.
        /// </summary>
        const string cehIpAddress = "ipaddress";
        const string cehUsername = "username";
        const string cehPassword = "password";
        const string cehToken = "token";
        const string cehURL = "url";

        protected void invalidIPAddress()
        {
            onConsole("CPLLCSDKPlatform invalidIPAddress");
            // Only the first message per field is kept; a later call for the same field returns
            // without adding anything.
            if (eDict.ContainsKey(cehIpAddress)) { return; }
            eDict.Add(cehIpAddress, "Invalid IP Address");
        }

        protected void invalidUsernamePassword()
        {
            onConsole("CPLLCSDKPlatform invalidUsernamePassword");
            if (eDict.ContainsKey(cehUsername)) { return; }
            eDict.Add(cehUsername, "Invalid Username or Password");
        }

        protected void invalidToken()
        {
            onConsole("CPLLCSDKPlatform invalidToken");
            if (eDict.ContainsKey(cehToken)) { return; }
            eDict.Add(cehToken, "Invalid Token");
        }

        protected void invalidURL()
        {
            onConsole("CPLLCSDKPlatform invalidURL");
            if (eDict.ContainsKey(cehURL)) { return; }
            eDict.Add(cehURL, "Invalid URL");
        }

        #endregion

        #region API_SOLNOTEC_DRIVER_BASE_CLASS

        /// <summary>
        /// Messages go to the logger only in test mode and are dropped otherwise.
        /// </summary>
        public override void onConsole(string message)
        {
            if (isTesting)
            {
                _logger.Log(message);
            }
        }

        #endregion

    }

}
