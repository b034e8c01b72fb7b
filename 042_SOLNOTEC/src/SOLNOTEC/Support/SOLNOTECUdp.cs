/*
 * Pairs a UDP listener and sender on one port and one target address. Start binds a client on that
 * port, joins the multicast group when asked, and starts a thread that hands each datagram to the
 * callbacks, first as raw bytes and then as ASCII text. Send encodes text as UTF-8 and uses a new
 * socket each time; SendAsync uses the bound client, so it needs Start first. Stop, also called by
 * Dispose, aborts the thread and disposes the client.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECUdp : IDisposable
    {
        #region actions

        public Action<string> onConsole;
        public Action<IPEndPoint, string> onDataString;
        public Action<IPEndPoint, byte[]> onDataBytes;
        public Action<string, Exception> onException;

        #endregion

        #region properties

        string _ip;
        int _port;
        bool _loopback;
        bool _multicast;
        bool _broadcast;

        UdpClient _udpClient;
        Thread _thread;

        IPEndPoint _ipEPLocal;
        IPEndPoint _ipEPRemote;

        #endregion

        public SOLNOTECUdp(string ip, int port, bool loopback = false, bool multicast = false, bool broadcast = true)
        {
            _ip = ip;
            _port = port;
            _multicast = multicast;
            _loopback = loopback;
            _broadcast = broadcast;

            _ipEPLocal = new IPEndPoint(IPAddress.Any, _port);
            // IPAddress.Parse throws on text that is not an address, and this constructor does not
            // catch it.
            _ipEPRemote = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"try to init udp client send |{_ip}|, listen to |{_port}|");

                // Binds to the port on every local interface; if that fails, the exception is
                // reported and no receive thread is started.
                _udpClient = new UdpClient(_port)
                {
                    DontFragment = true,
                    MulticastLoopback = _loopback,
                    EnableBroadcast = _broadcast
                };

                // join if multicast is true
                if (_multicast)
                {
                    onConsole?.Invoke("is a multicast ip");
                    // The second argument is the multicast time-to-live.
                    _udpClient.JoinMulticastGroup(IPAddress.Parse(_ip), 10);
                }

                // A foreground thread, so it keeps the process running until Stop aborts it.
                _thread = new Thread(new ThreadStart(ReceiveMessages));
                _thread.Start();
            }
            catch (Exception e) { onException?.Invoke($"", e); }
        }

        public void Stop()
        {
            onConsole?.Invoke($"stop udp, send and listen, and remove thread");
            _thread?.Abort();
            _udpClient?.Dispose();
        }

        public void Dispose() { Stop(); }

        void ReceiveMessages()
        {
            onConsole?.Invoke($"receive messages once!");

            // The outer loop restarts receiving after any reported error; a thread abort is
            // rethrown at the end of its catch and so ends the loop.
            while (true)
            {
                try
                {
                    while (true)
                    {
                        // Result blocks this thread until a datagram arrives; a failure comes
                        // wrapped in an AggregateException.
                        UdpReceiveResult udpReceiveResult = _udpClient.ReceiveAsync().Result;
                        onConsole?.Invoke($"data with lenght |{udpReceiveResult.Buffer.Length}|");

                        onDataBytes?.Invoke(udpReceiveResult.RemoteEndPoint, udpReceiveResult.Buffer);

                        String returnData = Encoding.ASCII.GetString(udpReceiveResult.Buffer);
                        onDataString?.Invoke(udpReceiveResult.RemoteEndPoint, returnData);
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    onException?.Invoke($"receive_throwing", e);
                }
            }
        }

        public void Send(string data) { Send(data, _ipEPRemote); }
        public void Send(string data, IPEndPoint ep)
        {
            onConsole?.Invoke($"send data |" + data);
            try { Send(Encoding.UTF8.GetBytes(data), ep); }
            catch (Exception e) { onException?.Invoke($"send_with_ep", e); }
        }

        public void Send(byte[] data) { Send(data, _ipEPRemote); }
        public void Send(byte[] data, IPEndPoint ep)
        {
            onConsole?.Invoke($"send data |{data.Length}|");
            // Sends from a new socket that the using block closes, so the source port is not
            // _port; broadcast destinations are allowed only when _broadcast is true.
            try { using (Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) { _socket.EnableBroadcast = _broadcast; _socket.SendTo(data, ep); } }
            catch (Exception e) { onException?.Invoke($"sendbytes_with_ep", e); }
        }

        public void SendAsync(string data)
        {
            onConsole?.Invoke($"send data |" + data);
            try { SendAsync(Encoding.UTF8.GetBytes(data)); }
            catch (Exception e) { onException?.Invoke($"send_with_ep", e); }
        }
        public void SendAsync(byte[] data)
        {
            onConsole?.Invoke($"send data |{data.Length}|");
            // The returned task is not awaited, so the catch sees only exceptions thrown while
            // starting the send, such as when Start has not yet created the client.
            try { _udpClient.SendAsync(data, data.Length, _ipEPRemote); }
            catch (Exception e) { onException?.Invoke($"sendbytes_with_ep", e); }
        }
    }
}
