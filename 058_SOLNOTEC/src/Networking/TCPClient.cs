using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Networking
{
    /// TCP Client IP Class with Decoding
    public class TCPClient
    {
        public Action<string> onConsole;
        public Action<string> onReceived;
        public Action<string, Exception> onException;

        /// <summary>
        /// EOL is appended to every Send. It is empty by default, so messages go out unterminated.
        /// </summary>
        public string EOL { get; set; } = "";

        private string _ipAddress { get; set; }
        private int _ipPort { get; set; }
        private TcpClient _client { get; set; }
        private Thread _thread { get; set; }

        /// Link to hardware passing Protocol
        /// <param name="ipAddress">Device Address in DPS</param>
        /// <param name="ipPort">Device Port in DPS, default is 9761</param>
        public void Link(string ipAddress, int ipPort = 9761)
        {
            _ipAddress = ipAddress;
            _ipPort = ipPort;

            try
            {
                _client = new TcpClient();
                // Connect blocks until it connects or fails. A failure goes to onException, and no
                // reader thread starts.
                _client.Connect(_ipAddress, _ipPort);
                _thread = new Thread(establishReader);
                _thread.Start();
            }
            catch (Exception ex)   
            {
                onException?.Invoke("TCP Link", ex);
            }
        }

        /// Thread for the read operation outside the main thread
        void establishReader()
        {
            try
            {
                // Each Read is decoded and passed on as one chunk, with no framing on EOL, so a
                // message may arrive split or merged.
                byte[] bytes = new byte[1024];
                while (true)
                {
                    NetworkStream stream = _client.GetStream();
                    int i = stream.Read(bytes, 0, bytes.Length);
                    // Zero bytes means the remote side closed. The reader ends then, and on any
                    // exception, without reporting.
                    if (i == 0) break;
                    string result = Encoding.UTF8.GetString(bytes, 0, i);
                    onConsole?.Invoke($"TCP Rx:" + result);
                    onReceived?.Invoke(result);
                }
            }
            catch (Exception) {}
        }
        /// Sends a message out to the TCP Device
        /// <param name="data">The message to send</param>
        public void Send(string data)
        {
            onConsole?.Invoke($"TCP Tx: " + data);
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(data + EOL);
                NetworkStream stream = _client.GetStream();
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception) {}
        }
        /// Stops the TCP Driver
        public void Disconnect()
        {
            onConsole?.Invoke("TCP Disconnecting");
            // GetStream throws InvalidOperationException when the client is not connected. Send
            // swallows the same failure silently.
            try { _client.GetStream()?.Close(); } catch (InvalidOperationException) {}
            _client.Close();
        }
    }
}
