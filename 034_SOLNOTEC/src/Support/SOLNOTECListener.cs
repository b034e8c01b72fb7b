/*
 * Receives UDP datagrams on one port on a background thread. Each datagram is decoded as ASCII and
 * passed to onMessageReceived on that thread, so handlers must not assume they run on the caller's
 * thread. Start binds the port and launches the loop. Stop aborts the thread and disposes the
 * socket, which also ends a blocked Receive.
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
        private int _port;

        private UdpClient _udpClient;
        private Thread _listenThread;

        public SOLNOTECListener(int port)
        {

            _port = port;
            _udpClient = new UdpClient();
            // Set before Bind, since the socket option can't be changed after binding. It allows
            // the port to be shared with other sockets.
            _udpClient.ExclusiveAddressUse = false;
        }
        public void Dispose()
        {
           onConsole?.Invoke("Destructor SOLNOTECListener" ); 
            Stop();
        }
        public void Start()
        {
            try
            {
                onConsole?.Invoke($@"Start Listening on port:{_port}" );
                // Binds to every local address. If the port is taken, or Start is called a second
                // time, the exception goes to onException and no thread is started.
                _udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

                // Background thread, so a still-running loop does not keep the process alive.
                _listenThread = new Thread(Listen) { IsBackground = true };
                _listenThread.Start();

            }
            catch (Exception e)
            {
                onException?.Invoke("Error in Start", e);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke("Stop" ); 
            _listenThread?.Abort();
            _udpClient?.Dispose();
        }
        private void Listen()
        {
            try
            {
                onConsole?.Invoke($@"Start Listening loop Port:{_port}");
                while (true)
                {
                    var endpoint = new IPEndPoint(IPAddress.Any, 0);
                    // Blocks until a datagram arrives. The endpoint is filled with the sender's
                    // address, which is logged but not passed on.
                    var data = _udpClient.Receive(ref endpoint);

                    string message = Encoding.ASCII.GetString(data);
                    onConsole?.Invoke($@"{message}:{endpoint}"); 
                    onMessageReceived?.Invoke(message);
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                onException?.Invoke("Error in Listen", e);
            }
            finally
            {
                _udpClient.Close();
            }
        }

    }
}
