/*
 * Licensing client that finds a license server through SSDP and then exchanges pipe-delimited text
 * with it over UDP. The constructor takes the SKU from the assembly name, starts multicast-only
 * discovery, and arms an expiry timer. The first matching announcement supplies the server's host
 * and port, stops discovery, opens UDP, sends a status or query message, and starts a periodic
 * ping. setID and Link supply the id and key that those messages carry. receiveMessage only acts
 * on "M" messages addressed to this id, and it updates isLicensed and isDebugging or forwards
 * commands.
 */
using System;

using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Newtonsoft.Json;
using SOLNOTEC.Support;

using System.Reflection;

namespace SOLNOTEC.License
{
	public class LicenseKey : IDisposable
	{
		/// <summary>
		/// Starts true, so the program runs until the expiry timer fires without a positive reply,
		/// or until an "L" or "F" message sets it false.
		/// </summary>
		public bool isLicensed { get; set; } = true;
		public bool isDebugging { get; set; }
		public bool isTesting { get; set; } = false;
		private string _sku { get; set; }
		private string _id { get; set; } = null;
		private string _key { get; set; } = "";
		private bool _isConnected { get; set; }
		private bool _hasStatus { get; set; }
		private bool _timerExpired { get; set; } = false;
		private Developing _devFlags { get; set; }
		private SOLNOTECSsdp _ssdp { get; set; }
		private SOLNOTECUdp _udp { get; set; }
		private SOLNOTECTimer _timer { get; set; }
		private SOLNOTECTimer _ping { get; set; }
		public string ID { get; set; }

		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action onLicensed;
		public Action onDebugging;
		public Action<string> onCommand;
		public Action onDispose;

		public LicenseKey(Assembly sender, int ping = 60)
		{
			try
			{
				// The full name has the form "Name, Version=..., ...", so the first element is the
				// simple assembly name.
				var a = sender.FullName.Split(',');
				_sku = a[0];

				var flagPath = @"/user/Data/ThirdParty/SOLNOTEC/" + a[0] + ".flag";
				FileInfo flag = new FileInfo(flagPath);
				isTesting = flag.Exists;
				_isConnected = false;

				_ssdp = new SOLNOTECSsdp();
				_ssdp.onMCMessageReceived = (s) =>
				{
					onConsole?.Invoke(@"**MC**");
					onConsole?.Invoke(s);
					// The label is 11 characters including its two spaces, as Notify writes it.
					// The text after it is split at ':' into an IP and a port.
					int index = s.IndexOf("LOCATION:  ");
					string url = s.Substring(index + 11).Trim();
					onConsole?.Invoke(@"[" + url + "]");
					string[] b = url.Split(':');
					string ip = b[0];
					int port = Convert.ToInt32(b[1]);
					onConsole?.Invoke(string.Format(@"I:{0} P:{1}", ip, port));
					_ssdp.Stop();
					_udp = new SOLNOTECUdp(ip, port, true);
					_udp.onConsole += onConsole;
					_udp.onDataString = receiveMessage;
					_udp.Start();
					_isConnected = true;

					// "?" is sent when no key has been linked yet, and "S" when one has.
					var sk = string.IsNullOrEmpty(_key) ? "?" : "S";
					sendMessage(_id, sk, _sku, _key);
					_ping = new SOLNOTECTimer(ping, true);
					_ping.onTimedout = () =>
					{
						// Pings are skipped until setID has given an id.
						if (string.IsNullOrEmpty(_id)) return;
						sk = string.IsNullOrEmpty(_key) ? "?" : "S";
						sendMessage(_id, sk, _sku, _key);
					};
				};
				_ssdp.onUCMessageReceived = (s) =>
				{
					onConsole?.Invoke(@"**UC**");
					onConsole?.Invoke(s);
				};
				_ssdp.Start(true, false);

				_timer = new SOLNOTECTimer(7200, false);
				_timer.onTimedout = () =>
				{
					_timerExpired = true;
					isLicensed = false;
					onLicensed?.Invoke();
				};
			}
			catch (Exception e)
			{
				onException?.Invoke(@"LicenseClient Constructor", e);
			}
		}

