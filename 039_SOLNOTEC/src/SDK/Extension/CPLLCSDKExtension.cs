using System;
using Crestron;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.Support;

//EXTENSION - A extension to have this solnotec standard UIs and device extensions
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Base controller shared by the drivers. It wires logging, the license check, and the handling
    /// of configuration validation.
    /// </summary>
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        /// <summary>
        /// The 60 is the recheck interval in minutes.
        /// </summary>
        internal LicenseKey license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);//execute code every x minutes
        internal SOLNOTECLogger logger { get; set; } = new SOLNOTECLogger();
        /// <summary>
        /// Constructor
        /// </summary>
        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice startUp) : base(args, resources, App.SOLNOTEC_THIS)
        {
            try
            {
                // The controller is both the entity and the base, so property and event calls made
                // through owner reach this instance.
                Entity = this;
                Base = this;
                //step 1 - define the device (logic)
                Device = startUp;
                // Logging is started only in testing mode. onConsole below also does nothing
                // outside testing.
                isTesting = CPLLCIO.isTesting();
                if (isTesting)
                {
                    logger.Start();
                    logger.displayMessage += Logger_displayMessage;
                }
                onConsole(string.Format(App.SOLNOTEC_SDK_EXTENSION_CONTROLLER_TESTING, isTesting));
                establishLicense(startUp);
            }
            catch (Exception e)
            {
                // This calls the overridden onConsole path through onException. An error before
                // isTesting is set is logged only if testing was already on.
                onException(App.ERROR_ON_CONTROLLER_START, e);
            }
        }
        void Logger_displayMessage(string obj)
        {
            CrestronConsole.PrintLine(Device.debugPrefix + App.SPACE + obj);
        }
        /// <summary>
        /// Function to check if license is valid, it triggers when Changed(key) method is called, sometimes the first time it gives false so it rechecks it on event
        /// When changed to true it calls the onIsLicensed() otherwise nothing happen
        /// </summary>
        protected void establishLicense(SOLNOTECBaseDevice startUp)
        {
            onConsole(string.Format(App.SOLNOTEC_SDK_EXTENSION_ESTABLISH_LICENSE, license.isLicensed)); // false when just start
            license.setID(startUp.licenseKey);
            // The first reading is often false. License_onLicensed updates it when the check
            // completes.
            isLicensed = license.isLicensed;
            license.onLicensed += License_onLicensed;
        }
        /// <summary>
        /// Function to handle the replies from the configurationcontroller when executecommand is invoked
        ///  for MainValidate, AdvancedValidate (to cancel permision change step) and for SAVE (force the data and 
        /// settings to be saved in the Devices.json), only used by the SDK to validate and save (in best case scenario)
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format(App.SOLNOTEC_SDK_EXTENSION_APPLY_CONFIGURATION_ITEMS, stepId, action));
            // The colour check step skips all validation, as well as the license handling below.
            if (stepId == App.VERIFY_COLOR)
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // The license is processed only when the base validation recorded no errors.
            if (eDict.Count == 0)
            {
                //should check that the one reserved for this attribute is in the Attributes dictionary
                if (Attributes.ContainsKey(App.SOLNOTEC_SUB_LICENSE))
                {
                    //should check if the attribute has changed
                    if (Attributes[App.SOLNOTEC_SUB_LICENSE].Changed)
                    {
                        _licenseKey = nd.getString(App.SOLNOTEC_SUB_LICENSE);
                        // Changed runs only when the license attribute was edited, which starts a
                        // new check that reports back through onLicensed.
                        license.Changed(_licenseKey);
                    }
                }
                else
                {
                    // Extensions that have no license attribute tell the checker to ignore the
                    // license.
                    license.ignoreLicense();
                }
            }
            return handleApplyConfigurationItemsReturn();
        }
        /// <summary>
        /// Write in the eDictionary to show error in dialog settings screen or in app parameters
        /// </summary>
        protected void invalidIPAddress()
        {
            onConsole(App.INVALID_IP_ADDRESS);
            // Each error key is added only once, so validating again does not throw on a duplicate
            // key.
            if (eDict.ContainsKey(App.ERROR_IP_ADDRESS))
            {
                return;
            }
            eDict.Add(App.ERROR_IP_ADDRESS, App.INVALID_IP_OR_ADDRESS);
        }
        protected void invalidUsernamePassword()
        {
            onConsole(App.INVALID_USERNAME_PASSWORD);
            if (eDict.ContainsKey(App.SOLNOTEC_SUB_PASSWORD))
            {
                return;
            }
            eDict.Add(App.SOLNOTEC_SUB_PASSWORD, App.INVALID_USERNAME_OR_PASSWORD);
        }
        protected void invalidToken()
        {
            onConsole(App.INVALID_TOKEN);
            if (eDict.ContainsKey(App.SOLNOTEC_SUB_TOKEN))
            {
                return;
            }
            eDict.Add(App.SOLNOTEC_SUB_TOKEN, App.INVALID_LICENSE_KEY);
        }
        protected void invalidURL()
        {
            onConsole(App.WHEN_SAVING_DATA_NAME);
            if (eDict.ContainsKey(App.ERROR_LICENSE_URL_EMPTY))
            {
                return;
            }
            eDict.Add(App.ERROR_LICENSE_URL_EMPTY, App.ID_URL_EMPTY_INVALID);
        }
        /// <summary>
        /// Override to show messages for debugging
        /// </summary>
        /// <param name="message"></param>
        public override void onConsole(string message)
        {
            if (!isTesting)
            {
                return;
            }
            logger.Log(message);
        }
        /// <summary>
        /// When changed is triggered validate license and set the ui components
        /// </summary>
        void License_onLicensed()
        {
            onConsole(string.Format(App.SOLNOTEC_SDK_EXTENSION_HANDLE_ON_LICENSED, license.isLicensed, isLicensed));
            // Repeated notices with an unchanged result are ignored, so onIsLicensed and onError
            // run only on a real change.
            if (isLicensed == license.isLicensed)
            {
                return;
            }
            isLicensed = license.isLicensed;
            if (isLicensed)
            {
                onIsLicensed();
            }
            else
            {
                onError(App.INVALID_LICENSE, App.ERROR_LICENSE_INVALID, true);
            }
            // The device is told the new state after the UI has been updated or the error shown.
            licenseStateChanged(isLicensed);
        }
    }
}
