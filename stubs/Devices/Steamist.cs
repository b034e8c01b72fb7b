// Stand-in for a Steamist steam-shower controller's Wi-Fi module (used by 058_SOLNOTEC): short ASCII datagrams over UDP.
// The driver binds the port it sends to, so this stand-in listens on another loopback address, 127.0.0.2, at that port
// (both sockets share it, with SO_REUSEADDR). `stdisc` is answered with the discovery reply (temperature, units,
// memory, run time left, MAC, name), `stmaster` with the status reply; `stb1`/`stb2` start memory 1 or 2 (its run time
// then counts down in real time; at zero the steam stops), `stb0` stops. The state is kept in memory.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public class Steamist : IDisposable
    {
        public const string Address = "127.0.0.2";
        public const string Mac = "AA:BB:CC:DD:EE:FF";
        public const string Name = "Steam Room";

        /// <summary>Each memory's run time in seconds and temperature (°F); memory 0 is off.</summary>
        public int[] RunSeconds { get; } = { 0, 15 * 60, 20 * 60 };
        public static readonly int[] Temperatures = { 72, 110, 114 };

        readonly UdpClient _socket;
        int _memory;
        DateTime _ends;

        public int Port { get; }

        /// <summary>The memory running now (0: off).</summary>
        public int Memory { get { lock (this) { tick(); return _memory; } } }

        /// <summary>Serves on 127.0.0.2 (port 9761 unless given) until killed.</summary>
        public static void Run(int port)
        {
            using (var steamist = Start(port == 0 ? 9761 : port))
            {
                Console.WriteLine("Steamist on udp " + Address + ":" + steamist.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.2 at that port.</summary>
        public static Steamist Start(int port)
        {
            return new Steamist(port);
        }

        Steamist(int port)
        {
            Port = port;
            _socket = new UdpClient();
            _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _socket.Client.Bind(new IPEndPoint(IPAddress.Parse(Address), port));
            new Thread(serve) { IsBackground = true }.Start();
        }

        void serve()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = _socket.Receive(ref from); }
                catch (Exception) { return; }
                var reply = answer(Encoding.ASCII.GetString(data));
                if (reply == null) continue;
                var bytes = Encoding.ASCII.GetBytes(reply);
                try { _socket.Send(bytes, bytes.Length, from); } catch (Exception) { }
            }
        }

        string answer(string message)
        {
            lock (this)
            {
                tick();
                switch (message)
                {
                    case "stb0": _memory = 0; return null;
                    case "stb1": case "stb2":
                        _memory = message[3] - '0';
                        _ends = DateTime.Now.AddSeconds(RunSeconds[_memory]);
                        return null;
                }
                var left = _memory == 0 ? TimeSpan.Zero : _ends - DateTime.Now;
                var state = string.Format("{0:000}F{1}{2:00}{3:00}", Temperatures[_memory], _memory, (int)left.TotalMinutes, left.Seconds);
                switch (message)
                {
                    case "stdisc": return "STMxxxx" + state + Mac + Name;
                    case "stmaster": return "STMx" + state + "0";
                    default: return null;
                }
            }
        }

        /// <summary>Stops the steam once its run time is over.</summary>
        void tick()
        {
            if (_memory != 0 && DateTime.Now >= _ends) _memory = 0;
        }

        public void Dispose()
        {
            _socket.Close();
        }
    }
}
