// Stand-in for a Bromic heater-remote receiver (008) behind the COM port: what the driver writes to its COM port arrives
// here over 127.0.0.1 (the COM port stand-in's wire). Each command is a 6-byte frame: 0x54, the remote number (high,
// low byte), the channel (high, low byte) and the low byte of the sum of the first five. A good frame sets that remote's
// last channel; a frame with another command byte or a wrong sum is counted as refused. The receiver sends no replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public class BromicReceiver : IDisposable
    {
        readonly TcpListener _listener;
        readonly List<byte[]> _frames = new List<byte[]>();
        readonly Dictionary<int, int> _channels = new Dictionary<int, int>();

        public int Port { get; }
        public int Refused { get; private set; }

        /// <summary>Every good frame received, oldest first.</summary>
        public IList<byte[]> Frames { get { lock (_frames) return _frames.ToList(); } }

        /// <summary>The last channel a remote pressed, or 0.</summary>
        public int Channel(int remote) { lock (_frames) return _channels.TryGetValue(remote, out var c) ? c : 0; }

        public static void Run(int port)
        {
            using (var receiver = Start(port == 0 ? 9102 : port))
            {
                Console.WriteLine("Bromic receiver on 127.0.0.1:" + receiver.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0.</summary>
        public static BromicReceiver Start(int port) { return new BromicReceiver(port); }

        BromicReceiver(int port)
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
                var frame = new List<byte>();
                var buffer = new byte[1024];
                int n;
                try
                {
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        for (var i = 0; i < n; i++)
                        {
                            frame.Add(buffer[i]);
                            if (frame.Count < 6) continue;
                            Take(frame.ToArray());
                            frame.Clear();
                        }
                }
                catch (IOException) { }
            }
        }

        /// <summary>Carries out one 6-byte frame.</summary>
        public void Take(byte[] frame)
        {
            var hex = string.Join(" ", frame.Select(b => b.ToString("X2")));
            if (frame[0] != 0x54 || frame[5] != (byte)(frame[0] + frame[1] + frame[2] + frame[3] + frame[4]))
            {
                lock (_frames) Refused++;
                Console.WriteLine("refused " + hex);
                return;
            }
            int remote = frame[1] << 8 | frame[2], channel = frame[3] << 8 | frame[4];
            lock (_frames)
            {
                _frames.Add(frame);
                _channels[remote] = channel;
            }
            Console.WriteLine("received " + hex + ": remote " + remote + " channel " + channel);
        }

        public void Dispose() { _listener.Stop(); }
    }
}
