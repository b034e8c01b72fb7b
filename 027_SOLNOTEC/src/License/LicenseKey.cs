/*
 * Licence client that finds a licence manager by SSDP multicast and then talks to it over UDP with
 * pipe-separated messages. The constructor takes the SKU from the assembly name, checks a debug
 * flag file and starts listening for multicast announcements. It also arms a timer whose timeout
 * revokes the licence unless a true L reply disposes it first. The first matching announcement
 * opens the UDP link and sends an S or ? message, which a ping timer resends until an L reply
 * stops it. setID and Link supply the identifier and key, and replies addressed to another
 * identifier are dropped.
 */
using SOLNOTEC.Support;
using System;
using System.Net.Sockets;
using System.Reflection;
using Crestron.SimplSharp.CrestronIO;
using Crestron.RAD.Common.Transports;


namespace SOLNOTEC.License
{
	public class LicenseKey : IDisposable
	{
		#region Public Fields
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action onLicensed;
		public Action onDebugging;
		public Action<string> onCommand;
		public Action onDispose;

		public bool isLicensed { get; set; } = true;
		public bool isDebugging { get; set; }
		#endregion

		#region Private Properties
		private string _sku { get; set; }
		private string _id { get; set; } = null;
		private string _key { get; set; } = "";
		private SOLNOTECSsdp _ssdp { get; set; }
		private Support.SOLNOTECUdp _udp { get; set; }
		private Support.SOLNOTECTimer _timer { get; set; }
		private Support.SOLNOTECTimer _ping { get; set; }
        private bool _timerExpired { get; set; } = false;
        private bool _isConnected { get; set; }
		private bool _hasStatus { get; set; }
		public string ID { get; set; }
        #endregion

        #region Constructor		
        public LicenseKey(Assembly sender, int ping = 60)
		{
			try
			{
				var nameparts = sender.FullName.Split(',');
				_sku = nameparts[0];

				var file = "/user/Data/ThirdParty/SOLNOTEC/" + nameparts[0] + ".flag";

				var lfile = new FileInfo(file);
				isDebugging = lfile.Exists;

				_isConnected = false;
				_ssdp = new SOLNOTECSsdp();
				// The current value of onConsole is added here, so handlers assigned to this
				// object's onConsole after construction do not reach the SSDP client.
				_ssdp.onConsole += onConsole;
				_ssdp.onException += onException;

				_ssdp.onMCMessageReceived += s =>
				{
					onConsole?.Invoke("**MC**");
					onConsole?.Invoke(s ?? "");
					var ind = s.IndexOf("LOCATION:  ");
					var url = s.Substring(ind + 11).Trim();
					onConsole?.Invoke("[" + url + "]");

					var urlparts = url.Split(':');
					var ip = urlparts[0];
					var port = Convert.ToInt32(urlparts[1]);
					onConsole?.Invoke($"I:{ip} P:{port}");

					// Discovery stops at the first matching announcement, so later ones are not
					// seen.
					_ssdp.Stop();
					_udp = new SOLNOTECUdp(ip, port, true);
					_udp.onConsole += onConsole;
					_udp.onDataString += receiveMessage;
					_udp.Start();

					_isConnected = true;

					// Sends S with the linked key, or ? while no key has been linked.
					var sk = string.IsNullOrEmpty(_key) ? "?" : "S";
					sendMessage(_id, sk, _sku, _key);

					_ping = new SOLNOTECTimer(ping, true);
					_ping.onTimedout += () =>
					{
						// Pings are skipped until setID has supplied an identifier.
						if (string.IsNullOrEmpty(_id)) return;
						sk = string.IsNullOrEmpty(_key) ? "?" : "S";
						sendMessage(_id, sk, _sku, _key);
                    };
				};

				_ssdp.onUCMessageReceived += s =>
				{
					onConsole?.Invoke("**UC**");
					onConsole?.Invoke(s ?? "");
				};

				_ssdp.Start(true, false);

				// The timeout sets _timerExpired, after which false L replies are no longer
				// ignored.
				_timer = new SOLNOTECTimer(7200, false);
				_timer.onTimedout += () =>
                {
                    _timerExpired = true;
                    isLicensed = false;
					onLicensed?.Invoke();
                };
            }
			catch (Exception e) { onException?.Invoke("LicenseClient Constructor", e); }
		}
        #endregion

