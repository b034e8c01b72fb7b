using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Networking
{
    /// UDP Client Class with Decoding
    public class UDP
    {
        public Action<string> onConsole;
        public Action<string> onReceived;
        public Action<string, Exception> onException;
        
        private string _udpAddress { get; set; }
        private int _udpPort { get; set; }
        private UdpClient _client { get; set; }
        private Thread _thread { get; set; }

        /// Link to hardware passing Protocol
        /// <param name="udpAddress">Device Address in DPS</param>
        /// <param name="udpPort">Device Port in DPS</param>
        public void Start(string udpAddress, int udpPort)
        {
            try
            {
                onConsole?.Invoke($"Link {udpAddress}:{udpPort}");
                _udpAddress = udpAddress;
                _udpPort = udpPort;
                // The local socket binds the device's own port, so one port is used both to listen
                // and to send. A port already in use fails here and is reported through
                // onException.
                _client = new UdpClient(_udpPort) {DontFragment = true, EnableBroadcast = true};
                _thread = new Thread(establishReader);
                _thread.Start();
            }
            catch (Exception ex)   
            {
                onException?.Invoke("UDP Start", ex);
            }
        }
        /// Thread for the read operation outside the main thread
        void establishReader()
        {
            try
            {
                while (true)
                {
                    onConsole?.Invoke("Reading ready");
                    // Receive overwrites the endpoint with the sender's address, and datagrams
                    // from any sender are accepted.
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, _udpPort);
                    var buffer = _client.Receive(ref endPoint);
                    // ASCII decoding turns bytes above 127 into '?'.
                    string result = Encoding.ASCII.GetString(buffer);
                    onConsole?.Invoke($"Rx:" + result);
                    onReceived?.Invoke(result);
                }
            }
            catch (Exception ex)
            {
                // The loop only ends through an exception, including the one raised when Stop
                // disposes the socket, and that exception is also reported.
                onException?.Invoke("UDP establishReader", ex);
            }
        }

        /// Stops the UDP Driver
        public void Stop()
        {
            try
            {
                onConsole?.Invoke("Stopping");
                // If Stop runs before Start, _client is null and the exception is swallowed.
                _client.Dispose();
                // The closed socket ends the reader; aborting it while it still reports that crashes Mono.
                _thread.Join(1000);
                _thread.Abort();
            }
            catch (Exception) { }
        }
        
        /// Sends a message out to the UDP Device
        /// <param name="data">The message to send</param>
        public void Send(string data)
        {
            try
            {
                onConsole?.Invoke($"Tx:" + data);
                byte[] message = Encoding.ASCII.GetBytes(data);
                // Each Send is one ASCII datagram with no terminator, addressed to the device's
                // address and port.
                _client.Send(message, message.Length, _udpAddress, _udpPort);
            }
            catch (Exception ex)
            {
                onException?.Invoke("UDP Send", ex);
            }
        }
    }
}
