/*
 * Keeps a product's license state by talking to a license manager found through SSDP-style
 * multicast. The constructor takes the SKU from the assembly's simple name and starts listening;
 * the first matching announcement gives a host and port, discovery stops, and unicast, listener
 * and broadcast UDP channels open on that port, after which a query is sent and repeated by a ping
 * timer. Outgoing messages read C|id|action|sku|key and replies M|id|action|data; receiveMessage
 * acts only on replies carrying this instance's ID. isLicensed starts true and turns false only
 * through the grace timer or a reply.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Newtonsoft.Json;
using System.Net;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class LicenseKey : System.IDisposable
    {

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onLicensed;
        public Action onDebugging;
        public Action<string> onCommand;
        public Action onDispose;

        public bool isDebugging { get; set; } = false;
        public bool isTesting { get; set; }

        string _sku { get; set; }
        string _id { get; set; }

        SOLNOTECSsdp _ssdp { get; set; }

        SOLNOTECUdp _udp { get; set; }
        SOLNOTECBroadcast _udpBroadcaster { get; set; }
        SOLNOTECListener _udpListener { get; set; }

        SOLNOTECTimer _timer { get; set; }
        SOLNOTECTimer _ping { get; set; }

        /// <summary>
        /// Set when the grace timer fires; from then on a negative L reply is applied too.
        /// </summary>
        bool _timerExpired { get; set; } = false;

        bool _isConnected { get; set; } = false;
        bool _hasStatus { get; set; } = false;

        Developing _devFlags { get; set; }

        public string ID { get; set; }
        public bool noLicense { get; set; }
        public bool isLicensed { get; set; } = true;

        string _key { get;set; } = "";


        public LicenseKey(System.Reflection.Assembly sender, int ping = 60)
        {
            try
            {
                // FullName begins with the simple name before the first comma, so the SKU is the
                // assembly's simple name.
                string[] d = sender.FullName.Split(new char[] { ',' });
                _sku = d[0];

                // The presence of a per-SKU flag file sets isTesting.
                FileInfo t = new FileInfo("/user/Data/ThirdParty/SOLNOTEC/" + d[0] + ".flag");
                isTesting = t.Exists;

                _isConnected = false;

                _ssdp = new SOLNOTECSsdp();
                _ssdp.onMCMessageReceived += delegate (string s)
                {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s);
                    // Expects the header as LOCATION, colon, two spaces, then host:port with no
                    // scheme, the form Notify writes: for "LOCATION:  H:5000", ipa is "H" and por
                    // 5000. A malformed header throws here, inside the SSDP callback.
                    int pos = s.IndexOf("LOCATION:  ");
                    string location = s.Substring(pos + 11).Trim();
                    onConsole?.Invoke("[" + location + "]");
                    string[] loc = location.Split(new char[] { ':' });
                    string ipa = loc[0];
                    int por = Convert.ToInt32(loc[1]);
                    onConsole?.Invoke(string.Format("I:{0} P:{1}", ipa, por));

                    // Discovery ends on the first match, so this handler runs once and later
                    // announcements are ignored.
                    _ssdp.Stop();

                    _udp = new SOLNOTECUdp(ipa, por, false, true, true);
                    _udp.onConsole += delegate (string m)
                    {
                        onConsole?.Invoke("License Client " + m);
                    };
                    _udp.onDataString += delegate (IPEndPoint ep, string m)
                    {
                        receiveMessage(m);
                    };
                    _udp.Start();

                    _udpListener = new SOLNOTECListener(por);
                    _udpListener.onConsole += onConsole;
                    _udpListener.onException += onException;
                    _udpListener.onMessageReceived += receiveMessage;
                    _udpListener.Start();

                    _udpBroadcaster = new SOLNOTECBroadcast(por);
                    _udpBroadcaster.onConsole += onConsole;
                    _udpBroadcaster.onException += onException;

                    // Sends S with the key when Link has supplied one, otherwise ? to ask for
                    // status; an unset _id goes out as an empty field.
                    _isConnected = true;
                    string k = (string.IsNullOrEmpty(_key)) ? "?" : "S";
                    sendMessage(_id, k, _sku, _key);

                    // Repeats the same query on each tick, skipped until setID has run; the first
                    // L reply disposes it.
                    _ping = new SOLNOTECTimer(ping, true, false);
                    _ping.onTimedout += delegate ()
                    {
                        if (string.IsNullOrEmpty(_id)) return;
                        string x = (string.IsNullOrEmpty(_key)) ? "?" : "S";
                        sendMessage(_id, x, _sku, _key);
                    };
                };

                _ssdp.onUCMessageReceived += delegate (string s)
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s);
                };
                _ssdp.Start(true, false);

                // Grace timer: unless a positive L reply disposes it first, its expiry marks the
                // product unlicensed and raises onLicensed.
                _timer = new SOLNOTECTimer(7200, false, false);
                _timer.onTimedout += delegate ()
                {
                    _timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                };
                isLicensed = true;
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
        /// Forces the licensed state and stops both timers, the UDP client and discovery.
        /// </summary>
        public void ignoreLicense()
        {
            noLicense = true;
            isLicensed = true;
            _timer?.Dispose();
            _ping?.Dispose();
            _udp?.Stop();
            _ssdp?.Stop();
        }
        /// <summary>
        /// Stores the key; if discovery has finished it asks for a license check at once, otherwise
        /// the key goes out with the first message after discovery. Each call adds onException to
        /// _ssdp again.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke(string.Format("LicenseClient Link {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));
            _ssdp.onException += onException;
            _key = key;
            if (string.IsNullOrEmpty(_key)) return;
            if(_isConnected)
            {
                sendMessage(_id, "L", _sku, _key);
            }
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
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Dispose", e);
            }
        }

        /// <summary>
        /// Before discovery both channels are null and nothing is sent; afterwards each message
        /// goes both unicast to the manager and as a broadcast.
        /// </summary>
        public void sendMessage(string sender, string action, string data)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + data + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + data);
                _udpBroadcaster?.Send("C|" + sender + "|" + action + "|" + data);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }
        void sendMessage(string sender, string action, string sku, string key)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + sku + ":" + key + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);
                _udpBroadcaster?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }


        void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");
                // A reply with fewer fields than the chosen action reads throws on indexing and is
                // reported by the catch.
                string[] d = message.Split(new char[] { '|' });
                if (d[0] != "M") return;        // Request - Ignore
                if (d[1] != _id) return;        // Not for me
                string action = d[2];
                switch (action)
                {
                    case "D":
                        // Convert.ToBoolean accepts True or False in any case; other text throws
                        // and is reported below.
                        isDebugging = Convert.ToBoolean(d[3]);
                        onConsole?.Invoke(string.Format("LicenseClient Debugging {0}", isDebugging));
                        if (onDebugging != null)
                            onDebugging();
                        break;
                    case "C":
                        string command = "";
                        // Remaining fields are joined with spaces, leaving one trailing:
                        // M|id|C|a|b yields "a b ".
                        for (int i = 3; i < d.Length; i++)
                            command += d[i] + " ";
                        onConsole?.Invoke("LicenseClient Command " + command);
                        onCommand?.Invoke(command);
                        break;
                    case "L":
                        // The first L reply stops pinging and, if a key is known, sends one S
                        // status message.
                        _ping?.Dispose();
                        if (!_hasStatus)
                        {
                            if(!string.IsNullOrEmpty(_key)) sendMessage(_id, "S", _sku, _key);
                        }
                        _hasStatus = true;
                        bool c = Convert.ToBoolean(d[3]);
                        // A positive answer always applies and ends the grace timer; a negative
                        // one is held back until the grace timer has expired.
                        if (c || _timerExpired)
                        {
                            isLicensed = c;
                            if (isLicensed) _timer?.Dispose();
                            onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));
                            onLicensed?.Invoke();
                        }
                        break;
                    case "F":
                        // F applies the answer at once, even during the grace period.
                        isLicensed = Convert.ToBoolean(d[3]);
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
