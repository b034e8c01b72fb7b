/*
 * Wraps one UDP port for a peer at a given address. Start binds a UdpClient to that port, joins
 * the address as a multicast group when asked, and runs a dedicated thread that blocks on Receive.
 * Each datagram goes to onDataBytes and then, decoded as ASCII, to onDataString. Sending does not
 * use that client: each Send opens a short-lived socket and sends to the same address and port.
 * Stop aborts the thread and disposes the client.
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
        private UdpClient _client { get; set; }
        private Thread _thread { get; set; }
        private IPEndPoint _receiveEP { get; set; }
        private IPEndPoint _sendEP { get; set; }

        public Action<string> onConsole;
        public Action<string> onDataString;
        public Action<byte[]> onDataBytes;
        public Action<string, Exception> onException;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="multicast"></param>
        public SOLNOTECUdp(string ip, int port, bool multicast = false)
        {
            _ip = ip;
            _port = port;
            _multicast = multicast;
            _receiveEP = new IPEndPoint(IPAddress.Any, _port);
            // The address is parsed here, so a value that is not a literal IP throws from the
            // constructor.
            _sendEP = new IPEndPoint(IPAddress.Parse(_ip), _port);
        }

        /// <summary>
        /// Start the processing - set onConsole, onDataString, onDataBytes handlers
        /// </summary>
        public void Start()
        {
            try
            {
                onConsole?.Invoke(string.Format("SOLNOTECUdp Start {0}:{1}", _ip, _port));
                // Setting MulticastLoopback to false stops this host's own multicast sends from
                // coming back to the listener.
                _client = new UdpClient(_port) { DontFragment = true, MulticastLoopback = false };

                if(_multicast)
                    _client.JoinMulticastGroup(IPAddress.Parse(_ip));

                // Set the handlers before Start, because the thread calls them as soon as data
                // arrives.
                _thread = new Thread(new ThreadStart(onDataReceived));
                _thread.Start();
            }
            catch (Exception e)
            {
                onException?.Invoke("Network Listener Start", e);
            }
        }

        /// <summary>
        /// Stop the processing
        /// </summary>
        /// <remarks>
        /// Also done by Dispose()
        /// </remarks>
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECUdp Stop");

            _thread?.Abort();
            _client?.Dispose();
        }

        /// <summary>
        /// Dispose of the object
        /// </summary>
        /// <remarks>
        /// Stops processing if you forget to do so
        /// </remarks>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Received UDP ConnectorMessage method
        /// </summary>
        /// <remarks>
        /// Thread entrypoint.  Reads all incoming data and checks to see
        /// if it's our datagram and requires processing
        /// </remarks>
        private void onDataReceived()
        {
            onConsole?.Invoke("SOLNOTECUdp onDataReceived Started");

            IPEndPoint ep = new IPEndPoint(IPAddress.Any, _port);

            // The outer loop restarts receiving after a reported exception, so one failed receive
            // or handler does not end the thread.
            while (true)
            {
                try
                {
                    while(true)
                    {
                        // Receive blocks until a datagram arrives and sets ep to its sender, which
                        // is not passed on.
                        byte[] buffer = _client.Receive(ref ep);

                        onConsole?.Invoke(string.Format("SOLNOTECUdp onDataReceived {0}", buffer.Length));

                        onDataBytes?.Invoke(buffer);

                        // ASCII decoding turns any byte above 127 into "?"; onDataBytes still
                        // receives the raw bytes.
                        string message = Encoding.ASCII.GetString(buffer);

                        onDataString?.Invoke(message);
                    }
                }
                catch (ThreadAbortException)
                {
                    //Normal for restarts
                }
                catch (Exception e)
                {
                    onException?.Invoke("SOLNOTECUdp onDataReceived", e);
                }
            }
        }

        /// <summary>
        /// Send data string
        /// </summary>
        /// <param name="data"></param>
        public void Send(string data)
        {
            onConsole?.Invoke(string.Format("SOLNOTECUdp Send String {0}", data?.Length ?? 0));

            try
            {
                // A null string throws inside GetBytes and is reported through onException instead
                // of being raised.
                this.Send(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECUdp Send String", e);
            }
        }

        /// <summary>
        /// Send data bytes
        /// </summary>
        /// <param name="data"></param>
        public void Send(byte[] data)
        {
            onConsole?.Invoke(string.Format("SOLNOTECUdp Send Bytes {0}", data.Length));

            try
            {
                // A fresh socket per send means the datagram leaves from a system-chosen port, not
                // the bound listening port.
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
