/*
 * Base for a driver extension that adds licence handling and test-mode logging on top of
 * CPLLCSDKExtensionBase. The constructor points Entity and Base at this object, strips the UI
 * properties for devices without a UI, starts the logger only in testing mode and seeds the
 * licence state from the startup device. ApplyConfigurationItems lets the base class apply values
 * first and checks the licence key only when no errors were recorded; the invalid* helpers add
 * dealer errors to the same eDict. Licence changes from LicenseKey go through CheckLicenseState,
 * which reacts only to an actual change.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using System.Reflection;
using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        /// <summary>
        /// Bound to the executing assembly. establishLicense later sets its ID from the startup
        /// device and subscribes to its onLicensed event.
        /// </summary>
        internal LicenseKey licenseKey { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);       // License key.
        /// <summary>
        /// Started and connected to the console only in testing mode; outside it, onConsole drops
        /// every message.
        /// </summary>
        internal SOLNOTECLogger logger { get; set; } = new SOLNOTECLogger();                                             // Logger.

        /// <summary>
        /// The extension to this cloud dealer.  Takes care of license checks and basic how to link things.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="resources"></param>
        /// <param name="startUp"></param>
        protected CPLLCSDKExtension(
            DriverControllerCreationArgs args,
            DriverImplementationResources resources,
            SOLNOTECBaseDevice startUp) :
            base(args, resources, "ACGBodyTag")
        {
            try
            {
                Entity = this;                                              // Required for CPLLCIO Sections.
                Base = this;                                                // Required for CPLLCIO Sections.

                // Device is set before the hasUi check, and before logging starts, because
                // logMessage prefixes output with Device.debugPrefix.
                Device = startUp;
                // isTesting must be known before the logger block and the first onConsole, because
                // onConsole discards everything while it is false.
                isTesting = CPLLCIO.isTesting();

                if (!Device.hasUi)
                {
                    removePropertiesUI();
                }

                if (isTesting)
                {
                    logger.Start();
                    logger.displayMessage += logMessage;
                }

                onConsole($"isTesting[{isTesting}]");
                establishLicense(startUp);
            }
            catch (Exception ex)
            {
                onException($"{CPLLCIO.extra}Extension", ex);
            }
        }

        protected void establishLicense(SOLNOTECBaseDevice startUp)
        {
            onConsole($"Did we get the license the first time?[{licenseKey.isLicensed}]");

            // The ID is set before isLicensed is copied, so the copy reflects the startup key. The
            // handler is attached afterwards, so a change raised during setID does not reach
            // CheckLicenseState.
            licenseKey.setID(startUp.licenseKey);

            isLicensed = licenseKey.isLicensed;
            licenseKey.onLicensed += CheckLicenseState;
        }

        /// <summary>
        /// Extension calls this after it has fed the data.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="stepId"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"ApplyConfigurationItems [{action}][{stepId}]");
            // The init step returns null without calling the base class.
            if (stepId == CPLLCIO.step_initStep)
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // eDict holds the errors gathered during the base apply. A changed licence key
            // attribute is read from nd and passed to LicenseKey.Changed, and an unchanged one is
            // left alone. With no licence key attribute at all, ignoreLicense is called.
            if (eDict.Count == 0)
            {
                onConsole(CPLLCIO.slash + $"{CPLLCIO.extra}No Base errors... Check license.{CPLLCIO.slashR}");
                if (Attributes.ContainsKey(CPLLCIO.att_licenseKey))
                {
                    if (Attributes[CPLLCIO.att_licenseKey].Changed)
                    {
                        _licenseKey = nd.getString(CPLLCIO.att_licenseKey);
                        licenseKey.Changed(_licenseKey);
                    }
                }
                else
                {
                    licenseKey.ignoreLicense();
                }
            }

            onConsole(CPLLCIO.slash + $"{CPLLCIO.extra}Exit Device ApplyConfiguration.{CPLLCIO.slashR}");
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Each of the four invalid* methods adds a fixed code and detail pair to eDict. A code
        /// already present is left as it is, so repeated failures keep one entry each.
        /// </summary>
        protected void invalidIPAddress()
        {
            onConsole(CPLLCIO.slash2 + $"{CPLLCIO.extra}Dealer invalidIPAddress{CPLLCIO.slashR}");

            if (eDict.ContainsKey(CPLLCIO.error_3))
            {
                return;
            }
            eDict.Add(CPLLCIO.error_3, CPLLCIO.error_3_Details);
        }

        protected void invalidUsernamePassword()
        {
            onConsole(CPLLCIO.slash2 + $"{CPLLCIO.extra}Dealer invalidUsernamePassword{CPLLCIO.slashR}");

            if (eDict.ContainsKey(CPLLCIO.error_4))
            {
                return;
            }
            eDict.Add(CPLLCIO.error_4, CPLLCIO.error_4_Details);
        }

        protected void invalidToken()
        {
            onConsole(CPLLCIO.slash2 + $"{CPLLCIO.extra}Dealer invalidToken{CPLLCIO.slashR}");

            if (eDict.ContainsKey(CPLLCIO.error_5))
            {
                return;
            }
            eDict.Add(CPLLCIO.error_5, CPLLCIO.error_5_Details);
        }

        protected void invalidURL()
        {
            onConsole(CPLLCIO.slash2 + $"{CPLLCIO.extra}Dealer invalidURL{CPLLCIO.slashR}");

            if (eDict.ContainsKey(CPLLCIO.error_6))
            {
                return;
            }
            eDict.Add(CPLLCIO.error_6, CPLLCIO.error_6_Details);
        }



        /// <summary>
        /// Logger:
        /// </summary>
        /// <param name="message"></param>
        public override void onConsole(string message)
        {
            // In testing mode, messages go to the logger, whose displayMessage event prints them
            // through logMessage.
            if (!isTesting)
            {
                return;
            }
            logger.Log(message);
        }

        private void logMessage(string message)
        {
            CrestronConsole.PrintLine(Device.debugPrefix + $"{CPLLCIO.extra}{message}");
        }

        private void CheckLicenseState()
        {
            onConsole($"CheckLicenseState key[{licenseKey.isLicensed}] current[{isLicensed}]");
            // The licensed or expired callback and licenseStateChanged fire only on a transition.
            // For example, a key going from false to true calls onIsLicensed, then
            // licenseStateChanged(true).
            if (isLicensed == licenseKey.isLicensed)
            {
                return;
            }
            isLicensed = licenseKey.isLicensed;
            if (isLicensed)
            {
                onIsLicensed();
            }
            else
            {
                onLicenseExpired();
            }
            licenseStateChanged(isLicensed);
        }
    }
}
