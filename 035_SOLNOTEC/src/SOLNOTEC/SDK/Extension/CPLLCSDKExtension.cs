/*
 * Connects a driver device to the SDK controller base and manages its licence state. The
 * constructor stores the device and the controller references, hides the property UI for devices
 * without one, and starts console logging only in test mode. It then loads the licence and sets
 * the action and event enable state. Each configuration apply runs the base handling first.
 * Licence settings are only processed when no field errors were recorded by the invalid* helpers,
 * which add one message per field. Licence change callbacks update isLicensed and report the new
 * state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Attributes;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Logging;
using Crestron.DeviceDrivers.SDK.AttributeActions;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using BaseCLASS = SOLNOTEC.BaseClass;
using Crestron.SimplSharp;
using SOLNOTEC.License;  // For licensing
using SOLNOTEC.Support;  // For Debug Logging
using System.Reflection;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {
        internal LicenseKey licenseKey { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);
        internal SOLNOTECLogger logger { get; set; } = new SOLNOTECLogger();

        /// <summary>
        /// Protected, so only derived driver classes construct it, passing their device as startUp.
        /// </summary>
        protected CPLLCSDKExtension( DriverControllerCreationArgs args, DriverImplementationResources resources,SOLNOTECBaseDevice startUp )
            :base( args, resources, "Initializing ... " )
        {
            try
            {
                Entity = this;
                Base = this;
                Device = startUp;
                isTesting = CPLLCIO.isTesting();
                // Devices that report no UI get their property UI removed before any configuration
                // is applied.
                if( !Device.hasUi )
                {
                    removePropertiesUI();
                }
                // The logger is started and routed to onLogger only in test mode, matching
                // onConsole, which drops messages otherwise.
                if( isTesting )
                {
                    logger.Start();
                    logger.displayMessage += onLogger;
                }
                onConsole( $"Debug: {isTesting}");
                // Check license
                establishLicense( startUp );

                // Establish Events and Actions
                establishActionsEnableDisable("None");
                establishEventsEnableDisable("None");
            }
            catch( Exception e )
            {
                // Any failure during setup is reported through onException with a location tag and
                // is not rethrown, so construction still completes.
                onException( "CPLLCSDKExtension.cs:46", e );
            }
        }

        protected void establishLicense( SOLNOTECBaseDevice startUp )
        {
            onConsole($"Establishing license, currently: {licenseKey.isLicensed}");
            // The device's licence ID is applied before isLicensed is copied, so the copy reflects
            // that ID; the handler is attached afterwards.
            licenseKey.setID( startUp.licenseKey);
            isLicensed = licenseKey.isLicensed;
            licenseKey.onLicensed += licenseKeyIsValid;
        }


        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action, 
            string stepId, 
            IDictionary<string, DriverEntityValue?> values )

        {
            onConsole( $"ApplyConfigurationItems ({stepId}) ({action}))" );
            // The "__base" step returns null before base handling or licence checks run.
            if( stepId == "__base") return null;
            base.ApplyConfigurationItems( action, stepId, values );
            
            // Check License
            if( eDict.Count == 0 )
            {
                if( Attributes.ContainsKey("__License") )
                {
                    if( Attributes["__License"].Changed )
                    {
                        // The new key is read from the configuration JSON only when the
                        // "__License" attribute changed, so unchanged applies do not resend it.
                        _licenseKey = jsonJObject.getString("__License");
                        // Send to License Manager
                        licenseKey.Changed( _licenseKey);
                    }
                }
                else 
                {
                    // With no "__License" attribute at all, licensing is ignored.
                    licenseKey.ignoreLicense();
                }
            }


            return handleApplyConfigurationItemsReturn();
        }

        protected void invalidIPAddress()
        {
            onConsole("Invalid IP");
            // Keeps one message per field, so repeated failures in the same apply do not add
            // duplicate entries.
            if( eDict.ContainsKey("__IpAddress") ) return;
            eDict.Add("__IpAddress", "Invalid Ip Address");

        }
        protected void invalidUsernamePassword()
        {
            onConsole("Invalid Username and Password");
            if( eDict.ContainsKey("__password") ) return;
            eDict.Add("__password", "Invalid Username and Password" );

        }
        protected void invalidToken()
        {
            onConsole("Invalid Token");
            if( eDict.ContainsKey("__token") ) return;
            eDict.Add("__token", "Invalid Token" );
        }
        protected void invalidURL()
        {
            onConsole("Invalid URL");
            if( eDict.ContainsKey("__url") ) return;
            eDict.Add("__url", "Invalid URL" );
        }


        public override void onConsole( string message )
        {
            if( !isTesting ) return;
            logger.Log( message );
        }

        void onLogger( string s )
        {
            CrestronConsole.PrintLine( Device.debugPrefix + " LICSPEC **** " + s );
        }

        /// <summary>
        /// Called by the licence key when its state changes.
        /// </summary>
        void licenseKeyIsValid()
        {
            onConsole( $"licenseKeyIsValid ( {licenseKey.isLicensed}, {isLicensed} )" );
            // Returns early when the state is unchanged, so repeated callbacks do not re-fire
            // onIsLicensed or the error. Example: false to true calls onIsLicensed and then
            // licenseStateChanged(true).
            if( isLicensed == licenseKey.isLicensed ) return;
            isLicensed = licenseKey.isLicensed;
            if( isLicensed ) onIsLicensed();
            else onError("Invalid License", "License expired, contact Northwind Drivers", true );
            licenseStateChanged( isLicensed );
        }
    }
}
