/*
 * Sends ASCII text as UDP broadcast datagrams to one port, using a single UdpClient created with
 * broadcasting enabled in the constructor and released in Dispose. Logging and errors go out
 * through optional delegates that callers attach. Send catches any failure and reports it through
 * onException instead of throwing.
 */
#region Using Directives

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

#endregion

namespace SOLNOTEC.Support
{
	public class SOLNOTECBroadcast : IDisposable
	{
        #region Class Memebers

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

        #region Private

        private int port;
        private UdpClient udpClient = null;
        #endregion

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// SOLNOTECBroadcast Constructor
        /// </summary>
        public SOLNOTECBroadcast(int port)
        {
            Port = port;
            // EnableBroadcast is needed, or the socket refuses to send to the broadcast address.
            UDPClient = new UdpClient() { EnableBroadcast = true };
        }

        #endregion

        #region Private Getters & Setters

        /// <summary>
        /// Gets for port
        /// </summary>
        private int Port { get => port; set => port = value; }

        /// <summary>
        /// Gets for UDPClient
        /// </summary>
        private UdpClient UDPClient { get => udpClient; set => udpClient = value; }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposes UDPClient
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Broadcast, Dispose: Closing");
            // After disposal, a later Send fails, and that exception is caught and reported there.
            UDPClient?.Dispose();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method sends a message over UDP
        /// </summary>
        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke($"Transmit: {Port} {message}");

                // ASCII encoding turns each non-ASCII character into '?'.
                var b = Encoding.ASCII.GetBytes(message);
                UDPClient.Send(b, b.Length, new IPEndPoint(IPAddress.Broadcast, Port));

                onConsole?.Invoke($"{Port} Sent!");
            }
            catch (Exception e) { onException?.Invoke("Broadcast send exception", e); }
        }

        #endregion
    }
}
