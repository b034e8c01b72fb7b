/*
 * Sends ASCII text as UDP datagrams to the broadcast address on one fixed port, reporting progress
 * and errors through optional callbacks.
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

        private int _port { get; set; }
        private UdpClient _client { get; set; }

        public SOLNOTECBroadcast(int port)
        {
            _port = port;
            // EnableBroadcast has to be set, or sends to the broadcast address are refused by the
            // socket.
            _client = new UdpClient
            {
                EnableBroadcast = true,
            };
        }

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECBroadcast Dispose");
            _client?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECBroadcast Send {_port} [{message}]");
                var bytes = Encoding.ASCII.GetBytes(message);

                // Each call builds a new endpoint on the limited broadcast address with the port
                // given to the constructor.
                _client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, _port));
                onConsole?.Invoke($"SOLNOTECBraodcast message sent to Port: {_port}.");
            }
            catch (Exception ex)
            {
                // Send failures go to onException instead of being thrown, so callers get no
                // signal if no handler is set.
                onException?.Invoke("SOLNOTECBroadcast Send", ex);
            }
        }
    }
}