        #region Public Methods		
        public void setID(string id)
		{
			onConsole?.Invoke($"LicenseClient setID {id}:{_sku}:{_id}:{_isConnected}");
			_id = id;
		}

		public void Link(string key)
		{
			onConsole?.Invoke($"LicenseClient Link {key}:{_sku}:{_id}:{_isConnected}");
			_key = key;

			// An empty key is only stored. Before discovery the key is kept and goes out with S on
			// the first announcement.
			if (string.IsNullOrEmpty(_key)) return;
			if (_isConnected) sendMessage(_id, "L", _sku, _key);
		}

		public void Dispose()
		{
			onConsole?.Invoke("LicenseClient Stop");
			try
			{
				onDispose?.Invoke();
				_timer?.Dispose();
				_ping?.Dispose();
				_udp?.Dispose();
				_ssdp?.Dispose();
			}
			catch (Exception e) { onException?.Invoke("LicenseClient Dispose", e); }
		}

		private void sendMessage(string sender, string action, string data)
		{
			try
			{
				onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + data + "]");
				_udp?.Send("C|" + sender + "|" + action + "|" + data);
			}
			catch (Exception e) { onException?.Invoke("LicenseClient sendMessage", e); };
		}

		private void sendMessage(string sender, string action, string sku, string key)
		{
			try
			{
				onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + sku + ":" + key + "]");
				_udp?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);
			}
			catch (Exception e) { onException?.Invoke("LicenseClient sendMessage", e); };
		}

		/// <summary>
		/// Expects the form M|id|action|data. For example, "M|abc|L|true" with _id "abc" confirms
		/// the licence. Text not starting with M, or addressed to another id, is dropped. Too few
		/// fields throw an index error, which the catch reports.
		/// </summary>
		private void receiveMessage(string message)
		{
			try
			{
				onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");
				var parts = message.Split('|');
				if (parts[0] != "M") return;
				if (parts[1] != _id) return;

				switch (parts[2])
				{
					case "D":
						isDebugging = Convert.ToBoolean(parts[3]);
						onConsole?.Invoke($"LicenseClient Debugging {isDebugging}");
						onDebugging?.Invoke();
						break;

					case "C":
						var cmd = "";
						// Joins every field from the fourth onwards with a trailing space, so
						// "M|abc|C|reboot|now" gives "reboot now ".
						for (int i = 3; i < parts.Length; i++)
							cmd += parts[i] + " ";
						onConsole?.Invoke("LicenseClient Command " + cmd);
						onCommand?.Invoke(cmd);
						break;

					case "L":
						// The first L reply stops pinging and, when a key exists, answers once
						// with S. _hasStatus ensures that answer is sent only once.
						_ping?.Dispose();
						if (!_hasStatus && !string.IsNullOrEmpty(_key)) sendMessage(_id, "S", _sku, _key);
						_hasStatus = true;

						var liclicensed = Convert.ToBoolean(parts[3]);
						// A false licence is ignored while the revoke timer has not yet expired,
						// so the device stays licensed until then.
						if (!liclicensed && !_timerExpired) break;

						isLicensed = liclicensed;
						if (isLicensed) _timer?.Dispose();

						onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
						onLicensed?.Invoke();
						break;

					// F applies the value immediately, without the timer check that L uses.
					case "F":
						isLicensed = Convert.ToBoolean(parts[3]);
						onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
						onLicensed?.Invoke();
						break;
				}
			}
			catch (Exception e) { onException?.Invoke("LicenseClient receiveMessage", e); }
        }

        #endregion
    }
}
