/*
 * Discovers a license manager and exchanges licensing messages with it over UDP. LicenseKey starts
 * an SOLNOTECSsdp listener on the SSDP multicast group. The first multicast message that contains
 * the filter text yields a host and port from its LOCATION header. SSDP is then stopped and a
 * SOLNOTECUdp channel opened, over which pipe-delimited "C|…" messages are sent and "M|…" replies
 * are handled by receiveMessage. A two-hour timer revokes the license unless a positive "L" reply
 * stops it first. Developing reads an optional JSON flag file whose "filter" entry overrides the
 * SSDP filter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using SOLNOTEC.Support;
using System.Reflection;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Net.Http;
using System.IO;
/// <summary>
/// Client Object to administer a licensed object
/// </summary>
namespace SOLNOTEC.License
{
    /// <summary>
    /// State here is shared by the SSDP callback, the ping timer and receiveMessage, all of which
    /// run from network or timer callbacks rather than from the caller.
    /// </summary>
    public class LicenseKey : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onLicensed;
        public Action onDebugging;
        public Action<string> onCommand;
        public Action onDispose;

        public bool isDebugging { get; set; }

        /// <summary>
        /// Set once the UDP channel is open; until then Link stores the key without sending, and
        /// the connect handler sends it instead.
        /// </summary>
        bool _isConnected { get; set; }
        /// <summary>
        /// Makes the extra "S" status send in the "L" case happen at most once per instance.
        /// </summary>
        bool _hasStatus { get; set; }

        /// <summary>
        /// Stays null until setID; replies whose second field differs from it are dropped, and the
        /// ping skips sending while it is empty.
        /// </summary>
        string _id { get; set; } = null;
        string _sku { get; set; }
        /// <summary>
        /// An empty key makes outgoing status messages use action "?" instead of "S".
        /// </summary>
        string _key { get; set; } = "";

        Developing _devFlags { get; set; }

        /// <summary>
        /// Lets a negative "L" reply revoke the license only after the grace timer has fired.
        /// </summary>
        bool _timerExpired { get; set; } = false;

        public string ID { get; set; }
        /// <summary>
        /// Starts true so the object counts as licensed during the grace period.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        public bool isTesting { get; set; } = false;

        SOLNOTECSsdp _ssdp { get; set; }
        SOLNOTECUdp _udp { get; set; }
        SOLNOTECTimer _timer { get; set; }
        SOLNOTECTimer _ping { get; set; }

        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                // Assembly.FullName has the form "Name, Version=…, Culture=…, PublicKeyToken=…",
                // so info[0] is the simple name, used as the SKU and as the flag file name.
                var info = sender.FullName.Split(',');

                _sku = info[0];
                var pathDev = $"/user/Data/ThirdParty/SOLNOTEC/{info[0]}.flag";
                isTesting = new Crestron.SimplSharp.CrestronIO.FileInfo(pathDev).Exists;

                _isConnected = false;

                _ssdp = new SOLNOTECSsdp();
                _ssdp.onMCMessageReceived = (s) =>
                {
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");
                    var g = s.IndexOf("LOCATION:  ");
                    var h = s.Substring(g + 11).Trim();
                    onConsole?.Invoke($"[{h}]");
                    var p = h.Split(':');
                    var i = p[0];
                    var n = Convert.ToInt32(p[1]);
                    onConsole?.Invoke($"I:{i} P:{n}");

                    // Discovery ends here, so later multicast announcements do not open another
                    // UDP channel.
                    _ssdp.Stop();
                    _udp = new SOLNOTECUdp(i, n, true);
                    _udp.onConsole += onConsole;
                    _udp.onDataString += receiveMessage;
                    _udp.Start();

                    _isConnected = true;

                    // The first message after connecting reports the key with "S", or asks with
                    // "?" when none has been set yet.
                    var key = string.IsNullOrEmpty(_key) ? "?" : "S";
                    sendMessage(_id, key, _sku, _key);

                    _ping = new SOLNOTECTimer(ping, true);
                    // Recomputes the action on each tick, so a key supplied later through Link is
                    // picked up by the next ping.
                    _ping.onTimedout += () =>
                    {
                        if (string.IsNullOrEmpty(_id)) return;
                        key = string.IsNullOrEmpty(_key) ? "?" : "S";
                        sendMessage(_id, key, _sku, _key);
                    };
                };
                _ssdp.onUCMessageReceived = (s) =>
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                };
                _ssdp.Start();

                // On expiry it marks _timerExpired, clears isLicensed and raises onLicensed so
                // listeners can react to the revocation.
                _timer = new SOLNOTECTimer(3600 * 2, false);   // First two hours are free...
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

        /// <summary>
        /// Only stores the id; nothing is sent until the next connect message or ping.
        /// </summary>
        public void setID(string id)
        {
            onConsole?.Invoke($"LicenseClient setID {id}:{_sku}:{_id}:{_isConnected}");
            _id = id;
        }
        /// <summary>
        /// An empty key returns before sending; if the channel is already up an "L" message goes
        /// out at once, otherwise the SSDP handler sends the key when it connects.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke($"LicenseClient Link {key}:{_sku}:{_id}:{_isConnected}");
            _ssdp.onException += onException;
            _key = key;
            if (string.IsNullOrEmpty(_key)) return;
            if (_isConnected) sendMessage(_id, "L", _sku, _key);
        }

        /// <summary>
        /// Raises onDispose before tearing down, then disposes the timers, the UDP channel and the
        /// SSDP listener; each is null-checked since discovery may never have completed.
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
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Dispose", e);
            }
        }
        private void sendMessage(string sender, string action, string data)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{data}]");
                _udp?.Send($"C|{sender}|{action}|{data}");
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }
        /// <summary>
        /// Wire format is "C|sender|action|sku|key"; e.g. id "P1", action "S", sku "Mod", key "K"
        /// gives "C|P1|S|Mod|K".
        /// </summary>
        private void sendMessage(string sender, string action, string sku, string key)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient send [{sender}:{action}:{sku}:{key}]");
                _udp?.Send($"C|{sender}|{action}|{sku}|{key}");
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        /// <summary>
        /// Expects "M|id|type|value…"; a message with too few fields throws inside the try and is
        /// reported through onException.
        /// </summary>
        private void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke($"LicenseClient receiveMessage [{message}]");

                var m = message.Split('|');
                // Messages not tagged "M" or not addressed to this instance's id are ignored.
                if (m[0] != "M") return;
                if (m[1] != _id) return;

                switch (m[2])
                {
                    case "D":
                        isDebugging = Convert.ToBoolean(m[3]);
                        onConsole?.Invoke($"LicenseClient Debugging {isDebugging}");
                        onDebugging?.Invoke();
                        break;

                    case "C":
                        var cmd = "";
                        // Joins the remaining fields with spaces, leaving a trailing space:
                        // "M|P1|C|a|b" yields "a b ".
                        for (int i = 3; i < m.Length; i++) cmd += m[i] + " ";
                        onConsole?.Invoke($"LicenseClient Command {cmd}");
                        onCommand?.Invoke(cmd);
                        break;

                    case "L":
                        // A license reply stops the periodic ping; the first such reply also
                        // triggers one "S" status send when a key is set.
                        _ping?.Dispose();

                        if (!_hasStatus && !string.IsNullOrEmpty(_key)) sendMessage(_id, "S", _sku, _key);
                        _hasStatus = true;

                        var l = Convert.ToBoolean(m[3]);
                        // While the grace timer is still running a negative answer is ignored, so
                        // isLicensed stays true; a positive answer always applies and stops the
                        // grace timer.
                        if (!l && !_timerExpired) return;

                        isLicensed = l;
                        if (isLicensed) _timer?.Dispose();

                        onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
                        onLicensed?.Invoke();
                        break;

                    case "F":
                        // Unlike "L", this sets the license state directly, whether or not the
                        // grace period has run out.
                        isLicensed = Convert.ToBoolean(m[3]);
                        onConsole?.Invoke($"LicenseClient Licensed {isLicensed}");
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

    #region FLAG DEV
    // File key-value pair are stored within: [/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag]
    public class Developing
    {
        /// <summary>
        /// True whenever the flag file supplied at least one entry.
        /// </summary>
        public bool isDeveloping { get { return _values.Count > 0; } }
        List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        /// <summary>
        /// Without the file the list stays empty and every lookup returns its fallback; the file
        /// holds a JSON array of objects with "key" and "value".
        /// </summary>
        public Developing()
        {
            var path = $"/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            var file = new FileInfo(path);
            if (!file.Exists) return;

            var json = File.ReadAllText(path);
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(json);
        }
        public string getParameter(string key, string useInstead = "")
        {
            // Returns the first entry whose key matches exactly, or useInstead when none does.
            var entry = _values.Find(x => x.key == key);
            return entry == null ? useInstead : entry.value;
        }

        public int getParameter(string key, int useInstead = 0)
        {
            var entry = _values.Find(x => x.key == key);
            // A stored value that is not an integer makes Convert.ToInt32 throw a FormatException
            // to the caller.
            return entry == null ? useInstead : Convert.ToInt32(entry.value);
        }
    }
    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
    #endregion

    /// <summary>
    /// Passed as the async state so the receive callback can reach the socket; e starts null and
    /// EndReceive fills in the sender.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }


    /// <summary>
    /// Listens for SSDP traffic on a multicast socket and optionally on a unicast socket; each
    /// receive callback re-arms itself while isRunning, forming a receive loop until Stop.
    /// </summary>
    public class SOLNOTECSsdp : IDisposable
    {
        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Developing devFlags { get; set; }
        UdpClient _mClient { get; set; }
        UdpClient _uClient { get; set; }
        public bool isRunning { get; set; } = false;


        /// <summary>
        /// The standard SSDP multicast group and port.
        /// </summary>
        string _mIp { get; set; } = "239.255.255.250";
        int _mPort { get; set; } = 1900;
        int _uPort { get; set; } = 57377;

        /// <summary>
        /// Only multicast messages containing this text reach onMCMessageReceived; Start may
        /// replace it from the flag file.
        /// </summary>
        string _filter { get; set; } = "solnotec-license-manager:device:license:1";

        public SOLNOTECSsdp()
        {
        }



        private void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                var u = ((UdpState)ar.AsyncState).u;
                var e = ((UdpState)ar.AsyncState).e;

                // Decodes the datagram as UTF-8 and logs the sender address before applying the
                // filter.
                if (u?.Client != null)
                {
                    var receiveBytes = u?.EndReceive(ar, ref e);
                    var receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onConsole?.Invoke($"SOLNOTECSsdp e:" + e.Address.ToString());
                    if (receiveString.Contains(_filter)) onMCMessageReceived?.Invoke(receiveString);
                }
                // Re-arms only while running; after Stop the closed socket raises one of the
                // exceptions swallowed below, which ends the loop.
                if (isRunning) MCBegin();
            }
            catch (ObjectDisposedException)
            {
                // do nothing, expected, socket is closed
            }
            catch (SocketException)
            {
                /*  Error ignored on a disconnect of a socket 
                    System.Net.Sockets.SocketException: An existing connection was forcibly closed by the remote host
                    at System.Net.Sockets.Socket.EndReceive(IAsyncResult asyncResult)
                    at System.Net.Sockets.UdpClient.EndReceive(IAsyncResult asyncResult, IPEndPoint& remoteEP)
                 */
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp MCReceiverCB", e);
            }
        }
        private void MCBegin()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                var ipEndPoint = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                // Only one receive is pending at a time; the callback starts the next.
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", e);
            }
        }

        private void UCReceiverCB(IAsyncResult ar) 
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                var u = ((UdpState)ar.AsyncState).u;
                var e = ((UdpState)ar.AsyncState).e;

                if (u.Client != null)
                {
                    var receiveBytes = u.EndReceive(ar, ref e);
                    var receiveString = Encoding.UTF8.GetString(receiveBytes);
                    // Unicast messages are passed on unfiltered.
                    onUCMessageReceived?.Invoke(receiveString);
                }
                if (isRunning) UCBegin();
            }
            catch (ObjectDisposedException)
            {
                // do nothing, expected, socket is closed
            }
            catch (SocketException)
            {
                /*  Error ignored on a disconnect of a socket 
                    System.Net.Sockets.SocketException: An existing connection was forcibly closed by the remote host
                    at System.Net.Sockets.Socket.EndReceive(IAsyncResult asyncResult)
                    at System.Net.Sockets.UdpClient.EndReceive(IAsyncResult asyncResult, IPEndPoint& remoteEP)
                 */
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", e);
            }
        }
        private void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            var ipEndPoint = new IPEndPoint(IPAddress.Any, _uPort);
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
        }



        SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Sends one search now and then repeats it every 30 timer units; the previous timer is
        /// disposed first so only one repeat runs. retry is only logged.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Search {retry}");
            _timer?.Dispose();
            Search();
            _timer = new SOLNOTECTimer(30, true);
            _timer.onTimedout += Search;
        }

        public void Search()
        {
            onConsole?.Invoke($"SOLNOTECSsdp Search");
            // An SSDP M-SEARCH whose search target is "urn:" plus the current filter.
            string request = "M-SEARCH * HTTP/1.1\r\n" +
                        $"HOST: {_mIp}:{_mPort}\r\n" +
                        $"MAN:   \"ssdp:discover\"\r\n" +
                        $"MX:    1\r\n" +
                        $"ST:    urn:{_filter}\r\n\r\n";
            Send(request);
        }
        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");
            string request = "HTTP/1.1 200 OK\r\n" +
                        "CACHE-CONTROL: max-age=3600\r\n" +
                        $"ST:        solnotec-license-manager\r\n" +
                        $"USN:       solnotec-license-manager\r\n" +
                        $"SERVER:    SOLNOTEC License Manager\r\n" +
                        $"LOCATION:  http://{ip}:{port}\r\n\r\n";
            onConsole?.Invoke($"Respond: {request}");
            Send(request);
        }
        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}:{filter}");
            string request = $"NOTIFY * HTTP/1.1\r\n" +
                $"HOST:      {_mIp}:{_mPort}\r\nNT:        {filter}\r\nNTS:       ssdp:alive\r\n" +
                        $"USN:       solnotec-license-manager\r\n" +
                        $"SERVER:    SOLNOTEC License Manager\r\n" +
                        $"LOCATION:  {ip}:{port}\r\n\r\n";

            onConsole?.Invoke($"{request ?? ""}");
            Send(request);
        }
        /// <summary>
        /// All messages leave through the unicast socket addressed to the multicast group, so Start
        /// must run first; otherwise the null socket's exception is reported through onException.
        /// </summary>
        public void Send(string message)
        {
            try
            {
                byte[] sendBytes = Encoding.UTF8.GetBytes(message);
                var sendEP = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                var qty = _uClient.Send(sendBytes, sendBytes.Length, sendEP);
                onConsole?.Invoke($"SOLNOTECSsdp Send {qty}");
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Send", e);
            }

        }
        /// <summary>
        /// Reloads the flag file, then binds both sockets; a port already in use throws before
        /// isRunning is set, so no receive loop starts. By default only the multicast loop runs.
        /// </summary>
        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp Start {mc}:{uc}");
                devFlags = new Developing();
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");

                onConsole?.Invoke($"SOLNOTECSsdp Start {_mIp}:{_mPort}:{_filter}");

                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;

                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));

                isRunning = true;
                if (uc) UCBegin();
                if (mc) MCBegin();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Start", e);
            }
        }
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECSsdp Stop");
            // Cleared before the sockets close so callbacks completing during the close do not
            // re-arm.
            isRunning = false;
            _timer?.Dispose();
            _uClient?.Close();
            _uClient?.Dispose();
            _mClient?.Close();
            _mClient?.Dispose();
        }
        public void Dispose()
        {
            this.Stop();
        }
    }
}
