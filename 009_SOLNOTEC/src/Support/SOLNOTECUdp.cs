/*
 * Sends and receives UDP datagrams on one port number, optionally as a member of a multicast
 * group. The constructor parses the address, so an invalid one throws there. Start binds a
 * UdpClient and starts a thread that blocks on Receive and raises onDataBytes with each datagram,
 * then onDataString with its ASCII text. Sends go through a separate short-lived socket to the
 * same address and port. Stop and Dispose abort the thread and release the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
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
            // Sends always go to the configured address on the same port number that Start listens
            // on.
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECUdp Start {_ip}:{_port}");
                // Binds the local listening port to the same number as the remote one, so two
                // peers using this class must share a port.
                _client = new UdpClient(_port);
                _client.DontFragment = true;
                // With loopback off, this host doesn't receive its own multicast sends back.
                _client.MulticastLoopback = false;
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

        private void onDataReceived()
        {
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");
            // Receive overwrites this with the address and port of each datagram's sender.
            IPEndPoint IPep = new IPEndPoint(IPAddress.Any, _port);
            while (true)
            {
                try
                {
                    // The inner loop receives datagrams. The outer loop resumes receiving after an
                    // exception from Receive or a handler, once it has been reported to
                    // onException.
                    while (true)
                    {
                        byte[] data = _client.Receive(ref IPep);
                        onConsole?.Invoke($"SOLNOTECUdp onDataReceived {data.Length}");
                        onDataBytes?.Invoke(data);
                        // In ASCII decoding, bytes above 127 become '?', while onDataBytes still
                        // gets the raw bytes.
                        string strData = System.Text.Encoding.ASCII.GetString(data);
                        onDataString?.Invoke(strData);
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
                // Send(byte[]) catches its own errors, so this handler mostly sees encoding
                // failures such as null data.
                Send(System.Text.Encoding.UTF8.GetBytes(data));
            } catch( Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send String", e);
            }
        }

        public void Send(byte[] data)
        {
            onConsole?.Invoke($"SOLNOTECUdp Send Bytes {data.Length}");
            try
            {
                // A new socket is created for every datagram, not the listening _client, so the
                // datagram leaves from a system-assigned port rather than _port.
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                int sent = socket.SendTo(data, _sendEP);
                socket.Dispose();
            } catch (Exception e )
            {
                onException?.Invoke("SOLNOTECUdp Send Bytes ", e);
            }
        }

    }
}
