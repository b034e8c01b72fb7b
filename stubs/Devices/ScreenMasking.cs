// Stand-in for a theater screen-masking controller on RS-232 (016), behind the COM port stand-in over 127.0.0.1
// (default port 9102). Frames are `!<address><command>;`: `o` open, `c` close, `s` stop, `pTC` calibrate, `mNNN` move to
// NNN percent (001..099). Masking moves at once here: open leaves it at 99, close at 1, a move at its level; stop
// leaves it where it is. Nothing is answered; the frames received and the position stay in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Devices
{
    public class ScreenMasking : IDisposable
    {
        static readonly Regex frame = new Regex(@"^!(\d{3})(o|c|s|pTC|m(\d{3}))$");
        readonly TcpListener _listener;
        readonly List<string> _received = new List<string>();

        public int Port { get; }
        public int Position { get; private set; } = 50;
        public bool Calibrated { get; private set; }

        /// <summary>Every frame received (without its ';'), oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        public static void Run(int port)
        {
            using (var masking = Start(port == 0 ? 9102 : port))
            {
                Console.WriteLine("screen masking on 127.0.0.1:" + masking.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static ScreenMasking Start(int port) { return new ScreenMasking(port); }

        ScreenMasking(int port)
        {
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
                var stream = client.GetStream();
                var text = new StringBuilder();
                var buffer = new byte[256];
                int n;
                try
                {
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        foreach (var c in Encoding.ASCII.GetString(buffer, 0, n))
                        {
                            if (c != ';') { text.Append(c); continue; }
                            Take(text.ToString());
                            text.Clear();
                        }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Carries out one frame; one the controller does not know changes nothing.</summary>
        public void Take(string command)
        {
            lock (_received) _received.Add(command);
            var m = frame.Match(command);
            lock (this)
            {
                if (!m.Success) { Console.WriteLine("received " + command + "; (unknown)"); return; }
                var level = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                switch (m.Groups[2].Value)
                {
                    case "o": Position = 99; break;
                    case "c": Position = 1; break;
                    case "pTC": Calibrated = true; break;
                    case "s": break;
                    default: if (level >= 1 && level <= 99) Position = level; break;
                }
                Console.WriteLine("received " + command + "; position " + Position + (Calibrated ? ", calibrated" : ""));
            }
        }

        public void Dispose() { _listener.Stop(); }
    }
}
