/*
 * Tracks a module's license state by listening for directory replies on the network and turning
 * them into callbacks. The constructor starts a SOLNOTECSsdp receiver whose multicast and unicast
 * messages pass through UsingMC or UsingUDP. The first of these to accept a message fixes which
 * transport is used, and every accepted message goes to LicenseCheck. LicenseCheck parses
 * pipe-separated DIRECTORY replies and updates isLicensed or isDebugging, or raises onCommand.
 * Replies are ignored until setID gives the id they must match, Changed stores the key to echo,
 * and sendMessage and LicenseEcho write DEVICE messages through whichever sender objects are
 * present.
 */
using SOLNOTEC.Support;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using System;
using System.Linq;
using System.Net;
using System.Reflection;

namespace SOLNOTEC.License
{
	/// <summary>
	/// Carries the socket through BeginReceive as its state object; the callbacks pass e by ref to
	/// EndReceive, which fills it with the sender's endpoint, so it can start null.
	/// </summary>
	public class UdpState
	{
		public System.Net.Sockets.UdpClient u;
		public IPEndPoint e;
	}

	public class LicenseKey : IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		public Action onLicensed;
		public Action onDebugging;
		public Action<string> onCommand;

		public Action onDispose;

		/// <summary>
		/// Starts true, so the module counts as licensed until a LICENSE or OVERRIDE reply sets it
		/// false.
		/// </summary>
		private bool _isLicensed = true;
		public bool isLicensed
		{
			get { return _isLicensed; }
			set { _isLicensed = value; }
		}

		private bool _isDebugging;
		public bool isDebugging
		{
			get { return _isDebugging; }
			set { _isDebugging = value; }
		}

		// TESTING / UAT ONLY
		private bool _isTesting;
		public bool isTesting
		{
			get { return _isTesting; }
			set { _isTesting = value; }
		}


		string _moduleName;
		string moduleName() { return _moduleName; }
		void moduleName(string b) { _moduleName = b; }

		private string _deviceId;
		private string deviceId() { return _deviceId; }
		private void deviceId(string b) { _deviceId = b; }

		/// <summary>
		/// Key set by Changed; it is empty until then, and LicenseCheck only echoes it when it is
		/// non-empty.
		/// </summary>
		private string _unicastEcho = string.Empty;
		private string unicastEcho() { return _unicastEcho; }
		private void unicastEcho(string b) { _unicastEcho = b; }

		/* Protocols & Timing */

		private SOLNOTECSsdp solnoTecSsdp;
		private SOLNOTECSsdp CC() { return solnoTecSsdp; }
		private void CC(SOLNOTECSsdp b) { solnoTecSsdp = b; }

		private SOLNOTECUdp LicenseSender;
		private SOLNOTECUdp LS() { return LicenseSender; }
		private void LS(SOLNOTECUdp b) { LicenseSender = b; }

		private SOLNOTECBroadcast LBroadcast;
		private SOLNOTECBroadcast LB() { return LBroadcast; }
		private void LB(SOLNOTECBroadcast b) { LBroadcast = b; }

		private SOLNOTECListener LicenseListener;
		private SOLNOTECListener LR() { return LicenseListener; }
		private void LR(SOLNOTECListener b) { LicenseListener = b; }

		private SOLNOTECTimer LicenseRequestTimeout;
		private SOLNOTECTimer LRT() { return LicenseRequestTimeout; }
		private void LRT(SOLNOTECTimer b) { LicenseRequestTimeout = b; }

		private SOLNOTECTimer LF;
		private SOLNOTECTimer LFT() { return LF; }
		private void LFT(SOLNOTECTimer b) { LF = b; }

		/// <summary>
		/// Gates whether a LICENSE reply of false is applied; it starts false.
		/// </summary>
		private bool _udpSuccess;
		private bool udpSuccess() { return _udpSuccess; }
		private void udpSuccess(bool b) { _udpSuccess = b; }

		private bool _mcSuccess;
		private bool mcSuccess() { return _mcSuccess; }
		private void mcSuccess(bool b) { _mcSuccess = b; }

		/// <summary>
		/// Set by the first LICENSE reply, so LicenseCheck echoes the configured key at most once.
		/// </summary>
		private bool _debugEcho;
		private bool debugEcho() { return _debugEcho; }
		private void debugEcho(bool b) { _debugEcho = b; }

