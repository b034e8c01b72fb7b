/*
 * Ties a TCP-connected video display driver to a license key. Initialize builds the transport and
 * DisplayProtocol, and routes string user attributes into the license. The license in turn
 * switches logging and can stop all sending. The license's events are wired in the constructor, so
 * they can fire before Initialize has run. The expiry handler reaches the protocol through
 * DisplayProtocol, which only Initialize assigns.
 */
using SOLNOTEC.License;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.ProTransports;
using Crestron.SimplSharp;
using System;
using System.Net;
using System.Reflection;

namespace SOLNOTEC.Generic.Display
{
    public class Display : ABasicVideoDisplay, ITcp, ISerial, IDisposable
    {
        #region Private Members
        private const string _desc = "ddis";

        private bool _isDebugging { get; set; }

        /// <summary>
        /// Created with the driver's assembly and _desc, which is also the prefix handleCommand
        /// requires on commands.
        /// </summary>
        private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
        #endregion

        public Display()
            : base()
        {
            _license.onLicenseExpired += handleLicenseExpired;
            _license.onDebugChanged += handleLicenseDebug;
            // The license passes the command as split parts, so they are rejoined with spaces
            // before handleCommand tests the prefix.
            _license.onCommand += parts => handleCommand(string.Join(" ", parts));
        }

        public void Initialize(IPAddress ipAddress, int port)
        {
            try
            {
                ConnectionTransport = new TcpTransport(ipAddress, port)
                {
                    EnableLogging = InternalEnableLogging,
                    CustomLogger = InternalCustomLogger,
                    EnableRxDebug = InternalEnableRxDebug,
                    EnableTxDebug = InternalEnableTxDebug
                };
                DisplayProtocol protocol = new DisplayProtocol(ConnectionTransport, Id);
                // Every string user attribute, whatever its id, is handed to the license as a key
                // candidate.
                protocol.onStringChanged += handleLicenseKey;
                protocol.Initialize(DriverData);
                DisplayProtocol = protocol;
                // Copies the license's current debug flag onto the driver's logging switches once
                // the transport and protocol are in place.
                handleLicenseDebug(_license.isDebugging);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("Initialize Exception " + e.Message);
            }
        }

        private void handleLicenseDebug(bool state)
        {
            _isDebugging = state;
            base.EnableLogging = state;
            base.EnableRxDebug = state;
            base.EnableTxDebug = state;
        }

        private void handleCommand(string command)
        {
            if (!command.StartsWith(_desc))
                return;
            string[] parts = command.Split(' ');
        }

        private void handleLicenseKey(string key, string value)
        {
            try
            {
                if (_isDebugging)
                    CrestronConsole.PrintLine("checking license key " + value);
                    // Link runs for every string attribute whether or not debugging is on; only
                    // the print depends on the flag.
                    _license.Link(value);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("handleLiceseKey Exception " + e.Message);
            }
        }

        /// <summary>
        /// Stops all further sends, since DisplayProtocol.PrepareStringThenSend returns false while
        /// Licensed is false.
        /// </summary>
        private void handleLicenseExpired()
        {
            ((DisplayProtocol)DisplayProtocol).Licensed = false;
        }

        #region ITCP
        /// <summary>
        /// Explicit ITcp member that reports the base driver's port.
        /// </summary>
        int ITcp.Port => base.Port;
        #endregion
    }
}
