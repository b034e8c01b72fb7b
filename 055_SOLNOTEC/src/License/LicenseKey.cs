/*
 * Runs the client side of a license check over the local network. The constructor listens for SSDP
 * multicast announcements; the first one accepted stops the search, opens a UDP link to its
 * LOCATION and sends the SKU and key, repeating this on the _ping timer until a license reply
 * arrives. Replies reach receiveMessage as pipe-separated fields, addressed by the id given to
 * setID. isLicensed starts true and the one-shot 7200 _timer acts as a grace period: a negative
 * reply counts only after it expires, while a positive reply disposes it.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Newtonsoft.Json;

using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class LicenseKey : IDisposable
    {
        public System.Action<string> onConsole;

        public System.Action<string, Exception> onException;

        public bool isLicensed { get; set; } = true;

        public bool isTesting { get; set; } = false;

        public System.Action onLicensed;

        public System.Action onDebugging;

        public System.Action<string> onCommand;

        public bool isDebugging { get; set; }

        public System.Action onDispose;

        /// <summary>
        /// Stays null until setID; while it is null, pings are skipped and every reply is dropped
        /// because its id field cannot match.
        /// </summary>
        private string _id { get; set; } = null;

        private string _sku { get; set; }

        /// <summary>
        /// Empty means no key yet, which makes outgoing messages use action "?" instead of "S".
        /// </summary>
        private string _key { get; set; } = "";

        private SOLNOTECSsdp _ssdp { get; set; }

        public string ID { get; set; }

        private SOLNOTECUdp _udp { get; set; }

        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Set once the grace _timer fires; from then on a false "L" status is applied.
        /// </summary>
        private bool _timerExpired { get; set; } = false;

        private SOLNOTECTimer _ping { get; set; } = null;

        private bool _isConnected { get; set; }

        /// <summary>
        /// Becomes true on the first "L" reply, so the follow-up "S" message is sent only once.
        /// </summary>
        private bool _hasStatus { get; set; }

        private Developing _devFlags { get; set; }

        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                // FullName begins with the assembly's simple name before the first comma, which
                // becomes the SKU and names the testing flag file.
                string[] info = sender.FullName.Split(',');
                _sku = info[0];

                string path = "/user/Data/ThirdParty/SOLNOTEC/" + info[0] + ".flag";

                FileInfo fi = new FileInfo(path);
                isTesting = fi.Exists;

                _isConnected = false;

                _ssdp = new SOLNOTECSsdp();

                _ssdp.onMCMessageReceived = (s) =>
                {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");

                    int pfx = s.IndexOf("LOCATION:  ");
                    string location = s.Substring(pfx + 11).Trim();
                    onConsole?.Invoke("[" + location + "]");

                    var sv = location.Split(':');

                    string ip = sv[0];
                    int port = Convert.ToInt32(sv[1]);

                    onConsole?.Invoke(string.Format("I:{0} P:{1}", ip, port));

                    // Stopping discovery here makes the first matching announcement the only one
                    // used.
                    _ssdp.Stop();
                    _udp = new SOLNOTECUdp(ip, port, true);

                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;

                    _udp.Start();

                    _isConnected = true;

                    // The action is "?" while no key is stored and "S" once one is.
                    string sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id, sk, _sku, _key);

                    _ping = new SOLNOTECTimer(ping, true);
                    // Recomputes the action on each tick, so a key passed to Link later switches
                    // pings from "?" to "S"; nothing is sent until setID stores an id.
                    _ping.onTimedout = () =>
                    {
                        if (string.IsNullOrEmpty(_id))
                            return;
                        sk = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, sk, _sku, _key);
                    };
                };

                _ssdp.onUCMessageReceived = (s) =>
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                };

                _ssdp.Start(true, false);

                // One-shot grace timer: when it fires, the product is marked unlicensed and
                // onLicensed is raised, unless a true "L" reply disposed it first.
                _timer = new SOLNOTECTimer(7200, false);
                _timer.onTimedout = () =>
                {
                    _timerExpired = true;
                    isLicensed = false;
                    onLicensed?.Invoke();
                };
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient Constructor", ex);
            }
        }

        /// <summary>
        /// Only stores the id; it becomes the sender field of every outgoing message, and replies
        /// carrying any other id are dropped.
        /// </summary>
        public void setID(string id)
        {
            onConsole?.Invoke(string.Format("LicenseClient setID {0}:{1}:{2}:{3}", id, _sku,_id,_isConnected));
            _id = id;
        }

        /// <summary>
        /// Stores the key; a non-empty key with a live UDP link sends action "L" at once, otherwise
        /// the key goes out with the next discovery or ping message.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke(string.Format("LicenseClient Link {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));

            _ssdp.onException += onException;

            _key = key;

            if (string.IsNullOrEmpty(_key))
                return;

            if(_isConnected)
                sendMessage(_id, "L", _sku, _key);
        }

        /// <summary>
        /// onDispose runs before the timers and sockets are released; a failure in any step skips
        /// the rest and is reported.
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

        private void sendMessage(string sender, string action, string data)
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

        /// <summary>
        /// Wire format is C|sender|action|sku|key, with fields joined by pipes and no escaping.
        /// </summary>
        private void sendMessage(string sender, string action, string sku, string key)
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
        /// Accepts only messages shaped as M|id|command|arguments for this id. Too few fields throw
        /// IndexOutOfRangeException and a non-boolean flag throws FormatException; both go to
        /// onException.
        /// </summary>
        private void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");

                string[] mv = message.Split('|');

                if (mv[0] != "M")
                    return;

                if (mv[1] != _id)
                    return;

                switch (mv[2])
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(mv[3]);
                        onConsole?.Invoke(string.Format("LicenseClient Debugging {0}", isDebugging));
                        onDebugging?.Invoke();
                        break;

                    case "C":
                        var cp = "";
                        // Fields from index 3 on are joined, each followed by a space:
                        // "M|7|C|reboot|now" yields "reboot now ".
                        for (int i = 3; i < mv.Length; i++)
                            cp = cp + mv[i] + " ";
                        onConsole?.Invoke("LicenseClient Command " + cp);
                        onCommand?.Invoke(cp);
                        break;

                    case "L":
                        // Any license reply ends the ping loop.
                        _ping?.Dispose();

                        if (!_hasStatus && !string.IsNullOrEmpty(_key))
                            sendMessage(_id, "S", _sku, _key);

                        _hasStatus = true;

                        bool status = Convert.ToBoolean(mv[3]);

                        // Before the grace timer expires, a false status leaves isLicensed
                        // unchanged.
                        if (!status && !_timerExpired)
                            return;

                        isLicensed = status;

                        // Disposing the grace timer here keeps a later expiry from turning the
                        // license off.
                        if (isLicensed)
                            _timer?.Dispose();

                        onConsole?.Invoke(string.Format("LicenseClient Licensed {0}", isLicensed));
                        onLicensed?.Invoke();

                        break;

                    // "F" applies the status at once, whether or not the grace timer has expired.
                    case "F":
                        isLicensed = Convert.ToBoolean(mv[3]);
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
