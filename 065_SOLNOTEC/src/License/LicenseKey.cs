/*
 * Finds a licence manager on the local network and keeps the licence state for one assembly. The
 * constructor starts an SSDP listener. The first matching multicast reply gives a host and port:
 * discovery stops, a UDP link opens, a status or query message is sent, and a periodic ping
 * repeats it until an "L" reply arrives. Replies update isLicensed or isDebugging, or forward
 * commands through the callbacks. A separate two-hour timer marks the driver unlicensed unless a
 * positive "L" reply disposes it first. setID must run before the ping sends anything.
 */
using System;
using System.Reflection;
using System.Timers;
using SOLNOTEC.Support;
using Crestron.SimplSharp.CrestronIO;

namespace SOLNOTEC.License
{
    public class LicenseKey : IDisposable
    {
        /// <summary>
        /// The assembly's simple name, the text before the first comma of its full name; it is sent
        /// in every message and names the testing flag file.
        /// </summary>
        private string _sku { get; set; }
        private SOLNOTECSsdp _ssdp { get; set; }
        private SOLNOTECUdp _udp { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        private SOLNOTECTimer _ping { get; set; }
        private bool _isConnected { get; set; }
        private bool _hasStatus { get; set; }

        public string ID { get; set; }
        /// <summary>
        /// Starts true, so the driver works until the manager answers otherwise or the two-hour
        /// timer fires.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool isDebugging { get; set; }
        public bool isTesting { get; set; } = false;

        private string _id { get; set; } = null;
        private string _key { get; set; } = "";
        private bool _timerExpired { get; set; } = false;
        private Developing _devFlags { get; set; }

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onLicensed;
        public Action onDebugging;
        public Action<string> onCommand;
        public Action onDispose;

        /// <summary>
        /// ping is the interval in seconds between repeated status messages once connected, 60 by
        /// default.
        /// </summary>
        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                var a = sender.FullName.Split(',');
                _sku = a[0];

                string filePath = SOLNOTEC.Support.SOLNOTECFile.getSOLNOTECDirectory + a[0] + ".flag";
                var fi = new FileInfo(filePath);
                // isTesting is true only when a file named after the assembly, with a .flag
                // extension, exists in the data directory.
                isTesting = fi.Exists;

                _isConnected = false;

                _ssdp = new SOLNOTECSsdp();

                // Runs for multicast replies that contain the SSDP filter. It takes the rest of
                // the message after the 11-character "LOCATION:  " label, trimmed, and splits it
                // on ':' into host and port, so a value "host:4000" gives port 4000.
                _ssdp.onMCMessageReceived += s =>
                {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");

                    int x = s.IndexOf("LOCATION:  ");
                    var line = s.Substring(x + 11).Trim();
                    onConsole?.Invoke("[" + line + "]");

                    var ip = line.Split(':');
                    var ipa = ip[0];
                    var ipp = Convert.ToInt32(ip[1]);

                    onConsole?.Invoke(string.Format("I:{0} P:{1}", ipa, ipp));

                    // Discovery is stopped before the UDP link opens, so no further replies are
                    // listened for.
                    _ssdp.Stop();
                    _udp = new SOLNOTECUdp(ipa, ipp, true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();
                    _isConnected = true;

                    // With a known key, "S" asks for its status; with no key yet, "?" is sent.
                    var statusKey = string.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id, statusKey, _sku, _key);

                    // The ping repeats the request every ping seconds and reads _key afresh each
                    // time, so a later Link or Changed is picked up. It sends nothing until setID
                    // has given an id.
                    _ping = new SOLNOTECTimer(ping, true);
                    _ping.onTimedout += () =>
                    {
                        if (string.IsNullOrEmpty(_id)) return;
                        statusKey = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, statusKey, _sku, _key);
                    };
                };

                _ssdp.onUCMessageReceived += s =>
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                };

                _ssdp.Start();

