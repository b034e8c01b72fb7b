/*
 * Connects a Crestron serial gateway driver to a license client and to a set of remote extensions.
 * The LicenseKey is created by a property initializer, and it starts network discovery on its own.
 * The constructor then gives it an id, wires its callbacks and registers the user attributes.
 * Initialize builds the serial transport and the GatewayProtocol and subscribes to the protocol's
 * value events. Values that arrive under the keys licenseKey and numberRemotes are cached, and
 * Connect uses them to link the key and build the remotes, whose outgoing strings return through
 * onSend to the serial port.
 */
using SOLNOTEC.Bromic.Platform.Extensions;
using SOLNOTEC.Gateway;
using SOLNOTEC.License;
using SOLNOTEC.Support;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.ProTransports;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Reflection;
using RAD = Crestron.RAD;

namespace SOLNOTEC.Bromic.Platform
{
    public class BromicPlatform : AGateway, SOLNOTEC.Gateway.IPlatform, ISerialComport
    {
        /// <summary>
        /// Prefix for every console and error-log line written by onConsole and onException.
        /// </summary>
        const string _en = "BromicPlatform";
        /// <summary>
        /// Id passed to the license client; replies from the license manager are accepted only when
        /// they carry this id.
        /// </summary>
        const string _ei = "bromic";
        const bool et = false;

        /// <summary>
        /// Must run before Connect, because Connect casts Protocol to GatewayProtocol to add
        /// remotes and onSend writes through _transport. A failure is logged and not rethrown, so
        /// the fields set before the failure stay set.
        /// </summary>
        public void Initialize(IComPort comPort)
        {
            onConsole("Initialize");
            try
            {
                // The same transport instance is stored both in the base ConnectionTransport and
                // in _transport, which onSend uses directly.
                ConnectionTransport = _transport = new CommonSerialComport(comPort)
                {
                    EnableLogging = this.InternalEnableLogging,
                    CustomLogger = InternalCustomLogger,
                    EnableRxDebug = InternalEnableRxDebug,
                    EnableTxDebug = InternalEnableTxDebug,
                };
                Protocol = new GatewayProtocol(ConnectionTransport, Id)
                {
                    EnableLogging = this.InternalEnableLogging,
                    CustomLogger = InternalCustomLogger
                };
                ((GatewayProtocol)Protocol).onString += new Action<string, string>(onStrings);
                ((GatewayProtocol)Protocol).onBool += new Action<string, bool>(onBools);
                ((GatewayProtocol)Protocol).onUShort += new Action<string, ushort>(onUShorts);
                ((GatewayProtocol)Protocol).onConsole += new Action<string>(onConsole);
                ((GatewayProtocol)Protocol).onException += new Action<string, Exception>(onException);
            }
            catch (Exception ex)
            {
                onException("Initialize", ex);
            }
        }

        const string cObtain = "Clicking the link, on the right, takes you to SOLNOTEC.example where license keys can be obtained.  A purchased license key is required to be entered into the License Manager extension for each installed SOLNOTEC extension/driver to authorize functioning past 2 hours.  For testing purposes, all extensions/drivers function 100% for two hours without the need for a license key.  Should additional time be needed, a simple reboot will extend the testing time for an additional 2 hours.\r\rThe License Manager must be installed along with this extension/driver.  The License Manager can be found at Drivers->License Manager->Example Vendor->License Manager. \r\rSOLNOTEC does offer a site license that simplifies budgeting and license key management.  Once a site license is installed, the current catalog, as well as any future additions are automatically licensed.  No additional license keys are required.";
        const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";
        const string cManager = "This extension requires the SOLNOTEC License Manager to also be installed.\r\rThe License Manager extension can be installed within Crestron Home by going to: \r\rDrivers->License Manager->Example Vendor->License Manager.\r\rOnly one copy of the License Manager needs to be installed per client site.\r\rThe License Manager does not require an additional license to be purchased.";
        /// <summary>
        /// When this body runs, the _license initializer has already built the LicenseKey and
        /// started its discovery. setID has to run before any reply arrives, because replies with a
        /// different id are dropped. Errors are logged instead of thrown.
        /// </summary>
        public BromicPlatform()
        {
            try
            {
                onConsole("Constructor");
                _isTesting = false;
                isDebugging = false;

                _license.setID(_ei);
                establishLicense();
                establishAttributes();
            }
            catch (Exception ex)
            {
                onException("Constructor", ex);
            }
        }

