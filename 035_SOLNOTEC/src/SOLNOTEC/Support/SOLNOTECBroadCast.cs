/*
 * Sends strings as ASCII UDP datagrams to the limited broadcast address on the port given at
 * construction. It only sends and never receives; send failures go to onException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
		public Action<string> onMessage;

        private int port;
        private UdpClient udpClientSend;

        public SOLNOTECBroadcast(int port)
        {
            this.port = port;
            this.udpClientSend = new UdpClient() { EnableBroadcast = true };
        }
        public void Dispose()
        {
            onConsole?.Invoke(Strings.message18);
            udpClientSend?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke(string.Format(Strings.message2, port, message));

                // Encoding.ASCII replaces any character outside 0–127 with '?'.
                Byte[] sendBytes = Encoding.ASCII.GetBytes(message);
                udpClientSend.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Broadcast, port));

                onConsole?.Invoke(string.Format(Strings.message3, port));
            }
            catch (Exception e)
            {
                onException?.Invoke(Strings.message22, e);
            }
        }
    }
}