		private Developing _devMode;
		private Developing DM() { return _devMode; }
		private void DM(Developing b) { _devMode = b; }

		public string ID
		{
			get { return _id; }
			set { _id = value; }
		}

		private string _id;

		private bool _noLicense;
		public bool noLicense
		{
			get { return _noLicense; }
			set { _noLicense = value; }
		}

		/// <summary>
		/// Transport chosen by the first accepted message; default(mode) means none is chosen yet,
		/// and once one is picked UsingMC and UsingUDP each drop messages meant for the other.
		/// </summary>
		public mode _mode
		{
			get { return version; }
			set { version = value; }
		}

		/// <summary>
		/// True until the first Changed call, which uses it to attach the SSDP exception handler
		/// only once.
		/// </summary>
		private bool _firstEcho = true;
		private bool FE() { return _firstEcho; }
		private void FE(bool b) { _firstEcho = b; }

		public LicenseKey(Assembly sender, int ping = 60)
		{
			try
			{
				// The module name is the text before the first comma of the assembly's FullName,
				// e.g. "MyModule, Culture=neutral" gives "MyModule"; multicast messages are
				// matched against it.
				this.moduleName(sender.FullName.Split(',')[0]);

				// A file named after the module with a .debug extension in the VirtualControl Dev
				// folder switches isTesting on.
				FileInfo debugSwitch = new FileInfo(@"\VirtualControl\Dev\" + sender.FullName.Split(',')[0] + ".debug");
				this.isTesting = debugSwitch.Exists;

				this.mcSuccess(false);

				// Start Network SSDP
				this.CC(new SOLNOTECSsdp());
				// Multicast messages from other products arrive on the same group, so only those
				// that mention this module's name are passed on.
				this.CC().onMCMessageReceived += delegate (string r)
				{
					onConsole?.Invoke("SOLNOTEC>LicenseKey> MC Message: " + r);

					// ignore failures from other products pinging an unknown code
					if (r.Contains(this.moduleName()))
					{
						this.UsingMC(r);
					}
				};
				this.CC().onUCMessageReceived += delegate (string r)
				{
					onConsole?.Invoke("SOLNOTEC>LicenseKey> UC Message: " + r);
					this.UsingUDP(r);
				};
				// With Start's defaults only the multicast listener is armed; the unicast handler
				// only fires if Start is called with uc set.
				this.CC().Start();

				// Its timeout handler only logs; a LICENSE reply of true disposes it.
				this.LRT(new SOLNOTECTimer(7200, false, false));
				this.LRT().onTimedout += delegate
				{
					onConsole?.Invoke("SOLNOTEC LICENSEKEY: TimeOut!?");
				};

				this.isLicensed = true;
			}
			catch(Exception e)
			{
				onException?.Invoke("SOLNOTEC>LicenseKey> Constructor", e);
			}
		}

		/// <summary>
		/// get config from device once.
		/// </summary>
		public void setID(string id)
		{
			onConsole?.Invoke("SOLNOTEC>LicenseKey> Setting ID:" + id + " | module:" + this.moduleName() + " | prev:" + this.deviceId() + " | echo:" + this.mcSuccess());

			this.deviceId(id);
		}

		/// <summary>
		/// Forces the licensed state and tears down the timers, the sender and the SSDP receiver.
		/// Stopping the receiver clears its running flag and closes its sockets, so no later
		/// replies are heard.
		/// </summary>
		public void ignoreLicense()
		{
			this.noLicense = true;
			this.isLicensed = true;

			// kill the pest
			this.LRT()?.Dispose();
			this.LFT()?.Dispose();
			this.LS()?.Stop();
			this.CC()?.Stop();
		}

		// Configure has occurred. Set new values and then LicenseEcho
		public void Changed(string key)
		{
			onConsole?.Invoke("SOLNOTEC>LicenseKey> Change:" + key + " | module:" + this.moduleName() + " | id:" + this.deviceId() + " | echo:" + this.mcSuccess());

			// Adding the delegate copies onException's current handlers into the SSDP object, so
			// handlers attached after the first Changed call never reach it; FE keeps it from
			// being added twice.
			if (FE())
			{
				this.CC().onException += this.onException;
			}

			// Set new key
			this.unicastEcho(key);

			// Echo with new info
			if (mcSuccess())
			{
				// Only sent once mcSuccess is true, which the constructor sets false; otherwise
				// the key is echoed from LicenseCheck on the first LICENSE reply.
				this.LicenseEcho(this.deviceId(), "isStarting", this.moduleName(), this.unicastEcho());
			}

			this.FE(false);
		}

		/// <summary>
		/// onDispose runs before teardown, so subscribers still see live members; an exception
		/// stops the remaining disposals and is reported instead.
		/// </summary>
		public void Dispose()
		{
			onConsole?.Invoke("SOLNOTEC>LicenseKey> Dispose");

			try
			{
				onDispose?.Invoke();

				this.LRT()?.Dispose();
				this.LFT()?.Dispose();
				this.LS()?.Dispose();
				this.CC()?.Dispose();
			}
			catch(Exception e)
			{
				onException?.Invoke("SOLNOTEC>LicenseKey> Dispose", e);
			}
		}

		public void sendMessage(string sender, string action, string data)
		{
			try
			{
				onConsole?.Invoke("SOLNOTEC>LicenseKey> sendMessage: [" + sender + "][" + action + "][" + data + "]");
				// Each message is framed as DEVICE|sender|action|data, e.g. sendMessage("A1",
				// "status", "on") sends DEVICE|A1|status|on; LS and LB are each skipped when null.
				LS()?.Send("DEVICE|" + sender + "|" + action + "|" + data);
				LB()?.Send("DEVICE|" + sender + "|" + action + "|" + data);
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTEC>LicenseKey> sendMessage", e);
			}
		}

		/// <summary>
		/// Sends an echo for verification.
		/// Echo response includes a Boolean (true or false) verification of the key.
		/// </summary>
		private void LicenseEcho(string sender, string action, string data, string extra)
		{
			try
			{
				onConsole?.Invoke("SOLNOTEC>LicenseKey> sendMessage: [" + sender + "][" + action + "][" + data + "][" + extra + "]");
				// Same framing as sendMessage with a fifth field, e.g.
				// DEVICE|id|isStarting|module|key.
				LS()?.Send("DEVICE|" + sender + "|" + action + "|" + data + "|" + extra);
				LB()?.Send("DEVICE|" + sender + "|" + action + "|" + data + "|" + extra);
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTEC>LicenseKey> sendMessage", e);
			}
		}

		private mode version;
		private void UsingMC(string key)
		{
			onConsole?.Invoke("SOLNOTEC>LicenseKey> isUsingMC(" + _mode + "," + key + ")");

			// A message identical to the last one LicenseCheck handled is dropped, so a reply
			// received twice in a row is processed once; only the most recent message is
			// remembered.
			if (string.Equals(key, licenseCheckRaw()))
			{
				return;
			}

			// The first message picks multicast and disposes the listener and broadcast objects;
			// with LB null, later sends go only through LS.
			if (_mode == default(mode))
			{
				// first message decides the connector
				this._mode = mode.mc;

				// destroy the listener and broadcast connectors
				this.LR()?.Dispose();
				this.LB()?.Dispose();

				this.LR(null);
				this.LB(null);

				onConsole?.Invoke("SOLNOTEC>LicenseKey> isUsingMC: Creating UDP Version");
			}
			else if (_mode == mode.udp)
			{
				// the other connector is already in use. Do nothing.
				return;
			}

			LicenseCheck(key);
		}

		private void UsingUDP(string key)
		{
			onConsole?.Invoke("SOLNOTEC>LicenseKey> isUsingUDP(" + _mode + "," + key + ")");

			if (string.Equals(key, licenseCheckRaw()))
			{
				return;
			}

			// Choosing UDP disposes LS, so sendMessage and LicenseEcho then send only through LB.
			if (_mode == default(mode))
			{
				// first message decides the connector
				_mode = mode.udp;

				// destroy existing udp connection
				this.LS()?.Dispose();
				this.LS(null);

				onConsole?.Invoke("SOLNOTEC>LicenseKey> isUsingUDP: Creating MC Version");
			}
			else if (_mode == mode.mc)
			{
				// the other connector is already in use. Do nothing.
				return;
			}

			LicenseCheck(key);
		}

		private string _licenseCheckRaw;
		private string licenseCheckRaw() { return _licenseCheckRaw; }
		private void licenseCheckRaw(string b) { _licenseCheckRaw = b; }

		/// <summary>
		/// Received directory messages back from service.
		/// This is the response to a Directory Request (LicenseEcho)
		/// </summary>
		/// <param name="returnedMessage">
		/// 	DIRECTORY | device id | COMMAND | OTHER DATA
		/// </param>
		private void LicenseCheck(string returnedMessage)
		{
			try
			{
				// Stored before parsing, so even messages rejected below count toward the
				// duplicate check in UsingMC and UsingUDP.
				licenseCheckRaw(returnedMessage);

				// Expected form is DIRECTORY|deviceId|command|data, e.g.
				// DIRECTORY|A1|LICENSE|true; a message with too few fields throws
				// IndexOutOfRangeException, which the catch reports.
				string[] returnList = returnedMessage.Split('|');

				if (returnList[0] != "DIRECTORY") { return; }
				// deviceId is null until setID runs, so every reply is ignored before then.
				if (returnList[1] != this.deviceId()) { return; }

				//separate any parameters
				string commandType = returnList[2];

				switch (commandType)
				{
					case "DEBUG":
						// Convert.ToBoolean accepts only "true" or "false", ignoring case; any
						// other text throws FormatException, which the catch reports.
						this.isDebugging = Convert.ToBoolean(returnList[3]);
						onConsole?.Invoke("SOLNOTEC>LicenseKey> Debugging:" + isDebugging);
						if (onDebugging != null) { onDebugging(); };
						break;
					case "COMMAND":
						string cmd = string.Empty;

						// Rejoins every field after the command, each with a trailing bar, e.g.
						// DIRECTORY|A1|COMMAND|reboot|now gives "reboot|now|"; with no extra
						// fields cmd stays empty.
						for (int i = 3; i < returnList.Length; i++)
						{
							cmd = cmd + returnList[i] + "|";
						}

						onConsole?.Invoke("SOLNOTEC>LicenseKey> Command Issued:" + cmd);
						if (onCommand != null) { onCommand(cmd); };
						break;
					case "LICENSE":
						// PRIMARY FUNCTION OUTPUT
						onConsole?.Invoke("SOLNOTEC>LicenseKey> Received License");

						this.LFT()?.Dispose();

						// echo once with the configured key
						if (!this.debugEcho() && !string.IsNullOrEmpty(this.unicastEcho()))
						{
							// debugEcho becomes true on the first LICENSE reply even when no key
							// is set yet, so a key that Changed stores later is not echoed from
							// here.
							this.LicenseEcho(this.deviceId(), "isStarting", this.moduleName(), this.unicastEcho());
						}

						this.debugEcho(true);

						bool licensed = Convert.ToBoolean(returnList[3]);

						// A false license is applied only when udpSuccess is true; otherwise the
						// reply is dropped and isLicensed keeps its value.
						if (!licensed && !this.udpSuccess()) { return; }

						// if licensed, stop the request timeout
						if (licensed) { this.LRT()?.Dispose(); }

						// return if nothing to update
						if (this.isLicensed == licensed) { break; }

						// update license
						this.isLicensed = licensed;
						onConsole?.Invoke("SOLNOTEC>LicenseKey> Licensed:" + isLicensed);
						// Reached only when the value actually changes, e.g. true to false, so
						// onLicensed does not fire for repeats.
						if (onLicensed != null) { onLicensed(); };

						break;
					case "OVERRIDE":
						onConsole?.Invoke("SOLNOTEC>LicenseKey> Received License Override");

						// Unlike LICENSE, an override skips the udpSuccess gate and raises
						// onLicensed even when the value is unchanged.
						this.isLicensed = Convert.ToBoolean(returnList[3]);
						onConsole?.Invoke("SOLNOTEC>LicenseKey> Licensed:" + isLicensed);
						onLicensed?.Invoke();

						break;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTEC>LicenseKey> LicenseCheck", e);
			}
		}
	}
}
