// Stand-in for a serial video display (the generic display of 056 and 018): what the driver writes to its COM port
// arrives here over 127.0.0.1 (the COM port stand-in's wire); 018 reaches it over TCP itself. Commands are text lines ending in \n: POWER ON|OFF|?,
// MUTE ON|OFF|TOGGLE|?, VOLUME UP|DOWN|<0..100>|?, INPUT HDMI1..HDMI4|?. Each is answered with the state it asks or
// sets ("POWER ON", "MUTE OFF", "VOLUME 21", "INPUT HDMI2"), ERROR for anything else; the state stays in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public class SerialDisplay : IDisposable
    {
        static readonly Encoding bytes = Encoding.GetEncoding(28591);
        static readonly string[] inputs = { "HDMI1", "HDMI2", "HDMI3", "HDMI4" };
        readonly TcpListener _listener;
        readonly List<string> _received = new List<string>();

        public int Port { get; }
        public bool Power { get; private set; }
        public bool Mute { get; private set; }
        public int Volume { get; private set; } = 20;
        public string Input { get; private set; } = "HDMI1";

        /// <summary>Every command line received, oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        public static void Run(int port)
        {
            using (var display = Start(port == 0 ? 9100 : port))
            {
                Console.WriteLine("serial display on 127.0.0.1:" + display.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static SerialDisplay Start(int port) { return new SerialDisplay(port); }

        protected SerialDisplay(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        /// <summary>A reply as it goes on the wire.</summary>
        protected virtual string Frame(string reply) { return reply + "\n"; }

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
                var line = new StringBuilder();
                var buffer = new byte[1024];
                int n;
                try
                {
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        foreach (var c in bytes.GetString(buffer, 0, n))
                        {
                            if (c != '\n') { line.Append(c); continue; }
                            var reply = Answer(line.ToString().TrimEnd('\r'));
                            line.Clear();
                            var b = bytes.GetBytes(Frame(reply));
                            stream.Write(b, 0, b.Length);
                        }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Carries out one command line and gives the state line it answers with.</summary>
        public string Answer(string command)
        {
            lock (_received) _received.Add(command);
            Console.WriteLine("received " + command);
            var words = command.Trim().ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 2) return "ERROR";
            int volume;
            lock (this)
                switch (words[0] + " " + (words[1] == "?" ? "?" : ""))
                {
                    case "POWER ":
                        if (words[1] != "ON" && words[1] != "OFF") return "ERROR";
                        Power = words[1] == "ON";
                        goto case "POWER ?";
                    case "POWER ?": return "POWER " + (Power ? "ON" : "OFF");
                    case "MUTE ":
                        if (words[1] == "TOGGLE") Mute = !Mute;
                        else if (words[1] == "ON" || words[1] == "OFF") Mute = words[1] == "ON";
                        else return "ERROR";
                        goto case "MUTE ?";
                    case "MUTE ?": return "MUTE " + (Mute ? "ON" : "OFF");
                    case "VOLUME ":
                        if (words[1] == "UP") Volume = Math.Min(100, Volume + 1);
                        else if (words[1] == "DOWN") Volume = Math.Max(0, Volume - 1);
                        else if (int.TryParse(words[1], out volume) && volume >= 0 && volume <= 100) Volume = volume;
                        else return "ERROR";
                        goto case "VOLUME ?";
                    case "VOLUME ?": return "VOLUME " + Volume;
                    case "INPUT ":
                        if (!inputs.Contains(words[1])) return "ERROR";
                        Input = words[1];
                        goto case "INPUT ?";
                    case "INPUT ?": return "INPUT " + Input;
                    default: return "ERROR";
                }
        }

        public void Dispose() { _listener.Stop(); }
    }
}
