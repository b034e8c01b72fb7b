using System;
using System.Net.Sockets;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    /// <summary>
    /// Finds a license server by SSDP, then talks over UDP multicast. It sends
    /// "C|id|action|sku|key" and accepts replies shaped "M|id|action|value...".
    /// </summary>
    public class LicenseKey : IDisposable
    {
        /// <summary>
        /// There's a developing.flag in the directory to lead to testing
        /// </summary>
        public bool isDebugging { get; set; }

        private string _sku { get; set; }
        private SOLNOTECSsdp _ssdp { get; set; }
        private SOLNOTECUdp _udp { get; set; }
        private SOLNOTEC.Support.SOLNOTECTimer _timer { get; set; }
        private SOLNOTEC.Support.SOLNOTECTimer _ping { get; set; }
        private bool _isConnected { get; set; }
        private bool _hasStatus { get; set; }
        private Developing _devFlags { get; set; }

        /// <summary>
        /// A unique string provided by the SIM to validate the lisense is for this implentation
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Must be set through setID before any reply is accepted, because receiveMessage drops
        /// messages whose id field differs.
        /// </summary>
        private string _id { get; set; } = null;
        private string _key { get; set; } = "";

        /// <summary>
        /// Is the license valid
        /// </summary>
        /// <remarks>Default to true until license check is complete</remarks>
        public bool isLicensed { get; set; } = true;

        public bool isTesting { get; set; } = false;

        /// <summary>
        /// Set when the two-hour grace timer fires; only after that can a negative "L" reply revoke
        /// the license.
        /// </summary>
        private bool _timerExpired { get; set; } = false;

        /// <summary>
        /// Handler delegate for console logging
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Handler delegate for exceptions
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Handler delegate for license result
        /// </summary>
        public Action onLicensed;

        /// <summary>
        /// Handler delegate for debugging flag
        /// </summary>
        public Action onDebugging;

        /// <summary>
        /// Handler delegate for commands sent from the license server
        /// </summary>
        public Action<string> onCommand;

        /// <summary>
        /// Handler delegate for (our) Dispose action
        /// </summary>
        public Action onDispose;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sender">Type is the caller module uuid:version.  The assembly FullName</param>
        /// <param name="ping">Send ping to verify connection and me alive in seconds</param>
        public LicenseKey(System.Reflection.Assembly sender, int ping = 60)
        {
            try
            {
                // FullName has the form "Name, Version=..., ..."; the part before the first comma
                // is used as the sku.
                string[] sa = sender.FullName.Split(',');
                _sku = sa[0];

                // A "<sku>.flag" file in the SOLNOTEC directory turns isTesting on.
                string path = SOLNOTECFile.getSOLNOTECDirectory + sa [0] + ".flag";
                Crestron.SimplSharp.CrestronIO.FileInfo fi = new Crestron.SimplSharp.CrestronIO.FileInfo(path);
                isTesting = fi.Exists;

                _isConnected = false;
                _ssdp = new SOLNOTECSsdp ();
                _ssdp.onMCMessageReceived += (s) =>
                {
                    onConsole?.Invoke ("**MC**");
                    onConsole?.Invoke (s ?? "");

                    // "LOCATION:  " is 11 characters including both spaces, so n1 + 11 is where
                    // "host:port" starts.
                    int n1 = s.IndexOf ("LOCATION:  ");
                    string a = s.Substring (n1 + 11).Trim();
                    onConsole?.Invoke ("[" + a + "]");

                    // Expects exactly "ip:port" with no scheme, as Notify writes it; pa[1] must
                    // parse as an integer.
                    string[] pa = a.Split (':');
                    string ip = pa [0];
                    int port = Convert.ToInt32(pa [1]);
                    onConsole?.Invoke(string.Format("I:{0} P:{1}", ip, port));

                    // Discovery stops at the first matching announcement, so later announcements
                    // don't create more UDP clients.
                    _ssdp.Stop();

                    _udp = new SOLNOTECUdp(ip, port, true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();

                    _isConnected = true;

                    // "?" is sent while no key is known and "S" once a key is set.
                    string sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id, sk, _sku, _key);

                    // Repeats every `ping` seconds but sends nothing until setID has supplied an
                    // id; the first "L" reply disposes it.
                    _ping = new SOLNOTECTimer(ping, true);
                    _ping.onTimedout += () =>
                    {
                        if (string.IsNullOrEmpty(_id)) return;
                        sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, sk, _sku, _key);
                    };
                };
                _ssdp.onUCMessageReceived += (s) =>
                {
                    onConsole?.Invoke ("**UC**");
                    onConsole?.Invoke (s ?? "");
                };
                // Listens on the multicast group only; the unicast receive is not started.
                _ssdp.Start (true, false);
                
                // One-shot 7200 s (two hours) grace period. On expiry the license turns false and
                // onLicensed fires, unless a positive "L" reply has already disposed the timer.
                _timer = new SOLNOTECTimer(7200, false);
                _timer.onTimedout += () =>
                    {
                        _timerExpired = true;

                        isLicensed = false;
                        onLicensed?.Invoke ();
                    };
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Constructor", e);
            }
        }

        /// <summary>
        /// Set the id.  The id is generated by the SIM
        /// </summary>
        /// <param name="id"></param>
        public void setID(string id)
        {
            onConsole?.Invoke(string.Format("LicenseClient setID {0}:{1}:{2}:{3}", id, _sku, _id, _isConnected));

            _id = id;
        }

        /// <summary>
        /// Link to the license server.
        /// </summary>
        /// <remarks>
        /// Call this when Initialize() is complete
        /// </remarks>
        public void Link(string key)
        {
            onConsole?.Invoke(string.Format("LicenseClient Link {0}:{1}:{2}:{3}", string.IsNullOrEmpty(key) ? "" : "****", _sku, _id, _isConnected));

            _ssdp.onException += onException;

            _key = key;

            // An empty key is stored but nothing is sent; the discovery handler sends "?" instead.
            if (string.IsNullOrEmpty(_key))
                return;

            // Before discovery connects, the discovery handler sends the key with "S" once it
            // finds the server.
            if (_isConnected)
                sendMessage(_id, "L", _sku, _key);
        }

        /// <summary>
        /// Dispose the client
        /// </summary>
        /// <remarks>
        /// Call this if your extension is disabled
        /// </remarks>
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
        /// Send the message to the client
        /// </summary>
        /// <remarks>
        /// Takes care of some of the notation between the client and server
        /// Does not require the sku and key sometimes
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="action"></param>
        /// <param name="data"></param>
        private void sendMessage(string sender, string action, string data)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + data + "]");
                _udp?.Send ("C|" + sender + "|" + action + "|" + data);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        /// <summary>
        /// Send the message to the client   
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="action"></param>
        /// <param name="sku"></param>
        /// <param name="key"></param>
        private void sendMessage(string sender, string action, string sku, string key)
        {
            try
            {
                // Only the log masks the key; the datagram carries it as given.
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + sku +  ":" + (string.IsNullOrEmpty(key) ? "" : "****") + "]");
                _udp?.Send ("C|" + sender + "|" + action + "|" + sku + "|" + key);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        /// <summary>
        /// Receive message from the server and check to see if it's ours
        /// </summary>
        /// <param name="message"></param>
        private void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");

                // A message with too few fields throws on indexing and is reported through
                // onException.
                string[] ma = message.Split('|');

                if (ma [0] != "M")
                    return;

                // Replies for other ids arrive on the same group and are ignored here.
                if (ma [1] != _id)
                    return;

                switch (ma [2])
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(ma [3]);
                        onConsole?.Invoke(string.Format("LicenseClient Debugging {0}", isDebugging));
                        onDebugging?.Invoke();
                        break;
                    case "C":
                        string s = "";
                        // Joins the remaining fields with spaces and leaves a trailing space, e.g.
                        // "M|id|C|a|b" gives "a b ".
                        for(int i = 3; i < ma.Length; i++)
                        {
                            s += ma[i] + " ";
                        }
                        onConsole?.Invoke("LicenseClient Command " + s);
                        onCommand?.Invoke(s);
                        break;
                    case "L":
                        // The first "L" reply ends the periodic ping.
                        _ping?.Dispose();

                        // Sends one "S" status, only on the first "L" reply and only when a key is
                        // known.
                        if (!_hasStatus && !string.IsNullOrEmpty(_key))
                            sendMessage(_id, "S", _sku, _key);
                            
                        _hasStatus = true;

                        bool pb = Convert.ToBoolean(ma [3]);

                        // During the grace period a negative reply is ignored, so isLicensed stays
                        // true until the timer expires.
                        if (!pb && !_timerExpired) 
                            break;

                        isLicensed = pb;

                        // A positive reply cancels the grace timer, so that timer can no longer
                        // revoke the license.
                        if (isLicensed)
                            _timer?.Dispose();

                        onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));

                        onLicensed?.Invoke ();
                        break;
                    case "F":
                        // "F" sets the license directly and bypasses the grace-period rule that
                        // applies to "L".
                        isLicensed = Convert.ToBoolean(ma [3]);
                        onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;
                    default:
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
