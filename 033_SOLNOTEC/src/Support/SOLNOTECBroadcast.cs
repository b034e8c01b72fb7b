/*
 * Sends ASCII text as UDP broadcast datagrams to the port given at construction, using one
 * broadcast-enabled UdpClient that Dispose releases.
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
        private int _Port { get; set; }
        private UdpClient _UdpClient { get;set; }
        public SOLNOTECBroadcast(int port)
        {
            this._Port = port;
            // Without EnableBroadcast, sending to the broadcast address is refused.
            this._UdpClient = new UdpClient {EnableBroadcast = true };
        }

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECBroadcast->Dispose");
            this._UdpClient?.Dispose();
        }

        /// <param name="message"></param>
        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke(string.Format(@"broadcast->{0}:{1}", this._Port,message));
                var _broadcast = Encoding.ASCII.GetBytes(message);
                // Each message goes to the limited broadcast address on the same port. Send
                // failures are reported through onException and are not thrown to the caller.
                this._UdpClient.Send(_broadcast, _broadcast.Length, new IPEndPoint(IPAddress.Broadcast, this._Port));
                onConsole?.Invoke(string.Format(@"broadcast-sent->{0}", this._Port));
            }
            catch (Exception ex)
            {
                onException?.Invoke("Send", ex);
            }
        }
    }
}
