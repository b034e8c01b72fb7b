/*
 * Sends text messages as UDP broadcasts on a fixed port. The constructor creates a
 * broadcast-enabled client for the port. Each Send encodes the text as ASCII, sends it to the
 * broadcast address, and reports progress through onConsole and failures through onException
 * instead of throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        public Action<String> onConsole;
        public Action<String, Exception> onException;
        public Action<String> onMessage;

        private Int32 _port { get; set; }
        private UdpClient _client { get; set; }

        public SOLNOTECBroadcast(Int32 port)
        {
            _port = port;
            _client = new UdpClient() { EnableBroadcast = true };
        }
        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECBroadcast Dispose");
            _client?.Dispose();
        }

        public void Send(String message)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECBroadcast Send {_port} [{message}]");
                var payload = Encoding.ASCII.GetBytes(message);
                _client.Send(payload, payload.Length, new IPEndPoint(IPAddress.Broadcast, _port));
                onConsole?.Invoke($"SOLNOTECBraodcast message sent to Port: {_port}.");
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECBroadcast Send", e);
            }
        }
    }
}
