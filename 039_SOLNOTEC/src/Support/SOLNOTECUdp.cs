/*
 * Provides a UDP endpoint bound to one port that both receives and sends. Start opens a UdpClient
 * on the port, joins the multicast group at the configured ip if asked, and starts a thread that
 * waits for datagrams. That thread passes each datagram, with the sender's endpoint, to
 * onDataBytes as raw bytes and then to onDataString as ASCII text. Send uses a fresh socket per
 * call, aimed at the given endpoint or by default the configured ip and port. SendAsync goes
 * through the bound client instead, so it needs Start, and errors are reported through
 * onException.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;

namespace SOLNOTEC.Support {
    public class SOLNOTECUdp : IDisposable {
        public Action<string> onConsole;
        public Action<IPEndPoint, string> onDataString;
        public Action<IPEndPoint, byte[]> onDataBytes;
        public Action<string, Exception> onException;

        private string _ip;
        private int _port;
        private bool _multicast;
        private bool _loopback;
        private bool _broadcast;
        private UdpClient mUdp;
        private Thread mThread;
        private IPEndPoint _anyEP;
        private IPEndPoint _ep;

        public SOLNOTECUdp(string ip, int port, bool loopback = false, bool multicast = false, bool broadcast = true) {
            this._ip = ip;
            this._port = port;
            this._multicast = multicast;
            this._loopback = loopback;
            this._broadcast = broadcast;

            this._anyEP = new IPEndPoint(IPAddress.Any, this._port);
            // The ip is parsed here, so an invalid address throws from the constructor rather than
            // from Start.
            this._ep = new IPEndPoint(IPAddress.Parse(this._ip), this._port);
        }
        public void Start() {
            try {
                onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Starting {this._ip}:{this._port}");
                // If the port is already in use this constructor throws, Start reports it through
                // onException, and no thread is started.
                this.mUdp = new UdpClient(this._port) {
                    DontFragment = true,
                    MulticastLoopback = this._loopback,
                    EnableBroadcast = this._broadcast,
                };

                if (this._multicast) {
                    onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Multicast Join Group");
                    // The second argument is the multicast time-to-live of 10 hops.
                    this.mUdp.JoinMulticastGroup(IPAddress.Parse(this._ip), 10);
                }

                this.mThread = new Thread(this.OnMessageReceived);
                this.mThread.Start();
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECUdp)} Exception:", ex);
            }
        }
        public void Stop() {
            onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Aborting");
            this.mThread?.Abort();
            this.mUdp?.Dispose();
        }
        public void Dispose() {
            this.Stop();
        }
        private void OnMessageReceived() {
            onConsole?.Invoke($"{nameof(SOLNOTECUdp)} OnMessageReceived");
            while (true) {
                try {
                    // The outer loop restarts reception after a caught exception, and the inner
                    // loop handles one datagram per pass.
                    while (true) {
                        UdpReceiveResult data = this.mUdp.ReceiveAsync().Result;
                        onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Message Received {data.Buffer.Length}");

                        // Both callbacks get the same endpoint, and the bytes are delivered before
                        // the string form.
                        if (onDataBytes != null) {
                            onDataBytes(data.RemoteEndPoint, data.Buffer);
                        }
                        // ASCII decoding turns any byte above 127 into "?".
                        string responseData = Encoding.ASCII.GetString(data.Buffer);

                        if (onDataString != null) {
                            onDataString(data.RemoteEndPoint, responseData);
                        }
                    }
                }
                catch (ThreadAbortException) {
                }
                catch (Exception ex) {
                    onException?.Invoke($"{nameof(SOLNOTECUdp)} Exception", ex);
                }
            }
        }
        public void Send(string data) {
            this.Send(data, this._ep);
        }
        /// <summary>
        /// The string overloads encode as UTF-8 and delegate to the byte overloads.
        /// </summary>
        public void Send(string data, IPEndPoint ep) {
            onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Send {data}");
            try {
                this.Send(Encoding.UTF8.GetBytes(data), ep);
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECUdp)} Exception", ex);
            }
        }
        public void Send(byte[] data) {
            this.Send(data, this._ep);
        }
        public void Send(byte[] data, IPEndPoint ep) {
            onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Send {data.Length} bytes");
            try {
                // A new socket is made per send, with broadcast permission copied from the
                // constructor flag. Sending therefore works without Start, and the datagram leaves
                // from an ephemeral port rather than the bound one.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
                    socket.EnableBroadcast = this._broadcast;
                    socket.SendTo(data, ep);
                }
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECUdp)} Exception", ex);
            }
        }
        public void SendAsync(string data) {
            onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Send {data}");
            try {
                this.SendAsync(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECUdp)} Exception", ex);
            }
        }
        public void SendAsync(byte[] data) {
            onConsole?.Invoke($"{nameof(SOLNOTECUdp)} Send {data.Length} bytes");
            try {
                // The task returned by SendAsync is not awaited, and the call needs the client
                // created by Start and always targets the configured endpoint.
                mUdp.SendAsync(data, data.Length, this._ep);
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECUdp)} Exception", ex);
            }
        }
    }
}
