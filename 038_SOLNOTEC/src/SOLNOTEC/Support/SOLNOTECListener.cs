/*
 * Receives UDP text messages on a port and passes each one to onMessageReceived. Start binds the
 * socket on all local addresses and runs Listen on a background thread. Listen blocks on Receive
 * and decodes each datagram as ASCII. Stop, which Dispose also calls, aborts that thread and
 * disposes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public class SOLNOTECListener : IDisposable
    {
        public Action<String> onConsole;
        public Action<String, Exception> onException;
        public Action<String> onMessageReceived;
        private Int32 _port { get; set; }
        private UdpClient _server { get; set; }
        private Thread _thread { get; set; }
        public SOLNOTECListener(Int32 port)
        {
            _port = port;
            _server = new UdpClient() { ExclusiveAddressUse = false };
        }

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECListener Dispose");
            Stop();
        }
        public void Start()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECListener Start {_port}");
                // If Bind throws, for example because the port is taken, no thread is started and
                // the error goes to onException.
                _server.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

                _thread = new Thread(Listen) { IsBackground = true };
                _thread.Start();

            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECListener Start", e);
            }
        }
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECListener Stop");
            _thread?.Abort();
            _server?.Dispose();
        }

        private void Listen()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECListener Listen Started {_port}");
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // Receive blocks until a datagram arrives, and fills from with the sender's
                    // address.
                    var recvBuffer = _server.Receive(ref from);
                    var message = Encoding.ASCII.GetString(recvBuffer);

                    onConsole?.Invoke($"SOLNOTECListener Received: {message} from {from}");
                    onMessageReceived?.Invoke(message);
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                // Reached when a receive or a callback throws, which ends listening. A
                // ThreadAbortException raised by Stop skips this handler, because aborting the
                // thread is how the loop normally ends.
                onException?.Invoke("SOLNOTECListener Listen", e);
            }
            finally
            {
                _server.Close();
            }
        }
    }
}
