/*
 * Sends text as UDP broadcasts to a fixed port. The constructor makes a client with broadcasting
 * on, Send encodes the text and sends it to the broadcast address, and Dispose closes the client.
 * Send errors go to onException instead of being thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
/******************************************************************************/
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
/******************************************************************************/
namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

        private int _port;
        private UdpClient _client;

        public SOLNOTECBroadcast(int port)
        {
            _port = port;

            _client = new UdpClient
            {
                EnableBroadcast = true
            };
        }

        public void Dispose()
        {
            onConsole?.Invoke($"Dispose()");

            _client?.Dispose();

            return;
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke($"Send() UDP Broadcasting on port='{_port}' message='{message}'");

                // ASCII encoding turns any character above 0x7F into '?'.
                byte[] data = Encoding.ASCII.GetBytes(message);

                _client.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, _port));

                onConsole?.Invoke($"Client connected to port='{_port}'.");
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Send ", ex);
            }
            return;
        }
    }
}
