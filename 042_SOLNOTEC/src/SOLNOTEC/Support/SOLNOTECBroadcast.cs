/*
 * Sends text as ASCII-encoded UDP datagrams to the limited broadcast address on one fixed port.
 * Send reports failures through onException instead of throwing, and Dispose releases the client.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        #region actions

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

        #endregion

        #region properties

        private int _port;
        private UdpClient _udpClient;

        #endregion

        public SOLNOTECBroadcast(int port)
        {
            _port = port;
            _udpClient = new UdpClient() { EnableBroadcast = true };
        }

        #region IDisposable Support

        public void Dispose()
        {
            onConsole?.Invoke($"");
            _udpClient?.Dispose();
        }

        #endregion

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke($"send to |{_port}| |{message}|");
                byte[] msg = Encoding.ASCII.GetBytes(message);
                _udpClient.Send(msg, msg.Length, new IPEndPoint(IPAddress.Broadcast, _port));
                onConsole?.Invoke($"sent to |{_port}|");
            }
            catch (Exception e)
            {
                onException?.Invoke($"", e);
            }
        }
    }
}
