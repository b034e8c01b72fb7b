/*
 * Serial AV receiver driver that ties a license check to the receiver's command protocol. The
 * constructor wires license events and registers two user attributes. Initialize, called with the
 * COM port, builds the transport and a SerialProtocol whose attribute, console and exception
 * callbacks land in the private handlers here. Connect then links the key that onStrings stored,
 * so a key is applied only if the licenseKey attribute arrived through the protocol before Connect
 * runs. On license expiry the protocol's isLicensed flag is cleared and its outgoing commands are
 * refused.
 */
extern alias SSPI;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.RADAVReceiver;
using System;
using System.Reflection;
using SSPI::Crestron.SimplSharp;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.ProTransports;
using SOLNOTEC.License;

namespace SOLNOTEC.Driver.Serial.AVReceiver
{
	/// <summary>
	/// Device Driver for AV Receivers.  It inherits from ABasicAVReceiver.
	/// </summary>
	public class DriverSerialAVReceiver : ABasicAVReceiver, ISerialComport
	{
		private SimplTransport _transport;
		/// <summary>
		/// Created at field initialisation, before the constructor body runs, so establishLicense
		/// can subscribe to it straight away.
		/// </summary>
		private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
		private bool _isDebugging { get; set; } = false;
		private const string _desc = "dlex14";

		public DriverSerialAVReceiver() : base()
		{
			establishLicense();
			establishAttributes();
		}
		private void establishLicense()
		{
			// Clearing the flag makes PrepareStringThenSend and SetVolume drop every later
			// command.
			_license.onLicenseExpired += () =>
			{
				(ReceiverProtocol as SerialProtocol).isLicensed = false;
			};
			_license.onDebugChanged += handleLicenseDebug;
			_license.onCommand += handleLicenseCommand;
			// Seeds the flag from the license's current state so console output matches it before
			// any change event arrives.
			_isDebugging = _license.isDebugging;
		}
		private void handleLicenseDebug(bool state)
		{
			try
			{
				// One switch drives both this class's console output and the base class's logging
				// and Rx/Tx tracing.
				_isDebugging = state;
				EnableLogging = state;
				EnableRxDebug = state;
				EnableTxDebug = state;
			}
			catch (Exception ex)
			{
				onException("handleLicenseDebug", ex);
			}
		}
		private void handleLicenseCommand(string[] command)
		{

		}

		private const string cObtain = "Clicking the link on the right, take's you to licensing.example where you can purchase a license key.";
		private const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";
		private const string cDefault = "https://licensing.example/?product=lexicon-mc14";
		void establishAttributes()
		{
			AddUserAttribute(UserAttributeType.Url, "obtainURL", "Obtain License Key", cObtain, true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, cDefault, "licensing.example");
			// The attribute id "licenseKey" must match the key onStrings looks for, or the entered
			// key never reaches Connect.
			AddUserAttribute(UserAttributeType.NameValue, "licenseKey", "Enter License Key", cLicense, true, UserAttributeRequiredForConnectionType.Always, UserAttributeDataType.String, "");
		}
		private string _licenseKey { get; set; }

		private void onStrings(string key, string value)
		{
			onConsole($"onStrings {key}:{value}");
			// Only the license key is kept; any other string attribute is just echoed to the
			// console while debugging.
			switch (key)
			{
				case "licenseKey":
					_licenseKey = value;
					break;
			}
		}
		private void onBools(string key, bool value)
		{
			onConsole($"onBools   {key}:{value}");
		}
		private void onUShorts(string key, ushort value)
		{
			onConsole($"onUShorts {key}:{value}");
		}
		public override void Connect()
		{
			onConsole("*** CONNECT");
			try
			{
				// Set before linking, so if Link throws, the exception is logged and Connected
				// stays true.
				Connected = true;
				// _licenseKey is still null here if the attribute was never set.
				_license.Link(_licenseKey);
				EnableRxDebug = _isDebugging;
				EnableTxDebug = _isDebugging;
			}
			catch (Exception ex)
			{
				onException("connect", ex);
			}
		}
		/// <summary>
		/// Prints only while debugging; a null line prints as empty.
		/// </summary>
		private void onConsole(string line) { if (_isDebugging) CrestronConsole.PrintLine(line ?? ""); }
		private void onException(string area, Exception ex)
		{
			CrestronConsole.PrintLine("Exception " + area + " : " + ex.Message);
			CrestronConsole.PrintLine("Exception " + area + " : " + ex.StackTrace);
		}

		#region Functions Used By Subscription or Interfaces

		/// <summary>
		/// The host hands over the COM port: the protocol talks through a serial transport on it, and hands the
		/// attributes, console lines and exceptions back to the handlers above.
		/// </summary>
		public void Initialize(IComPort comPort)
		{
			try
			{
				// The transport copies the base class's current logging settings when it is
				// created.
				ConnectionTransport = new CommonSerialComport(comPort)
				{
					EnableLogging = InternalEnableLogging,
					CustomLogger = InternalCustomLogger,
					EnableRxDebug = InternalEnableRxDebug,
					EnableTxDebug = InternalEnableTxDebug
				};
				// Callbacks are attached before protocol.Initialize so anything raised during
				// initialisation reaches the handlers; ReceiverProtocol is assigned last and stays
				// unset if any step throws.
				SerialProtocol protocol = new SerialProtocol(ConnectionTransport, Id) { Owner = this };
				protocol.onStrings += onStrings;
				protocol.onBools += onBools;
				protocol.onUShorts += onUShorts;
				protocol.onConsole += onConsole;
				protocol.onException += onException;
				protocol.Initialize(DriverData);
				ReceiverProtocol = protocol;
			}
			catch (Exception ex)
			{
				onException("Initialize", ex);
			}
		}

		/// <summary>
		/// Exposes the base class's ComSpec through the interface.
		/// </summary>
		ComPortSpec ISerialComport.ComSpec { get { return ComSpec; } }

		#endregion
	}
}
