/*
 * Sends and receives UDP datagrams on one port, optionally joined to a multicast group and with
 * broadcast enabled. Start binds a UdpClient to the port, joins the group at the configured
 * address when multicast is set, and starts a background thread that raises onDataBytes and then
 * onDataString (UTF-8 decoded) for each datagram. Send overloads default to the configured address
 * and port. Stop closes the socket, which unblocks the receive thread, and waits briefly for it to
 * exit. _isRunning makes repeated Start or Stop calls log and return.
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
        public Action<string> onConsole;
        public Action<IPEndPoint, string> onDataString;
        public Action<IPEndPoint, byte[]> onDataBytes;
        public Action<string, Exception> onException;

        private string _ip { get; set; }
        private int _port { get; set; }
        private bool _multicast { get; set; }
        private bool _loopback { get; set; }
        private bool _broadcast { get; set; }
        private UdpClient _client { get; set; }
        private Thread _thread { get; set; }
        private IPEndPoint _sendEP { get; set; }
        private IPEndPoint _receiveEP;
        /// <summary>
        /// Volatile because the receive thread reads it while Stop writes it from another thread.
        /// </summary>
        private volatile bool _isRunning;

        public SOLNOTECUdp(string ip, int port, bool loopback = false, bool multicast = false, bool broadcast = true)
        {
            _ip = ip;
            _port = port;
            _multicast = multicast;
            _loopback = loopback;
            _broadcast = broadcast;

            // Listens to any source on the port; Receive overwrites this field with each sender's
            // endpoint, and handlers are given that same instance.
            _receiveEP = new IPEndPoint(IPAddress.Any, _port);
            // IPAddress.Parse accepts only a literal address, so a host name throws here, in the
            // constructor.
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        public void Start()
        {
            try
            {
                if (_isRunning)
                {
                    onConsole?.Invoke($"SOLNOTECUdp Start ignored (already running) {_ip}:{_port}");
                    return;
                }

                onConsole?.Invoke($"SOLNOTECUdp Start {_ip}:{_port}");
                // Bound to the same port it sends to, so outgoing datagrams also leave from that
                // port.
                _client = new UdpClient(_port)
                {
                    DontFragment = true,
                    MulticastLoopback = _loopback,
                    EnableBroadcast = _broadcast
                };

                if (_multicast)
                {
                    onConsole?.Invoke("SOLNOTECUdp Joined Multicast");
                    // The second argument sets the multicast time-to-live to 10 hops.
                    _client.JoinMulticastGroup(IPAddress.Parse(_ip), 10);
                }

                // Set before the thread starts so the receive loop's condition already holds.
                _isRunning = true;

                _thread = new Thread(onDataReceived) { IsBackground = true, Name = "SOLNOTECUdp" };
                _thread.Start();
            }
            catch (Exception e)
            {
                onException?.Invoke("Network Listener Start", e);
            }
        }

        public void Stop()
        {
            try
            {
                if (!_isRunning)
                {
                    onConsole?.Invoke("SOLNOTECUdp Stop ignored (not running)");
                    return;
                }

                onConsole?.Invoke("SOLNOTECUdp Stop");
                _isRunning = false;

                // Closing the socket is what makes the blocked Receive call return with an
                // exception.
                try { _client?.Close(); } catch { }
                try { _client?.Dispose(); } catch { }
                _client = null;

                if (_thread != null && _thread.IsAlive)
                {
                    // Waits at most 500 ms; a thread still running after that is dropped, and
                    // since it is a background thread it does not keep the process alive.
                    try { _thread.Join(500); } catch { }
                }
                _thread = null;
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Stop", e);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void onDataReceived()
        {
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");
            while (_isRunning)
            {
                // Closing the socket makes Receive throw ObjectDisposedException, which always
                // ends the loop, or SocketException, which ends it only once _isRunning is false.
                // During normal running a SocketException is skipped silently and receiving
                // continues.
                try
                {
                    byte[] data = _client.Receive(ref _receiveEP);
                    onConsole?.Invoke($"SOLNOTECUdp onDataReceived {data.Length}");
                    onDataBytes?.Invoke(_receiveEP, data);
                    string message = Encoding.UTF8.GetString(data);
                    onDataString?.Invoke(_receiveEP, message);
                }
                catch (ObjectDisposedException) { break; }     // closed
                catch (SocketException) { if (!_isRunning) break; }     // closed
                catch (Exception e) { onException?.Invoke("SOLNOTECUdp onDataReceived", e); }
            }
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Stopped");
        }

        public void Send(string data)
        {
            Send(data, _sendEP);
        }

        public void Send(string data, IPEndPoint ep)
        {
            onConsole?.Invoke("SOLNOTECUdp Send String " + data);
            try
            {
                Send(Encoding.UTF8.GetBytes(data), ep);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send String", e);
            }
        }

        public void Send(byte[] data)
        {
            Send(data, _sendEP);
        }
        public void Send(byte[] data, IPEndPoint ep)
        {
            onConsole?.Invoke($"SOLNOTECUdp Send Bytes {data.Length}::{_sendEP}");
            try
            {
                onConsole?.Invoke($"SOLNOTECUdp Send Bytes {data.Length}::{ep}");
                // Before Start or after Stop, _client is null and the datagram is skipped without
                // error.
                _client?.Send(data, data.Length, ep);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", e);
            }
        }

        public void SendAsync(string data)
        {
            onConsole?.Invoke($"SOLNOTECUdp Send String {data}");
            try
            {
                SendAsync(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send String", e);
            }
        }
        public void SendAsync(byte[] data)
        {
            onConsole?.Invoke($"SOLNOTECUdp SendAsync Bytes {data.Length}::{_sendEP}");
            try
            {
                // The returned task is not awaited, so the catch sees only failures thrown before
                // the send is under way.
                _client?.SendAsync(data, data.Length, _sendEP);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", e);
            }
        }
    }
}
