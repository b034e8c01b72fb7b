/*
 * Sends and receives SSDP-style discovery messages over UDP. Start creates two clients: one bound
 * to portUC, used for sending and for direct replies, and one bound to the multicast port and
 * joined to the group. Each listening loop is a BeginReceive whose callback handles one datagram
 * and re-arms itself while isRunning is true. Search, Respond and Notify build HTTP-like text, and
 * all of them go through Send to the group address; Search(true) repeats the search on a timer.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SOLNOTEC.Support;

namespace SOLNOTEC.License {
    public class SOLNOTECSsdp : IDisposable {
        /// <summary>
        /// These handlers are called from receive callbacks on socket threads as well as from the
        /// caller's thread, so they must tolerate concurrent calls.
        /// </summary>
        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        #region Properties

        bool _isRunning = false;

        public bool isRunning {
            get { return _isRunning; }
            set { _isRunning = value; }
        }
        #endregion

        #region Fields

        Developing _devFlags = new Developing();

        public Developing devFlags {
            get { return _devFlags; }
            set { _devFlags = value; }
        }

        string _ipAddress = @"239.255.255.250";

        string ipAddress() {
            return _ipAddress;
        }
        void ipAddress(string b) {
            _ipAddress = b;
        }
        int _port = 1900;

        int port() {
            return _port;
        }
        void port(int b) {
            _port = b;
        }
        /// <summary>
        /// This is the local port the unicast client binds. Because Send uses this client, replies
        /// to our messages arrive on this port.
        /// </summary>
        int _portUC = 57377;

        int portUC() {
            return _portUC;
        }
        void portUC(int b) {
            _portUC = b;
        }
        UdpClient _mc;

        UdpClient mc() {
            return _mc;
        }
        void mc(UdpClient b) {
            _mc = b;
        }
        UdpClient _uc;

        UdpClient uc() {
            return _uc;
        }
        void uc(UdpClient b) {
            _uc = b;
        }
        /// <summary>
        /// The search target is sent in the ST header of Search and must appear as a substring in
        /// any multicast message passed on; Start overwrites it.
        /// </summary>
        string _ST = @"urn:pllc-com:service:license:2";

        string ST() {
            return _ST;
        }
        void ST(string b) {
            _ST = b;
        }

        /// <summary>
        /// Handles one multicast datagram. It recovers the client from the state object, lets
        /// EndReceive fill e with the sender, decodes UTF-8, and forwards the text only if it
        /// contains ST. It then starts the next receive, so the loop runs until isRunning is false
        /// or the client is closed.
        /// </summary>
        void receiveMCMessage(IAsyncResult ar) {
            try {
                onConsole?.Invoke(@"received mc message");
                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                if (u?.Client != null) {
                    Byte[] content = u?.EndReceive(ar, ref e);
                    string message = Encoding.UTF8.GetString(content);
                    onConsole?.Invoke(@"message from=" + e.Address.ToString());
                    if (message.Contains(ST())) {
                        onMCMessageReceived?.Invoke(message);
                    }
                }
                if (isRunning) {
                    beginListenMC();
                }
            } catch (ObjectDisposedException) { // eat this because the expections occur when the client is shutting down
            } catch (SocketException) { // eat this because the expections occur when the client is shutting down
            } catch (Exception ex) {
                onException?.Invoke(@"received mc message", ex);
            }
        }
        void beginListenMC() {
            try {
                onConsole?.Invoke(@"begin listening for mc messages");
                IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(ipAddress()), port());
                mc()?.BeginReceive(new AsyncCallback(receiveMCMessage), new UdpState() { u = mc() });
            } catch (Exception e) {
                onException?.Invoke(@"begin listening for mc messages", e);
            }
        }

        /// <summary>
        /// Works like the multicast loop but has no ST filter, so every unicast datagram is
        /// forwarded to onUCMessageReceived.
        /// </summary>
        void receiveUCMessage(IAsyncResult ar) {
            try {
                onConsole?.Invoke(@"received uc message");
                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                if (u.Client != null) {
                    IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                    Byte[] content = u.EndReceive(ar, ref e);
                    string message = Encoding.UTF8.GetString(content);
                    onUCMessageReceived?.Invoke(message);
                }
                if (isRunning) {
                    beginListenUC();
                }
            } catch (ObjectDisposedException) { // eat this because the expections occur when the client is shutting down
            } catch (SocketException) { // eat this because the expections occur when the client is shutting down
            } catch (Exception ex) {
                onException?.Invoke(@"received uc message", ex);
            }
        }
        /// <summary>
        /// There is no try/catch here, so a failure reaches the caller; Start and receiveUCMessage
        /// both call it inside their own handlers.
        /// </summary>
        void beginListenUC() {
            onConsole?.Invoke("begin listening for uc messages");
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, portUC());
            uc().BeginReceive(new AsyncCallback(receiveUCMessage), new UdpState() { u = uc() });
        }

        SOLNOTECTimer _discoveryTimer;

        SOLNOTECTimer discoveryTimer() {
            return _discoveryTimer;
        }
        void discoveryTimer(SOLNOTECTimer b) {
            _discoveryTimer = b;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Disposing the old timer first keeps only one repeating search alive. The parameterless
        /// Search is called now and is also wired to onTimedout, so each timeout sends another
        /// M-SEARCH without creating a new timer; retry is only logged.
        /// </summary>
        public void Search(bool retry) {
            this.onConsole?.Invoke("Search() retry=" + retry);
            this.discoveryTimer()?.Dispose();
            Search();
            discoveryTimer(new SOLNOTECTimer(30.0d, true, false)); // continue to run this till we receive a response or we are cancelled. 
            discoveryTimer().onTimedout += Search;
        }

        public void Search() {
            onConsole?.Invoke(@"Search()");
            string message =
            "M-SEARCH * HTTP/1.1" + "\r\n" +
            "Host: " + string.Format("{0}:{1}", ipAddress(), port()) + "\r\n" +
            "Man: \"ssdp:discover\"" + "\r\n" +
            "ST: " + ST() + "\r\n" +
            "MX: 3" + "\r\n\r\n"
            ;
            Send(message);
        }

        public void Respond(string ip, int port) {
            onConsole?.Invoke(string.Format(@"Respond(ip={0}, port={1})", ip, port));
            // LOCATION is ip:port with no scheme. The reply goes to the multicast group through
            // Send, not back to the searcher's endpoint.
            string message =
            "HTTP/1.1 200 OK" + "\r\n" +
            "LOCATION: " + string.Format("{0}:{1}", ip, port) + "\r\n" +
            "\r\n";
            onConsole?.Invoke(@"Respond(msg=" + message);
            Send(message);
        }

        public void Notify(string ip, int port, string filter) {
            onConsole?.Invoke(string.Format(@"Notify(ip={0}, port={1}, filter={2})", ip, port, filter));
            // Host is the multicast group and LOCATION is the caller's ip and port; filter is
            // written verbatim as the NT header.
            string message =
            "NOTIFY * HTTP/1.1" + "\r\n" +
            "Host: " + string.Format("{0}:{1}", ipAddress(), this.port()) + "\r\n" +
            "NT: " + filter + "\r\n" +
            "LOCATION: " + string.Format("{0}:{1}", ip, port) + "\r\n" +
            "\r\n";
            onConsole?.Invoke(message ?? String.Empty);
            Send(message);
        }

        public void Send(string message) {
            try {
                Byte[] bytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ipAddress()), port());
                // The message is sent through the unicast client, so its source port is portUC.
                // Before Start or after Stop the client is null or disposed, and the exception
                // goes to onException rather than to the caller.
                int numBytes = uc().Send(bytes, bytes.Length, ep);
                onConsole?.Invoke($" bytes sent = {numBytes}");
            } catch (Exception e) {
                onException?.Invoke(@"Send", e);
            }
        }

        public void Start(bool mc = true, bool uc = false) {
            try {
                onConsole?.Invoke($@"Start(udp = {mc}, uc = {uc}");
                // ST is replaced by the dev flag stored under the key ucPort, and falls back to
                // the built-in URN when that flag is absent.
                ST(devFlags.getParameter(@"ucPort", @"urn:pllc-com:service:license:2"));
                onConsole?.Invoke($"ip={ipAddress()}, port={port()}, ST={ST()}");
                // Both clients are created whatever mc and uc say; the flags only choose which
                // receive loops start.
                this.uc(new UdpClient(portUC()));
                this.uc().MulticastLoopback = true;
                this.mc(new UdpClient(port()));
                this.mc().MulticastLoopback = true;
                // Joining the group is what lets the mc client receive datagrams sent to the
                // multicast address.
                this.mc().JoinMulticastGroup(IPAddress.Parse(ipAddress()));
                // This is set before the loops start so that their first callback re-arms.
                isRunning = true;
                if (uc) {
                    beginListenUC();
                }
                if (mc) {
                    beginListenMC();
                }
            } catch (Exception e) {
                onException?.Invoke(@"Start", e);
            }
        }

        public void Stop() {
            onConsole?.Invoke($@"Stop");
            // isRunning is cleared first so that callbacks fired by closing the sockets do not
            // start another receive; the disposed clients stay in their fields.
            isRunning = false;
            discoveryTimer()?.Dispose();
            uc()?.Close();
            uc()?.Dispose();
            mc()?.Close();
            mc()?.Dispose();
        }
        #endregion

        public void Dispose() {
            Stop();
        }

    }
}