		public void setID(string id)
		{
			onConsole?.Invoke(string.Format(@"LicenseClient setID {0}:{1}:{2}:{3}", id, _sku, _id, _isConnected));
			_id = id;
		}

		public void Link(string key)
		{
			onConsole?.Invoke(string.Format(@"LicenseClient Link {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));
			_ssdp.onException += onException;
			_key = key;
			if (string.IsNullOrEmpty(_key)) return;
			// If discovery has not finished yet, the key goes out later as an "S" message from the
			// multicast handler.
			if (_isConnected) sendMessage(_id, "L", _sku, _key);
		}
		public void Dispose()
		{
			onConsole?.Invoke(@"LicenseClient Stop");
			try
			{
				onDispose?.Invoke();
				_timer?.Dispose();
				_ping?.Dispose();
				_udp?.Dispose();
				_ssdp?.Dispose();
			}
			catch (Exception e)
			{
				onException?.Invoke(@"LicenseClient Dispose", e);
			}
		}
		private void sendMessage(string sender, string action, string data)
		{
			try
			{
				onConsole?.Invoke(@"LicenseClient send [" + sender + @":" + action + @":" + data + @"]");
				_udp?.Send("C|" + sender + "|" + action + "|" + data);
			}
			catch (Exception e)
			{
				onException?.Invoke(@"LicenseClient sendMessage", e);
			}
		}
		private void sendMessage(string sender, string action, string sku, string key)
		{
			try
			{
				onConsole?.Invoke(@"LicenseClient send [" + sender + @":" + action + @":" + sku + @":" + key + @"]");
				// Wire format is "C|sender|action|sku|key", and this is the reverse direction of
				// the "M|id|action|data" messages that receiveMessage parses.
				_udp?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);
			}
			catch (Exception e)
			{
				onException?.Invoke(@"LicenseClient sendMessage", e);
			}
		}
		private void receiveMessage(string message)
		{
			try
			{
				onConsole?.Invoke(@"LicenseClient receiveMessage [" + message + @"]");
				string[] tokens = message.Split('|');
				// A message with too few tokens throws IndexOutOfRangeException, and the catch
				// below reports it.
				if (tokens[0] != "M") return;
				if (tokens[1] != _id) return;// something wasn't for me
				switch (tokens[2])
				{
					case "D":
						isDebugging = Convert.ToBoolean(tokens[3]);
						onConsole?.Invoke(string.Format(@"LicenseClient Debugging {0}", isDebugging));
						onDebugging?.Invoke();
						break;
					case "C":
						string command = "";
						// Tokens from index 3 on are joined with spaces, so "M|id|C|a|b" gives "a
						// b " with a trailing space.
						for (int i = 3; i < tokens.Length; i++)
						{
							command += tokens[i] + " ";
						}
						onConsole?.Invoke(@"LicenseClient Command " + command);
						onCommand?.Invoke(command);
						break;
					case "L":
						// The first "L" reply stops the periodic ping.
						_ping?.Dispose();
						// The status message is sent once, on the first "L" reply only, and only
						// if a key is set.
						if (!_hasStatus && !string.IsNullOrEmpty(_key)) sendMessage(_id, "S", _sku, _key);
						_hasStatus = true;
						var licensed = Convert.ToBoolean(tokens[3]);
						// A negative reply before the expiry timer fires is ignored, so the device
						// stays licensed during that window.
						if (!(licensed) && (!_timerExpired)) return;
						isLicensed = licensed;
						// A positive reply disposes the expiry timer, so a later timeout cannot
						// revoke the license.
						if (isLicensed) _timer?.Dispose();

						onConsole?.Invoke(string.Format(@"LicenseClient Licensed {0}", isLicensed));
						onLicensed?.Invoke();

						break;
					case "F":
						// "F" sets the state directly, regardless of the timer.
						isLicensed = Convert.ToBoolean(tokens[3]);
						onConsole?.Invoke(string.Format(@"LicenseClient Licensed {0}", isLicensed));
						onLicensed?.Invoke();
						break;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke(@"LicenseClient receiveMessage", e);
			}

		}
	}
}
