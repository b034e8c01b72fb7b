/*
 * Opens a UDP socket bound to a port, optionally joined to a multicast group, and reads it on a
 * dedicated thread that raises onDataBytes and onDataString for each datagram. The same address
 * and port serve as both the group joined and the destination for sends. Send opens a short-lived
 * socket per call, while SendAsync uses the bound socket and so needs Start first. Stop aborts the
 * reading thread and disposes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECUdp : IDisposable
    {
        private string _ip { get; set; }
        private int _port { get; set; }
        private bool _multicast { get; set; }
        private bool _loopback { get; set; }
        private bool _broadcast { get; set; }
        private UdpClient _client { get; set; }
        private Thread _thread { get; set; }
        private IPEndPoint _receiveEP { get; set; }
        private IPEndPoint _sendEP { get; set; }

        public Action<string> onConsole;
        public Action<string> onDataString;
        public Action<IPEndPoint, byte[]> onDataBytes;
        public Action<string, Exception> onException;

        /// <summary>
        /// ip must parse as an address, or IPAddress.Parse throws here. Receiving listens on any
        /// local address and sending targets ip, both on the same port number.
        /// </summary>
        public SOLNOTECUdp(string ip, int port, bool multicast = false)
        {
            _ip = ip;
            _port = port;
            _multicast = multicast;

            _receiveEP = new IPEndPoint(IPAddress.Any, _port);
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        /// <summary>034's form (the licence manager's): loopback and broadcast set on the receiving socket.</summary>
        public SOLNOTECUdp(string ip, int port, bool loopback, bool multicast, bool broadcast)
            : this(ip, port, multicast)
        {
            _loopback = loopback;
            _broadcast = broadcast;
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTECUdp Start {0}:{1}", _ip, _port));
                // DontFragment is always set; loopback and broadcast come from the five-argument
                // constructor and stay false with the three-argument one.
                _client = new UdpClient(_port) { DontFragment = true, MulticastLoopback = _loopback, EnableBroadcast = _broadcast };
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

        /// <summary>
        /// The outer loop resumes receiving after any exception other than a thread abort, and
        /// onException reports it. The runtime re-raises a ThreadAbortException at the end of its
        /// catch, which ends the thread after Stop.
        /// </summary>
        private void onDataReceived()
        {
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");
            var ep = new IPEndPoint(IPAddress.Any, _port);
            while (true)
            {
                try
                {
                    while (true)
                    {
                        var data = _client.Receive(ref ep);
                        onConsole?.Invoke(string.Format("SOLNOTECUdp onDataReceived {0}", data.Length));

                        // Bytes go out first with the sender's endpoint, then the same datagram is
                        // decoded as ASCII for onDataString.
                        onDataBytes?.Invoke(ep, data);

                        var datatext = Encoding.ASCII.GetString(data);
                        onDataString?.Invoke(datatext);
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECUdp onDataReceived", e);
                }
            }
        }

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
        /// Each call creates, sends from and disposes its own socket, so sending works without
        /// Start and leaves from an ephemeral port rather than the bound one.
        /// </summary>
        public void Send(byte[] data)
        {
            onConsole?.Invoke(string.Format("SOLNOTECUdp Send Bytes {0}", data.Length));

            try
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.EnableBroadcast = _broadcast;
                var sent = socket.SendTo(data, _sendEP);
                socket.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", e);
            }
        }

        /// <summary>034's form: sends from the bound socket (its port, broadcast as set); Start must have run.</summary>
        public void SendAsync(byte[] data)
        {
            onConsole?.Invoke(string.Format("SOLNOTECUdp SendAsync Bytes {0}", data.Length));
            try
            {
                _client.SendAsync(data, data.Length, _sendEP);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp SendAsync Bytes ", e);
            }
        }
    }
}
