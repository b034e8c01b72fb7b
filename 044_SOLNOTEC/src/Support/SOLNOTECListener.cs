using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Represents the <see cref="SOLNOTECListener"/>
    /// </summary>
    public class SOLNOTECListener : IDisposable
    {
        /// <summary>
        /// Gets or sets the onConsole <see cref="Action{string}"/>
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Gets or sets the onException <see cref="Action{string, Exception}"/>
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Gets or sets the onMessageReceived <see cref="Action{string}"/>
        /// </summary>
        public Action<string> onMessageReceived;

        /// <summary>
        /// Represents the _port
        /// </summary>
        private int _port;

        /// <summary>
        /// Represents the _listener
        /// </summary>
        private UdpClient _listener;

        /// <summary>
        /// Represents the _receive
        /// </summary>
        private Thread _receive;

        /// <summary>
        /// Initializes a new instance of the <see cref="SOLNOTECListener"/> class.
        /// </summary>
        /// <param name="port"> The port <see cref="int"/> </param>
        public SOLNOTECListener(int port)
        {
            this._port = port;
            this._listener = new UdpClient();
            // ExclusiveAddressUse is turned off before the bind, so other sockets can share the
            // same port.
            this._listener.ExclusiveAddressUse = false;
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
            this.onConsole?.Invoke("---- SOLNOTECListener Dispose ----");
            this.Stop();
        }

        /// <summary>
        /// Start the UdpClient Listener
        /// </summary>
        public void Start()
        {
            try
            {
                this.onConsole?.Invoke(string.Format(@"Listener Start - port: ({0})", this._port));
                // The bind runs once. Start cannot be called again after a failure or after Stop,
                // because Stop disposes the client.
                this._listener.Client.Bind(new IPEndPoint(IPAddress.Any, this._port));
                this._receive = new Thread(this.ReceiveData);
                // The receive loop runs on its own thread, so onMessageReceived is raised off the
                // caller's thread.
                this._receive.Start();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(@"Listener Exception", ex);
            }
        }

        /// <summary>
        /// Stop the UdpClient Listener
        /// </summary>
        public void Stop()
        {
            this.onConsole?.Invoke(@"Listener Stop");
            // Abort ends the blocking receive thread. Disposing the client after that also makes
            // any pending Receive throw.
            this._receive?.Abort();
            this._listener?.Dispose();
        }

        /// <summary>
        /// Receive Data
        /// </summary>
        void ReceiveData()
        {
            try
            {
                this.onConsole?.Invoke(string.Format(@"ReceiveData port: ({0})", this._port));
                while (true)
                {
                    IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    // Receive blocks until a datagram arrives, and its sender is then written into
                    // RemoteIpEndPoint.
                    byte[] receiveBytes = this._listener.Receive(ref RemoteIpEndPoint);
                    string receivedMessage = Encoding.ASCII.GetString(receiveBytes);

                    this.onConsole?.Invoke(string.Format(@"{0} received from {1}", receivedMessage, RemoteIpEndPoint));

                    this.onMessageReceived?.Invoke(receivedMessage);
                }
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                this.onException?.Invoke(@"Listener Exception", ex);
            }
            finally
            {
                this._listener.Close();
            }
        }

    }
}
