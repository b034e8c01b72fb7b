/*
 * Sends and receives UDP datagrams for one address and port, and can join a multicast group. The
 * constructor fixes the remote endpoint. Start binds a receiving UdpClient to the port and runs a
 * dedicated thread that blocks on Receive. That thread passes each datagram to onDataBytes and
 * then, ASCII-decoded, to onDataString. Each send uses a new socket and goes to the configured
 * address on the same port. Stop, also called by Dispose, aborts the thread and disposes the
 * receiver.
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
        // Delegates
        public Action<string> onConsole;
        public Action<string> onDataString;
        public Action<byte[]> onDataBytes;
        public Action<string, Exception> onException;

        // Local Variables
        private string _address;
        private int _port;
        private bool _multicast;

        // Private Properties
        private string _ip { get { return _address; } set { _address = value; } }
        private int _receiverPort { get { return _port; } set { _port = value; } }
        private bool _isMulticast { get { return _multicast; } set { _multicast = value; } }
        private UdpClient _receiver { get; set; }
        private Thread _thread { get; set; }
        private IPEndPoint _localEP { get; set; }
        private IPEndPoint _remoteEP { get; set; }

        public SOLNOTECUdp(string ip, int port, bool multicast = false)
        {
            _ip = ip;
            _receiverPort = port;
            _isMulticast = multicast;
            _localEP = new IPEndPoint(IPAddress.Any, _receiverPort);
            // IPAddress.Parse throws FormatException for text that is not an IP address, so a bad
            // ip fails here, before Start.
            _remoteEP = new IPEndPoint(IPAddress.Parse(_ip), _receiverPort);  //destination multicast IP and port address
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke(string.Format("starting udp listener @ {0}:{1}", _ip, _receiverPort));

                // Listens on every local interface; with MulticastLoopback off, this host's own
                // multicast sends are not delivered back to it.
                _receiver = new UdpClient(_receiverPort) { DontFragment = true, MulticastLoopback = false }; //binding udpClient to the receiver port

                //Join multicast group
                if (_isMulticast)
                {
                    _receiver.JoinMulticastGroup(IPAddress.Parse(_ip));
                }

                //Start listening for messages
                _thread = new Thread(new ThreadStart(ReceiverTask));
                _thread.Start();
            }
            catch (Exception ex)
            {
                onException?.Invoke("error starting", ex);
            }
        }
        public void Stop()
        {
            onConsole?.Invoke("stopping udp listener");

            // Both members are null-checked, so Stop before Start only logs.
            _thread?.Abort();
            _receiver?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        private void ReceiverTask()
        {
            onConsole?.Invoke("restarting readline thread");

            // Receive overwrites this with each datagram's sender.
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, _receiverPort);
            // The outer loop enters the receive loop again after a reported error, so one failed
            // Receive does not end listening.
            for (; ; )
            {
                try
                {
                    for (; ; )
                    {
                        Byte[] datagram = _receiver.Receive(ref remoteEP);
                        onConsole?.Invoke(string.Format("received {0} bytes via tcp", datagram.Length));

                        onDataBytes?.Invoke(datagram);    //pass received data.

                        //Encode the data - we need to send this to the consumer
                        String s = Encoding.ASCII.GetString(datagram);

                        // ASCII decoding turns bytes above 127 into '?', so binary payloads arrive
                        // intact only through onDataBytes.
                        onDataString?.Invoke(s);    //pass received data.  
                    }
                }
                catch (ThreadAbortException)
                {
                    //NO need to throw this one
                }
                catch (Exception ex)
                {
                    onException?.Invoke("readline error", ex);
                }
            }
        }

        public void Send(string data)
        {
            onConsole?.Invoke("sending " + data);

            try
            {
                // Text is sent as UTF-8, while received text is decoded as ASCII.
                Send(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception ex)
            {
                onException?.Invoke("stringSend error", ex);
            }
        }

        public void Send(byte[] data)
        {
            onConsole?.Invoke(string.Format("sending {0} bytes", data.Length));

            try
            {
                //Send method will send the multicast message
                Socket sendSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // Each call creates, uses and disposes its own socket, so sending does not need
                // Start to have run.
                sendSock.SendTo(data, _remoteEP);
                sendSock.Dispose();
            }
            catch (Exception ex)
            {
                onException?.Invoke("byteSend error", ex);
            }
        }
    }
}
