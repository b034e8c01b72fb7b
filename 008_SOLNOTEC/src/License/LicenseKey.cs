/*
 * Client side of the license handshake. The constructor takes a sku from the calling assembly,
 * checks for a testing flag file, starts _timer, and listens on SSDP multicast for a license
 * manager announcement. When an announcement arrives, the client opens a UDP link to the announced
 * host and port, sends a status or query message, and starts a ping that repeats it.
 * receiveMessage parses the replies, updates isLicensed and isDebugging, and fires the callbacks
 * the owner assigned. setID must come before any reply; Link supplies the key and sends it at once
 * if the link is already open.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using SOLNOTEC.License;
using SOLNOTEC.Support;
using System;
using System.Net.Sockets;

namespace SOLNOTEC.License
{
    public class LicenseKey : IDisposable
    {
        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;
        public Action onLicensed = null;
        public Action onDebugging = null;
        public Action<string> onCommand = null;
        public Action onDispose = null;

        /// <summary>
        /// Starts true, so the product runs until _timer fires or a reply says otherwise.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool isDebugging { get; set; }
        public bool isTesting { get; set; } = false;
        public string ID { get; set; }

        string _id { get; set; } = null;
        string _key { get; set; } = "";

        string _sku { get; set; }
        SOLNOTECSsdp _ssdp { get; set; }
        SOLNOTECUdp _udp { get; set; }
        SOLNOTECTimer _timer { get; set; }
        bool _timerExpired { get; set; } = false;
        SOLNOTECTimer _ping { get; set; }

        bool _isConnected { get; set; }
        bool _hasStatus { get; set; }

        Developing _devFlags { get; set; }

        public LicenseKey(System.Reflection.Assembly sender, int ping = 60)
        {
            try
            {
                // FullName has the form "Name, Version=..., ...". The part before the first comma
                // names both the sku and the testing flag file.
                string[] split = sender.FullName.Split(',');
                _sku = split[0];

                string filePath = "/user/Data/ThirdParty/SOLNOTEC/" + split[0] + ".flag";
                FileInfo fileInfo = new FileInfo(filePath);
                isTesting = fileInfo.Exists;

                _isConnected = false;

                _ssdp = new SOLNOTECSsdp();
                // Expects a line "LOCATION:  host:port" with two spaces, in the form Notify
                // writes. Host and port become the UDP link, and the multicast listener is stopped
                // so only the first matching announcement is used.
                _ssdp.onMCMessageReceived = new Action<string>(s =>
                {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");

                    int int0 = s.IndexOf("LOCATION:  ");
                    string str0 = s.Substring(int0 + 11).Trim();
                    onConsole?.Invoke("[" + str0 + "]");

                    string[] str1 = str0.Split(':');
                    string ip = str1[0];
                    int port = Convert.ToInt32(str1[1]);
                    onConsole?.Invoke(string.Format("I:{0} P:{1}", ip, port));
                    _ssdp.Stop();

                    _udp = new SOLNOTECUdp(ip, port, true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();

                    _isConnected = true;

                    // Sends "S" with the stored key, or "?" when no key has been linked yet. The
                    // wire form is C|id|action|sku|key.
                    string sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id, sk, _sku, _key);


                    _ping = new SOLNOTECTimer(ping, true);
                    _ping.onTimedout += new Action(() =>
                    {
                        // Pings are skipped until setID has given this client an id.
                        if (string.IsNullOrEmpty(_id)) return;

                        sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, sk, _sku, _key);
                    });
                });
                _ssdp.onUCMessageReceived = new Action<string>(s =>
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                });
                _ssdp.Start(true);

                // When _timer fires, the license turns false and the owner is told. From then on a
                // false "L" reply also takes effect.
                _timer = new SOLNOTECTimer(7200, false);
                _timer.onTimedout += new Action(() =>
                {
                    _timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                });
            }
            catch (Exception ex)
            {
                // The owner assigns the callbacks only after construction, so they are still null
                // here and a failure in the constructor is not reported.
                onException?.Invoke("LicenseClient Constructor", ex);
            }
        }

        public void setID(string id)
        {
            onConsole?.Invoke(string.Format("LicenseClient setID {0}:{1}:{2}:{3}", id, _sku, _id, _isConnected));
            _id = id;
        }

        /// <summary>
        /// Stores the key even when it is empty, in which case pings keep sending "?". With a key
        /// and an open link, an "L" message goes out at once; otherwise the next ping's "S" carries
        /// the key.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke(string.Format("LicenseClient Link {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));
            _ssdp.onException += onException;

            _key = key;
            if (string.IsNullOrEmpty(_key)) return;
            if (_isConnected) sendMessage(_id, "L", _sku, _key);
        }

        /// <summary>
        /// onDispose runs first, so the owner can detach its callbacks before the timers and
        /// sockets are released.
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
                onException?.Invoke("LicenseClient Dispose", ex);
            }
        }

        void sendMessage(string sender, string action, string data)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + data + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + data);
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient sendMessage", ex);
            }
        }

        void sendMessage(string sender, string action, string sku, string key)
        {
            try
            {
                onConsole?.Invoke("LicenseClient send [" + sender + ":" + action + ":" + sku + ":" + key + "]");
                _udp?.Send("C|" + sender + "|" + action + "|" + sku + "|" + key);
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient sendMessage", ex);
            }
        }

        /// <summary>
        /// Accepts only messages of the form M|id|action|value that carry this client's id. Others
        /// are ignored, and a message with too few fields throws into the catch and is reported.
        /// </summary>
        void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");

                string[] split = message.Split('|');

                if (split[0] != "M") return;
                if (split[1] != _id) return;
                switch (split[2])
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(split[3]);
                        onConsole?.Invoke(string.Format("LicenseClient Debugging {0}", isDebugging));
                        onDebugging?.Invoke();
                        break;
                    case "C":
                        string str0 = "";
                        // Joins field 3 onward with spaces and leaves a trailing space:
                        // M|x|C|reset|all, with id x, gives "reset all ".
                        for (int i = 3; i < split.Length; i++)
                            str0 += split[i] + " ";
                        onConsole?.Invoke("LicenseClient Command " + str0);
                        onCommand?.Invoke(str0);
                        break;
                    // An L reply stops the ping. The first one also sends a single "S" if a key is
                    // known. A false state is ignored until _timer has fired; a true state
                    // disposes _timer, so _timer can no longer revoke the license.
                    case "L":
                        _ping?.Dispose();
                        if (!_hasStatus && !string.IsNullOrEmpty(_key))
                            sendMessage(_id, "S", _sku, _key);
                        _hasStatus = true;

                        bool state = Convert.ToBoolean(split[3]);
                        if (!state && !_timerExpired)
                            return;

                        isLicensed = state;
                        if (isLicensed)
                            _timer?.Dispose();

                        onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;
                    // Sets the state directly, without the _timer check that "L" applies.
                    case "F":
                        isLicensed = Convert.ToBoolean(split[3]);
                        onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();
                        break;
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient receiveMessage", ex);
            }
        }
    }
}
