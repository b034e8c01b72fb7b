/*
 * Sends ASCII text as UDP broadcast datagrams to one fixed port. Failures are reported through
 * onException instead of being thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast :IDisposable
    {
        
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessage;

       private int _port;
       private UdpClient _broadcaster;

        public SOLNOTECBroadcast(int port)
        {
            _port = port;
            // EnableBroadcast must be true for sends to the broadcast address to be allowed.
            _broadcaster = new UdpClient{EnableBroadcast = true};

        }
        public void Dispose()
        {
            onConsole?.Invoke("Destructor SOLNOTECBroadcast");
            _broadcaster?.Dispose();
        }

        public void Send(string message)
        {
            try
            {
                onConsole?.Invoke($@"Sending message:{_port}:{message}");
                var data = Encoding.ASCII.GetBytes(message);
                _broadcaster.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, _port));
                onConsole?.Invoke($@"Sent Broadcast{_port} ");
            }
            catch (Exception e)
            {
                            onException?.Invoke("Error in Send", e);
            }
        }
    }
}
