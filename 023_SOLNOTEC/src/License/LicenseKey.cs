/*
 * Decides whether a module is licensed by talking to a license manager found on the local network.
 * The constructor names the module after its assembly and starts an SSDP listener. On the first
 * matching announcement it parses the manager's ip:port, stops discovery, opens UDP to it and
 * sends an identify message, which a keep-alive timer repeats until a license reply arrives.
 * Replies carrying this module's id switch debugging, pass on commands or set the license flag.
 * The module counts as licensed from the start and loses that only when a grace timer expires
 * without a positive reply, or when a later reply says so.
 */
namespace SOLNOTEC.License
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Reflection.Emit;
    using Crestron.SimplSharp;
    using Newtonsoft.Json;
    using Crestron.SimplSharp.CrestronSockets;
    using SOLNOTEC.Support;

    public class LicenseKey : IDisposable
    {
        public bool isDebugging { get; set; }
        /// <summary>
        /// Starts true, so the module runs licensed until the grace timer or a reply changes it.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool isTesting  { get; set; } = false;
        public string ID { get; set; }
        private string _id { get; set; } = null;
        private string _sku { get; set; }
        private string _key { get; set; } = "";
        private SOLNOTECSsdp _ssdp { get; set; }
        private SOLNOTECUdp _udp { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        private SOLNOTECTimer _ping { get; set; }
        private bool _timerExpired { get; set; } = false;
        private bool _isConnected  { get; set; }
        private bool _hasStatus { get; set; }
        private Developing _devFlags { get; set; }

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
                // An assembly FullName begins with the simple name before the first comma, so
                // "Module, Version=..." gives "Module", which serves both as the SKU and as the
                // flag file name.
                string[] skp = sender.FullName.Split(',');
                _sku = skp[0];

                string fp = @"/user/Data/ThirdParty/SOLNOTEC/"+skp[0]+".flag";
                var fl = new Crestron.SimplSharp.CrestronIO.FileInfo(fp);
                // Reflects only whether the flag file exists when the object is built.
                isTesting = fl.Exists;

                _isConnected  = false;
                _ssdp = new SOLNOTECSsdp();
                _ssdp.onMCMessageReceived += (s) => {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");
                    // 11 is the length of "LOCATION:  " with its two spaces, so the substring
                    // starts at the address. Everything after it is kept, which works only because
                    // LOCATION is the last header in SOLNOTECSsdp.Notify, where Trim then leaves
                    // just "ip:port".
                    int i = s.IndexOf("LOCATION:  ");
                    string m = s.Substring(i + 11).Trim();
                    onConsole?.Invoke("["+m+"]");
                    // Splitting at the colon gives the host and port; a non-numeric port makes
                    // Convert throw, and the rest of this handler does not run.
                    string[] parts = m.Split(':');
                    string ip = parts[0];
                    int port = Convert.ToInt32(parts[1]);
                    onConsole?.Invoke($"I:{ip} P:{port}");
                    // Discovery ends at the first manager found, so later announcements are not
                    // received.
                    _ssdp.Stop();

                    _udp = new SOLNOTECUdp(ip,port,true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();
                    _isConnected = true;

                    // if we have the KEY then send it with the Identify
                    string sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id,sk,_sku,_key); // identify, then send 'status request'

                    // send a keep alive all the time
                    _ping = new SOLNOTECTimer(ping,true);
                    // Each tick picks the action again from _key, so a key supplied later through
                    // Link turns "?" into "S". It does nothing until setID has given an id, and
                    // the first L reply disposes this timer.
                    _ping.onTimedout += () => {
                        if (string.IsNullOrEmpty(_id))  return;
                        sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id,sk,_sku,_key);
                    };
                };
                _ssdp.onUCMessageReceived += (s) => {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                };

                _ssdp.Start(true,false);

                // Grace timer: unless a positive L reply disposes it first, its expiry marks the
                // module unlicensed and raises onLicensed.
                _timer = new SOLNOTECTimer(7200.0d,false);
                _timer.onTimedout += () => {
                    _timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                };
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient Constructor",ex);
            }
        }

        /// <summary>
        /// Only stores the id; outgoing messages carry it, and incoming replies must match it.
        /// </summary>
        public void setID(string id)
        {
            onConsole?.Invoke($"LicenseClient setID {id}:{_sku}:{_id}:{_isConnected}");
            _id = id;
        }

        /// <summary>
        /// Stores the key and, when already connected, sends it at once with action L. An empty key
        /// stops after storing. Before a connection, the key goes out later with the identify
        /// message and keep-alives.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke($"LicenseClient Link {key}:{_sku}:{_id}:{_isConnected}");
            _ssdp.onException += onException;
            _key = key;
            if (string.IsNullOrEmpty(_key)) return;
            if (_isConnected) sendMessage(_id,"L",_sku,_key);
        }

        /// <summary>
        /// onDispose runs before the timers and sockets are released; a failure in any step is
        /// reported and skips the rest.
        /// </summary>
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
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient Dispose",ex);
            }
        }

        private void sendMessage(string sender,string action,string data)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{data}]");
                _udp?.Send($"C|{sender}|{action}|{data}");
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient sendMessage",ex);
            }
        }

        private void sendMessage(string sender,string action,string sku,string key)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{sku}:{key}]");
                // Wire format is C|id|action|sku|key; nothing is sent while _udp is still null
                // before discovery.
                _udp?.Send($"C|{sender}|{action}|{sku}|{key}");
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient sendMessage",ex);
            }
        }

        private void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke("LicenseClient receiveMessage ["+message+"]");
                // [M|<id>|D|true/false]  << Debugginging
                // [M|<id>|C|<string..>]  << Command
                // [M|<id>|L|true/false]  << Licensed or not

                string[] parts = message.Split('|');
                // Only manager messages ("M") addressed to this module's id are handled. A message
                // with too few fields throws on indexing and is reported through onException.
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
                        string m = "";
                        // Fields from index 3 on are joined with a space after each, so
                        // "M|id|C|reboot|now" gives "reboot now " with a trailing space.
                        for (int i = 3; i < parts.Length; i++)
                        {
                            m = m + parts[i] + " ";
                        }
                        onConsole?.Invoke("LicenseClient Command "+m);
                        onCommand?.Invoke(m);
                        break;

                    case "L":
                        // Any L reply ends the keep-alive. The first one, when a key is set, also
                        // triggers a single status request, and _hasStatus blocks repeats.
                        _ping?.Dispose();

                        if (!_hasStatus && !string.IsNullOrEmpty(_key)) sendMessage(_id,"S",_sku,_key);
                        _hasStatus = true;

                        bool l = Convert.ToBoolean(parts[3]);
                        // A negative answer is ignored until the grace timer has expired, so
                        // "false" at startup leaves isLicensed true. A positive answer disposes
                        // the timer so it can no longer revoke.
                        if (!l && !_timerExpired)    return;

                        isLicensed = l;
                        if (isLicensed) _timer?.Dispose();
                        onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                        onLicensed?.Invoke();
                        break;

                    case "F":
                        // F applies the value at once, skipping the grace-period check used for L.
                        isLicensed = Convert.ToBoolean(parts[3]);
                        onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                        onLicensed?.Invoke();
                        break;

                    default:
                        break;
                } // switch
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient receiveMessage",ex);
            }
        }
    }

    /// <summary>
    /// Holds optional development settings read from a JSON list of key/value entries. Without the
    /// file the list stays empty and isDeveloping is false.
    /// </summary>
    public class Developing
    {
        public bool isDeveloping { get { return _values.Count > 0; } }
        private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        public Developing()
        {
            string fp = @"/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            var fl = new FileInfo(fp);
            if (!fl.Exists) return;

            string s = File.ReadAllText(fp);
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(s);
        }

        /// <summary>
        /// Returns the value of the first entry with this key, or useInstead when none exists.
        /// </summary>
        public string getParameter(string key,string useInstead="") {
            var o = _values.Find(x => x.key == key);
            return (o == null) ? useInstead : o.value;
        }

        public int getParameter(string key,int useInstead=0)
        {
            var o = _values.Find(x => x.key == key);
            // A missing key gives useInstead; a value that is not an integer makes Convert.ToInt32
            // throw.
            return (o == null) ? useInstead : Convert.ToInt32(o.value);
        }
    }

    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
