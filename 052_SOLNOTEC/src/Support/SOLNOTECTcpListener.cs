using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// A TCP server on one port: it takes any number of clients and hands each block of text a client sends,
    /// trimmed, to onRxTrim (as SOLNOTECTcp does for what its server sends). Nothing is sent back.
    /// </summary>
    public class SOLNOTECTcpListener : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onRxTrim;

        private TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <summary>
        /// Starts listening on the port, on every address of the processor; false when the port can't be bound.
        /// </summary>
        public bool Link(int port)
        {
            try
            {
                onConsole?.Invoke($"Link({port})");
                _listener = new TcpListener(IPAddress.Any, port);
                _listener.Start();
                new Thread(Accept) { IsBackground = true }.Start(_listener);
                return true;
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Link({port})", ex);
            }
            return false;
        }

        private void Accept(object listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = ((TcpListener)listener).AcceptTcpClient();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }
                onConsole?.Invoke($"Client {client.Client.RemoteEndPoint}");
                lock (_clients) _clients.Add(client);
                new Thread(ProcessRx) { IsBackground = true }.Start(client);
            }
        }

        /// <summary>
        /// Each read is decoded as UTF-8 and trimmed; a read of only white space raises nothing. A closed client ends.
        /// </summary>
        private void ProcessRx(object state)
        {
            TcpClient client = (TcpClient)state;
            byte[] data = new byte[10000];
            try
            {
                NetworkStream stream = client.GetStream();
                int bytesToRead;
                while ((bytesToRead = stream.Read(data, 0, data.Length)) > 0)
                {
                    string parsedData = System.Text.Encoding.UTF8.GetString(data, 0, bytesToRead).Trim();
                    onConsole?.Invoke($"rx '{parsedData}'");
                    if (parsedData.Length > 0)
                    {
                        onRxTrim?.Invoke(parsedData);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is System.IO.IOException) && !(ex is ObjectDisposedException))
                {
                    onException?.Invoke("ProcessRx()", ex);
                }
            }
            lock (_clients) _clients.Remove(client);
            client.Close();
        }

        /// <summary>
        /// Stops listening, which frees the port, and closes every client.
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Dispose()");
            _listener?.Stop();
            lock (_clients)
            {
                foreach (TcpClient client in _clients)
                {
                    client.Close();
                }
                _clients.Clear();
            }
        }
    }
}
