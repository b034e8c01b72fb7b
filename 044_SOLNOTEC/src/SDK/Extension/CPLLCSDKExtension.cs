using System;
using System.Collections.Generic;
using System.Reflection;

using Crestron.SimplSharp;
//Cresto Modeler injected namespaces
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;



using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Cresto Model SDK extension base
    /// <para>
    /// All generated custom code is based on this class
    /// </para>
    /// </summary>
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        /// <summary>
        /// The licence key is created with the executing assembly and 60.
        /// </summary>
        LicenseKey   _driverLicense    = new LicenseKey(Assembly.GetExecutingAssembly(), 60);
        SOLNOTECLogger  _driverLogger     = new SOLNOTECLogger();

        /// <summary>
        /// SDK driver extension constructor
        /// </summary>
        /// <param name="args">driver controller creation arguments</param>
        /// <param name="resources">driver implementation SDK resources</param>
        /// <param name="startUp">device start up settings</param>
        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice startUp)
            : base(args, resources, PARAM_CFG) // do not change configuration JSON file name constant
        {
            try
            {
                // Entity, Base and Device must be set before anything below uses them, e.g.
                // Device.hasUi.
                Entity  = this;
                Base    = this;
                Device  = startUp;
                isTesting = CPLLCIO.isTesting();

                // Devices without a UI get no property screen.
                if (!Device.hasUi)
                {
                    removePropertiesUI();
                }

                // Logging starts and its output reaches the console only in testing mode;
                // onConsole does nothing otherwise.
                if (isTesting)
                {
                    DriverLogger.Start();

                    DriverLogger.displayMessage += ShowInConsole;
                }
                onConsole(String.Format(SOLNOTECStrings.CONSTR_EXT, isTesting));
                // The licence is set up before the enable/disable lists.
                establishLicense(startUp);

                // establish the Actions that are Enable/Disable
                establishActionsEnableDisable(SOLNOTECStrings.EDA_NONE);

                // establish the Events that are Enable/Disable
                establishEventsEnableDisable(SOLNOTECStrings.EDE_NONE);

            }
            catch (Exception e)
            {
                // Any failure during construction is reported rather than thrown, so the object
                // may be left partly set up.
                onException(SOLNOTECStrings.CONSTR, e);
            }
        }

        internal LicenseKey DriverLicense
        {
            get { return _driverLicense; }
            set { _driverLicense = value; }
        }


        internal SOLNOTECLogger DriverLogger
        {
            get { return _driverLogger; }
            set { _driverLogger = value; }
        }

        /// <summary>
        /// Establish license key for driver and wire onLicensed event
        /// </summary>
        /// <param name="startUp" type="SOLNOTECBaseDevice">
        /// device start up settings holding the license key
        /// </param>
        /// <returns>
        /// void
        /// </returns>
        protected void establishLicense(SOLNOTECBaseDevice startUp)
        {
            onConsole(String.Format(SOLNOTECStrings.EST_LIC, DriverLicense.isLicensed));
            // The key comes from the start-up settings before isLicensed is copied, so isLicensed
            // reflects that key.
            DriverLicense.setID(startUp.licenseKey);

            isLicensed = DriverLicense.isLicensed;

            // Hooked after the first copy of isLicensed; later changes reach IsLicensed, which
            // compares against this copy.
            DriverLicense.onLicensed += IsLicensed;
        }

        /// <summary>
        /// Actions to take when Crestron.SimplSharpPro.DeviceSupport.DeviceExtensions.ApplyConfigurationItems has been called
        /// <para>
        /// i.e. Property UI action button is pressed
        /// </para>
        /// </summary>
        /// <param name="action">data driven configuration item action</param>
        /// <param name="stepId">data driven configuration step identifier</param>
        /// <param name="values">key-value dictionary of data driven configuration item values</param>
        /// <returns>
        /// null or ConfigurationItemErrors with errorId and message
        /// </returns>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(String.Format(SOLNOTECStrings.APPLY_CI, action, stepId));

            // some steps have no updates
            if (stepId == SOLNOTECStrings.SEND_STATUS_STEP1)
            {
                return null;
            }

            // Fills eDict with any errors from the base apply; the licence handling below depends
            // on it.
            base.ApplyConfigurationItems(action, stepId, values);

            // Only an empty eDict lets the licence key be read, so a step whose fields failed
            // validation never passes a bad key to DriverLicense.
            if (eDict.Count == 0)
            {

                if (Attributes.ContainsKey(SOLNOTECStrings.LICKEY))
                {
                    if (Attributes[SOLNOTECStrings.LICKEY].Changed)
                    {
                        // Only a changed key is re-read, so applying other fields does not reset
                        // the licence; the new key is kept in _licenseKey as well as passed to
                        // DriverLicense.
                        _licenseKey = nd.getString(SOLNOTECStrings.LICKEY);
                        DriverLicense.Changed(_licenseKey);
                    }
                }
                else
                {
                    // With no licence key field in Attributes, licence checking is switched off
                    // for this driver.
                    DriverLicense.ignoreLicense();
                }
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Invalid ip address feedback subroutine
        /// </summary>
        protected void invalidIPAddress()
        {
            onConsole(SOLNOTECStrings.II_ADDR);
            
            // Each error key is added at most once; Dictionary.Add throws on a duplicate key, so
            // repeated calls in one apply only log again.
            if (eDict.ContainsKey(SOLNOTECStrings.II_ADDR_KEY))
            {
                return;
            }

            eDict.Add(SOLNOTECStrings.II_ADDR_KEY, SOLNOTECStrings.II_ADDR_VALUE);            
        }

        /// <summary>
        /// Invalid username and/or password feedback subroutine
        /// </summary>
        protected void invalidUsernamePassword()
        {
            onConsole(SOLNOTECStrings.US_PW);

            if (eDict.ContainsKey(SOLNOTECStrings.US_PW_KEY))
            {
                return;
            }

            eDict.Add(SOLNOTECStrings.US_PW_KEY, SOLNOTECStrings.US_PW_VALUE);
        }

        /// <summary>
        /// Invalid token feedback subroutine
        /// </summary>
        protected void invalidToken()
        {
            onConsole(SOLNOTECStrings.IT_TOKEN);

            if (eDict.ContainsKey(SOLNOTECStrings.IT_TOKEN_KEY))
            {
                return;
            }
                
            eDict.Add(SOLNOTECStrings.IT_TOKEN_KEY, SOLNOTECStrings.IT_TOKEN_VALUE);
        }

        /// <summary>
        /// Invalid URL feedback subroutine
        /// </summary>
        protected void invalidURL()
        {
            onConsole(SOLNOTECStrings.IN_URL);

            if (eDict.ContainsKey(SOLNOTECStrings.IN_URL_KEY))
            {
                return;
            }
                
            eDict.Add(SOLNOTECStrings.IN_URL_KEY, SOLNOTECStrings.IN_URL_VALUE);
        }

        /// <summary>
        /// Override that utilizes SOLNOTECLogger to post debug message to all debugging terminal and this controller's debug terminal
        /// </summary>
        /// <param name="message" type="string">
        /// debug message to post
        /// </param>
        /// <returns>
        /// void
        /// </returns>
        public override void onConsole(string message)
        {
            // Outside testing mode the message is dropped.
            if (isTesting == false)
            {
                return;
            }
            DriverLogger.Log(message);
        }


        /// <summary>
        /// Toggle IsLicensed when DriverLicense is licensed
        /// </summary>
        private void IsLicensed()
        {
            onConsole(String.Format(SOLNOTECStrings.IS_LIC, DriverLicense.isLicensed, isLicensed));

            // onLicensed may fire with no change in state, so the handlers below run only when
            // isLicensed actually flips.
            if (isLicensed == DriverLicense.isLicensed)
            {
                return;
            }

            // isLicensed is updated before either handler runs so that they read the new state.
            isLicensed = DriverLicense.isLicensed;
            if (isLicensed)
            {
                onIsLicensed();
            }
            else
            {
                onError(SOLNOTECStrings.NOT_LIC, SOLNOTECStrings.NOT_LIC_MSG, true);
            }
            // Runs for both directions of the change, after onIsLicensed or onError.
            licenseStateChanged(isLicensed);
        }

        /// <summary>
        /// Console message posted if isTesting is true (debugging output)
        /// </summary>
        /// <param name="b" type="string">
        /// debug message to post
        /// </param>
        /// <returns>
        /// void
        /// </returns>
        private void ShowInConsole(string b)
        {
            // Every console line is prefixed with the device's debug prefix so output from several
            // drivers can be told apart.
            CrestronConsole.PrintLine(Device.debugPrefix + SOLNOTECStrings.SOLNOTEC_LOG_CR + b);
        }
    }
}
