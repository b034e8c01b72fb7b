/*
 * Sends and receives UDP datagrams on one port for one address, optionally joining that address as
 * a multicast group. Start binds a UdpClient to the port on every local interface and runs a
 * dedicated thread that hands each datagram to onDataBytes and then, decoded as ASCII, to
 * onDataString. Send does not use that bound client: it opens a new socket for each datagram,
 * aimed at the constructor's address and port. Stop aborts the thread and disposes the client,
 * which also ends the receive loop.
 */
using Crestron.SimplSharp;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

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

            _receiveEP = new IPEndPoint(IPAddress.Any, _port);
            // IPAddress.Parse throws FormatException for an invalid ip here, outside any try, so a
            // bad address fails construction.
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
		}

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECUdp Start {_ip}:{_port}");
                _client = new UdpClient(_port) { DontFragment = true, MulticastLoopback = false };
                if (_multicast) _client.JoinMulticastGroup(IPAddress.Parse(_ip));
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
            // Receive overwrites remoteClient with each sender's endpoint; it is not passed on to
            // the callbacks.
            var remoteClient = new IPEndPoint(IPAddress.Any, _port);

            // The outer loop keeps listening after an error is reported. After Stop, a disposed
            // client ends the loop.
            while (true)
            {
                try
                {
                    while (true)
                    {
                        byte[] data = _client.Receive(ref remoteClient);
                        onConsole?.Invoke($"SOLNOTECUdp onDataReceived {data.Length}");
                        onDataBytes?.Invoke(data);

                        // ASCII decoding maps bytes above 127 to '?'; onDataBytes gets them
                        // unchanged.
                        string readString = Encoding.ASCII.GetString(data);
                        onDataString?.Invoke(readString);
                    }

                }
                catch (ThreadAbortException) 
                { 
                
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    onException?.Invoke("SOLNOTECUdp onDataReceived", ex);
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
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTECUdp Send String", ex);
            }
        }

        public void Send(byte[] data)
        {
            onConsole?.Invoke($"SOLNOTECUdp Send Bytes {data.Length}");
            try
            {
                // Each send opens and closes its own socket, so datagrams leave from an ephemeral
                // port rather than from the bound _port.
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                int result = socket.SendTo(data, _sendEP);

                socket.Dispose();

            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", ex);
            }
        }
    }
}
