// Stand-in for a Tekmar 482 gateway (060) behind the COM port: what the driver writes to its COM port arrives here over
// 127.0.0.1 (the COM port stand-in's wire). It speaks the home-automation packets 060's TekmartHA482 writes: 0xCA, length
// (type to the end of data), type 6, service (0 update, 1 request, 2 report, 3 response to an update, 4 response to a
// request), method (two bytes, low first), data (the zone's address first, two bytes), checksum (the low byte of the sum
// from the length on) and 0x35. Temperatures: set points in half degrees Celsius (one byte), temperatures in tenths of a
// degree Fahrenheit (two bytes). Three zones: 1 a th527 thermostat (heat, cool, fan), 2 a th553 thermostat (heat, cool,
// humidity), 3 an sm654 snow melt (slab). A request is answered with the zone's value, an update sets it and is answered
// with the new value; a zone's demand follows its mode, set points and temperature, and a change is reported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public class TekmarGateway : IDisposable
    {
        const byte Begin = 0xCA, End = 0x35, NA = 0xFF;
        const ushort Inventory = 0x167, Attributes = 0x11F, Mode = 0x127, Demand = 0x12F, Temp = 0x137, FloorTemp = 0x138,
            Heat = 0x13F, Cool = 0x147, Slab = 0x14F, Fan = 0x157, Type = 0x197, Humidity = 0x150, Reporting = 0x10F;

        /// <summary>One zone's state as the gateway keeps it.</summary>
        public class Zone
        {
            public ushort Address;
            public uint TypeCode;
            public byte Attributes;
            public byte Mode;
            public byte Heat, Cool, Slab = NA;
            public short Temp, Floor = -1;
            public byte Fan, Humidity = NA;
            public byte Demand;
        }

        readonly TcpListener _listener;
        readonly List<Stream> _clients = new List<Stream>();
        readonly List<string> _received = new List<string>();

        public int Port { get; }
        public Dictionary<ushort, Zone> Zones { get; } = new Dictionary<ushort, Zone>
        {
            [1] = new Zone { Address = 1, TypeCode = 102301, Attributes = 0x01 | 0x02 | 0x08, Mode = 1, Heat = 42, Cool = 50, Temp = 685 },
            [2] = new Zone { Address = 2, TypeCode = 105102, Attributes = 0x01 | 0x02, Mode = 3, Heat = 40, Cool = 48, Temp = 752, Humidity = 45 },
            [3] = new Zone { Address = 3, TypeCode = 105801, Attributes = 0x04, Mode = 0, Heat = NA, Cool = NA, Slab = 20, Temp = 300, Floor = 340 },
        };

        /// <summary>Every packet received, as "service method data" hex text, oldest first.</summary>
        public IList<string> Received { get { lock (_received) return _received.ToList(); } }

        public static void Run(int port)
        {
            using (var gateway = Start(port == 0 ? 9103 : port))
            {
                Console.WriteLine("Tekmar 482 gateway on 127.0.0.1:" + gateway.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static TekmarGateway Start(int port) { return new TekmarGateway(port); }

        TekmarGateway(int port)
        {
            foreach (var zone in Zones.Values) demand(zone);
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
                lock (_clients) _clients.Add(stream);
                var rx = new List<byte>();
                var buffer = new byte[1024];
                int n;
                try
                {
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        rx.AddRange(buffer.Take(n));
                        while (true)
                        {
                            var start = rx.IndexOf(Begin);
                            if (start < 0) { rx.Clear(); break; }
                            rx.RemoveRange(0, start);
                            if (rx.Count < 2 || rx.Count < rx[1] + 4) break;
                            var packet = rx.Take(rx[1] + 4).ToArray();
                            rx.RemoveRange(0, packet.Length);
                            if (packet[packet.Length - 1] != End || packet[packet.Length - 2] != (byte)packet.Skip(1).Take(packet.Length - 3).Sum(b => b))
                            {
                                Console.WriteLine("refused " + hex(packet));
                                continue;
                            }
                            foreach (var reply in Answer(packet[3], (ushort)(packet[4] | packet[5] << 8), packet.Skip(6).Take(packet.Length - 8).ToArray()))
                                write(stream, reply);
                        }
                    }
                }
                catch (IOException) { }
                finally { lock (_clients) _clients.Remove(stream); }
            }
        }

        static string hex(IEnumerable<byte> bytes) { return string.Join(" ", bytes.Select(b => b.ToString("X2"))); }

        static byte[] packet(byte service, ushort method, byte[] data)
        {
            var p = new List<byte> { (byte)(data.Length + 4), 6, service, (byte)(method & 0xFF), (byte)(method >> 8) };
            p.AddRange(data);
            p.Add((byte)p.Sum(b => b));
            p.Insert(0, Begin);
            p.Add(End);
            return p.ToArray();
        }

        static void write(Stream stream, byte[] packet)
        {
            lock (stream) stream.Write(packet, 0, packet.Length);
        }

        /// <summary>Carries out one packet (service, method, data) and gives the packets it answers with.</summary>
        public IList<byte[]> Answer(byte service, ushort method, byte[] data)
        {
            lock (_received) _received.Add(service + " " + method.ToString("X3") + " " + hex(data));
            Console.WriteLine("received service " + service + " method " + method.ToString("X3") + " data " + hex(data));
            var replies = new List<byte[]>();
            if (method == Reporting) return replies;
            if (method == Inventory)
            {
                foreach (var address in Zones.Keys.Concat(new ushort[] { 0 }))
                    replies.Add(packet(4, Inventory, new[] { (byte)(address & 0xFF), (byte)(address >> 8) }));
                return replies;
            }
            Zone zone;
            if (data.Length < 2 || !Zones.TryGetValue((ushort)(data[0] | data[1] << 8), out zone)) return replies;
            lock (this)
            {
                if (service == 0 && data.Length > 2)
                {
                    var before = zone.Demand;
                    switch (method)
                    {
                        case Mode: zone.Mode = data[2]; break;
                        case Heat: zone.Heat = data[2]; break;
                        case Cool: zone.Cool = data[2]; break;
                        case Slab: zone.Slab = data[2]; break;
                        case Fan: zone.Fan = data[2]; break;
                        default: return replies;
                    }
                    replies.Add(packet(3, method, value(zone, method)));
                    demand(zone);
                    if (zone.Demand != before) replies.Add(packet(2, Demand, value(zone, Demand)));
                }
                else if (service == 1) replies.Add(packet(4, method, value(zone, method)));
            }
            return replies;
        }

        /// <summary>Sets a zone's temperature (tenths of °F) and reports it, and the demand if it changes, to every client.</summary>
        public void SetTemperature(ushort address, short tenthsF)
        {
            var zone = Zones[address];
            var reports = new List<byte[]>();
            lock (this)
            {
                var before = zone.Demand;
                zone.Temp = tenthsF;
                demand(zone);
                reports.Add(packet(2, Temp, value(zone, Temp)));
                if (zone.Demand != before) reports.Add(packet(2, Demand, value(zone, Demand)));
            }
            lock (_clients) foreach (var client in _clients) foreach (var report in reports) write(client, report);
        }

        /// <summary>Heat demand below the heat (or slab) set point, cool demand above the cool set point, by mode.</summary>
        static void demand(Zone zone)
        {
            var celsius = ((zone.Floor >= 0 ? zone.Floor : zone.Temp) / 10.0 - 32) * 5 / 9;
            var heat = (zone.Attributes & 0x04) != 0 ? zone.Slab : zone.Heat;
            var heating = (zone.Mode == 1 || zone.Mode == 2) && heat != NA && celsius < heat / 2.0;
            var cooling = (zone.Mode == 3 || zone.Mode == 2) && zone.Cool != NA && celsius > zone.Cool / 2.0;
            zone.Demand = (byte)(heating ? 1 : cooling ? 3 : 0);
        }

        static byte[] value(Zone zone, ushort method)
        {
            var data = new List<byte> { (byte)(zone.Address & 0xFF), (byte)(zone.Address >> 8) };
            switch (method)
            {
                case Type: data.AddRange(BitConverter.GetBytes(zone.TypeCode)); break;
                case Attributes: data.Add(zone.Attributes); break;
                case Mode: data.Add(zone.Mode); break;
                case Heat: data.Add(zone.Heat); break;
                case Cool: data.Add(zone.Cool); break;
                case Slab: data.Add(zone.Slab); break;
                case Fan: data.Add((zone.Attributes & 0x08) != 0 ? zone.Fan : NA); break;
                case Humidity: data.Add(zone.Humidity); break;
                case Demand: data.Add(zone.Demand); break;
                case Temp: data.AddRange(BitConverter.GetBytes(zone.Temp)); break;
                case FloorTemp: data.AddRange(zone.Floor >= 0 ? BitConverter.GetBytes(zone.Floor) : new byte[] { NA, NA }); break;
                default: data.Add(NA); break;
            }
            return data.ToArray();
        }

        public void Dispose() { _listener.Stop(); }
    }
}
