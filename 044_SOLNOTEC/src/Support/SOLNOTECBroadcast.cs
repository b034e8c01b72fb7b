using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Represents the <see cref="SOLNOTECBroadcast"/>
    /// </summary>
    public class SOLNOTECBroadcast : IDisposable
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
        /// Gets or sets the onMessage <see cref="Action{string}"/>
        /// </summary>
        public Action<string> onMessage;

        /// <summary>
        /// Represents the <see cref="_port"/>
        /// </summary>
        private int _port;

        /// <summary>
        /// Represents the <see cref="_broadcast"/>
        /// </summary>
        private UdpClient _broadcast;

        /// <summary>
        /// Initializes a new instance of the <see cref="SOLNOTECBroadcast"/> class.
        /// </summary>
        /// <param name="port"> The port <see cref="int"/> </param>
        public SOLNOTECBroadcast(int port)
        {
            this._port = port;
            // The sending socket is not bound to a fixed port. Broadcast must be enabled, or
            // sending to the broadcast address throws.
            this._broadcast = new UdpClient
            {
                EnableBroadcast = true
            };
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
            this.onConsole?.Invoke("Broadcast Dispose");
            this._broadcast?.Dispose();
        }

        /// <summary>
        /// The Send
        /// </summary>
        /// <param name="message"> The message <see cref="string"/> </param>
        public void Send(string message)
        {
            try
            {
                this.onConsole?.Invoke(string.Format(@"Broadcast Send - port: ({0}) {1}", this._port, message));
                // The message is ASCII-encoded, so characters outside ASCII are sent as '?'.
                byte[] bytes = Encoding.ASCII.GetBytes(message);
                // Each send goes to the limited broadcast address on the configured port, so only
                // the local subnet receives it.
                this._broadcast.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, this._port));
                this.onConsole?.Invoke(string.Format(@"Broadcast Send port: ({0})", this._port));
            }
            catch (Exception ex)
            {
                // Send failures are reported through onException and never thrown to the caller.
                this.onException?.Invoke(@"Exception", ex);
            }
        }
    }
}
