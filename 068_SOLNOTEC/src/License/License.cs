/*
 * Runs the client side of a license check: it listens for SSDP multicast announcements whose text
 * contains a filter string, reads the server's address from the LOCATION header, and then talks to
 * that server over UDP with pipe-separated messages. LicenseKey owns the discovery listener, the
 * UDP link, a repeating ping timer and a one-shot grace timer, and reports results through its
 * callback fields. The host calls setID before pings are sent and Link to supply a key, and either
 * may come before or after discovery. Developing supplies optional overrides from a JSON flag
 * file, and the SSDP class also builds and sends search, response and notify messages.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

using SOLNOTEC.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SOLNOTEC.License
{
    /// <summary>
    /// Starts as licensed and stays so until the grace timer expires without a true status, or
    /// until the server sends a forced false. Every outcome is reported by raising onLicensed,
    /// after which callers read isLicensed.
    /// </summary>
    public class LicenseKey : IDisposable
    {
        // Logging
        public Action<string> onConsole;
        /// <summary>
        /// Handlers are read at call time, so ones assigned after construction are used by the
        /// discovery and timer lambdas. Errors thrown in the constructor body itself find them
        /// still unset.
        /// </summary>
        public Action<string, Exception> onException;

        // UI Callbacks
        public Action onLicensed;
        public Action onDebugging;
        /// <summary>
        /// Receives the words of a 'C' server message, each followed by one space.
        /// </summary>
        public Action<string> onCommand;
        public Action onDispose;

        // Properties
        public bool isLicensed { get; set; } = true;
        public bool isDebugging { get; set; } = false;
        /// <summary>
        /// True when a file named after the SKU with a .flag extension exists in the shared data
        /// directory; it is set once, in the constructor.
        /// </summary>
        public bool isTesting { get; set; } = false;
        /// <summary>
        /// First comma-separated part of the calling assembly's full name, which is sent as the SKU
        /// field of every four-field message.
        /// </summary>
        private string _sku { get; set; }
        /// <summary>
        /// Stays empty until Link; it chooses between the '?' and 'S' actions in the handshake and
        /// in pings.
        /// </summary>
        private string _key { get; set; } = "";
        /// <summary>
        /// Set by setID; incoming messages whose second field differs from it are dropped.
        /// </summary>
        private string _id { get; set; }
        public string ID { get; set; }
        private Developing _devFlags { get; set; }

        // License options
        public bool noLicense { get; set; }

        // Network Components
        private SOLNOTECSsdp _ssdp { get; set; }
        /// <summary>
        /// Created only once discovery has succeeded.
        /// </summary>
        private SOLNOTECUdp _udp { get; set; }

        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Repeating timer created after discovery and disposed on the first 'L' reply.
        /// </summary>
        private SOLNOTECTimer _ping { get; set; }
        /// <summary>
        /// Once true, an 'L' reply of false is applied instead of ignored.
        /// </summary>
        private bool _timerExpired { get; set; } // License expired due to timer not response
        /// <summary>
        /// Set after the UDP link starts; Link uses it to decide whether to send at once.
        /// </summary>
        private bool _isConnected { get; set; }
        /// <summary>
        /// Ensures the 'S' status sent on the first 'L' reply happens only once.
        /// </summary>
        private bool _hasStatus { get; set; }

        // Constructor
        public LicenseKey(Assembly sender, int ping = 60)
        {
            try
            {
                // Example: a full name beginning "MyModule, Version=..." gives the SKU "MyModule".
                string[] assy = sender.FullName.Split(',');
                _sku = assy[0];

                FileInfo flag = new FileInfo(SOLNOTECFile.getSOLNOTECDirectory + assy[0] + ".flag");
                isTesting = flag.Exists;

                _isConnected = false;
                _ssdp = new SOLNOTECSsdp();

                // Discovered Something, NOW Find The Server IP and Port
                _ssdp.onMCMessageReceived = (s) =>
                {
                    // Store Remote IP
                    onConsole?.Invoke("**MC**");
                    onConsole?.Invoke(s ?? "");

                    // The value starts 11 characters past the match, which is 'LOCATION:' plus two
                    // spaces; e.g. 'LOCATION:  a.b.c.d:5000' followed by CRLFs trims to
                    // 'a.b.c.d:5000'.
                    int pos0 = s.IndexOf("LOCATION:  ");
                    string ipport = s.Substring(pos0 + 11).Trim();
                    onConsole?.Invoke("[" + ipport + "]");
                    // chunks[0] is the host and chunks[1] the port. A parse failure here surfaces
                    // through the SSDP listener's onException, which Link wires up.
                    string[] chunks = ipport.Split(':');
                    string lrip = chunks[0];
                    int lrport = Convert.ToInt32(chunks[1]);
                    onConsole?.Invoke(String.Format("I:{0} P:{1}", lrip, lrport));
                    // Discovery stops before the UDP link opens, so later announcements are not
                    // handled.
                    _ssdp.Stop();
                    // The UDP wrapper sends to and listens on the server's port. Its replies
                    // arrive on the wrapper's receive thread and go to receiveMessage.
                    _udp = new SOLNOTECUdp(lrip, lrport, false, true);
                    _udp.onConsole = m => onConsole?.Invoke("License Client " + m);
                    _udp.onDataString = (e, m) => receiveMessage(m);
                    _udp.Start();
                    _isConnected = true;

                    // Send Handshake Message To The Server In Case It Has Already Arrived
                    string action = String.IsNullOrEmpty(_key) ? @"?" : @"S";
                    sendMessage(_id, action, _sku, _key);

                    // Start the ping timer
                    _ping = new SOLNOTECTimer(ping, true);
                    _ping.onTimedout = () =>
                    {
                        // Don't ping if Crestron program hasn't called SetId yet
                        if (String.IsNullOrEmpty(_id)) { return; }
                        // If the Crestron program doesn't know the key yet, ping askign instead
                        action = String.IsNullOrEmpty(_key) ? @"?" : @"S";
                        sendMessage(_id, action, _sku, _key);
                    };
                };
                _ssdp.onUCMessageReceived = s =>
                {
                    onConsole?.Invoke("**UC**");
                    onConsole?.Invoke(s ?? "");
                };
                // With default arguments only the multicast receive loop is armed, so
                // onUCMessageReceived is not reached from this start.
                _ssdp.Start();

                // Customers get a 2 hour grace window to find the license server before it stops working
                _timer = new SOLNOTECTimer(7200) // start timer
                {
                   onTimedout = () =>
                   {
                       // Marking expiry lets a later false 'L' reply take effect.
                       _timerExpired = true;
                       isLicensed = false;
                       onLicensed?.Invoke();
                   }
                };
                isLicensed = true;
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient Constructor", e);
            }
        }

        /// <summary>
        /// Only stores the id and sends nothing. The server hears of it on the next ping, whose
        /// handler skips sending while the id is empty.
        /// </summary>
        public void setID(string id)
        {
            onConsole?.Invoke(String.Format("LicenseClient setID {0}:{1}:{2}:{3}", id, _sku, _id, _isConnected));
            _id = id;
        }

        /// <summary>
        /// Forces the licensed state and tears down timers and network, so the grace timer can no
        /// longer revoke the license.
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
        /// Stores the key for later handshakes and pings. When the UDP link is already up it sends
        /// an 'L' action right away; otherwise the key goes out in the 'S' handshake after
        /// discovery. An empty key returns right after being stored.
        /// </summary>
        public void Link(string key)
        {
            onConsole?.Invoke(String.Format("LicenseClient Link {0}:{1}:{2}:{3}", key, _sku, _id, _isConnected));
            // Routes SSDP listener errors, including failures inside the discovery callback, to
            // this class's onException.
            _ssdp.onException += onException;
            _key = key;
            if (String.IsNullOrEmpty(_key)) { return; }
            if (_isConnected)
            {
                // if server responded before Crestron sent Link command
                sendMessage(_id, @"L", _sku, _key);
            }           
        }

        /// <summary>
        /// Raises onDispose before tearing down, so handlers can act while timers and sockets still
        /// exist.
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

        /// <summary>
        /// Three-field form for arbitrary data, sent as 'C|sender|action|data'. Before discovery
        /// _udp is null, so nothing is sent.
        /// </summary>
        public void sendMessage(string sender, string action, string data)
        {
            try
            {
                onConsole?.Invoke(@"LicenseClient send [" + sender + @":" + action + @":" + data + @"]");
                _udp?.Send(@"C|" + sender + @"|" + action + @"|" + data);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        /// <summary>
        /// Four-field form used for the handshake, pings and key messages:
        /// 'C|sender|action|sku|key'. Null fields concatenate as empty text.
        /// </summary>
        void sendMessage(string sender, string action, string sku, string key)
        {
            try
            {
                onConsole?.Invoke(@"LicenseClient send [" + sender + @":" + action + @":" + sku + @":" + key + @"]");
                _udp?.Send(@"C|" + sender + @"|" + action + @"|" + sku + @"|" + key);
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient sendMessage", e);
            }
        }

        /// <summary>
        /// Runs on the UDP wrapper's receive thread and accepts only 'M|id|type|...' messages
        /// addressed to this id. A message with too few fields throws inside the try and is
        /// reported rather than propagated.
        /// </summary>
        void receiveMessage(string message)
        {
            try
            {
                onConsole?.Invoke(@"LicenseClient receiveMessage [" + message + @"]");
                // Make sure this message is for me
                string[] data = message.Split('|');
                if (data[0] != "M") { return; }
                if (data[1] != _id) { return; }
                switch (data[2])
                {
                    case @"D":
                        // Convert.ToBoolean accepts 'True' or 'False' in any case; e.g.
                        // 'M|Room1|D|true' turns debugging on.
                        isDebugging = Convert.ToBoolean(data[3]);
                        onConsole?.Invoke(String.Format("LicenseClient Debugging {0}", isDebugging));
                        if (onDebugging != null) { onDebugging(); }
                        break;
                    case @"C":
                        string cmd = "";
                        // Joins the fields from index 3 with a space after each; e.g.
                        // 'M|Room1|C|show|status' gives 'show status '.
                        for (int i = 3; i < data.Length; i++)
                        {
                            cmd += data[i] + " ";
                        }
                        onConsole?.Invoke("LicenseClient Command " + cmd);
                        if (onCommand != null) { onCommand(cmd); }
                        break;
                    case @"L":
                        // Any 'L' reply ends pinging.
                        if (_ping != null) _ping.Dispose();
                        // The first 'L' reply triggers one 'S' status message when a key is known,
                        // and _hasStatus prevents repeats.
                        if ((_hasStatus is false) && (String.IsNullOrEmpty(_key) is false))
                        {
                            sendMessage(_id, @"S", _sku, _key);
                        }
                        _hasStatus = true;
                        bool lic = Convert.ToBoolean(data[3]);
                        // During the grace window a false status is ignored and isLicensed keeps
                        // its true default; only after expiry does false apply. E.g. false at 30
                        // minutes changes nothing, while false after 2 hours revokes the license.
                        if ((lic == false) && (_timerExpired == false)) { break; }
                        isLicensed = lic;
                        // A true status cancels the grace timer, so the license can no longer
                        // expire by timeout.
                        if (isLicensed) { if (_timer != null) { _timer.Dispose(); } }
                        onConsole?.Invoke(String.Format("LicenseClient Licensed {0}", isLicensed));
                        if (onLicensed != null) { onLicensed(); }
                        break;
                    // 'F' sets the state directly, bypassing the grace check and leaving the
                    // timers untouched.
                    case @"F":
                        isLicensed = Convert.ToBoolean(data[3]);
                        if(onConsole != null) { onConsole.Invoke(String.Format(@"LicenseClient Licensed {0}", isLicensed)); }
                        if (onLicensed != null) { onLicensed(); }
                        break;   
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("LicenseClient receiveMessage", e);
            }
        }
    }

    /// <summary>
    /// Reads optional overrides from a development flag file whose content, when non-empty, is a
    /// JSON array of key/value entries. Without the file, every lookup returns the fallback.
    /// </summary>
    public class Developing
    {
        public bool isDeveloping { get; set; } = false;
        private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        public Developing()
        {
            string filename = @"/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            System.IO.FileInfo flag = new System.IO.FileInfo(filename);
            if(flag.Exists)
            {
                isDeveloping = true;

                // Unpack The JSON File
                string json = System.IO.File.ReadAllText(filename);
                if (json.Length > 0)
                {
                    // JSON such as [{"key":"filter","value":"x"}] produces one entry.
                    _values = (List<DebugEntry>)JsonConvert.DeserializeObject(json, typeof(List<DebugEntry>));
                }
            }
        }

        /// <summary>
        /// Returns the value of the first entry whose key matches exactly and case-sensitively, or
        /// useInstead.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
        {
            if (_values == null) { return useInstead; }
            DebugEntry fillinEntry = _values.Find(x => x.key == key);
            if (fillinEntry != null)
            {
                return fillinEntry.value;
            }
            return useInstead;
        }

        /// <summary>
        /// Integer form that converts the first matching value with Convert.ToInt32, which throws
        /// on non-numeric text; e.g. the value '30' gives 30.
        /// </summary>
        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry fillinEntry = _values.Find(x => x.key == key);
            if (fillinEntry != null)
            {
                return Convert.ToInt32(fillinEntry.value);
            }
            return useInstead;
        }
    }

    /// <summary>
    /// Shape of one JSON entry in the development flag file.
    /// </summary>
    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Carries the client into the BeginReceive callback. e starts null, and EndReceive fills it
    /// with the sender's endpoint.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }

    /// <summary>
    /// Handles SSDP discovery with two sockets. _mClient is bound to the SSDP port and joined to
    /// the multicast group to receive announcements, and _uClient is bound to a fixed local port
    /// for sending and optional unicast receive. Receives use BeginReceive loops that re-arm
    /// themselves while isRunning is true.
    /// </summary>
    public class SOLNOTECSsdp : IDisposable
        {
            // Discovered action
            public Action<string> onMCMessageReceived;
            public Action<string> onUCMessageReceived;

            // Logging
            public Action<string> onConsole;
            public Action<string, Exception> onException;

            // Listening State
            public bool isRunning { get; set; }

            // UDP 
            private UdpClient _mClient { get; set; }
            private UdpClient _uClient { get; set; }
            /// <summary>
            /// The standard SSDP multicast group and port.
            /// </summary>
            private string _mIp { get; set; } = @"239.255.255.250";
            private int _mPort { get; set; } = 1900;
            private int _uPort { get; set; } = 57377;

            // Filter
            public Developing devFlags { get; set; } = new Developing();
            /// <summary>
            /// Substring that a multicast message must contain to be passed on; Start can replace
            /// it from the development flags.
            /// </summary>
            private string _filter { get; set; } = @"solnotec-license-manager:device:license:1";

            // Timer
            private SOLNOTECTimer _timer { get; set; }

            public SOLNOTECSsdp() { }

            /// <summary>
            /// Completes one multicast receive, forwards matching text and starts the next receive.
            /// ObjectDisposedException and SocketException end the loop without reporting.
            /// </summary>
            void MCReceiverCB(IAsyncResult ar)
            {
                try
                {
                    onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                    var u = ((UdpState)(ar.AsyncState)).u;
                    var e = ((UdpState)(ar.AsyncState)).e;
                    if (u?.Client != null)
                    {
                        Byte[] receiveBytes = u?.EndReceive(ar, ref e);
                        string receiveString = Encoding.UTF8.GetString(receiveBytes);
                        onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());
                        // Non-matching announcements are dropped, though the loop still re-arms.
                        if (receiveString.Contains(_filter))
                        {
                            onMCMessageReceived?.Invoke(receiveString);
                        }
                    }
                    // Re-arming only while running is what lets Stop end the loop.
                    if (isRunning) { MCBegin(); }
                }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECSsdp MCReceiverCB", e);
                }
            }

            void MCBegin()
            {
                try
                {
                    onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                    IPEndPoint groupEP = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                    _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
                }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECSsdp MCBegin", e);
                }
            }

            /// <summary>
            /// Same loop for the unicast socket, without filtering.
            /// </summary>
            void UCReceiverCB(IAsyncResult ar)
            {
                try
                {
                    onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                    var u = ((UdpState)(ar.AsyncState)).u;
                    var e = ((UdpState)(ar.AsyncState)).e;
                    if (u.Client != null)
                    {
                        Byte[] receiveBytes = u.EndReceive(ar, ref e);
                        string receiveString = Encoding.UTF8.GetString(receiveBytes);
                        onUCMessageReceived?.Invoke(receiveString);
                    }
                    if (isRunning) { UCBegin(); }
                }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECSsdp UCReceiverCB", e);
                }
            }

            void UCBegin()
            {
                onConsole?.Invoke("SOLNOTECSsdp UCBegin");
                IPEndPoint anyEP = new IPEndPoint(IPAddress.Any, _uPort);
                _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
            }

            //
            // Public Methods
            //

            public void Search(bool retry)
            {
                onConsole?.Invoke(String.Format("SOLNOTECSsdp Search {0}", retry));
                _timer?.Dispose();
                Search();
                _timer = new SOLNOTECTimer(30, true);
                _timer.onTimedout += Search;
            }

            /// <summary>
            /// Builds an M-SEARCH request whose ST is 'urn:' plus the filter; the MX of 1 asks
            /// responders to answer within one second.
            /// </summary>
            public void Search()
            {
                onConsole?.Invoke(@"SOLNOTECSsdp Search");
                string Search = "M-SEARCH * HTTP/1.1\r\n" +
                "HOST: " + _mIp + ":" + _mPort +
                "\r\nMAN:   \"ssdp:discover\"\r\n" +
                "MX:    1\r\nST:    urn:" + _filter + "\r\n\r\n";
                Send(Search);
            }

            /// <summary>
            /// Builds an HTTP 200 response that carries the given endpoint as an http URL in
            /// LOCATION and sends it to the multicast group.
            /// </summary>
            public void Respond(string ip, int port)
            {
                onConsole?.Invoke(String.Format(@"SOLNOTECSsdp Response {0}:{1}", ip, port));
                string hdr = "HTTP/1.1 200 OK\r\n" +
                "CACHE-CONTROL: max-age=3600\r\n" +
                "ST:        solnotec-license-manager\r\n" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                "LOCATION:  " + "http://" + ip + ":" + port + "\r\n\r\n";
                onConsole?.Invoke("Respond: " + hdr);
                Send(hdr);
            }

            /// <summary>
            /// Builds an ssdp:alive announcement with the given notification type and a LOCATION of
            /// bare ip:port, the layout that LicenseKey's discovery callback parses.
            /// </summary>
            public void Notify(string ip, int port, string filter)
            {
                onConsole?.Invoke(String.Format(@"SOLNOTECSsdp Notify {0}:{1}:{2}", ip, port, filter));
                string hdr =
                "NOTIFY * HTTP/1.1\r\nHOST:      " + _mIp + ":" + _mPort + "\r\n" +
                "NT:        " + filter + "\r\n" +
                "NTS:       ssdp:alive\n\r" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                "LOCATION:  " + ip + ":" + port +
                "\r\n\r\n";
                onConsole?.Invoke(hdr ?? "");
                Send(hdr);
            }

            /// <summary>
            /// Every SSDP message goes out from _uClient to the multicast group. Before Start,
            /// _uClient is null and the resulting exception is reported.
            /// </summary>
            public void Send(string message)
            {
                try
                {
                    byte[] sdp = Encoding.UTF8.GetBytes(message);
                    IPEndPoint anyEP = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                    int sent = _uClient.Send(sdp, sdp.Length, anyEP);
                    onConsole?.Invoke(String.Format(@"SOLNOTECSsdp Send {0}", sent));
                }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECSsdp Send", e);
                }
            }

            /// <summary>
            /// Reads the filter override first, binds both sockets and joins the group, and only
            /// then sets isRunning and arms the requested loops. If binding fails, the error is
            /// reported and no loop starts.
            /// </summary>
            public void Start(bool mc = true, bool uc = false)
            {
                try
                {
                    onConsole?.Invoke(String.Format("SOLNOTECSsdp Start {0}:{1}", mc, uc));
                    _filter = devFlags.getParameter("filter", @"solnotec-license-manager:device:license:1");
                    onConsole?.Invoke(String.Format(@"SOLNOTECSsdp Start {0}:{1}:{2}", _mIp, _mPort, _filter));
                    _uClient = new UdpClient(_uPort);
                    _uClient.MulticastLoopback = true;
                    _mClient = new UdpClient(_mPort);
                    _mClient.MulticastLoopback = true;
                    _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));

                    isRunning = true;
                    if (uc) { UCBegin(); }
                    if (mc) { MCBegin(); }
                }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECSsdp Start", e);
                }
            }

            /// <summary>
            /// Clears isRunning before closing the sockets so a callback already in progress does
            /// not start another receive. It also stops the search repeat timer.
            /// </summary>
            public void Stop()
            {
                onConsole?.Invoke(@"SOLNOTECSsdp Stop");
                isRunning = false;
                _timer?.Dispose();
                _uClient?.Close();
                _uClient?.Dispose();
                _mClient?.Close();
                _mClient?.Dispose();
            }

            public void Dispose()
            {
                Stop();
            }
        }
    }
