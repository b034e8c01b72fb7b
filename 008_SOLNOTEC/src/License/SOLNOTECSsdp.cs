using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.License
{
    public class SOLNOTECSsdp : IDisposable
    {
        public Action<string> onMCMessageReceived = null;
        public Action<string> onUCMessageReceived = null;

        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;

        string _mIp { get; set; } = "239.255.255.250";
        int _mPort { get; set; } = 1900;
        UdpClient _mClient { get; set; }

        int _uPort { get; set; } = 57377;
        UdpClient _uClient { get; set; }

        public bool isRunning { get; set; } = false;

        public Developing devFlags { get; set; }

        string _filter { get; set; } = "solnotec-license-manager:device:license:1";
        public SOLNOTECSsdp() { }

        /// <summary>
        /// Completes the pending receive, passes the datagram on only if it contains _filter, then
        /// starts the next receive if still running. ObjectDisposedException and SocketException
        /// are swallowed because closing a socket in Stop ends a pending receive with one of them.
        /// </summary>
        void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");

                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                if (u?.Client != null)
                {
                    Byte[] receiveBytes = u?.EndReceive(ar, ref e);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);

                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());

                    if (receiveString.Contains(_filter))
                        onMCMessageReceived?.Invoke(receiveString);
                }
                if (isRunning) MCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp MCReceiverCB", ex);
            }
        }

        /// <summary>
        /// Does nothing if Start has not yet created _mClient.
        /// </summary>
        void MCBegin()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");

                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", ex);
            }
        }

        /// <summary>
        /// The same loop as MCReceiverCB, but for the unicast socket and without the filter.
        /// </summary>
        void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                UdpClient c = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                if (c.Client != null)
                {
                    Byte[] receiveBytes = c.EndReceive(ar, ref e);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);

                    onUCMessageReceived?.Invoke(receiveString);
                }
                if (isRunning) UCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", ex);
            }
        }

        /// <summary>
        /// Needs _uClient to exist; Start calls it only after creating that socket.
        /// </summary>
        void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");

            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
        }

        SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Replaces any earlier repeat timer, searches immediately, and searches again whenever the
        /// new timer fires. Stop disposes that timer.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke(string.Format("SOLNOTECSsdp Search {0}", retry));
            _timer?.Dispose();
            Search();
            _timer = new SOLNOTECTimer(30, true);
            _timer.onTimedout += new Action(Search);
        }
        public void Search()
        {
            onConsole?.Invoke("SOLNOTECSsdp Search");
            // The ST line uses urn: plus the current filter, so it follows any override loaded in
            // Start.
            string message =
                "M-SEARCH * HTTP/1.1\r\n" +
                string.Format("HOST: {0}:{1}", _mIp, _mPort) + "\r\n" +
                "MAN:   \"ssdp:discover\"\r\n" +
                "MX:    1\r\n" +
                "ST:    urn:" + _filter +
                "\r\n\r\n";

            Send(message);
        }
        public void Respond(string ip, int port)
        {
            onConsole?.Invoke(String.Format("SOLNOTECSsdp Response {0}:{1}", ip, port));

            string message =
                "HTTP/1.1 200 OK\r\n" +
                "CACHE-CONTROL: max-age=3600\r\n" +
                "ST:        solnotec-license-manager\r\n" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                string.Format("LOCATION:  http://{0}:{1}", ip, port) +
                "\r\n\r\n";

            onConsole?.Invoke("Respond: " + message);
            Send(message);
        }

        /// <summary>
        /// LOCATION is plain ip:port, the form that LicenseKey's multicast handler splits on ':'.
        /// </summary>
        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke(String.Format("SOLNOTECSsdp Notify {0}:{1}:{2}", ip, port, filter));

            string message =
                "NOTIFY * HTTP/1.1\r\n" +
                string.Format("HOST:      {0}:{1}", _mIp, _mPort) + "\r\n" +
                "NT:        " + filter + "\r\n" +
                "NTS:       ssdp:alive\r\n" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                string.Format("LOCATION:  {0}:{1}", ip, port) +
                "\r\n\r\n";

            onConsole?.Invoke(message ?? "");
            Send(message);
        }

        /// <summary>
        /// Every message goes from the unicast socket to the multicast group. Before Start,
        /// _uClient is null, and the resulting exception is reported through onException.
        /// </summary>
        public void Send(string message)
        {
            try
            {
                Byte[] sendBytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint localEp = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                int b = _uClient.Send(sendBytes, sendBytes.Length, localEp);
                onConsole?.Invoke(String.Format("SOLNOTECSsdp Send {0}", b));
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp Send", ex);
            }
        }

        /// <summary>
        /// The filter is reloaded from the development flag file on each call, with the standard
        /// string as fallback. MulticastLoopback lets this host receive its own messages. isRunning
        /// is set before the loops start so the first callback re-arms.
        /// </summary>
        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke(String.Format("SOLNOTECSsdp Start {0}:{1}", mc, uc));

                devFlags = new Developing();
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");

                onConsole?.Invoke(String.Format("SOLNOTECSsdp Start {0}:{1}:{2}", _mIp, _mPort, _filter));

                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;

                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));

                isRunning = true;
                if (uc) UCBegin();
                if (mc) MCBegin();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECSsdp Start", ex);
            }
        }
        /// <summary>
        /// isRunning is cleared first so callbacks that complete during the close do not start
        /// another receive.
        /// </summary>
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECSsdp Stop");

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
    /// <summary>
    /// Carries the client into the receive callbacks. e starts null, and EndReceive fills it with
    /// the sender by reference.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }
}
