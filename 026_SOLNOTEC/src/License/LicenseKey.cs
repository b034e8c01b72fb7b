/*
 * Talks over UDP to a license manager found through SSDP and keeps the isLicensed flag. The
 * constructor derives the SKU from the assembly name and starts multicast listening. The first
 * matching announcement supplies the manager's host and port, stops discovery, opens a UDP client
 * and starts periodic status messages. Outgoing messages use the form "C|id|action|sku|key", and
 * replies of the form "M|id|type|value" update debugging, commands or the license state.
 * isLicensed starts true, and a separate timer sets it false unless a positive license reply
 * arrives first.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.Cryptography;
using Crestron.SimplSharp.CrestronWebSocketClient;
using Newtonsoft.Json;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Attributes;
using Crestron.RAD.Common.Attributes.System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.ProTransport;
using Crestron.RAD.ProTransport.TcpSsl;
using Crestron.RAD.Common.Helpers; // Only for SIMPL extensions
using Crestron.RAD.Common.ExtensionBase; // For base extension
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;   // For basic driver
using Crestron.RAD.Common.Enums;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    public class LicenseKey : IDisposable
    {
        //constructors----------------------------------------------------------------------
        /// <summary>
        /// Constructor
        /// Sets up Event Handler and base variables
        /// </summary>
        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                // FullName has the form "Name, Version=..., ...", so the first comma-separated
                // part is the simple assembly name used as the SKU.
                string[] sendKey = sender.FullName.Split(',');
                _sku = sendKey[0];
                string licFile = $"/user/Data/ThirdParty/SOLNOTEC/{sendKey[0]}.flag";
                FileInfo fi = new FileInfo(licFile);
                // isTesting depends only on whether a flag file named after the SKU exists.
                isTesting = fi.Exists;
                _isConnected = false;
                _ssdp = new SOLNOTECSsdp();
                _ssdp.onMCMessageReceived += (s) =>
                {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");
                    // Skips the 11-character "LOCATION:  " prefix and splits the rest at ':'. For
                    // example, "LOCATION:  host:5000" gives ip "host" and port 5000.
                    int i = s.IndexOf("LOCATION:  ");
                    string ss = s.Substring(i + 11).Trim();
                    onConsole?.Invoke($"[{ss}]");
                    string[] sss = ss.Split(':');
                    string ip = sss[0];
                    int p = Convert.ToInt32(sss[1]);
                    onConsole?.Invoke($"I:{ip} P:{p}");
                    // Discovery stops once a manager is found, so later announcements do not open
                    // more UDP clients.
                    _ssdp.Stop();
                    _udp = new SOLNOTECUdp(ip, p, true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();
                    _isConnected = true;
                    // Sends "?" while no key is set and "S" once one is. _id may still be null
                    // here, and it is then written as an empty field.
                    string k = string.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id, k, _sku, _key);
                    _ping = new SOLNOTECTimer(ping, true);
                    // Each timeout resends the status, but only after setID has supplied an id.
                    // The timer is disposed when an "L" reply arrives.
                    _ping.onTimedout += () =>
                    {
                        if(string.IsNullOrEmpty(_id)) return;
                        k = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, k, _sku, _key);
                    };
                };
                _ssdp.onUCMessageReceived += (s) =>
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                };
                _ssdp.Start(true, false);
                // When this timer fires first, the license is treated as expired. A later "L"
                // reply can then set isLicensed to false, which it cannot do before expiry.
                _timer = new SOLNOTECTimer(7200.0, false);
                _timer.onTimedout += () =>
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
        //properties------------------------------------------------------------------------
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onLicensed;
        public Action onDebugging;
        /// <summary>
        /// Defaults to true, so the extension works until a reply or the expiry timer says
        /// otherwise.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool isDebugging { get; set; }
        public bool isTesting { get; set; } = false;
        private string _id { get; set; } = null;
        private string _key { get; set; } = "";
        private string _sku { get; set; }
        private SOLNOTECSsdp _ssdp { get; set; }
        private SOLNOTECUdp _udp { get; set; }
        private SOLNOTECTimer _timer { get; set; }
        private SOLNOTECTimer _ping { get; set; }
        private Developing _devFlags { get; set; }
        public string ID { get; set; }
        private bool _isConnected { get; set; }
        private bool _hasStatus { get; set; }
        private bool _timerExpired { get; set; } = false;
        public Action<string> onCommand;
        public Action onDispose;
        public void setID(string id)
        {
            onConsole?.Invoke($"LicenseClient setID {id}:{_sku}:{_id}:{_isConnected}");
            _id = id;
        }
        /// <summary>
        /// Stores the key and, if already connected with a non-empty key, sends it right away with
        /// action "L". Otherwise the key is sent later by the discovery handler or the ping.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke($"LicenseClient Link {(string.IsNullOrEmpty(key) ? "" : "***")}:{_sku}:{_id}:{_isConnected}");
            _key = key;
            _ssdp.onException += onException;
            if(string.IsNullOrEmpty(_key)) return;
            if(_isConnected) sendMessage(_id, "L", _sku, _key);
        }
        public void Dispose()
        {
            onConsole?.Invoke($"LicenseClient Stop");
            try
            {
                // onDispose runs before the timers and sockets are released, so its handlers still
                // see a live client.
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
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{data}]");
                // Three-field variant of the outgoing message, without the SKU.
                _udp?.Send($"C|{sender}|{action}|{data}");
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient sendMessage", ex);
            }
        }
        private void sendMessage(string sender, string action, string sku, string key)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{sku}:{(string.IsNullOrEmpty(key) ? "" : "***")}]");
                _udp?.Send($"C|{sender}|{action}|{sku}|{key}");
            }
            catch (Exception ex)
            {
                onException?.Invoke("LicenseClient sendMessage", ex);
            }
        }
        private void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient receiveMessage [{message}]");
                string[] _message = message.Split('|');
                // Replies not starting with "M", or addressed to another id, are ignored.
                if(_message[0] != "M") return;
                if(_message[1] != _id) return;
                switch(_message[2])
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(_message[3]);
                        onConsole?.Invoke($"LicenseClient Debugging {isDebugging}");
                        onDebugging?.Invoke();
                        break;
                    case "C":
                        string command = "";
                        // Joins fields 3 onward with a space after each. For example, "M|id|C|a|b"
                        // gives "a b ".
                        for(int i = 3; i < _message.Length; i++) command += _message[i] + " ";
                        onConsole?.Invoke($"LicenseClient Command {command}");
                        onCommand?.Invoke(command);
                        break;
                    case "L":
                        // The first "L" reply stops the ping and, if a key exists, sends one "S"
                        // status message; _hasStatus keeps it from repeating.
                        _ping?.Dispose();
                        if(!_hasStatus && !string.IsNullOrEmpty(_key)) sendMessage(_id, "S", _sku, _key);
                        _hasStatus = true;
                        bool l = Convert.ToBoolean(_message[3]);
                        // A true reply is applied at once and cancels the expiry timer. A false
                        // reply is applied only after that timer has fired, until then isLicensed
                        // keeps its value.
                        if(l || _timerExpired)
                        {
                            isLicensed = l;
                            if(isLicensed) _timer?.Dispose();
                            onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                            onLicensed?.Invoke();
                        }
                        break;
                    case "F":
                        // "F" sets the license state immediately, whatever the timer state.
                        isLicensed = Convert.ToBoolean(_message[3]);
                        onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                        onLicensed?.Invoke();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Replies with too few fields, or values that do not convert, end here and are
                // only logged.
                onException?.Invoke("LicenseClient receiveMessage", ex);
            }
        }
    }
}
