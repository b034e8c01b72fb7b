// Shared by the serial device stand-ins AudioMatrix (004) and SerialAVReceiver (020): the far end of the COM port
// stand-in's wire, a TCP listener on 127.0.0.1. What arrives is cut into commands at the device's end character; each
// is handed to the device, and what it answers goes back on the wire.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public abstract class SerialDevice : IDisposable
    {
        static readonly Encoding bytes = Encoding.GetEncoding(28591);
        readonly TcpListener _listener;
        readonly char _end;

        public int Port { get; }

        /// <summary>Serves on 127.0.0.1 at that port, or at a free one for 0; commands end with end.</summary>
        protected SerialDevice(int port, char end)
        {
            _end = end;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true }.Start();
        }

        /// <summary>Carries out one command (without its end character); gives what goes back on the wire.</summary>
        protected abstract string Reply(string command);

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
                var buffer = new byte[1024];
                int n;
                try
                {
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        foreach (var c in bytes.GetString(buffer, 0, n))
                        {
                            if (c != _end) { text.Append(c); continue; }
                            var reply = bytes.GetBytes(Reply(text.ToString()));
                            text.Clear();
                            // The rest of what arrived is carried out even when the driver has gone away.
                            try { stream.Write(reply, 0, reply.Length); }
                            catch (IOException) { }
                        }
                }
                catch (IOException) { }
            }
        }

        public void Dispose() { _listener.Stop(); }
    }
}
