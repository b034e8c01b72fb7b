/*
 * Finds and announces a license manager on the local network by sending SSDP-style text messages
 * over UDP. Start opens two sockets: one bound to the SSDP port and joined to the multicast group
 * for listening, and one on a fixed local port that carries every send and, when requested,
 * unicast receives. Each receive is armed by a Begin method, and its callback handles one datagram
 * and arms the next while isRunning is true. Search, Respond and Notify build HTTP-style message
 * text and all send it to the multicast group through Send, which needs Start to have run. Stop
 * clears isRunning before closing the sockets, so the pending receives end quietly.
 */
using SOLNOTEC.Support;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.License
{
    public class SOLNOTECSsdp : IDisposable
    {
        /// <summary>
        /// Gets the text of multicast datagrams that contain the filter string; all others are
        /// dropped.
        /// </summary>
        public Action<String> onMCMessageReceived;
        /// <summary>
        /// Gets every unicast datagram as UTF-8 text, with no filtering.
        /// </summary>
        public Action<String> onUCMessageReceived;
        public Action<String> onConsole;
        public Action<String, Exception> onException;

        /// <summary>
        /// Checked by both receive callbacks to decide whether to arm another receive.
        /// </summary>
        public bool isRunning { get; set; }

        /// <summary>
        /// Supplies the "filter" parameter that Start reads.
        /// </summary>
        public Developing devFlags { get; set; }            = new Developing();
        /// <summary>
        /// The SSDP multicast group and port.
        /// </summary>
        private string    _mIp     { get; set; } = "239.255.255.250";
        private int       _mPort   { get; set; } = 1900;
        private int       _uPort   { get; set; } = 57377;
        /// <summary>
        /// Start replaces this with the devFlags value, which falls back to the same text.
        /// </summary>
        private string    _filter  { get; set; } = "solnotec-license-manager:device:license:1";

        private UdpClient _mClient { get; set; }
        private UdpClient _uClient { get; set; }

        public SOLNOTECSsdp()
        {
        }

        /// <summary>
        /// Handles one multicast datagram. EndReceive fills e with the sender's endpoint, which is
        /// written to the console.
        /// </summary>
        private void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp MCReceiverCB");

                UdpClient c = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                if (c?.Client != null)
                {
                    // Message received
                    byte[] r = c?.EndReceive(ar, ref e);
                    string m = Encoding.UTF8.GetString(r);

                    onConsole?.Invoke($"SOLNOTECSsdp e:{e.Address.ToString()}");
                    // Plain substring match. A Search message, whose ST line is "urn:" plus the
                    // filter, also passes.
                    if (m.Contains(_filter))
                    {
                        onMCMessageReceived?.Invoke(m);
                    }
                }

                // Re-arms only when this block completes. Any exception skips this step and ends
                // the multicast receive chain.
                if (isRunning)
                {
                    MCBegin();
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException)         { }
            catch (Exception ex)            { onException?.Invoke($"SOLNOTECSsdp MCReceiverCB", ex); }
        }

        private void MCBegin()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp MCBegin");

                IPEndPoint e = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);

                // The state carries only the client; the sender endpoint is filled in later by
                // EndReceive.
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
            }
            catch (Exception ex) { onException?.Invoke($"SOLNOTECSsdp MCBegin", ex); }
        }

        /// <summary>
        /// Same receive-and-re-arm pattern as the multicast callback, on the unicast socket and
        /// without the filter check.
        /// </summary>
        private void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp UCReceiverCB");

                UdpClient c = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                if (c.Client != null)
                {
                    // Message received
                    byte[] r = c.EndReceive(ar, ref e);
                    string m = Encoding.UTF8.GetString(r);

                    onUCMessageReceived?.Invoke(m);
                }

                if (isRunning)
                {
                    UCBegin();
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException)         { }
            catch (Exception ex)            { onException?.Invoke($"SOLNOTECSsdp UCReceiverCB", ex); }
        }

        /// <summary>
        /// Has no try block of its own, so an exception here reaches Start's handler or the catch
        /// blocks of the calling callback.
        /// </summary>
        private void UCBegin()
        {
            onConsole?.Invoke($"SOLNOTECSsdp UCBegin");

            IPEndPoint e = new IPEndPoint(IPAddress.Any, _uPort);

            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
        }

        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Sends one search at once and then repeats it every 30 seconds. Any earlier timer is
        /// disposed first, so repeated calls do not stack timers. The flag is only written to the
        /// console.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Search {retry}");

            _timer?.Dispose();
            Search();

            _timer = new SOLNOTECTimer(30, true, false);
            _timer.onTimedout += Search;
        }

        public void Search()
        {
            onConsole?.Invoke($"SOLNOTECSsdp Search");

            // Builds an M-SEARCH request for the filter as a URN, with a one-second MX. The blank
            // line at the end closes the header block.
            String m = "M-SEARCH * HTTP/1.1\r\n"+
                string.Format("HOST: {0}:{1}", _mIp, _mPort) + "\r\n" +
                "MAN:   \"ssdp:discover\"\r\n"+
                "MX:    1\r\n"+
                "ST:    urn:" + _filter + "\r\n"+
                "\r\n";

            Send(m);
        }

        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");

            String m = "HTTP/1.1 200 OK\r\n"+
                "CACHE-CONTROL: max-age=3600\r\n"+
                "ST:        solnotec-license-manager\r\n"+
                "USN:       solnotec-license-manager\r\n"+
                "SERVER:    SOLNOTEC License Manager\r\n"+
                string.Format("LOCATION:  http://{0}:{1}", ip, port) + "\r\n"+
                "\r\n";

            onConsole?.Invoke($"Respond: {m}");
            Send(m);
        }

        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}:{filter}");

            // Unlike Respond, LOCATION here has no scheme and is plain "ip:port", and NT carries
            // the caller's filter.
            String m = "NOTIFY * HTTP/1.1\r\n"+
                string.Format("HOST:      {0}:{1}", _mIp, _mPort)+"\r\n"+
                "NT:        "+filter+"\r\n"+
                "NTS:       ssdp:alive\r\n"+
                "USN:       solnotec-license-manager\r\n"+
                "SERVER:    SOLNOTEC License Manager\r\n"+
                string.Format("LOCATION:  {0}:{1}", ip, port) + "\r\n"+
                "\r\n";

            onConsole?.Invoke(m);
            Send(m);
        }

        /// <summary>
        /// Sends through the unicast socket to the multicast group. Before Start the socket is
        /// null, and the resulting exception goes to onException.
        /// </summary>
        public void Send(string message)
        {
            try
            {
                byte[]     r = Encoding.UTF8.GetBytes(message);
                IPEndPoint e = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                int        i = _uClient.Send(r, r.Length, e);

                onConsole?.Invoke($"SOLNOTECSsdp Send {i}");
            }
            catch (Exception ex) { onException?.Invoke($"SOLNOTECSsdp Send", ex); }
        }

        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp Start {mc}:{uc}");

                // Read here, so a filter change in devFlags takes effect on the next Start.
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");

                onConsole?.Invoke($"SOLNOTECSsdp Start {_mIp}:{_mPort}:{_filter}");

                // Binding fails if either port is already taken. The exception is then reported
                // and isRunning stays false.
                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;

                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));

                // Set before any receive is armed, so the first callbacks re-arm their receives.
                isRunning = true;

                if (uc)
                {
                    UCBegin();
                }

                if (mc)
                {
                    MCBegin();
                }
            }
            catch (Exception ex) { onException?.Invoke($"SOLNOTECSsdp Start", ex); }
        }

        public void Stop()
        {
            onConsole?.Invoke($"SOLNOTECSsdp Stop");

            // Cleared before the sockets close, so the callbacks fired by the close do not arm new
            // receives.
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
