/*
 * Sends, and optionally receives, SSDP-style multicast text messages (M-SEARCH, NOTIFY and 200 OK
 * replies) used for license discovery. Start opens two UDP sockets. One is bound to the SSDP port
 * and joined to the multicast group; the other sits on a separate local port, and Send always goes
 * out through it. Each receive loop re-arms itself after every datagram while isRunning is true.
 * Stop clears that flag and closes both sockets, ending the loops. The filter string comes from
 * the debug file's mcSearch value or its default, and multicast datagrams that do not contain it
 * are dropped.
 */
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.License {

    public class SOLNOTECSsdp : IDisposable {
        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private bool _isRunning;
        /// <summary>
        /// Reads the debug file when this object is built. LicenseManager reads its settings
        /// through this instance.
        /// </summary>
        private Developing _devFlags = new Developing();
        /// <summary>
        /// Default SSDP multicast group and port.
        /// </summary>
        private string _multicastIP = "239.255.255.250";
        private int _port = 1900;
        private int _udpMCPort = 57377;
        private string _licenseSearch = "SOLNOTEC_LMI";
        private UdpClient _udpMC;
        private UdpClient _udpUC;
        private SOLNOTECTimer _elapsedTimer;

        public SOLNOTECSsdp() {
        }

        public bool isRunning {
            get { return _isRunning; }
            set { _isRunning = value; }
        }

        public Developing devFlags {
            get { return _devFlags; }
            set { _devFlags = value; }
        }

        private string multicastIP {
            get { return _multicastIP; }
            set { _multicastIP = value; }
        }

        private int port {
            get { return _port; }
            set { _port = value; }
        }

        private int udpMCPort {
            get { return _udpMCPort; }
            set { _udpMCPort = value; }
        }

        private UdpClient udpMC {
            get { return _udpMC; }
            set { _udpMC = value; }
        }

        private UdpClient udpUC {
            get { return _udpUC; }
            set { _udpUC = value; }
        }

        private string licenseSearch {
            get { return _licenseSearch; }
            set { _licenseSearch = value; }
        }

        /// <summary>
        /// Completes one receive and raises onMCMessageReceived only when the text contains
        /// licenseSearch. It then starts the next receive if still running. ObjectDisposedException
        /// and SocketException, such as after Stop has closed the socket, are swallowed so the loop
        /// ends quietly.
        /// </summary>
        private void ReceiveMCCallback(IAsyncResult ar) {
            try {
                if(onConsole != null) {
                    onConsole("ReceiveMCCallback");
                }
                UdpClient localClient = (UdpClient)((UdpState)(ar.AsyncState)).u;
                // The state's e field is never set, so this starts null. EndReceive fills in the
                // sender's address.
                IPEndPoint localEndpoint = (IPEndPoint)((UdpState)(ar.AsyncState)).e;
                if(localClient != null && localClient.Client != null) {
                    byte[] receiveBytes = localClient?.EndReceive(ar, ref localEndpoint);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    if(onConsole != null) {
                        onConsole("Received from " + localEndpoint.Address.ToString());
                    }
                    if(receiveString.Contains(licenseSearch)) {
                        onMCMessageReceived?.Invoke(receiveString);
                    }
                }
                if(isRunning) {
                    SetupReceiveMCCallback();
                }
            } catch(ObjectDisposedException) {
            } catch(SocketException) {
            } catch(Exception ex) {
                onException?.Invoke("ReceiveMCCallback", ex);
            }
        }

        private void SetupReceiveMCCallback() {
            try {
                if(onConsole != null) {
                    onConsole("SetupReceiveCallback");
                }
                new IPEndPoint(IPAddress.Parse(multicastIP), port);
                UdpState mcState = new UdpState {
                    u = udpMC
                };
                udpMC?.BeginReceive(new AsyncCallback(ReceiveMCCallback), mcState);
            } catch(Exception ex) {
                onException?.Invoke("SetupReceiveCallback", ex);
            }
        }

        /// <summary>
        /// Works like the multicast loop, but passes every datagram on without filtering.
        /// </summary>
        private void ReceiveUCCallback(IAsyncResult ar) {
            try {
                if(onConsole != null) {
                    onConsole("ReceiveUCCallback");
                }
                UdpClient localClient = (UdpClient)((UdpState)(ar.AsyncState)).u;
                IPEndPoint localEndpoint = (IPEndPoint)((UdpState)(ar.AsyncState)).e;
                if(localClient.Client != null) {
                    byte[] receiveBytes = localClient.EndReceive(ar, ref localEndpoint);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onUCMessageReceived?.Invoke(receiveString);
                }
                if(isRunning) {
                    SetupReceiveUCCallback();
                }
            } catch(ObjectDisposedException) {
            } catch(SocketException) {
            } catch(Exception ex) {
                onException?.Invoke("ReceiveUCCallback", ex);
            }
        }

        /// <summary>
        /// Unlike the multicast setup this has no try/catch, so a failure surfaces in the handler
        /// of its caller, Start or the receive callback.
        /// </summary>
        private void SetupReceiveUCCallback() {
            if(onConsole != null) {
                onConsole("SetupReceiveUDPCallback");
            }
            new IPEndPoint(IPAddress.Any, udpMCPort);
            UdpState udpState = new UdpState {
                u = udpUC
            };
            udpUC.BeginReceive(new AsyncCallback(ReceiveUCCallback), udpState);
        }

        private SOLNOTECTimer elapsedTimer {
            get { return _elapsedTimer; }
            set { _elapsedTimer = value; }
        }

        /// <summary>
        /// Sends one M-SEARCH now, then subscribes Search to a new SOLNOTECTimer's onTimedout. Any
        /// earlier timer is disposed first so only one stays attached. The retry flag is only
        /// logged.
        /// </summary>
        public void Search(bool retry) {
            if(onConsole != null) {
                onConsole("Search - retry: " + retry);
            }
            elapsedTimer?.Dispose();
            Search();
            elapsedTimer = new SOLNOTECTimer(30, true);
            elapsedTimer.onTimedout += Search;
        }

        /// <summary>
        /// ST carries licenseSearch, the same string receivers use to filter multicast text.
        /// </summary>
        public void Search() {
            if(onConsole != null) {
                onConsole("Search");
            }

            string method = "M-SEARCH * HTTP/1.1\r\n";
            method += "HOST:" + String.Format("{0}:{1}\r\n", multicastIP, port);
            method += "MAN: \"ssdp:discover\"\r\n";
            method += "ST: " + licenseSearch + "\r\n";

            Send(method);

        }

        /// <summary>
        /// Although it takes an address, the reply goes to the multicast group like every other
        /// message. ip:port appears only in LOCATION.
        /// </summary>
        public void Respond(string ip, int port) {
            if(onConsole != null) {
                onConsole($"Respond - ip: {ip}, port: {port}");
            }
            string message = "HTTP/1.1 200 OK\r\n";
            message += $"LOCATION: {String.Format("{0}:{1}\r\n", ip, port)}";
            message += "\r\n";

            if(onConsole != null) {
                onConsole("Message: " + message);
            }
            Send(message);
        }

        /// <summary>
        /// this.port is the SSDP port used in HOST, while the port parameter only goes into
        /// LOCATION. NT carries the filter that receivers match against.
        /// </summary>
        public void Notify(string ip, int port, string filter) {
            if(onConsole != null) {
                onConsole(String.Format("Notify - IP: {0}, Port: {1}, Filter: {2}", ip, port, filter));
            }
            string message = "NOTIFY * HTTP/1.1\r\n";
            message += "HOST: " + String.Format("{0}:{1}\r\n", multicastIP, this.port);
            message += "CACHE-CONTROL: max-age = 1\r\n";
            message += "NT: " + filter + "\r\n";
            message += "NTS: ssdp:alive\r\n";
            message += $"LOCATION: {String.Format("{0}:{1}\r\n", ip, port)}";
            message += "\r\n";

            if(onConsole != null) {
                onConsole(message ?? string.Empty);
            }
            Send(message);
        }

        /// <summary>
        /// Always sends from udpUC to the multicast group and SSDP port. Before Start, udpUC is
        /// null and the resulting exception is reported through onException.
        /// </summary>
        public void Send(string message) {
            try {
                byte[] data = Encoding.UTF8.GetBytes(message);
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(multicastIP), port);
                int bytes = udpUC.Send(data, data.Length, endPoint);
                if(onConsole != null) {
                    onConsole(String.Format("Multicast Message sent {0} bytes", bytes));
                }
            } catch(Exception ex) {
                onException?.Invoke("Send Multicast - Exception", ex);
            }
        }

        /// <summary>
        /// Sockets are created and the group is joined in every call; mc and uc only choose which
        /// receive loops run. isRunning is set before the loops begin because each callback checks
        /// it before re-arming.
        /// </summary>
        public void Start(bool mc = true, bool uc = false) {
            try {
                if(onConsole != null) {
                    onConsole(String.Format("Start - MC/UC: {0}/{1}", mc, uc));
                }
                licenseSearch = devFlags.getParameter("mcSearch", "SOLNOTEC_LMI");
                if(onConsole != null) {
                    onConsole(String.Format("Values - ip: {0}, port: {1}, NT: {2}", multicastIP, port, licenseSearch));
                }
                //Setup UDP Client
                udpUC = new UdpClient(udpMCPort);
                udpUC.MulticastLoopback = true;
                udpMC = new UdpClient(port);
                udpMC.MulticastLoopback = true;
                // Joining the group on the socket bound to the SSDP port lets it receive multicast
                // traffic, and loopback lets this host see its own sends.
                udpMC.JoinMulticastGroup(IPAddress.Parse(multicastIP));

                isRunning = true;
                if(uc) {
                    SetupReceiveUCCallback();
                }
                if(mc) {
                    SetupReceiveMCCallback();
                }
            } catch(Exception ex) {
                onException?.Invoke("Start", ex);
            }
        }

        public void Stop() {
            if(onConsole != null) {
                onConsole("Stop");
            }
            // Cleared first so receive callbacks triggered by the socket close do not re-arm.
            isRunning = false;
            elapsedTimer?.Dispose();
            udpUC?.Close();
            udpUC?.Dispose();
            udpMC?.Close();
            udpMC?.Dispose();
        }

        public void Dispose() {
            Stop();
        }
    }
}
