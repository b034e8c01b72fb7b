/*
 * Sends ASCII text as UDP broadcasts to one port through a single UdpClient with broadcasting
 * enabled. Send failures go to onException instead of propagating, and Dispose releases the
 * client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support {
    public class SOLNOTECBroadcast : IDisposable {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

        private int _port;
        private UdpClient _client;

        public SOLNOTECBroadcast(int port) {
            this._port = port;
            this._client = new UdpClient() { EnableBroadcast = true };
        }
        public void Dispose() {
            onConsole?.Invoke($"{nameof(SOLNOTECBroadcast)} Dispose");
            this._client?.Dispose();
        }
        public void Send(string message) {
            try {
                onConsole?.Invoke($"{nameof(SOLNOTECBroadcast)} Send:Port={this._port}, Data={message}");
                // Non-ASCII characters become "?" under ASCII encoding.
                var dataBytes = Encoding.ASCII.GetBytes(message);
                this._client.Send(dataBytes, dataBytes.Length, new IPEndPoint(IPAddress.Broadcast, this._port));
                onConsole?.Invoke($"{nameof(SOLNOTECBroadcast)} Message sent on port:{this._port}");
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECBroadcast)} Exception", ex);
            }
        }
    }
}
