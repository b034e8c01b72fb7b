/*
 * Performs SSDP discovery over UDP. Start binds a unicast socket on a fixed port and a multicast
 * socket joined to the SSDP group, then arms asynchronous receives whose callbacks re-arm
 * themselves while isRunning is true. Multicast packets are passed on only when their text
 * contains the filter, which Start reloads from the development flags. Search, Respond and Notify
 * build SSDP text messages and send them through the unicast socket to the multicast group. Stop
 * clears isRunning and closes both sockets, which ends the receive chains.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SOLNOTEC.Support;
using Newtonsoft.Json;

namespace SOLNOTEC.License
{
    public class SOLNOTECSsdp : IDisposable
    {
        private UdpClient _mClient { get; set; }
        private UdpClient _uClient { get; set; }

        public bool isRunning { get; set; } = false;

        private string _mIp { get; set; } = "239.255.255.250";
        private int _mPort { get; set; } = 1900;
        private int _uPort { get; set; } = 57377;
        /// <summary>
        /// Text a multicast packet must contain to be forwarded; Search also places it after "urn:"
        /// as the search target.
        /// </summary>
        private string _filter { get; set; } = "solnotec-license-manager:device:license:1";

        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// Replaced on each Start, so the filter override is read fresh.
        /// </summary>
        public Developing devFlags { get; set; } = new Developing();

        /// <summary>
        /// Completes one multicast receive, forwards the text if it contains the filter, then
        /// starts the next receive only while running. Disposed-socket and socket errors are
        /// swallowed without a report, and in that case no new receive is started.
        /// </summary>
        private void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                UdpClient u = ((UdpState)ar.AsyncState).u;
                IPEndPoint e = ((UdpState)ar.AsyncState).e;

                if (u?.Client != null)
                {
                    byte[] receiveBytes = u?.EndReceive(ar, ref e);
                    string receiveString = Encoding.UTF8.GetString(receiveBytes);

                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());
                    if (receiveString.Contains(_filter)) onMCMessageReceived?.Invoke(receiveString);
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

        private void MCBegin()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", e);
            }
        }

        /// <summary>
        /// Same re-arming pattern as MCReceiverCB, but every unicast packet is forwarded with no
        /// filter check.
        /// </summary>
        private void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                UdpClient u = ((UdpState)ar.AsyncState).u;
                IPEndPoint e = ((UdpState)ar.AsyncState).e;

                if (u.Client != null)
                {
                    byte[] receiveBytes = u.EndReceive(ar, ref e);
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
        /// Has no try block of its own: a failure here is reported by whichever of Start or
        /// UCReceiverCB called it.
        /// </summary>
        private void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            IPEndPoint lep = new IPEndPoint(IPAddress.Any, _uPort);
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
        }

        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Sends one search now, then one every 30 seconds. Any previous repeat timer is disposed
        /// first, so a second call never leaves two running. retry is only logged.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke(string.Format("SOLNOTECSsdp Search {0}", retry));
            _timer?.Dispose();
            Search();
            _timer = new SOLNOTECTimer(30, true);
            _timer.onTimedout += Search;
        }

        /// <summary>
        /// Builds an M-SEARCH request with MX 1 for the target "urn:" plus the filter, ended by the
        /// blank line that SSDP messages require.
        /// </summary>
        public void Search()
        {
            onConsole?.Invoke("SOLNOTECSsdp Search");

            var message =
                "M-SEARCH * HTTP/1.1\r\n" +
                string.Format("HOST: {0}:{1}", _mIp, _mPort) + "\r\n" +
                "MAN:   \"ssdp:discover\"\r\n" +
                "MX:    1\r\n" +
                "ST:    urn:" + _filter + "\r\n" +
                "\r\n"; ;

            Send(message);
        }

        /// <summary>
        /// The LOCATION is an http URL built from ip and port; the reply goes to the multicast
        /// group, not back to the searcher.
        /// </summary>
        public void Respond(string ip, int port)
        {
            onConsole?.Invoke(string.Format("SOLNOTECSsdp Response {0}:{1}", ip, port));

            var message =
                "HTTP/1.1 200 OK\r\n" +
                "CACHE-CONTROL: max-age=3600\r\n" +
                "ST:        solnotec-license-manager\r\n" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                string.Format("LOCATION:  http://{0}:{1}", ip, port) + "\r\n" +
                "\r\n";
            onConsole?.Invoke("Respond: " + message);
            Send(message);
        }

        /// <summary>
        /// LOCATION here is a plain "ip:port" with no scheme, the form that the LicenseKey
        /// discovery handler splits on ':'.
        /// </summary>
        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke(string.Format("SOLNOTECSsdp Notify {0}:{1}:{2}", ip, port, filter));

            var message =
                "NOTIFY * HTTP/1.1\r\n" +
                string.Format("HOST:      {0}:{1}", _mIp, _mPort) + "\r\n" +
                "NT:        " + filter + "\r\n" +
                "NTS:       ssdp:alive\r\n" +
                "USN:       solnotec-license-manager\r\n" +
                "SERVER:    SOLNOTEC License Manager\r\n" +
                string.Format("LOCATION:  {0}:{1}", ip, port) + "\r\n" +
                "\r\n";
            onConsole?.Invoke(message);
            Send(message);
        }

        /// <summary>
        /// Sends from the unicast socket to the SSDP group and port. If Start has not created that
        /// socket, the failure is reported through onException.
        /// </summary>
        public void Send(string message)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                int sent = _uClient.Send(bytes, bytes.Length, ep);
                onConsole?.Invoke(string.Format("SOLNOTECSsdp Send {0}", sent));
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Send", e);
            }
        }

        /// <summary>
        /// mc and uc choose which receive loops start; both sockets are created and bound either
        /// way. If a port is already held, binding fails, onException reports it, and isRunning
        /// stays false.
        /// </summary>
        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTECSsdp Start {0}:{1}", mc, uc));

                devFlags = new Developing();
                // A "filter" entry in the development flag file replaces the default filter;
                // without one, the default is kept.
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");
                onConsole?.Invoke(string.Format("SOLNOTECSsdp Start {0}:{1}:{2}", _mIp, _mPort, _filter));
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
            // isRunning is cleared before closing, so receive callbacks that still complete do not
            // re-arm. The repeat search timer is disposed too, so searching stops with the
            // listener.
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
    /// Carries the socket into a receive callback; e starts null, and EndReceive writes the
    /// sender's endpoint into the callback's local copy.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }
}