        protected LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly());
        protected bool _isInitialized { get; set; } = false;
        public bool isDebugging { get; set; } = false;
        protected bool _isTesting { get; set; } = false;
        /// <summary>
        /// Raised with the current license state, but only after Connect has run; see
        /// handlePlatformLicense.
        /// </summary>
        public event sendBool onPlatformLicense;
        public event sendBool onPlatformDebug;
        public event sendNothing onPlatformDisconnect;
        public Action<string> onError { get; set; }

        /// <summary>
        /// Hands this platform's handlers to the license client and computes the first isDebugging
        /// value. It is true if the local testing flag is set, or if the client already reports
        /// debugging or found its testing flag file.
        /// </summary>
        private void establishLicense()
        {
            onConsole("establishPlatformLicense");

            _license.onException = new Action<string, Exception>(onException);
            _license.onLicensed = new Action(handlePlatformLicense);
            _license.onDebugging = new Action(handlePlatformDebugging);
            _license.onCommand = new Action<string>(handlePlatformCommand);
            _license.onDispose = new Action(onPlatformDispose);

            isDebugging = _isTesting || _license.isDebugging || _license.isTesting;

            onPlatformDebugStateChanged(isDebugging);
        }

        /// <summary>
        /// The license client calls this while disposing. Nulling its callbacks means later
        /// ?.Invoke calls on the client no longer reach this platform.
        /// </summary>
        void onPlatformDispose()
        {
            onConsole("onPlatformDispose");
            _license.onConsole = null;
            _license.onLicensed = null;
            _license.onDebugging = null;
            _license.onCommand = null;
            _license.onDispose = null;
        }
        /// <summary>
        /// License changes are forwarded only after Connect has set _isInitialized. Earlier
        /// changes, such as _timer firing before Connect, are logged and dropped.
        /// </summary>
        void handlePlatformLicense()
        {
            onConsole(string.Format("onPlatformLicense {0}:{1}", _license.isLicensed, _isInitialized));
            if (!_isInitialized) return;

            onPlatformLicense?.Invoke(_license.isLicensed);
        }
        /// <summary>
        /// Recomputes the same three-way OR used in establishLicense. It notifies the subclass hook
        /// first and then the external subscribers.
        /// </summary>
        void handlePlatformDebugging()
        {
            onConsole(string.Format("onPlatformDebugging {0}", _license.isDebugging));
            isDebugging = _isTesting || _license.isDebugging || _license.isTesting;
            onPlatformDebugStateChanged(isDebugging);
            onPlatformDebug?.Invoke(isDebugging);
        }

        /// <summary>
        /// No-op hooks by default. handlePlatformCommand receives command text from the license
        /// client with its fields joined by spaces.
        /// </summary>
        protected virtual void onPlatformDebugStateChanged(bool state) { }

        protected virtual void handlePlatformCommand(string command) { }

        /// <summary>
        /// The keys licenseKey and numberRemotes match the cases in onStrings and onUShorts.
        /// numberRemotes defaults to "3", and the link attribute has an empty key.
        /// </summary>
        private void establishAttributes()
        {
            AddUserAttribute(UserAttributeType.LaunchUrl, "", "Obtain License Key", cObtain, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "https://solnotec.example/", "SOLNOTEC.example");
            AddUserAttribute(UserAttributeType.Text, "licenseKey", "Enter License Key", cLicense, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.Text, "numberRemotes", "Number of Remotes", "Number of Remotes to Create", true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.UShort, "3");
            AddUserAttribute(UserAttributeType.Informational, "licenseManager", "SOLNOTEC License Manager", cManager, true, UserAttributeRequiredForConnectionType.Both, UserAttributeDataType.String, "");
        }
        string _licenseKey { get; set; }

