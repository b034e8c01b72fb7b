/*
 * Tracks whether the calling assembly is licensed by first finding a license manager through SSDP
 * multicast, then exchanging pipe-delimited UDP messages with it. The constructor starts discovery
 * and a two-hour timer. The first matching SSDP reply opens a UDP link, sends a query or status
 * message and starts a repeating ping. Replies addressed to this instance's ID can switch
 * debugging, forward a command or set isLicensed, and each change is announced through the public
 * callbacks. Because isLicensed starts true, a manager that never answers leaves it true until the
 * two-hour timer clears it.
 */
using System;
using System.Net.NetworkInformation;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Newtonsoft.Json;
using System.Reflection;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class LicenseKey: IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onLicensed;
        public Action onDebugging;
        public Action<string> onCommand;
        public Action onDispose;



        /// <summary>
        /// Starts true; only a manager reply or expiry of the two-hour timer sets it false.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool isTesting { get; set; } = false;
        public bool isDebugging { get; set; } 

        private string _id { get; set; } = null;
        public string ID { get; set; }

        private string _key { get; set; } = "";
        private string _sku { get; set; }
        private bool _timerExpired { get; set; } = false;


        private SOLNOTECSsdp _ssdp { get; set; }
        private SOLNOTECUdp _udp { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        private SOLNOTECTimer _ping { get; set; }

        private bool _isConnected { get; set; }
        private bool _hasStatus { get; set; }

        private Developing _devFlags { get; set; }


        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                // FullName begins with the simple assembly name before the first comma. That name
                // becomes the SKU and also names the flag file whose presence sets isTesting.
                string[] className = sender.FullName.Split(',');
                _sku = className[0];

                string path = @"/user/Data/ThirdParty/SOLNOTEC/" + className[0] + ".flag";

                FileInfo fileFlag = new FileInfo(path);
                isTesting = fileFlag.Exists;

                _isConnected = false;

                _ssdp = new SOLNOTECSsdp();
                _ssdp.onMCMessageReceived = (s) =>
                {
                    onConsole?.Invoke($"**MC**");
                    onConsole?.Invoke(s ?? "");

                    // Takes the text after "LOCATION:  " (11 characters including the two spaces)
                    // and splits it on ':'. The first piece is used as the IP and the second,
                    // through Convert.ToInt32, as the port; a reply without a second piece throws
                    // inside this handler.
                    int partStart = s.IndexOf("LOCATION:  ");
                    string part = s.Substring(partStart + 11).Trim();

                    onConsole?.Invoke($"[{part}]");

                    string[] parts = part.Split(':');
                    string ip = parts[0];
                    int port = Convert.ToInt32(parts[1]);

                    onConsole?.Invoke($"I:{ip} P:{port}");

                    // Discovery stops once a manager is found, so Stop clears isRunning and the
                    // receive chain is not re-armed for another reply.
                    _ssdp.Stop();

                    _udp = new SOLNOTECUdp(ip, port, true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();

                    _isConnected = true;

                    // Sends "?" while no key is linked and "S" once one is; both forms carry the
                    // SKU and the key.
                    string sk = String.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id, sk, _sku, _key);

                    // Repeats the same message every ping seconds (60 by default), but only once
                    // setID has supplied an ID. The first "L" reply disposes this timer.
                    _ping = new SOLNOTECTimer(ping, true);
                    _ping.onTimedout = () =>
                    {
                        if (String.IsNullOrEmpty(_id)) return;

                        sk = String.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, sk, _sku, _key);
                    };
                };

                _ssdp.onUCMessageReceived = (s) =>
                {
                    onConsole?.Invoke($"**UC**");
                    onConsole?.Invoke(s ?? "");
                };

                _ssdp.Start(true, false);

                // Fires once after 7200 seconds. Unless an "L" reply of true disposes it first, it
                // forces isLicensed false and sets _timerExpired, which lets later false replies
                // take effect.
                _timer = new SOLNOTECTimer(2 * 60 * 60, false);
                _timer.onTimedout = () =>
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
            onConsole?.Invoke($"LicenseClient setID {id}:{_sku}:{_id}:{_isConnected}");
            _id = id;
        }

        /// <summary>
        /// Stores the key even when it is empty. A non-empty key is sent at once as "L" only if the
        /// UDP link is already up; otherwise it goes out with the first message after discovery.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke($"LicenseClient Link {key}:{_sku}:{_id}:{_isConnected}");
            _ssdp.onException += onException;

            _key = key;

            if (String.IsNullOrEmpty(_key)) return;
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
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Dispose", e);
            }
        }

        private void sendMessage(string sender, string action, string data)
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
        /// Frames as "C|sender|action|sku|key": ID "a1", action "S", SKU "X" and key "K" become
        /// "C|a1|S|X|K". Before discovery _udp is null and nothing is sent. Failures are reported,
        /// not thrown.
        /// </summary>
        private void sendMessage(string sender, string action, string sku, string key)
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
        /// Accepts only frames of the form "M|&lt;this ID&gt;|&lt;action&gt;|..." and ignores
        /// everything else. A frame too short for the fields it needs throws
        /// IndexOutOfRangeException, which is reported through onException.
        /// </summary>
        private void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke("LicenseClient receiveMessage [" + message + "]");

                string[] arguments = message.Split('|');
                if (arguments[0] != "M") return;
                if (arguments[1] != _id) return;

                switch (arguments[2])
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(arguments[3]);
                        onConsole?.Invoke($"LicenseClient Debugging {isDebugging}");
                        onDebugging?.Invoke();
                        break;
                    case "C":
                        string command = "";
                        // Fields from index 3 onward are joined, each followed by a space, so
                        // "M|id|C|run|now" yields "run now ".
                        for (int i = 3; i < arguments.Length; i++)
                        {
                            command += arguments[i] + " ";
                        }

                        onConsole?.Invoke($"LicenseClient Command {command}");
                        onCommand?.Invoke(command);
                        break;
                    case "L":
                        if (_ping != null) _ping.Dispose();

                        // On the first "L" reply, sends one "S" status message if a key exists;
                        // _hasStatus stops it from repeating.
                        if (!_hasStatus && !String.IsNullOrEmpty(_key)) sendMessage(_id, "S", _sku, _key);

                        _hasStatus = true;
                        
                        bool lic = Convert.ToBoolean(arguments[3]);
                        // A false reply is ignored until the grace timer has expired, so an early
                        // negative answer cannot revoke the license. A true reply is always
                        // applied and disposes the timer.
                        if (!lic && !_timerExpired) return;

                        isLicensed = lic;
                        if (isLicensed) _timer?.Dispose();

                        onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                        onLicensed?.Invoke();
                        break;
                    case "F":
                        // "F" sets the license directly, without the grace-timer check.
                        isLicensed = Convert.ToBoolean(arguments[3]);
                        onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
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
