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
        /// Raised with the text of a multicast datagram only when it contains _filter; other
        /// datagrams are dropped.
        /// </summary>
        public Action<string> onMCMessageReceived;
        /// <summary>
        /// Raised with every unicast datagram, with no filtering.
        /// </summary>
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public bool isRunning { get; set; }
        private UdpClient _mClient { get; set; }
        private UdpClient _uClient { get; set; }

        public Developing devFlags { get; set; } = new Developing();
        private string _mIp { get; set; } = "239.255.255.250";
        private int _mPort { get; set; } = 1900;
        private int _uPort { get; set; } = 57377;
        /// <summary>
        /// Default search target. Start replaces it with the devFlags filter parameter, using this
        /// same value as the default.
        /// </summary>
        private string _filter { get; set; } = "solnotec-license-manager:device:license:1";

        public SOLNOTECSsdp()
        {
        }

        /// <summary>
        /// Completes a pending multicast receive, passes the datagram on if it contains the filter,
        /// then re-arms while isRunning is true. ObjectDisposedException and SocketException are
        /// swallowed, because closing the socket in Stop ends a pending receive with such errors.
        /// Other errors go to onException.
        /// </summary>
        private void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");
                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                // A closed client has no Client socket, so EndReceive is skipped.
                if (u?.Client != null)
                {
                    // EndReceive fills e with the sender's endpoint, which is then logged.
                    var receiveBytes = u?.EndReceive(ar, ref e);
                    var receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address);
                    if (receiveString.Contains(_filter))
                    {
                        onMCMessageReceived?.Invoke(receiveString);
                    }
                }
                if (isRunning)
                {
                    MCBegin();
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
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
                var participant = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                // The UdpState carries the client so the callback finishes the receive on the same
                // socket.
                _mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState { u = _mClient });
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", e);
            }
        }

        /// <summary>
        /// Same receive-and-re-arm loop as the multicast callback, but on the unicast client and
        /// with no filter check.
        /// </summary>
        private void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");
                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;
                if (u.Client != null)
                {
                    var receiveBytes = u.EndReceive(ar, ref e);
                    var receiveString = Encoding.UTF8.GetString(receiveBytes);
                    onUCMessageReceived?.Invoke(receiveString);
                }
                if (isRunning)
                {
                    UCBegin();
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", e);
            }
        }

        private void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            var participant = new IPEndPoint(IPAddress.Any, _uPort);
            _uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState { u = _uClient });
        }
        private SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Sends one search now, then repeats it each time a new timer fires. Any earlier timer is
        /// disposed first, so only one repeat chain runs. The retry argument is only logged.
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

            // The search target is urn: followed by the filter, and MX 1 asks SSDP responders to
            // reply within one second.
            var message = "M-SEARCH * HTTP/1.1\r\n" +
             $"HOST: {_mIp}:{_mPort}" + "\r\n" +
             "MAN:   \"ssdp:discover\"\r\n" +
             "MX:    1\r\n" +
             "ST:    urn:" + _filter + "\r\n" +
             "\r\n";
            Send(message);
        }

        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");
            var message =
"HTTP/1.1 200 OK\r\n" +
"CACHE-CONTROL: max-age=3600\r\n" +
"ST:        solnotec-license-manager\r\n" +
"USN:       solnotec-license-manager\r\n" +
"SERVER:    SOLNOTEC License Manager\r\n" +
$"LOCATION:  http://{ip}:{port}" + "\r\n" +
"\r\n";
            onConsole?.Invoke("Respond: " + message);
            Send(message);
        }
        /// <summary>
        /// Announces ssdp:alive with NT set to the given filter. Unlike Respond, LOCATION here is
        /// ip:port without a scheme.
        /// </summary>
        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}:{filter}");
            var message = "NOTIFY * HTTP/1.1\r\n" +
            $"HOST:      {_mIp}:{_mPort}" + "\r\n" +
            $"NT:        {filter}\r\n" +
            "NTS:       ssdp:alive\r\n" +
            "USN:       solnotec-license-manager\r\n" +
            "SERVER:    SOLNOTEC License Manager\r\n" +
            $"LOCATION:  {ip}:{port}" + $"\r\n" +
            $"\r\n";
            onConsole?.Invoke(message ?? "");
            Send(message);
        }
        /// <summary>
        /// Encodes the message as UTF-8, sends it from the unicast client to the multicast group
        /// and logs the byte count. Before Start creates _uClient, the send fails and the failure
        /// goes to onException.
        /// </summary>
        public void Send(string message)
        {
            try
            {
                var sendBytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint inNet;
                inNet = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                var l = _uClient.Send(sendBytes, sendBytes.Length, inNet);
                onConsole?.Invoke($"SOLNOTECSsdp Send {l}");
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Send", e);
            }
        }
        /// <summary>
        /// Multicast receiving is on by default and unicast is off. MulticastLoopback lets this
        /// host receive its own multicast sends. A failure, such as a port already in use, is
        /// reported through onException, and isRunning stays false if the failure comes before the
        /// flag is set.
        /// </summary>
        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECSsdp Start {mc}:{uc}");
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");
                onConsole?.Invoke($"SOLNOTECSsdp Start {_mIp}:{_mPort}:{_filter}");
                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;
                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
                _mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));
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
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Start", e);
            }
        }
        /// <summary>
        /// Clears isRunning before closing the sockets, so callbacks completed by the close do not
        /// re-arm.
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
}
