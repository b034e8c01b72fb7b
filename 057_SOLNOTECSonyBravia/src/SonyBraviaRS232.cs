/*
 * Serial display driver that builds its transport and protocol from a COM port and ties them to a
 * license key. String user attributes from the protocol are passed to the license for linking.
 * License events then switch debug output or, on expiry, stop the protocol from sending. Each
 * Initialize call builds a fresh transport and protocol.
 */
using Crestron.RAD.Common;
using SOLNOTEC.License;
using System;
using System.Reflection;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using System.Runtime.CompilerServices;
using Crestron.SimplSharp;
using Crestron.RAD.ProTransports;

namespace SOLNOTEC.Sony.Bravia
{
    public class SonyBraviaRS232 : ABasicVideoDisplay, ISerialComport
    {
        const String _desc = "dsbr";
        SimplTransport _transport { get; set; }

        LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
        bool _isDebugging { get; set; } = false;

        public SonyBraviaRS232()
        {
            _license.onLicenseExpired += handleLicenseExpired;
            _license.onDebugChanged += handleLicenseDebug;
            _license.onCommand += handleLicenseCommand;
            // Copies the license's current debug state at construction instead of waiting for
            // onDebugChanged.
            handleLicenseDebug(_license.isDebugging);
        }

        void handleLicenseKey(String key, String value)
        {
            try
            {
                if (_isDebugging) CrestronConsole.PrintLine("checking license key " + value);
                // The attribute id is ignored, so every string user attribute value is passed to
                // Link as a license key.
                _license.Link(value);
            }
            catch (Exception e) { CrestronConsole.PrintLine("handleLiceseKey Exception " + e.Message); }
        }
        /// <summary>
        /// Clearing Licensed makes DisplayProtocol.PrepareStringThenSend return false, so commands
        /// stop after expiry.
        /// </summary>
        void handleLicenseExpired()
        {
            ((DisplayProtocol)base.DisplayProtocol).Licensed = false;
        }
        void handleLicenseDebug(Boolean state)
        {
            _isDebugging = state;
            EnableLogging = state;
            EnableRxDebug = state;
            EnableTxDebug = state;
        }

        void handleLicenseCommand(String[] command) { }

        public void Initialize(IComPort comPort)
        {
            try
            {
                ConnectionTransport = new CommonSerialComport(comPort)
                {
                    EnableLogging = InternalEnableLogging,
                    CustomLogger = InternalCustomLogger,
                    EnableRxDebug = InternalEnableRxDebug,
                    EnableTxDebug = InternalEnableTxDebug
                };
                // The license handler is attached and the protocol is initialized with DriverData
                // before the protocol is published as DisplayProtocol.
                DisplayProtocol protocol = new DisplayProtocol(ConnectionTransport, Id) { Owner = this };
                protocol.onStringChanged += handleLicenseKey;
                protocol.Initialize(DriverData);
                DisplayProtocol = protocol;
            }
            catch (Exception e) { CrestronConsole.PrintLine("Initialize Exception " + e.Message); }
        }

        ComPortSpec ISerialComport.ComSpec
        {
            get
            {
                // Explicit interface member that returns the ComSpec inherited from the base
                // display class.
                return this.ComSpec;
            }
        }

    }
}
