/*
 * Receives UDP datagrams on one port across all interfaces. Start binds the socket and launches a
 * background thread. That thread decodes each datagram as ASCII and passes it to
 * onMessageReceived. Stop aborts the thread and disposes the client, so an instance cannot be
 * started again afterwards.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECListener : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
		public Action<string> onMessageReceived;

        private int port;
        private UdpClient udpClient;
        private Thread thread;

        public SOLNOTECListener(int port)
        {
            this.port = port;
            this.udpClient = new UdpClient();
            // This must be set before the Bind in Start so that other sockets can share the port.
            this.udpClient.ExclusiveAddressUse = false;
        }
        public void Dispose()
        {
            onConsole?.Invoke(Strings.message14);
            Stop();
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke(string.Format(Strings.message3, this.port));

                // If the bind fails, for example because the port is already taken, the error is
                // reported and no thread is started.
                this.udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, this.port));

                // As a background thread, it does not keep the process alive on shutdown.
                this.thread = new Thread(new ThreadStart(listener)) { IsBackground = true };
                this.thread.Start();
            }
            catch (Exception e)
            {
                onException?.Invoke(Strings.message5, e);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke(Strings.message1);

            this.thread?.Abort();
            this.udpClient?.Dispose();
        }

        void listener()
        {
            try
            {
                onConsole?.Invoke(string.Format(Strings.message6, this.port));

                while (true)
                {
                    IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    // Receive blocks until a datagram arrives and overwrites remoteIpEndPoint with
                    // the sender's address.
                    Byte[] receiveBytes = this.udpClient.Receive(ref remoteIpEndPoint);
                    string receiveString = Encoding.ASCII.GetString(receiveBytes);

                    onConsole?.Invoke(string.Format(Strings.message7, receiveString, remoteIpEndPoint));
                    onMessageReceived?.Invoke(receiveString);
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                onException?.Invoke(Strings.message5, e);
            }
            finally
            {
                this.udpClient.Close();
            }
        }
    }
}
