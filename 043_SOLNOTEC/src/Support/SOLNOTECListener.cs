/*
 * Listens for UDP datagrams on one port and passes each, decoded as ASCII, to onMessageReceived.
 * The constructor creates an unbound socket, and Start binds it to every local IPv4 address and
 * runs Listen on a background thread. Listen blocks on Receive until an exception ends it, then
 * closes the socket. Stop aborts that thread and disposes the socket, and Dispose calls Stop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace SOLNOTEC.Support
{
    public class SOLNOTECListener : IDisposable
    {
        public Action<String> onConsole;

        public Action<String,Exception> onException;

        public Action<String> onMessageReceived;

        private int _port;
        private UdpClient _listener;
        private Thread _connection;
        public SOLNOTECListener(int port)
        {
            this.port = port;
            this.listener = new UdpClient();
            // Must be set before Bind, which Start performs, because the socket rejects this
            // change after binding.
            this.listener.ExclusiveAddressUse = false;
        }
        private int port
        {
            set {
                this._port = value;
            }
            get {
                return this._port;
            }
        }
        private UdpClient listener
        {
            set
            {
                this._listener = value;
            }
            get
            {
                return this._listener;
            }
        }
        private Thread connection
        {
            set
            {
                this._connection = value;
            }
            get {
                return this._connection;
            }
        }

        public void Dispose()
        {
            this.onConsole?.Invoke("Inside Dispose...");
            Stop();
        }

        public void Start()
        {
            try
            {
                this.onConsole?.Invoke("Starting listener at the requested port. port=" + this.port);
                // Binding fails if the port is in use or Start has already run; the error goes to
                // onException and no thread is started.
                this.listener.Client.Bind(new IPEndPoint(IPAddress.Any, this.port));

                this.connection = new Thread(new System.Threading.ThreadStart(this.Listen));
                this.connection.IsBackground = true;
                this.connection.Start();
            }
            catch( Exception e ) 
            {
                this.onException?.Invoke("Inside Start..." , e);
            }
        }

        public void Stop()
        {
            this.onConsole?.Invoke("Inside Stop...");
            this.connection?.Abort();
            this.listener?.Dispose();
        }

        private void Listen()
        {
            try
            {
                this.onConsole?.Invoke("Calling IPEndPoint.Any port=" + this.port);
                while (true)
                {
                    // Receive overwrites groupEP with the sender's address and port.
                    IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, 0);

                    byte[] bytes = this.listener.Receive(ref groupEP);
                    // ASCII decoding turns every byte above 0x7F into '?'.
                    string message = Encoding.ASCII.GetString(bytes);

                    this.onConsole?.Invoke(string.Format("Received broadcast {0} from {1}", message, groupEP));

                    this.onMessageReceived?.Invoke(message);
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                // A ThreadAbortException from Stop skips this report. Other errors, such as the
                // socket being disposed, are reported and end the loop.
                this.onException?.Invoke("Inside Listen...", e);
            }
            finally
            {
                // Closes the socket however the loop ends, so after a reported error this instance
                // no longer listens.
                this.listener.Close();
            }
        }
    }
}
