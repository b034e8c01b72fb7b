/*
 * Sends text messages as UDP broadcasts on a fixed port. The constructor creates one
 * broadcast-enabled client, Send encodes each message and sends it to the limited broadcast
 * address, and Dispose releases the client. Failures are reported through the optional onException
 * delegate instead of being thrown.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast: IDisposable
    {
        private int _port;
        private UdpClient _client;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

        public SOLNOTECBroadcast(int port)
        {
            Port = port;
            // No local port is bound here; UdpClient binds to an ephemeral port on the first send.
            Client = new UdpClient { EnableBroadcast = true };
        }

        private int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        private UdpClient Client
        {
            get
            {
                return _client;
            }
            set
            {
                _client = value;
            }
        }

        public void Dispose()
        {
            onConsole?.Invoke("[SOLNOTECBroadcast] Dispose()");
            // After Dispose, a later Send throws ObjectDisposedException inside the try, so
            // onException receives it.
            Client?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke(string.Format("[SOLNOTECBroadcast] Send() port -> {0}, message -> {1}", Port, message));
                // ASCII encoding turns any character above 127 into '?', so the message length in
                // bytes equals its character count.
                byte[] sendBytes = Encoding.ASCII.GetBytes(message);
                Client.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Broadcast, Port));
                onConsole?.Invoke(string.Format("[SOLNOTECBroadcast] Send() done to port target -> {0}", Port));
            }
            catch (Exception ex)
            {
                onException?.Invoke("[SOLNOTECBroadcast] Send()", ex);
            }
        }
    }
}
