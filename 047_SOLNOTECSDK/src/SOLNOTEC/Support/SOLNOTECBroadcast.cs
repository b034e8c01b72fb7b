/*
 * Sends text as a UDP broadcast on one port, using a single UdpClient created in the constructor
 * with broadcasting enabled and released in Dispose. Progress and errors are reported through
 * optional callbacks; Send never throws to the caller.
 */
using Crestron.SimplSharp;
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        private int _port;
        private UdpClient _udpclient;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;
        public SOLNOTECBroadcast(int port)
        {
            _port = port;
            _udpclient = new UdpClient { EnableBroadcast = true };
        }
        public void Dispose()
        {
            onConsole?.Invoke("Disposing");
            _udpclient?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke(string.Format("Sending Broadcast on Port: {0}\r\n{1} ", _port, message));

                // ASCII encoding turns any non-ASCII character into '?'.
                byte[] sendData = Encoding.ASCII.GetBytes(message);
                _udpclient.Send(sendData, sendData.Length, new IPEndPoint(IPAddress.Broadcast, _port));

                onConsole?.Invoke(string.Format("Sent Broadcast on Port: {0}", _port));
            }
            catch (Exception e)
            {
                // The exception is only passed to the callback; a Send after Dispose also ends up
                // here.
                onException?.Invoke("Sending Broadcast", e);
            }
        }
    }
}
