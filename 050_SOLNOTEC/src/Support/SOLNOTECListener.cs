/*
 * Receives UDP datagrams on a fixed local port and passes each one, decoded as ASCII text, to
 * onMessageReceived. The constructor creates the UdpClient. Start binds it to the port on all
 * interfaces and launches a dedicated thread that blocks in a receive loop. Stop aborts that
 * thread and disposes the socket. Assign onConsole and onException before Start to see startup and
 * receive messages.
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

        private int _Port;
        private UdpClient _socket;
        private Thread _worker;

        public SOLNOTECListener(int port)
        {
            Port = port;
            Socket = new UdpClient();
            // Set before binding, since the option only affects a later Bind; it lets other
            // sockets share the same port.
            Socket.ExclusiveAddressUse = false;
        }

        private int Port { get => _Port; set => _Port = value; }
        private UdpClient Socket { get => _socket; set => _socket = value; }
        private Thread Worker { get => _worker; set => _worker = value; }

        public void Dispose()
        {
            onConsole?.Invoke($"Disposing Listener...");
            Stop();
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"Started udp client at port {Port}");

                var e = new IPEndPoint(IPAddress.Any, Port);
                // Binding to IPAddress.Any with Port, for example 5000, accepts datagrams sent to
                // that port on every local interface.
                Socket.Client.Bind(e);

                Worker = new Thread(ReadSocket);
                Worker.Start();

            }
            catch (Exception e)
            {
                onException?.Invoke($"Failed to start udp client", e);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke($"Stopping port");
            // Aborting ends the blocking receive loop; ReadSocket filters out
            // ThreadAbortException, so stopping does not raise onException.
            Worker?.Abort();
            Socket?.Dispose();

        }

        private void ReadSocket()
        {
            try
            {
                onConsole?.Invoke($"Waiting to receive at port {Port}");
                while (true)
                {
                    var e = new IPEndPoint(IPAddress.Any, 0);
                    // Receive blocks until a datagram arrives and overwrites e with the sender's
                    // address, which is only used in the console message.
                    var recieved = Socket.Receive(ref e);
                    // Bytes above 127 are not ASCII and decode as question marks.
                    var str = Encoding.ASCII.GetString(recieved);
                    onConsole?.Invoke($"New message: \r\n{str} \r\nFrom: {e}");


                    onMessageReceived?.Invoke(str);
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                onException?.Invoke($"Failed to read udp client", e);
            }
            finally
            {
                Socket.Close();
            }
        }
    }
}
