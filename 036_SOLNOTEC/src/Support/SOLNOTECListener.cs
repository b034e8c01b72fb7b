/*
 * Receives UDP datagrams on a shared port in a background thread and passes each one, decoded as
 * ASCII, to onMessageReceived. Start binds the socket and launches the loop, and Stop aborts the
 * thread and disposes the socket. Dispose calls Stop. Errors are reported through onException and
 * are never thrown to the caller, so a failed bind leaves no thread running.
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

        private int _port { get; set; }
        private UdpClient _server { get; set; }
        private Thread _thread { get; set; }

        public SOLNOTECListener(int port)
        {
            _port = port;
            _server = new UdpClient();
            // This must be set before Bind so that other sockets can bind the same port.
            _server.ExclusiveAddressUse = false;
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

                _server.Client.Bind(new IPEndPoint(IPAddress.Any, _port));
                _thread = new Thread(Listen);
                _thread.Start();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECListener Start", ex);
            }
        }
        public void Stop()
        {
            onConsole?.Invoke("SOLNOTECListener Stop");

            // Aborting breaks the blocking Receive, and disposing the socket then ends it for
            // good.
            _thread?.Abort();
            _server?.Dispose();
        }

        private void Listen()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECListener Listen Started {_port}");

                // Receive blocks until a datagram arrives, so the loop only ends through an
                // exception or an abort.
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = _server.Receive(ref from);
                    string message = Encoding.ASCII.GetString(data);
                    onConsole?.Invoke($"SOLNOTECListener Received: {message} from {from}");
                    onMessageReceived?.Invoke(message);
                }
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                onException?.Invoke("SOLNOTECListener Listen", ex);
            }
            finally
            {
                // The socket is closed whenever the loop exits, including on abort.
                _server.Close();
            }
        }
    }
}
