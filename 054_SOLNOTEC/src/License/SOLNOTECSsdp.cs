/*
 * Runs an SSDP-style discovery endpoint over UDP. Start binds a unicast socket on RECPORT and a
 * multicast socket on the SSDP port, joins the group and can begin receiving on either. Each
 * receive callback ends its pending receive, passes the text to onMCMessageReceived or
 * onUCMessageReceived, and starts the next receive while isRunning holds. Search, Respond and
 * Notify build HTTP-style headers and all go out through Send. Stop clears isRunning, disposes the
 * repeat timer and closes both sockets, which ends the receive chains.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
    {
    public class SOLNOTECSsdp : IDisposable
        {
        /// <summary>
        /// Gates the re-arming of receives. Start sets it only after both sockets are set up, and
        /// Stop clears it first.
        /// </summary>
        public bool isRunning { get; set; }

        public Action<string> onMCMessageReceived;

        public Action<string> onUCMessageReceived;

        public Action<string> onConsole;

        public Action<string, Exception> onException;

        /// <summary>
        /// Created with this instance, so the flag file is read at construction; Start reads
        /// DEV_MSEARCH from it.
        /// </summary>
        private Developing _devFlags = new Developing();

        public Developing devFlags { get { return _devFlags; } set { _devFlags = value; } }

        /// <summary>
        /// Group address text, parsed with IPAddress.Parse each time an endpoint is built or the
        /// group is joined.
        /// </summary>
        private string _mcast = "MCAST_ADDRESS";

        private string MCAST
            {
            get
                {
                return _mcast;
                }

            set
                {
                _mcast = value;
                }
            }

        /// <summary>
        /// 1900 is the standard SSDP port. The multicast socket binds to it, and every outgoing
        /// message is addressed to it.
        /// </summary>
        private int _mcastPort = 1900;

        private int MCASTPORT
            {
            get
                {
                return _mcastPort;
                }

            set
                {
                _mcastPort = value;
                }
            }

        /// <summary>
        /// Local port of the unicast socket, which both receives unicast messages and sends every
        /// outgoing message.
        /// </summary>
        private int _recPort = 57377;

        private int RECPORT
            {
            get
                {
                return _recPort;
                }

            set
                {
                _recPort = value;
                }
            }

        private UdpClient _multicastUdpClient;

        private UdpClient multicastUdpClient
            {
            get
                {
                return _multicastUdpClient;
                }

            set
                {
                _multicastUdpClient = value;
                }
            }

        private UdpClient _unicastUdpClient;

        private UdpClient unicastUdpClient
            {
            get
                {
                return _unicastUdpClient;
                }

            set
                {
                _unicastUdpClient = value;
                }
            }

        /// <summary>
        /// Search target text. It is sent as ST in M-SEARCH, and a multicast message must contain
        /// it before onMCMessageReceived fires. Start may replace it with DEV_MSEARCH from the
        /// developer settings.
        /// </summary>
        private string _msgHead = "MSEARCH_TARGET";

        private string MSGHEAD
            {
            get
                {
                return _msgHead;
                }

            set
                {
                _msgHead = value;
                }
            }

        /// <summary>
        /// Completes one multicast receive. ObjectDisposedException and SocketException, which
        /// EndReceive can raise once Stop has closed the socket, are swallowed. Other exceptions go
        /// to onException. Either way the chain is not re-armed, because re-arming sits after the
        /// failing call.
        /// </summary>
        private void ReceiveMulticastCallback(IAsyncResult ar)
            {
            try
                {
                onConsole?.Invoke("Multicast Received");
                UdpClient localClient = ((UdpState)ar.AsyncState).u;
                IPEndPoint endPoint = ((UdpState)ar.AsyncState).e;
                // Skips EndReceive when the client has no underlying socket; the chain still
                // re-arms below if isRunning is true.
                if (localClient?.Client != null)
                    {
                    Byte[] receiveBytes = localClient?.EndReceive(ar, ref endPoint);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onConsole?.Invoke("Multicast Received from:" + endPoint.Address.ToString());
                    // A message without MSGHEAD is dropped silently but still leads to the next
                    // receive.
                    if (receiveString.Contains(_msgHead))
                        {
                        onMCMessageReceived?.Invoke(receiveString);
                        }
                    }

                // Re-arming only after the handler returns means messages on one socket are
                // handled one at a time.
                if (isRunning)
                    ListenForMulticastMessages();
                }
            catch (ObjectDisposedException)
                {
                }
            catch (SocketException)
                {
                }
            catch (Exception e)
                {
                onException?.Invoke("Multicast Received", e);
                }
            }

        private void ListenForMulticastMessages()
            {
            try
                {
                onConsole?.Invoke("ListenForMulticastMessages");
                IPEndPoint multicastEndPoint = new IPEndPoint(IPAddress.Parse(MCAST), MCASTPORT);
                // UdpState carries only the client; its endpoint starts unset, and EndReceive
                // fills it with the sender's address.
                multicastUdpClient?.BeginReceive(new AsyncCallback(ReceiveMulticastCallback), new UdpState { u = multicastUdpClient });
                }
            catch (Exception ex)
                {
                onException?.Invoke("ListenForMulticastMessages", ex);
                }
            }

        /// <summary>
        /// Same flow as the multicast callback, but every message is forwarded without filtering.
        /// </summary>
        private void ReceiveUnicastCallback(IAsyncResult ar)
            {
            try
                {
                onConsole?.Invoke("Unicast Received");
                UdpClient localClient = ((UdpState)ar.AsyncState).u;
                IPEndPoint endPoint = ((UdpState)ar.AsyncState).e;
                if (localClient.Client != null)
                    {
                    byte[] receiveBytes = localClient.EndReceive(ar, ref endPoint);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onUCMessageReceived?.Invoke(receiveString);
                    }

                if (isRunning)
                    ListenForUnicastMessages();
                }
            catch (ObjectDisposedException)
                {
                }
            catch (SocketException)
                {
                }
            catch (Exception e)
                {
                onException?.Invoke("Unicast Received", e);
                }
            }

        /// <summary>
        /// Has no try/catch of its own, so a BeginReceive failure reaches the caller's handler:
        /// Start's catch or the unicast callback's catch.
        /// </summary>
        private void ListenForUnicastMessages()
            {
            onConsole?.Invoke("ListenForUnicastMessages");
            IPEndPoint localEp = new IPEndPoint(IPAddress.Any, RECPORT);
            unicastUdpClient.BeginReceive(new AsyncCallback(ReceiveUnicastCallback), new UdpState { u = unicastUdpClient });
            }

        private SOLNOTECTimer _timer;

        private SOLNOTECTimer timer
         {
            get
                {
                return _timer;
                }

            set
                {
                _timer = value;
                }
            }

        /// <summary>
        /// Sends one M-SEARCH now, then replaces any previous timer with a new one created with 30
        /// and two flags, whose onTimedout also calls Search. Disposing first keeps repeated calls
        /// from stacking timers; retry is only logged.
        /// </summary>
        public void Search(bool retry)
            {
            onConsole?.Invoke($"Search({retry})");
            timer?.Dispose();
            Search();
            timer = new SOLNOTECTimer(30, true, false);
            timer.onTimedout += Search;
            }

        public void Search()
            {
            onConsole?.Invoke($"Search()");
            // For a target X the message reads M-SEARCH * HTTP/1.1, Host:group:1900,
            // Man:"ssdp:discover", ST:X, with each line ending in CRLF and an empty line closing
            // it.
            string header = "M-SEARCH * HTTP/1.1\r\n" + string.Format("Host:{0}:{1}\r\n", MCAST, MCASTPORT) + "Man:\"ssdp:discover\"\r\n" + $"ST:{MSGHEAD}\r\n" +
            "\r\n";
            Send(header);
            }

        /// <summary>
        /// The reply goes through Send, so it goes to the multicast group and port like every other
        /// message. Location is plain ip:port with no scheme.
        /// </summary>
        public void Respond(string ip, int port)
            {
            onConsole?.Invoke(string.Format("Respond:{0} {1}", ip, port));
            string header = $"HTTP/1.1 200 OK\r\n" + string.Format("Location:{0}:{1}\r\n", ip, port) +
            "\r\n";
            onConsole?.Invoke("Respond:" + header);
            Send(header);
            }

        /// <summary>
        /// filter is appended directly after ssdp:alive in the NTS line, so callers supply any
        /// separator; an empty filter leaves NTS:ssdp:alive.
        /// </summary>
        public void Notify(string ip, int port, string filter)
            {
            onConsole?.Invoke(string.Format("Notify:{0} {1}, Filter{2}", ip, port, filter));
            string header = "NOTIFY * HTTP/1.1\r\n" + string.Format("Host:{0}:{1}\r\n", MCAST, MCASTPORT) + "NT:ssdp\r\n" + $"NTS:ssdp:alive{filter}\r\n" + $"Location:{string.Format("{0}:{1}\r\n", ip, port)}" +
        "\r\n";
            onConsole?.Invoke(header ?? string.Empty);
            Send(header);
            }

        /// <summary>
        /// Every message leaves from the unicast socket, so its source port is RECPORT and replies
        /// to the sender reach that socket. Failures, including a call before Start has created the
        /// socket, go to onException instead of being thrown.
        /// </summary>
        public void Send(string message)
            {
            try
                {
                Byte[] sendBytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint multicastEndPoint = new IPEndPoint(IPAddress.Parse(MCAST), MCASTPORT);
                int p = unicastUdpClient.Send(sendBytes, sendBytes.Length, multicastEndPoint);
                onConsole?.Invoke(string.Format("{0} Bytes were sent.", p));
                }
            catch (Exception e)
                {
                onException?.Invoke("Unicast Send", e);
                }
            }

        /// <summary>
        /// By default only multicast receiving starts, but the unicast socket is always created
        /// because Send depends on it. Any setup failure, such as a port already bound or an
        /// unparsable group, goes to onException. If that happens before isRunning is set, it stays
        /// false.
        /// </summary>
        public void Start(bool mc = true, bool uc = false)
            {
            try
                {
                onConsole?.Invoke($"Start(mc{mc},uc{uc})");
                MSGHEAD = devFlags.getParameter("DEV_MSEARCH", MSGHEAD);
                onConsole?.Invoke(string.Format("MCAST:{0}:{1} M-SEARCH:ST:{2}", MCAST, MCASTPORT, MSGHEAD));
                unicastUdpClient = new UdpClient(RECPORT);
                // With loopback on, this host's own multicast sends can arrive on the multicast
                // receive chain, subject to the MSGHEAD filter.
                unicastUdpClient.MulticastLoopback = true;
                multicastUdpClient = new UdpClient(MCASTPORT);
                multicastUdpClient.MulticastLoopback = true;
                multicastUdpClient.JoinMulticastGroup(IPAddress.Parse(MCAST));
                isRunning = true;
                if (uc)
                    ListenForUnicastMessages();
                if (mc)
                    ListenForMulticastMessages();
                }
            catch (Exception e)
                {
                onException?.Invoke("Start", e);
                }
            }

        /// <summary>
        /// isRunning goes false before the sockets close, so callbacks completing during the close
        /// do not re-arm. The null-conditional calls let Stop run even if Start never ran or failed
        /// part way.
        /// </summary>
        public void Stop()
            {
            onConsole?.Invoke("Stop()");
            isRunning = false;
            timer?.Dispose();
            unicastUdpClient?.Close();
            unicastUdpClient?.Dispose();
            multicastUdpClient?.Close();
            multicastUdpClient?.Dispose();
            }

        /// <summary>
        /// Disposal does exactly what Stop does.
        /// </summary>
        public void Dispose()
            {
            Stop();
            }
        }
    }
