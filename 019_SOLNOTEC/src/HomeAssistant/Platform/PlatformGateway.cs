/*
 * Runs a Crestron Home gateway that signs in to the Kasa cloud and exposes each discovered device
 * as a paired extension. The constructor sets up licensing and registers the user attributes.
 * Initialize builds the HTTP transport and protocol, whose string and ushort callbacks store the
 * values the installer enters. Connect links the license, wires the cloud client's events, signs
 * in with the stored credentials and poll period, and creates one extension per device by model
 * type, registering each with the protocol. Initialize must run before Connect because onLink uses
 * Protocol; Disconnect and Dispose release the protocol and the cloud client.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Enums;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;

using SOLNOTEC.Support;
using SOLNOTEC.License;
using SOLNOTEC.Gateway;
using SOLNOTEC.Device;
using SOLNOTEC.Extensions;

namespace SOLNOTEC.HomeAssistant.Platform
{
    public class PlatformGateway : AGateway, ICloudConnected, ISerial, IDisposable, IPlatform
    {
        private const string platform = "Kasa Platform";

        #region Attribute Descriptions

        /// <summary>
        /// The c-prefixed constants are help texts passed as the description argument of
        /// AddUserAttribute in establishAttributes.
        /// </summary>
        private const string cObtain   = "Clicking the link, on the right, takes you to vendor.example where license keys can be obtained.  A purchased license key is required to be entered into the License Manager extension for each installed SOLNOTEC extension/driver to authorize functioning past 2 hours.  For testing purposes, all extensions/drivers function 100% for two hours without the need for a license key.  Should additional time be needed, a simple reboot will extend the testing time for an additional 2 hours.\r\rThe License Manager must be installed along with this extension/driver.  The License Manager can be found at Drivers->License Manager->Sample Drivers Inc->License Manager. \r\rSOLNOTEC does offer a site license that simplifies budgeting and license key management.  Once a site license is installed, the current catalog, as well as any future additions are automatically licensed.  No additional license keys are required.";
        private const string cLicense  = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";
        private const string cManager  = "This extension requires the SOLNOTEC License Manager to also be installed.\r\rThe License Manager extension can be installed within Crestron Home by going to: \r\rDrivers->License Manager->Sample Drivers Inc->License Manager.\r\rOnly one copy of the License Manager needs to be installed per client site.\r\rThe License Manager does not require an additional license to be purchased.";

        private const string cUsername = "Username required for logging into the Kasa Cloud";
        private const string cPassword = "Password required for logging into the Kasa Cloud";
        private const string cUrl      = "Address of the Kasa Cloud; leave as it is unless told otherwise.";
        private const string cPoll     = "Number of seconds between each poll which is required to keep CH in sync with the Kasa Cloud.  If set to zero, no polling will occur.";
        #endregion

        public System.Action<bool> onDebugging     { get; set; }
        public System.Action       onLicenseExpired{ get; set; }
        public System.Action       onDisconnect    { get; set; }

        #region Events
        /// <summary>
        /// Raised with the current license state from establishLicensing, and again each time the
        /// license manager reports a change.
        /// </summary>
        public event sendBool      onPlatformLicense;
        /// <summary>
        /// Raised with the recomputed debug flag whenever handleLicenseDebug runs.
        /// </summary>
        public event sendBool      onPlatformDebug;
        /// <summary>
        /// Raised at the start of Disconnect, before the protocol and cloud client are torn down.
        /// </summary>
        public event sendNothing   onPlatformDisconnect;

        /// <summary>
        /// The gateway contract's error message to every extension; this gateway raises none (its own onError logs).
        /// </summary>
        Action<string> IPlatform.onError { get; set; }
        #endregion
 
        #region Private Properties
        /// <summary>
        /// Supplies the licensing status, the debug and test flags, and console commands; its
        /// events are wired in establishLicensing.
        /// </summary>
        private LicenseKey  _license  { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);       // setup the license manager.
        /// <summary>
        /// Provides the default username, password and poll values offered in establishAttributes.
        /// </summary>
        private FillIns     _fillIns  { get; set; } = new FillIns(Assembly.GetExecutingAssembly(), "");      // setup the keywords
        /// <summary>
        /// Cloud client shared by every extension created in Connect; Disconnect replaces it with a
        /// fresh instance.
        /// </summary>
        private SOLNOTECKasa _device { get; set; } = new SOLNOTECKasa() ;
        /// <summary>
        /// Maps an extension ID to its extension so update notifications from the cloud client
        /// reach the matching device; onLink fills it.
        /// </summary>
        private Dictionary<string, IKasaExtension> _extensions { get; set; } = new Dictionary<string, IKasaExtension>();

        #endregion

        #region Public Properties
        /// <summary>
        /// Controls whether onConsole prints anything; handleLicenseDebug recomputes it.
        /// </summary>
        public bool isDebugging { get; set; } = false;
        /// <summary>
        /// Public and settable, but only handleLicenseDebug reads it, so a change takes effect at
        /// the next recomputation.
        /// </summary>
        public bool isTesting   { get; set; } = false;
        /// <summary>
        /// Starts true and is overwritten from the license manager in the constructor and in
        /// handleLicenseExpired.
        /// </summary>
        public bool isLicensed  { get; set; } = true;
        #endregion

        private bool _onError { get; set; } = false;


        #region Platform

        /// <summary>
        /// The debug state is computed first so the console lines that follow respect it. If any
        /// step throws, the later steps are skipped and only the exception is logged; for example,
        /// a failure in setID leaves no user attributes registered.
        /// </summary>
        public PlatformGateway()
        {
            try
            {
                handleLicenseDebug();
                onConsole("Created");

                _license.setID("kasa");
                isLicensed = _license.isLicensed;  

                establishLicensing();
                establishAttributes();
            }
            catch (Exception ex)
            {
                onException("Created", ex);
            }
        }

        /// <summary>
        /// Subscribes to the license manager, then publishes the current license and debug state
        /// once so listeners start from known values.
        /// </summary>
        private void establishLicensing()
        {
            _license.onLicensed    += handleLicenseExpired;
            _license.onDebugging   += handleLicenseDebug;
            _license.onCommand     += handleLicenseCommand;

            onPlatformLicense?.Invoke(_license.isLicensed);   
            handleLicenseDebug();
        }

        private  void handleLicenseDebug()
        {
            // Reduces to isTesting OR the license debug flag OR the license test flag. If all
            // three are false the result is false; the license reporting testing alone gives true.
            isDebugging = !(!isTesting && !_license.isDebugging) || _license.isTesting;

            onPlatformDebug?.Invoke(isDebugging);
            onConsole($"handleLicenseDebug {isDebugging}");
        }

        private  void handleLicenseCommand(string command)
        {
            onConsole("command:[" + command + "]");
        }

        /// <summary>
        /// Called by the license manager's onLicensed event; copies the new status and forwards it
        /// to platform listeners.
        /// </summary>
        private void handleLicenseExpired()
        {
            onConsole($"handleLicenseExpired {_license.isLicensed}");

            isLicensed = _license.isLicensed;
 
            onPlatformLicense?.Invoke(_license.isLicensed);           
        }

        /// <summary>
        /// The attribute IDs registered here are the keys that handleStrings and handleUShorts
        /// match on; kasaPoll is declared as a ushort, so its value arrives through the ushort
        /// callback. Defaults come from the fill-ins, falling back to empty credentials and a
        /// 60-second poll, while the cloud address defaults to the client's CloudUrl.
        /// </summary>
        private void establishAttributes()
        {
            AddUserAttribute(UserAttributeType.HyperLink,     ""              , "Obtain License Key"    , cObtain   , true, UserAttributeRequiredForConnectionType.Option, UserAttributeDataType.String, "https://vendor.example/product/home-assistant-platform/", "vendor.example");
            AddUserAttribute(UserAttributeType.StringEdit,    "licenseKey"    , "Enter License Key"     , cLicense  , true, UserAttributeRequiredForConnectionType.Option, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.StringEdit,    "kasaUsername"  , "Kasa Cloud Username"   , cUsername , true, UserAttributeRequiredForConnectionType.Option, UserAttributeDataType.String, _fillIns.getParameter("username", ""));
            AddUserAttribute(UserAttributeType.StringEdit,    "kasaPassword"  , "Kasa Cloud Password"   , cPassword , true, UserAttributeRequiredForConnectionType.Option, UserAttributeDataType.String, _fillIns.getParameter("password", ""));
            AddUserAttribute(UserAttributeType.StringEdit,    "cloudUrl"      , "Kasa Cloud Address"    , cUrl      , true, UserAttributeRequiredForConnectionType.Option, UserAttributeDataType.String, SOLNOTECKasa.CloudUrl);
            AddUserAttribute(UserAttributeType.StringEdit,    "kasaPoll"      , "Polling Seconds"       , cPoll     , true, UserAttributeRequiredForConnectionType.Option, UserAttributeDataType.Ushort, _fillIns.getParameter("poll", "60"));
            // The only attribute marked as required for connection; its default value is empty.
            AddUserAttribute(UserAttributeType.Label,         "licenseManager", "SOLNOTEC License Manager" , cManager  , true, UserAttributeRequiredForConnectionType.Yes   , UserAttributeDataType.String, "");
        }
        #endregion

        #region AGateway Implementation
        /// <summary>
        /// Creates the HTTP transport with the driver's logging switches and a GatewayProtocol
        /// bound to this gateway's Id, then routes the protocol's typed value callbacks into the
        /// handlers below. Protocol is assigned only here, so Connect, Disconnect and Dispose rely
        /// on this having run.
        /// </summary>
        public void Initialize()
        {
            onConsole("Initialize");

            try
            {
                //setup transport which is HTTP
                ConnectionTransport = new HttpTransport { EnableLogging = InternalEnableLogging, CustomLogger = InternalCustomLogger, EnableRxDebug = InternalEnableRxDebug, EnableTxDebug = InternalEnableTxDebug };

                GatewayProtocol protocol = new GatewayProtocol(ConnectionTransport, Id) { EnableLogging = InternalEnableLogging, CustomLogger = InternalCustomLogger};
                Protocol = protocol;
                protocol.onString          += handleStrings;
                protocol.onBool            += handleBools;
                protocol.onUShort          += handleUShorts;
                protocol.onConsole         += onConsole;
                protocol.onException       += onException;
            }
            catch (Exception ex)
            {
                onException("Initialize", ex);
            }
        }

        /// <summary>
        /// Filled from user attributes before Connect reads them; until then they are null, except
        /// _cloudUrl, which starts at the client's default.
        /// </summary>
        private string _licenseKey     { get; set; }
        private string _kasaUsername   { get; set; }
        private string _kasaPassword   { get; set; }
        private string _cloudUrl       { get; set; } = SOLNOTECKasa.CloudUrl;

        private void handleStrings(string key, string value)
        {
            // Password and license key values are masked in console output; other values print as
            // received.
            onConsole("STRING: " + key + ":" + ((key == "kasaPassword" || key == "licenseKey") ? "****" : value));

            // Keys not listed here are ignored.
            switch(key)
            {
                case "licenseKey":
                    _licenseKey = value;
                    break;
                case "kasaUsername":
                    _kasaUsername = value;
                    break;
                case "kasaPassword":
                    _kasaPassword = value;
                    break;
                case "cloudUrl":
                    _cloudUrl = value;
                    break;
            }
        }

        /// <summary>
        /// Boolean values are only logged; establishAttributes registers no boolean attribute.
        /// </summary>
        private void handleBools(string key, bool value)
        {
            onConsole($"BOOL:   {key}:{value}");
        }

        /// <summary>
        /// Stays 0 until the kasaPoll attribute arrives.
        /// </summary>
        private ushort _kasaPoll { get; set; }

        private void handleUShorts(string key, ushort value)
        {
            onConsole($"USHORT: {key}:{value}");

            switch (key)
            {
                case "kasaPoll":
                    _kasaPoll = value;
                    break;
            }
        }

        /// <summary>
        /// Runs the whole startup in order: license link, event wiring, cloud sign-in, then
        /// extension creation from the device list. An exception anywhere stops the sequence before
        /// Connected is set.
        /// </summary>
        public override void Connect()
        {
            try
            {
                onConsole("Connect");

                _license.Link(_licenseKey);

                // Handlers are added with += on every call; Disconnect makes a fresh device, so a
                // Connect after it subscribes each callback once.
                _device.onConsole   += onConsole;
                _device.onException += onException;
                _device.onError     += onError;
                // A rejected sign-in is reported through onError, which writes to the console and
                // error log whatever the debug setting.
                _device.onInvalidLogin += () => { onError("Invalid Username or Password");  };
                // Updates for device IDs with no linked extension are dropped.
                _device.onUpdate    += (d) => { if (_extensions.ContainsKey(d.ID)) _extensions[d.ID].onKasaUpdate(); };

                // A false result is only logged; the loop below still runs over whatever Devices
                // contains, and Connected is still set to true.
                if (!_device.Link(_kasaUsername, _kasaPassword, _kasaPoll, _cloudUrl))
                    onError("Startup Error");

                foreach(SOLNOTECKasaDevice kasaDevice in _device.Devices)
                {
                    CrestronConsole.PrintLine($"****************** {kasaDevice.Name}:{kasaDevice.ModelType}");

                    IKasaExtension ext = null;
                    // unknown, or any model type not listed, leaves ext null, so that device gets
                    // no extension.
                    switch (kasaDevice.ModelType)
                    {
                        case KasaModelType.smartplug:
                            ext = new KasaOutletExtension(this, _device, kasaDevice);
                            break;
                        case KasaModelType.smartswitch:
                        case KasaModelType.smartdimmer:
                            ext = new KasaSwitchExtension(this, _device, kasaDevice);
                            break;
                        case KasaModelType.smartlight:
                        case KasaModelType.smartlightstrip:
                            ext = new KasaLightExtension(this, _device, kasaDevice);
                            break;
                    }
                    if (ext != null)
                        onLink(ext);
                }

                Connected = true;
            }
            catch(Exception ex)
            {
                onException("Connect", ex);
            }
        }

        /// <summary>
        /// Stores the extension for update routing, adds it to the protocol, and forwards its
        /// console, exception and disconnect events to this gateway. The cast expects an
        /// IKasaExtension, as Connect always passes; any other type throws InvalidCastException.
        /// </summary>
        private void onLink(IPlatformExtension ext)
        {
            onConsole("onLink " + ext.ID + ":" + ext.Name);

            // A null ID is stored under the empty string; a duplicate ID replaces the earlier entry.
            _extensions[ext.ID??""] = (IKasaExtension)ext;
            ((GatewayProtocol)Protocol).Add(ext);

            ext.onExtensionConsole    += onConsole;
            ext.onExtensionException  += onException;
            ext.onExtensionDisconnect += onDeLink;
        }

        /// <summary>
        /// Detaches only the three handlers attached in onLink; the extension stays in _extensions
        /// and in the protocol.
        /// </summary>
        private void onDeLink(IPlatformExtension ext)
        {
            onConsole("onDeLink " + ext.ID + ":" + ext.Name);

            ext.onExtensionException  -= onException;
            ext.onExtensionConsole    -= onConsole;
            ext.onExtensionDisconnect -= onDeLink;
        }

        /// <summary>
        /// Listeners are told first, while the protocol and client still exist. The old client is
        /// then disposed and replaced, so a later Connect starts with a client that has no handlers
        /// attached.
        /// </summary>
        public override void Disconnect()
        {
            onConsole("Disconnect");

            onPlatformDisconnect?.Invoke();

            base.Disconnect();

            Protocol.Dispose();

            _device?.Dispose();
            _device = new SOLNOTECKasa();
        }

        /// <summary>
        /// Disposes the client without replacing it, then disposes the base gateway and the
        /// protocol.
        /// </summary>
        public override void Dispose()
        {
            onConsole("Dispose");

            _device?.Dispose();

            base.Dispose();

            Protocol.Dispose();
        }
        #endregion

        /// <summary>
        /// Unlike onConsole, errors print whatever the debug setting and are also written to the
        /// error log; _onError records that one occurred.
        /// </summary>
        private void onError(string line)
        {
            _onError = true;
            CrestronConsole.PrintLine("Kasa Platform " + line);
            ErrorLog.Error("*****SOLNOTEC Kasa Platform " + line);
        }
        /// <summary>
        /// Verbose logging that prints only while isDebugging is true.
        /// </summary>
        private void onConsole(string line)
        {
            if (isDebugging) CrestronConsole.PrintLine("Kasa Platform " + line);
        }
        /// <summary>
        /// Prints both the message and the stack trace whatever the debug state, and writes the
        /// full exception to the error log.
        /// </summary>
        private void onException(string line, Exception ex)
        {
            CrestronConsole.PrintLine("Kasa Platform " + line + " : Exception : " + ex.Message);
            CrestronConsole.PrintLine("Kasa Platform " + line + " : Exception : " + ex.StackTrace);
            ErrorLog.Exception("SOLNOTEC Kasa Platform", ex);
        }

    }
}
