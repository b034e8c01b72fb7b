/*
 * Runs SSDP-style discovery over UDP. One client, bound to the multicast port, joins the standard
 * SSDP group and listens. A second client, bound to a fixed local port, sends M-SEARCH, response
 * and NOTIFY messages to that group and can also listen. Receiving is asynchronous: each Begin
 * method starts a BeginReceive, and its callback re-arms it while isRunning is true, forming a
 * loop that Stop ends. Multicast messages are passed on only when they contain the filter string,
 * which Start may replace with a "filter" value from the development flag file. Start must run
 * first, because it creates both clients.
 */
using System;
using Crestron.SimplSharp;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
    /// <summary>
    /// Carries the client into the receive callbacks through IAsyncResult.AsyncState.
    /// </summary>
    public class UdpState
    {
        public UdpClient u;
        public IPEndPoint e;
    }

    public class SOLNOTECSsdp: IDisposable
    {
        public Action<string> onMCMessageReceived;
        public Action<string> onUCMessageReceived;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public bool isRunning { get; set; } = false;
        public Developing devFlags { get; set; }

        private string _mIp { get; set; } = "239.255.255.250";
        private int _mPort { get; set; } = 1900;
        private UdpClient _mClient { get; set; }

        private UdpClient _uClient { get; set; }
        private int _uPort { get; set; } = 57377;
        /// <summary>
        /// Default discovery filter; Start replaces it when the development file defines "filter".
        /// </summary>
        private string _filter { get; set; } = "solnotec-license-manager:device:license:1";

        public SOLNOTECSsdp()
        {
        }

        ///////////////////////////////////////////////////////////
        /// Behavior Receive Methods
        ///////////////////////////////////////////////////////////
        private void MCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCReceiverCB");

                var u = ((UdpState)(ar.AsyncState)).u;
                var e = ((UdpState)(ar.AsyncState)).e;

                //sender got disposed while receive operation was still in progress (we got a dead socket).
                if (u?.Client != null)
                {
                    // EndReceive fills the ref endpoint with the sender's address, which is then
                    // logged.
                    byte[] receiveBuffer = u?.EndReceive(ar, ref e);

                    string retString = Encoding.UTF8.GetString(receiveBuffer);
                    onConsole?.Invoke("SOLNOTECSsdp e:" + e.Address.ToString());
                    // Only datagrams containing the filter reach onMCMessageReceived; others are
                    // dropped, but the loop continues.
                    if (retString.Contains(_filter)) onMCMessageReceived?.Invoke(retString);
                }

                // Re-arms the receive until Stop clears isRunning. A receive still pending on a
                // closed socket ends in ObjectDisposedException or SocketException, which the
                // catches below swallow so shutdown stays quiet.
                if (isRunning) MCBegin();
            }
            catch (ObjectDisposedException)
            {
                // Do nothing
            }
            catch (SocketException)
            {
                // Do nothing
            }
            catch (Exception er)
            {
                onException?.Invoke("SOLNOTECSsdp MCReceiverCB", er);
            }
        }

        private void UCReceiverCB(IAsyncResult ar)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp UCReceiverCB");

                var u = ((UdpState)(ar.AsyncState)).u;
                var e = ((UdpState)(ar.AsyncState)).e;

                // Unlike the multicast path, every unicast datagram is forwarded without
                // filtering.
                if (u.Client != null)
                {
                    byte[] receiveBuffer = u.EndReceive(ar, ref e);
                    string retString = Encoding.UTF8.GetString(receiveBuffer);
                    onUCMessageReceived?.Invoke(retString);
                }

                if (isRunning) UCBegin();
            }
            catch (ObjectDisposedException)
            {
                // Do nothing
            }
            catch (SocketException)
            {
                // Do nothing
            }
            catch (Exception er)
            {
                onException?.Invoke("SOLNOTECSsdp UCReceiverCB", er);
            }
        }

        private void MCBegin()
        {
            try
            {
                onConsole?.Invoke("SOLNOTECSsdp MCBegin");
                IPEndPoint mEP = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                _mClient?.BeginReceive(MCReceiverCB, new UdpState() { u = _mClient });
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp MCBegin", e);
            }
        }

        private void UCBegin()
        {
            onConsole?.Invoke("SOLNOTECSsdp UCBegin");
            IPEndPoint uEP = new IPEndPoint(IPAddress.Any, _uPort);
            _uClient.BeginReceive(UCReceiverCB, new UdpState() { u = _uClient });
        }

        private SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Sends one M-SEARCH immediately, then again every 30 seconds on a repeating timer that
        /// replaces any earlier one; Stop disposes it. The retry argument is only logged.
        /// </summary>
        public void Search(bool retry)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Search {retry}");

            _timer?.Dispose();
            Search();

            _timer = new SOLNOTECTimer(30, true);
            _timer.onTimedout = Search;
        }
        ///////////////////////////////////////////////////////////
        /// Behavior Send Methods
        ///////////////////////////////////////////////////////////
        public void Search()
        {
            onConsole?.Invoke("SOLNOTECSsdp Search");

            // The ST header is "urn:" plus the current filter. MX 1 asks responders to answer
            // within one second, and the blank line ends the message.
            string message = "M-SEARCH * HTTP/1.1\r\n" +
                             $"HOST: {_mIp}:{_mPort}" + "\r\n" +
                             "MAN:   \"ssdp:discover\"\r\n" +
                             $"MX:    1\r\nST:    urn:{_filter}\r\n\r\n";
            Send(message);
        }

        /// <summary>
        /// Builds a 200 OK reply whose LOCATION carries an http scheme before ip:port. Like every
        /// message here, it is sent to the multicast group rather than directly to the requester.
        /// </summary>
        public void Respond(string ip, int port)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");

            string message = "HTTP/1.1 200 OK\r\n" +
                             "CACHE-CONTROL: max-age=3600\r\n" +
                             "ST:        solnotec-license-manager\r\n" +
                             "USN:       solnotec-license-manager\r\n" +
                             "SERVER:    SOLNOTEC License Manager\r\n" +
                             $"LOCATION:  http://{ip}:{port}" + "\r\n\r\n";

            onConsole?.Invoke("Respond: " + message);
            Send(message);
        }

        public void Notify(string ip, int port, string filter)
        {
            onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}:{filter}");

            // LOCATION here is plain ip:port without a scheme, the form that LicenseKey's
            // multicast handler splits on ':'.
            string message = "NOTIFY * HTTP/1.1\r\n" +
                             $"HOST:      {_mIp}:{_mPort}" + "\r\n" +
                             $"NT:        {filter}" + "\r\n" +
                             "NTS:       ssdp:alive\r\n" +
                             "USN:       solnotec-license-manager\r\n" +
                             "SERVER:    SOLNOTEC License Manager\r\n" +
                             $"LOCATION:  {ip}:{port}\r\n\r\n";

            onConsole?.Invoke(message ?? "");
            Send(message);
        }

        ///////////////////////////////////////////////////////////
        /// Behavior Common Methods
        ///////////////////////////////////////////////////////////
        public void Send(string message)
        {
            // Sends through the unicast client to the multicast group and logs the byte count. Any
            // failure is reported, including a call made before Start while _uClient is still
            // null.
            try
            {
                var datas = Encoding.UTF8.GetBytes(message);
                IPEndPoint multicast = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);

                int size = _uClient.Send(datas, datas.Length, multicast);
                onConsole?.Invoke($"SOLNOTECSsdp Send {size}");
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECSsdp Send", e);
            }
        }

        public void Start(bool mc = true, bool uc = false)
        {
            try
            {
                // Reads the development filter before binding, so the first search and filtering
                // use it. Loopback lets this device receive its own group traffic. isRunning is
                // set before the Begin calls so their callbacks re-arm; if a bind fails, it stays
                // false.
                onConsole?.Invoke($"SOLNOTECSsdp Start {mc}:{uc}");

                devFlags = new Developing();
                _filter = devFlags.getParameter("filter", "solnotec-license-manager:device:license:1");


                onConsole?.Invoke($"SOLNOTECSsdp Start {_mIp}:{_mPort}:{_filter}");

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

            // Clearing isRunning first stops the callbacks from re-arming before the sockets
            // close.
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
