/*
 * Serial audio/video switcher driver. Initialize wraps the host COM port in a SIMPL transport,
 * builds the protocol on that transport, and wires the protocol's user-attribute callbacks and the
 * license events back to this class. A "licenseKey" string attribute is stored and linked to the
 * license, and Connect marks the driver connected and links the key again. License debug state is
 * copied into the driver's logging flags and into the protocol. License expiry clears the
 * protocol's Licensed flag.
 */
using System;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using Crestron.RAD.Common;
using SOLNOTEC.License;

namespace SOLNOTEC.Drivers
{
    public class AVSwitcher : AAudioVideoSwitcher, ISerialComport
    {
        /// <summary>
        /// A license command must start with this prefix for handleCommand to act on it. The prefix
        /// is also passed to the license.
        /// </summary>
        const string _desc = "damdx";

        LicenseKey _license { get; set; } = new LicenseKey(System.Reflection.Assembly.GetExecutingAssembly(), _desc, 120);

        bool _isDebugging { get; set; } = false;

        public AVSwitcher() { }

        private SimplTransport _transport;

        private string _licenseKey { get; set; }

        /// <summary>
        /// Only the "licenseKey" attribute is acted on. Its value is kept for Connect and linked to
        /// the license straight away.
        /// </summary>
        void handleStrings(string key, string value)
        {
            switch(key)
            {
                case "licenseKey":
                    _licenseKey = value;

                    _license.Link(_licenseKey);
                    break;
            }
        }

        void handleBools(string key, bool value)
        {
        }

        void handleUShorts(string key, ushort value)
        {
        }

        public override void Connect()
        {
            // Prints only when debugging is on, so it stays silent until the license has reported
            // its debug state.
            handleConsole("*** CONNECT");

            try
            {
                Connected = true;
                _license.Link(_licenseKey);
                handleLicenseDebug(_license.isDebugging);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.StackTrace + "]");
            }
        }

        /// <summary>
        /// Copies one flag into this driver's debug state, its logging, its RX and TX tracing, and
        /// the protocol. The null check covers calls made before Initialize has set the protocol.
        /// </summary>
        void handleLicenseDebug(bool state)
        {
            try
            {
                _isDebugging = state;

                EnableLogging = state;
                EnableRxDebug = state;
                EnableTxDebug = state;

                if (AudioVideoSwitcherProtocol != null) ((AVSwitcherProtocol)AudioVideoSwitcherProtocol).isDebugging = state;
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("handleLicenseDebug Exception : " + ex.Message);
            }
        }

        void handleCommand(string command)
        {
            // Commands without the prefix are ignored.
            if (!command.StartsWith(_desc)) return;

            var _lines = command.Split(' ');


        }

        void handleLicenseExpired()
        {
            ((AVSwitcherProtocol)AudioVideoSwitcherProtocol).Licensed = false;
        }

		void handleConsole(string line)
		{
            if(_isDebugging) CrestronConsole.PrintLine(line ?? "");
		}

        /// <summary>
        /// The host hands over the COM port: the SIMPL transport carries what the protocol sends to it, and what it
        /// receives to the protocol.
        /// </summary>
        public void Initialize(IComPort comPort)
        {
            try
            {
                // Outgoing data from the transport goes straight to the port. Incoming port data
                // goes to the transport's DataReceived handler, only if one is set.
                _transport = new SimplTransport { SendTxToSimpl = comPort.Send };
                comPort.SerialDataReceived += rx => _transport.DataReceived?.Invoke(rx);
                ConnectionTransport = _transport;

                // The protocol gets the transport twice: through the base constructor and as
                // serialTransport, which its own send paths use directly.
                var protocol = new AVSwitcherProtocol(_transport, Id) { serialTransport = _transport };
                protocol.onStringChanged += handleStrings;
                protocol.onUShortChanged += handleUShorts;
                protocol.onBoolChanged += handleBools;
                protocol.Initialize(DriverData);
                AudioVideoSwitcherProtocol = protocol;

                _license.onLicenseExpired += handleLicenseExpired;
                _license.onDebugChanged += handleLicenseDebug;
                _license.onCommand += command => handleCommand(string.Join(" ", command));
                // Runs after the protocol is assigned, so the current debug state reaches the
                // protocol too.
                handleLicenseDebug(_license.isDebugging);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.Message + "]");
            }
        }

        /// <summary>
        /// Maps the interface member to the base class ComSpec.
        /// </summary>
        ComPortSpec ISerialComport.ComSpec => base.ComSpec;
    }
}
