/*
 * Discovers and announces a license manager with SSDP-style text messages over UDP. Start binds
 * one socket on the standard SSDP multicast group and port and a second one on a fixed local port,
 * then arms async receives that re-arm themselves while isRunning is true. A multicast message is
 * passed on only when it contains the filter string, which a development setting can override;
 * unicast messages are passed on as they arrive. Search, Respond and Notify build messages that
 * Send writes from the local socket to the multicast group. Stop clears isRunning before closing
 * the sockets, so pending receives end without re-arming.
 */
namespace SOLNOTEC.License
{
    using System;
    using System.Net.Sockets;
    using System.Text;
    using System.Net;
    using SOLNOTEC.Support;

    /// <summary>
    /// Carries the receiving client into the async receive callback.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }

    public class SOLNOTECSsdp : IDisposable
    {
        public bool isRunning { get; set; } = false;
        public Developing devFlags { get; set; }

        private string _mIp { get; set; } = "239.255.255.250";
        private int _mPort { get; set; }  = 1900;
        private int _uPort { get; set; } = 57377;
        /// <summary>
        /// Text a multicast message must contain to reach onMCMessageReceived; Search also sends it
        /// as the search target.
        /// </summary>
        private string _filter { get; set; } = "solnotec-license-manager:device:license:1";
        private UdpClient _mClient { get; set; }
        private UdpClient _uClient { get; set; }

        public Action<string> onMCMessageReceived; // Multicast Incoming Message
        public Action<string> onUCMessageReceived; // Unicast Incoming Message
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        
        public SOLNOTECSsdp() {}

        // MULTICAST ON
        private void MCReceiverCB(IAsyncResult ar)
        {
            // Closing a socket in Stop completes a pending receive with ObjectDisposedException or
            // SocketException; both are swallowed below, so shutdown reports nothing.
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                UdpClient c = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                if (c?.Client != null)
                {
                    Byte[] d = c?.EndReceive(ar, ref e);
                    String s = Encoding.UTF8.GetString(d);
                    onConsole?.Invoke("SOLNOTECSsdp e:"+e.Address.ToString());
                    // Messages without the filter are dropped, but the receive is still re-armed
                    // below.
                    if (s.Contains(_filter)) onMCMessageReceived?.Invoke(s);
                }
                // Re-arming after each datagram keeps exactly one receive pending until Stop
                // clears isRunning.
                if (isRunning) MCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex) {
                onException?.Invoke("SOLNOTECSsdp MCReceiverCB", ex);
            }
        }

        private void MCBegin()
        {
            try {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                IPEndPoint u = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
            }
            catch (Exception ex) {
                onException?.Invoke("SOLNOTECSsdp MCBegin", ex);
            }
        }

        // UNICAST ON
        private void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                UdpClient c = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                if (c.Client != null)
                {
                    Byte[] d = c.EndReceive(ar, ref e);
                    String s = Encoding.UTF8.GetString(d);
                    onUCMessageReceived?.Invoke(s);
                }
                if (isRunning) UCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex) {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", ex);
            }
        }

        /// <summary>
        /// Has no try/catch of its own, so a failure propagates to Start or UCReceiverCB, whose
        /// handlers report it.
        /// </summary>
        private void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            IPEndPoint u = new IPEndPoint(IPAddress.Any, _uPort);
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
        }

        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Sends a search now and replaces any earlier repeat timer with one that searches again on
        /// each tick, until Stop or another call to this method disposes it.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Search {retry}");
            _timer?.Dispose();
            Search();

            // if we dont get something back, we will search again
            _timer = new SOLNOTECTimer(30.0, true);
            _timer.onTimedout += Search;
        }

        // Send a MultiCast search for IP address, TCP port
        public void Search()
        {
            onConsole?.Invoke("SOLNOTECSsdp Search");
            // ST carries "urn:" followed by the filter, so a listener matching on the filter text
            // still recognises the search.
            string s =
                "M-SEARCH * HTTP/1.1\r\n" +
                $"HOST: {_mIp}:{_mPort}\r\n" +
                "MAN:   \"ssdp:discover\"\r\n" +
                "MX:    1\r\n" +
                "ST:    urn:" + _filter + "\r\n" +
                "\r\n";
            Send(s);
        }

        // Send a unicast response for the MultiCast search for IP address, TCP port
        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");
            string s =
                "HTTP/1.1 200 OK\r\n" +
                "CACHE-CONTROL: max-age=3600\r\n" +
                "ST:        solnotec-license-manager\r\n" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                $"LOCATION:  http://{ip}:{port}\r\n" +
                "\r\n";
            onConsole?.Invoke("Respond: "+s);
            Send(s);
        }

        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}:{filter}");
            // LOCATION is the last header and holds a bare ip:port, the form that LicenseKey takes
            // after the header and splits at the colon.
            string s = "NOTIFY * HTTP/1.1\r\n" +
                $"HOST:      {_mIp}:{_mPort}\r\n" +
                "NT:        " + filter + "\r\n" +
                "NTS:       ssdp:alive\r\n" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                $"LOCATION:  {ip}:{port}\r\n" +
                "\r\n";
            onConsole?.Invoke(s ?? "");
            Send(s);
        }

        public void Send(string message)
        {
            try
            {
                byte[] d = Encoding.UTF8.GetBytes(message);
                IPEndPoint u = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                // Always sent from the unicast socket to the group endpoint. Before Start,
                // _uClient is null, and the failure is reported through onException, not thrown.
                int l = _uClient.Send(d, d.Length, u);
                onConsole?.Invoke($"SOLNOTECSsdp Send {l}");
            }
            catch (Exception ex) {
                onException?.Invoke("SOLNOTECSsdp Send", ex);
            }
        }

        public void Start(bool mc = true,bool uc = false)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp Start {mc}:{uc}");
                devFlags = new Developing();
                // A development entry named filter replaces the default text used both to match
                // and to search.
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");
                onConsole?.Invoke($"SOLNOTECSsdp Start {_mIp}:{_mPort}:{_filter}");

                // Both sockets are bound before isRunning is set and receives are armed. A bind
                // failure is reported and leaves isRunning unset.
                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;

                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));
                // Set before arming so the first completed receives re-arm.
                isRunning = true;

                if (uc) UCBegin();
                if (mc) MCBegin();
            } catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp Start",ex);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECSsdp Stop");
            // Cleared first so callbacks completing during Close do not re-arm.
            isRunning = false;

            _timer?.Dispose();

            _uClient?.Close();
            _uClient?.Dispose();

            _mClient?.Close();
            _mClient?.Dispose();
        }
        /// <summary>
        /// Only calls Stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
