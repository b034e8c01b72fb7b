/*
 * Listens for UDP datagrams on one port and sends strings or bytes to a fixed ip and the same
 * port. Start binds a UdpClient, optionally joins the ip as a multicast group and starts a
 * dedicated thread that blocks on Receive. Each datagram goes to onDataBytes and then, decoded as
 * ASCII, to onDataString. Sending uses a new socket for each call rather than the listening
 * client. Stop aborts the thread and disposes the client.
 */
using Crestron.SimplSharp;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Socket = System.Net.Sockets.Socket;

namespace SOLNOTEC.Support
{
    public class SOLNOTECUdp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string> onDataString;
        public Action<byte[]> onDataBytes;
        public Action<string, Exception> onException;

        private string _ip { get; set; }
        private int _port { get; set; }
        private bool _multicast { get; set; }
        private UdpClient _client { get; set; }
        private Thread _thread { get; set; }
        private IPEndPoint _receiveEP { get; set; }
        private IPEndPoint _sendEP { get; set; }

        public SOLNOTECUdp(string ip, int port, bool multicast = false)
        {
            _ip = ip;
            _port = port;
            _multicast = multicast;

            // The receive endpoint accepts any address; the send endpoint targets the given ip. A
            // malformed ip makes IPAddress.Parse throw here in the constructor.
            _receiveEP = new IPEndPoint(IPAddress.Any, _port);
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECUdp Start {_ip}:{_port}");
                // MulticastLoopback false keeps this client from receiving its own multicast
                // sends, and DontFragment marks outgoing datagrams as not to be fragmented.
                _client = new UdpClient(_port) { DontFragment = true, MulticastLoopback = false };
                if (_multicast) _client.JoinMulticastGroup(IPAddress.Parse(_ip));

                _thread = new Thread(onDataReceived);
                _thread.Start();
            }
            catch (Exception e)
            {
                onException?.Invoke("Network Listener Start", e);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECUdp Stop");
            _thread?.Abort();
            _client?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        ///////////////////////////////////////////////////////////
        /// Returning Responses
        ///////////////////////////////////////////////////////////
        private void onDataReceived()
        {
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");
            IPEndPoint ip = new IPEndPoint(IPAddress.Any, _port);
            // Any exception other than a thread abort is reported, and the outer loop goes back to
            // receiving.
            while (true)
            {
                try
                {
                    while (true)
                    {
                        byte[] data = _client.Receive(ref ip);

                        onConsole?.Invoke($"SOLNOTECUdp onDataReceived {data.Length}");

                        onDataBytes?.Invoke(data);

                        // Decoding as ASCII turns any byte above 127 into '?', although Send
                        // encodes UTF-8.
                        string message = Encoding.ASCII.GetString(data);
                        onDataString?.Invoke(message);
                    }
                }
                catch (ThreadAbortException)
                {
                    // do nothing
                }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECUdp onDataReceived", e);
                }
            }
        }

        ///////////////////////////////////////////////////////////
        /// Send Commands
        ///////////////////////////////////////////////////////////
        public void Send(string data)
        {
            onConsole?.Invoke("SOLNOTECUdp Send String " + data);
            try
            {
                Send(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send String", e);
            }
        }

        /// <summary>
        /// Each call opens, uses and disposes its own IPv4 datagram socket aimed at _sendEP, so
        /// sending does not depend on Start. Failures are reported, not thrown.
        /// </summary>
        public void Send(byte[] data)
        {
            onConsole?.Invoke($"SOLNOTECUdp Send Bytes {data.Length}");
            try
            {
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                int size = s.SendTo(data, _sendEP);
                s.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", e);
            }
        }
    }
}
