// Stand-in for Kasa devices on the LAN (used by 032_SOLNOTEC): each device has its own loopback address (127.0.0.2,
// .3, ...) and answers the Kasa local protocol at the same port (9999 unless given): a UDP datagram holding an
// encrypted get_sysinfo (no length prefix) is answered by every device from its own address, as a broadcast is; a TCP
// request (4-byte big-endian length, then the encrypted JSON) is answered in the same framing. Commands and replies
// are the cloud stand-in's (KasaCloud.passthrough); the state is kept in memory. A driver finds them by sending its
// broadcast to 127.0.0.2 instead of 255.255.255.255. The sockets allow address reuse, as the driver's own UDP client
// binds the same port on every address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Devices
{
    public class KasaLocal : IDisposable
    {
        public class Device
        {
            public string Address;
            public KasaCloud.Plug Plug;
        }

        public readonly List<Device> Devices = new List<Device>
        {
            new Device { Address = "127.0.0.2", Plug = new KasaCloud.Plug { Id = "8006L1", Alias = "Kettle", Model = "HS110(US)", Mac = "50:C7:BF:00:01:A1" } },
            new Device { Address = "127.0.0.3", Plug = new KasaCloud.Plug { Id = "8006L2", Alias = "Hall", Model = "HS220(US)", Mac = "50:C7:BF:00:01:A2", Brightness = 40 } },
            new Device { Address = "127.0.0.4", Plug = new KasaCloud.Plug { Id = "8006L3", Alias = "Reading Lamp", Model = "KL130(US)", Mac = "50:C7:BF:00:01:A3", OnOff = 1, LightBrightness = 70, ColorTemp = 3000 } },
            new Device { Address = "127.0.0.5", Plug = new KasaCloud.Plug { Id = "8006L4", Alias = "Shelf Strip", Model = "KL430(US)", Mac = "50:C7:BF:00:01:A4", Hue = 200, Saturation = 80 } },
        };
        readonly List<Socket> _udp = new List<Socket>();
        readonly List<TcpListener> _tcp = new List<TcpListener>();
        readonly List<string> _requests = new List<string>();
        public int Port { get; }

        public static void Run(int port)
        {
            using (var lan = new KasaLocal(port == 0 ? 9999 : port))
            {
                Console.WriteLine("Kasa devices on port " + lan.Port + ": " + string.Join(", ", lan.Devices.Select(d => d.Address + " " + d.Plug.Alias + " " + d.Plug.Model)));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public KasaLocal(int port)
        {
            Port = port;
            foreach (var device in Devices)
            {
                var udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Bind(new IPEndPoint(IPAddress.Parse(device.Address), port));
                _udp.Add(udp);
                var tcp = new TcpListener(IPAddress.Parse(device.Address), port);
                tcp.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                tcp.Start();
                _tcp.Add(tcp);
                new Thread(() => serveTcp(tcp, device)) { IsBackground = true }.Start();
            }
            new Thread(serveUdp) { IsBackground = true }.Start();
        }

        /// <summary>Every request so far (decrypted), oldest first.</summary>
        public IList<string> Requests { get { lock (this) return _requests.ToList(); } }

        public Device Find(string alias) { return Devices.First(d => d.Plug.Alias == alias); }

        static byte[] crypt(byte[] data, bool encrypt)
        {
            var result = new byte[data.Length];
            byte key = 171;
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(key ^ data[i]);
                key = encrypt ? result[i] : data[i];
            }
            return result;
        }

        string handle(Device device, string request)
        {
            lock (this)
            {
                _requests.Add(request);
                return KasaCloud.passthrough(device.Plug, JObject.Parse(request)).ToString(Formatting.None);
            }
        }

        void serveUdp()
        {
            var buffer = new byte[4096];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = _udp[0].ReceiveFrom(buffer, ref from); }
                catch (Exception) { return; }
                try
                {
                    var request = Encoding.UTF8.GetString(crypt(buffer.Take(n).ToArray(), false));
                    for (int i = 0; i < Devices.Count; i++)
                        _udp[i].SendTo(crypt(Encoding.UTF8.GetBytes(handle(Devices[i], request)), true), from);
                }
                catch (Exception e) { Console.WriteLine("KasaLocal UDP: " + e.Message); }
            }
        }

        void serveTcp(TcpListener listener, Device device)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                try
                {
                    using (client)
                    using (var stream = client.GetStream())
                    {
                        var head = read(stream, 4);
                        var length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                        var request = Encoding.UTF8.GetString(crypt(read(stream, length), false));
                        var reply = crypt(Encoding.UTF8.GetBytes(handle(device, request)), true);
                        var frame = new byte[] { (byte)(reply.Length >> 24), (byte)(reply.Length >> 16), (byte)(reply.Length >> 8), (byte)reply.Length };
                        stream.Write(frame, 0, 4);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception e) { Console.WriteLine("KasaLocal TCP: " + e.Message); }
            }
        }

        static byte[] read(Stream stream, int count)
        {
            var data = new byte[count];
            for (int got = 0; got < count;)
            {
                var r = stream.Read(data, got, count - got);
                if (r <= 0) throw new EndOfStreamException();
                got += r;
            }
            return data;
        }

        public void Dispose()
        {
            foreach (var s in _udp) s.Close();
            foreach (var t in _tcp) t.Stop();
        }
    }
}
