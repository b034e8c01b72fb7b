/*
 * Sends text as UDP broadcast datagrams to one port through a single broadcast-enabled client that
 * is made in the constructor and released by Dispose. Logging and errors go through optional
 * callbacks, so Send reports failures instead of throwing.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Sockets;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

        private int _port;
        private UdpClient _udpClient;

        public SOLNOTECBroadcast(int port)
        {
            setPort(port);
            setUdpClient(new UdpClient() { EnableBroadcast = true });
        }

        private int port
        {
            get { return _port; }
        }

        private void setPort(int port)
        {
            _port = port;
        }

        private UdpClient udpClient
        {
            get { return _udpClient; }
        }

        private void setUdpClient(UdpClient udpClient)
        {
            _udpClient = udpClient;
        }

        public void Dispose()
        {
            onConsole?.Invoke("Support.SOLNOTECBroadcast: Disposing of connection..");

            this.udpClient?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke(string.Format("Support.SOLNOTECBroadcast: Preparing packet for port ({0}) w/message data ({1})", this.port, message));

                // ASCII encoding turns each character outside 0 to 127 into a question mark.
                byte[] bytes = Encoding.ASCII.GetBytes(message);

                // The limited broadcast address keeps the datagram on the local network segment,
                // and a port outside 0 to 65535 throws here and is passed to onException.
                this.udpClient.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, this.port));

                onConsole?.Invoke(string.Format("Support.SOLNOTECBroadcast: Packet sent on port ({0})", this.port));
            }
            catch (Exception e) { onException?.Invoke("Support.SOLNOTECBroadcast.Send", e); }
        }
    }
}
