/*
 * Listens for UDP datagrams on one port, optionally as a member of a multicast group, and sends
 * datagrams to the same address and port. Start binds the UdpClient and starts a thread that loops
 * on Receive and hands each datagram to onDataBytes and then onDataString. Sends go through a
 * short-lived separate socket rather than the listening client. Stop, also run by Dispose, aborts
 * the receive thread and disposes the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace SOLNOTEC.Support {
    public class SOLNOTECUdp : IDisposable {
        public Action<string> onDataString;
        public Action<byte[]> onDataBytes;
        public Action<string, Exception> onException;
        public Action<string> onConsole;
        string _ip { get; set; }
        int _port { get; set; }
        bool _multicast { get; set; }
        UdpClient _client { get; set; }
        Thread _thread { get; set; }
        IPEndPoint _receiveEP { get; set; }
        IPEndPoint _sendEP { get; set; }


        /// <summary>
        /// IPAddress.Parse throws on an invalid ip here, outside any try/catch, so the error
        /// reaches the caller rather than onException.
        /// </summary>
        public SOLNOTECUdp(string ip, int port, bool multicast=false) {
            _ip = ip;
            _port = port;
            _multicast = multicast;
            _receiveEP = new IPEndPoint(IPAddress.Any, _port);
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECUdp Start {_ip}:{_port}");
                // Binding to _port on all interfaces fails if another socket holds that port; the
                // error goes to onException and no receive thread starts.
                _client = new UdpClient(_port) { DontFragment = true, MulticastLoopback=false };
                if (_multicast)
                    _client.JoinMulticastGroup(IPAddress.Parse(_ip));
                _thread = new Thread(new ThreadStart(onDataReceived));
                _thread.Start();
            }
            catch (Exception ex)
            {
                onException?.Invoke("Network Listener Start", ex);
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

        void onDataReceived()
        {
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");
            // Receive overwrites _ep with the sender's address for each datagram; the sender is
            // not passed on to the hooks.
            IPEndPoint _ep = new IPEndPoint(IPAddress.Any, _port);
            // After a ThreadAbortException the runtime raises the abort again at the end of its
            // catch, which ends the thread; other errors are reported and the outer loop calls
            // Receive again.
            while (true) {
                try {
                    while (true) {
                        byte[] buffer = _client.Receive(ref _ep);
                        onConsole?.Invoke($"SOLNOTECUdp onDataReceived {buffer.Length}");
                        onDataBytes?.Invoke(buffer);
                        // ASCII decoding turns every byte above 127 into '?', while Send encodes
                        // strings as UTF-8.
                        string s = Encoding.ASCII.GetString(buffer);
                        onDataString?.Invoke(s);
                    }
                }
                catch (ThreadAbortException) {
                }
                catch (Exception ex) {
                    onException?.Invoke("SOLNOTECUdp onDataReceived", ex);
                }
            }
        }

        public void Send(string data) {
            onConsole?.Invoke($"SOLNOTECUdp Send String {data}");
            try {
                Send(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception ex) {
                onException?.Invoke("SOLNOTECUdp Send String", ex);
            }
        }

        public void Send(byte[] data) {
            onConsole?.Invoke($"SOLNOTECUdp Send Bytes {data.Length}");
            try {
                // A new socket per send means the source port is picked by the system, not _port.
                Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                int bytes = sender.SendTo(data, _sendEP);
                sender.Dispose();  
            }
            catch (Exception ex) { 
                onException?.Invoke("SOLNOTECUdp Send Bytes ", ex);
            }
        }
    }
}
