/*
 * Serial display driver that builds its comport transport and protocol, then feeds the protocol's
 * string user attributes into Values, where the protocol reads command text back at send time.
 * Values keys are created in the constructor, so attributes that arrive afterwards overwrite those
 * entries instead of being rejected as unknown. A license object is tied in during Initialize: its
 * debug state switches logging, and its expiry turns off the protocol's Licensed flag. Initialize
 * must run before commands or attributes can flow, because it creates the protocol and wires every
 * callback.
 */
using System;
using Crestron.RAD.Common;
using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Interfaces;
using Crestron.SimplSharp;

using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.ProTransports;
using SOLNOTEC.Extensions.Helper;
using System.Reflection;
using System.Runtime.CompilerServices;

using SOLNOTEC.License;

namespace SOLNOTEC.Generic.Display
{
    public class Display : ABasicVideoDisplay, ISerialComport
    {
        private const string _desc = "sdis";

        private bool _isDebugging { get; set; }

        public readonly AttributeValues Values = new AttributeValues();

        /// <summary>
        /// Built during field initialization, before the constructor body, from this assembly and
        /// the "sdis" descriptor.
        /// </summary>
        private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);

        public Display()
        {
            if (_isDebugging)
                CrestronConsole.PrintLine("DISPLAY CREATED");
            // The installer's command strings, one per user attribute the driver JSON declares.
            foreach (string key in new[] { "powerON", "powerOFF", "input01", "input02", "input03", "input04",
                "volumeMINUS", "volumePLUS", "muteTOGGLE", "muteON", "muteOFF" })
                Values.Add<string>(key, "");
        }

        /// <summary>
        /// The transport is built first because the protocol constructor takes it; Owner is set so
        /// the protocol can reach Values when it sends.
        /// </summary>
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
                DisplayProtocol protocol = new DisplayProtocol(ConnectionTransport, Id) { Owner = this };
                // String attributes from the framework are routed to handleLicenseKey, which
                // either links the license or stores the value in Values.
                protocol.onStringChanged += handleLicenseKey;
                protocol.Initialize(DriverData);
                DisplayProtocol = protocol;

                _license.onLicenseExpired += handleLicenseExpired;
                _license.onDebugChanged += handleLicenseDebug;
                _license.onCommand += words => handleCommand(string.Join(" ", words));
                // Applies the license's current debug state right away; after that, onDebugChanged
                // keeps it in step.
                handleLicenseDebug(_license.isDebugging);
            }
            catch (Exception e)
            {
                // An exception stops the remaining steps, so later wiring such as the license
                // handlers may never be attached.
                CrestronConsole.PrintLine("Initialize Exception " + e.Message);
            }
        }

        #region logicHandlers
        #region LICENSE
        private SimplTransport _transport { get; set; }

        /// <summary>
        /// The early return leaves the logging flags untouched when the state has not changed.
        /// </summary>
        private void handleLicenseDebug(bool state)
        {
            if (state == _isDebugging)
                return;
            _isDebugging = state;
            EnableLogging = state;
            EnableRxDebug = state;
            EnableTxDebug = state;
        }
        #endregion


        /// <summary>
        /// Ignores any command text that does not begin with the "sdis" descriptor.
        /// </summary>
        private void handleCommand(string command)
        {
            if (!command.StartsWith(_desc))
                return;
            string[] commandWords = command.Split(' ');
        }
        /// <summary>
        /// Handles every string attribute. A key matching "licenseKey", compared without regard to
        /// case, goes to the license; any other key is stored in Values, which prints a message if
        /// that key was never added.
        /// </summary>
        private void handleLicenseKey(string key, string value)
        {
            try
            {
                if (_isDebugging)
                    CrestronConsole.PrintLine("handleLicenseKey:" + key + ":" + value);
                if (!string.Equals(key, "licenseKey", StringComparison.OrdinalIgnoreCase))
                {
                    //handle other SIMPL attributes
                    Values.handleStringAttribute(key, value);
                    return;
                }
                if (_isDebugging)
                    CrestronConsole.PrintLine("checking license key " + value);

                _license.Link(value);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("handleLiceseKey Exception " + e.Message);
            }

            #endregion
        }

        /// <summary>
        /// Once Licensed is false, PrepareStringThenSend refuses every command. The cast relies on
        /// Initialize having stored a DisplayProtocol.
        /// </summary>
        private void handleLicenseExpired()
        {
            ((DisplayProtocol)DisplayProtocol).Licensed = false;
        }

        #region ISerialComport

        /// <summary>
        /// Explicit interface member that exposes the base class's ComSpec.
        /// </summary>
        ComPortSpec ISerialComport.ComSpec => this.ComSpec;

        #endregion
    }
}
