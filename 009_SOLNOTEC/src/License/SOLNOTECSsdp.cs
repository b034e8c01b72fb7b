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
        /// Gets multicast payloads, but only those whose text contains the current filter.
        /// </summary>
        public Action<string> onMCMessageReceived;
        /// <summary>
        /// Gets every unicast payload received on port 57377, with no filtering.
        /// </summary>
        public Action<string> onUCMessageReceived;
        /// <summary>
        /// Verbose console and error for general events. Not dependent on any flags/
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Action to trigger when an exception should be thrown
        /// </summary>
        public Action<string, Exception> onException;
        public Developing devFlags { get; set; }
        private UdpClient _mClient { get; set; }
        private UdpClient _uClient { get; set; }
        public bool isRunning { get; set; } = false;
        private string _mIp { get; set; } = "239.255.255.250";
        private int _mPort { get; set; } = 1900;
        private int _uPort { get; set; } = 57377;
        /// <summary>
        /// Replaced in Start by the Developing "filter" parameter; Search puts it in the ST header
        /// and MCReceiverCB matches incoming text against it.
        /// </summary>
        private string _filter { get; set; } = "solnotec-license-manager:device:license:1";

        public SOLNOTECSsdp()
        {

        }

        //Multicast
        void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                // The client comes from the UdpState passed in MCBegin, so the receive is ended on
                // the same socket that began it; EndReceive fills the endpoint with the sender.
                UdpClient u = ((UdpState)ar.AsyncState).u;
                IPEndPoint e = ((UdpState)ar.AsyncState).e;
                if (u?.Client != null)
                {
                    Byte[] receiveBytes = u?.EndReceive(ar, ref e);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());
                    // string.Contains is an ordinal, case-sensitive substring test, so only text
                    // holding the exact filter is passed on.
                    if (receiveString.Contains(_filter))
                        onMCMessageReceived?.Invoke(receiveString);
                }
                // Re-arming here keeps exactly one pending receive per socket; once Stop clears
                // isRunning the chain ends.
                if (isRunning)
                    MCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp MCReceiverCB", ex);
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
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", ex);
            }
        }

        //Unicast
        void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                UdpClient u = ((UdpState)ar.AsyncState).u;
                IPEndPoint e = ((UdpState)ar.AsyncState).e;
                if (u.Client != null)
                {
                    Byte[] receiveBytes = u.EndReceive(ar, ref e);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onUCMessageReceived?.Invoke(receiveString);
                }

                if (isRunning)
                    UCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", ex);
            }
        }

        void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, _uPort);

            // UCBegin has no try block, so a failure here reaches the caller; Start and
            // UCReceiverCB both catch it and report it through onException.
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
        }

        SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Sends one search at once, then disposes any earlier timer and creates a
        /// SOLNOTECTimer(30, true) whose onTimedout calls Search() again, so only one repeating
        /// timer exists. The retry argument is only logged.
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
            onConsole?.Invoke("SOLNOTECSsdp Search");
            // Header lines end in CRLF and an empty line ends the message; ST is "urn:" plus the
            // filter.
            var s = "M-SEARCH * HTTP/1.1\r\n" +
                    "HOST: " + _mIp + ":" + _mPort + "\r\n" +
                    "MAN:   \"ssdp:discover\"\r\n" +
                    "MX:    1\r\n" +
                    "ST:    urn:" + _filter + "\r\n" +
                    "\r\n";

            Send(s);
        }

        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");
            var s = "HTTP/1.1 200 OK\r\n" +
                    "CACHE-CONTROL: max-age=3600\r\n" +
                    "ST:        solnotec-license-manager\r\n" +
                    "USN:       solnotec-license-manager\r\n" +
                    "SERVER:    SOLNOTEC License Manager\r\n" +
                    "LOCATION:  http://" + ip + ":" + port +
                    "\r\n\r\n";
            onConsole?.Invoke("Respond: " + s);
            Send(s);
        }

        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}:{filter}");
            // The NT header takes the caller's filter, not _filter, and LOCATION is a bare ip:port
            // without a scheme.
            var s = "NOTIFY * HTTP/1.1\r\n" +
                    "HOST:      " + _mIp + ":" + _mPort + "\r\n" +
                    "NT:        " + filter + "\r\n" +
                    "NTS:       ssdp:alive\r\n" +
                    "USN:       solnotec-license-manager\r\n" +
                    "SERVER:    SOLNOTEC License Manager\r\n" +
                    "LOCATION:  " + ip + ":" + port +
                    "\r\n\r\n";
            onConsole?.Invoke(s);
            Send(s);
        }

        public void Send(string message)
        {
            try
            {
                Byte[] senddata = Encoding.UTF8.GetBytes(message);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                // Sending from _uClient means any replies come back to port 57377 and arrive
                // through the unicast loop. Before Start, _uClient is null, and the failure is
                // reported through onException.
                var sent = _uClient.Send(senddata, senddata.Length, ep);
                onConsole?.Invoke("SOLNOTECSsdp Send " + sent);
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp Send", ex);
            }
        }

        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp Start {mc}:{uc}");

                devFlags = new Developing();
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1"); //NON DEVELOPMENT
                onConsole?.Invoke($"SOLNOTECSsdp Start {_mIp}:{_mPort}:{_filter}");

                _uClient = new UdpClient(_uPort);
                // Loopback lets this host receive its own multicast messages.
                _uClient.MulticastLoopback = true;

                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                // Joining the group lets the socket on port 1900 receive traffic sent to
                // 239.255.255.250.
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));

                // Must be set before the receives begin, or the first callback would not re-arm.
                isRunning = true;
                if (uc)
                    UCBegin();
                if (mc)
                    MCBegin();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp Start", ex);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECSsdp Stop");
            // Cleared before closing, so a callback that completes during Close does not start a
            // new receive.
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