        /// <summary>
        /// Only licenseKey is kept. It is read only in Connect, so a key that arrives after Connect
        /// is not linked until Connect runs again.
        /// </summary>
        protected virtual void onStrings(string key, string value)
        {
            onConsole("onStrings " + key + ":" + value);
            switch (key)
            {
                case "licenseKey":
                    _licenseKey = value;
                    break;
            }
        }
        protected virtual void onBools(string key, Boolean value)
        {
            onConsole(string.Format("onBools   {0}:{1}", key, value));
        }
        ushort _numberRemotes { get; set; }
        /// <summary>
        /// numberRemotes sets how many remotes Connect builds. Until a value arrives it stays 0,
        /// and no remotes are built.
        /// </summary>
        protected virtual void onUShorts(string key, ushort value)
        {
            onConsole(string.Format("onUshorts {0}:{1}", key, value));
            switch (key)
            {
                case "numberRemotes":
                    _numberRemotes = value;
                    break;
            }
        }

        Dictionary<int, IPlatformDevice> _extensions { get; set; } = new Dictionary<int, IPlatformDevice>();

        /// <summary>
        /// _isInitialized is set before Link so that a license reply triggered by Link can reach
        /// subscribers. Each remote gets a two-digit id from its index: index 3 gives "03" and
        /// index 12 gives "12". Each one is wired to logging, send and delink before it is added to
        /// the protocol.
        /// </summary>
        public override void Connect()
        {
            try
            {
                onConsole("Connect");
                _isInitialized = true;
                _license.Link(_licenseKey);

                for (int i = 0; i < _numberRemotes; i++)
                {
                    BromicRemoteExtension remote = new BromicRemoteExtension(string.Format("{0:00}", i), this);
                    remote.onExtensionConsole += new sendString(onConsole);
                    remote.onExtensionException += new sendException(onException);
                    remote.onExtensionDisconnect += new sendIPlatformExt(onDeLink);
                    remote.onExtensionSend += new sendString(onSend);

                    ((GatewayProtocol)this.Protocol).Add(remote);
                }
            }
            catch (Exception ex)
            {
                onException("Connect", ex);
            }
        }

        /// <summary>
        /// Undoes the four subscriptions made in Connect. Removing a newly created delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        void onDeLink(IPlatformExtension ext)
        {
            onConsole("Platform onDeLink " + ext.ID + ":" + ext.Name);
            ext.onExtensionException -= new sendException(onException);
            ext.onExtensionConsole -= new sendString(onConsole);
            ext.onExtensionDisconnect -= new sendIPlatformExt(onDeLink);
            ext.onExtensionSend -= new sendString(onSend);
        }

        /// <summary>
        /// Outgoing strings from the remotes end here. The hex dump is only part of the log line;
        /// the string goes to the serial transport unchanged.
        /// </summary>
        void onSend(string message)
        {
            onConsole(string.Format("Platform onSend {0} [{1}]", message.Length, SOLNOTEC.Support.Dump.Hex("Tx: ", message)));
            _transport.Send(message, null);
        }

        ATransportDriver _transport;

        /// <summary>
        /// Explicit interface member that forwards to the base class's ComSpec.
        /// </summary>
        ComPortSpec ISerialComport.ComSpec => base.ComSpec;

        /// <summary>
        /// The protocol is disposed before onPlatformDisconnect is raised and before the base
        /// Disconnect runs, so subscribers see the event after protocol teardown.
        /// </summary>
        public override void Disconnect()
        {
            onConsole("Platform Disconnect");
            if (Protocol != null)
                ((GatewayProtocol)Protocol).Dispose();
            onPlatformDisconnect?.Invoke();
            base.Disconnect();
        }

        public override void Dispose()
        {
            onConsole("Platform Dispose");
            base.Dispose();
        }

        /// <summary>
        /// Prints only while isDebugging is true, which the license client can switch at runtime.
        /// </summary>
        protected void onConsole(string line)
        {
            if (isDebugging) CrestronConsole.PrintLine(_en + " " + line);
        }
        /// <summary>
        /// Writes the message and stack trace to the console and records the exception in the error
        /// log, whatever the value of isDebugging.
        /// </summary>
        protected void onException(string area, Exception ex)
        {
            CrestronConsole.PrintLine("******** EXCEPTION " + _en + " " + area + " : " + ex.Message);
            CrestronConsole.PrintLine("******** EXCEPTION " + _en + " " + area + " : " + ex.StackTrace);
            ErrorLog.Exception(_en + " " + area, ex);
        }
    }
}