                // Fires once after 2*60*60 = 7200 seconds. The driver becomes unlicensed, and
                // _timerExpired lets later negative "L" replies take effect.
                _timer = new SOLNOTECTimer(2 * 60 * 60, false);
                _timer.onTimedout += () =>
                {
                    _timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                };
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Constructor", e);
            }
        }

        public void setID(string id)
        {
            onConsole?.Invoke(string.Format("LicenseClient setID {0}:{1}:{2}:{3}", id, _sku, _id, _isConnected));
            _id = id;
        }

        /// <summary>
        /// Stores the key and, if already connected, sends "L" with it; before connection the key
        /// goes out in the first message from the discovery handler instead. An empty key is
        /// stored, but nothing is sent.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke(String.Format("LicenseClient Link {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));
            _ssdp.onException += onException;
            _key = key;

            if (string.IsNullOrEmpty(_key)) return;

            if (_isConnected) sendMessage(_id, "L", _sku, _key);
        }

        /// <summary>A driver that takes no licence key (it has no licenseKey item) stops asking the licence manager.</summary>
        public void ignoreLicense()
        {
            isLicensed = true;
            _timer?.Dispose();
            _ping?.Dispose();
            _udp?.Dispose();
            _ssdp?.Stop();
        }

        /// <summary>The installer changed the key: it is sent for a status check ("S") once connected.</summary>
        public void Changed(string key)
        {
            onConsole?.Invoke(string.Format("LicenseClient Changed {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));
            // Removing the handler before adding it means Changed itself never adds a second copy.
            _ssdp.onException -= onException;
            _ssdp.onException += onException;
            _key = key;
            if (_isConnected) sendMessage(_id, "S", _sku, _key);
        }

        public void Dispose()
        {
            onConsole?.Invoke("LicenseClient Stop");

            try
            {
                // onDispose is raised first, then both timers, the UDP link and discovery are
                // disposed. An exception in any step is reported and skips the steps after it.
                onDispose?.Invoke();

                _timer?.Dispose();
                _ping?.Dispose();
                _udp?.Dispose();
                _ssdp?.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Dispose", e);
            }
        }

        void sendMessage(string sender, string action, string data)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + data + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + data);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        /// <summary>
        /// The wire format is pipe-separated "C|id|action|sku|key"; for example id "7", action "S",
        /// sku "Drv" and key "K" give "C|7|S|Drv|K". Nothing is sent before the UDP link exists.
        /// </summary>
        void sendMessage(string sender, string action, string sku, string key)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + sku + ":" + key + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        /// <summary>
        /// Accepts only pipe-separated messages that start with "M" and carry this driver's id;
        /// a[2] selects the action and a[3] carries its argument.
        /// </summary>
        void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");

                var a = message.Split('|');
                if (a[0] != "M") return;
                if (a[1] != _id) return;

                // "D" sets debugging from a[3]. "C" joins the remaining fields, each followed by
                // one space, so a trailing space remains, and passes the result to onCommand. "F"
                // sets isLicensed without any timer check.
                switch (a[2])
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(a[3]);
                        onConsole?.Invoke(string.Format("LicenseClient Debugging {0}", isDebugging));
                        onDebugging?.Invoke();
                        break;

                    case "C":
                        var c = "";
                        for (int i = 3; i < a.Length; i++) c += a[i] + " ";
                        onConsole?.Invoke("LicenseClient Command " + c);
                        onCommand?.Invoke(c);
                        break;

                    case "L":
                        // An "L" reply ends the ping and, the first time only, asks for status
                        // with "S" when a key is known. A false licence is ignored until the
                        // two-hour timer has expired, so an early negative answer leaves the
                        // driver working; a true answer also stops that timer.
                        _ping?.Dispose();
                        if (!_hasStatus && !string.IsNullOrEmpty(_key)) sendMessage(_id, "S", _sku, _key);
                        _hasStatus = true;

                        var l = Convert.ToBoolean(a[3]);
                        if (!l && !_timerExpired) break;

                        isLicensed = l;
                        if (isLicensed) _timer?.Dispose();

                        onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;

                    case "F":
                        isLicensed = Convert.ToBoolean(a[3]);
                        onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient receiveMessage", e);
            }
        }
    }
}
