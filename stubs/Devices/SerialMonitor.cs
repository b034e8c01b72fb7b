// Stand-in for any RS-232 device that only listens (051's wildcard serial send drives whatever is attached), behind
// the COM port stand-in over 127.0.0.1 (default port 9104). It answers nothing; what arrives is kept in memory and
// printed, control characters as \r, \n or \xNN.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public class SerialMonitor : IDisposable
    {
        static readonly Encoding bytes = Encoding.GetEncoding(28591);
        readonly TcpListener _listener;
        readonly StringBuilder _received = new StringBuilder();

        public int Port { get; }

        /// <summary>Every char received so far, in order.</summary>
        public string Received { get { lock (_received) return _received.ToString(); } }

        public static void Run(int port)
        {
            using (var monitor = new SerialMonitor(port == 0 ? 9104 : port, text => Console.WriteLine("RX " + Show(text))))
            {
                Console.WriteLine("serial monitor on 127.0.0.1:" + monitor.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        readonly Action<string> _print;

        /// <summary>Control characters as \r, \n or \xNN.</summary>
        public static string Show(string data)
        {
            var text = new StringBuilder();
            foreach (var c in data)
                text.Append(c == '\r' ? "\\r" : c == '\n' ? "\\n" : c < ' ' || c > '~' ? "\\x" + ((int)c).ToString("X2") : c.ToString());
            return text.ToString();
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0; each read goes to print as well.</summary>
        public SerialMonitor(int port, Action<string> print = null)
        {
            _print = print;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        void accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void serve(TcpClient client)
        {
            using (client)
            {
                var buffer = new byte[1024];
                int n;
                try
                {
                    while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var text = bytes.GetString(buffer, 0, n);
                        lock (_received) _received.Append(text);
                        _print?.Invoke(text);
                    }
                }
                catch (IOException) { }
            }
        }

        public void Dispose() { _listener.Stop(); }
    }
}
