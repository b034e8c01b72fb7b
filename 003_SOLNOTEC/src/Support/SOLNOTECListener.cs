using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// <para>A simple Udp listener to assist with discovery.</para>
    /// </summary>
    public class SOLNOTECListener : IDisposable
    {
        #region Members  
        /// <summary>
        /// <para>A common interface to send back formatted root trace information for debugging.</para>
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// <para>A generalized exception interface with a shared contexual message and exception details.</para>
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// <para>An simple event to return messages from the listener.</para>
        /// </summary>
        public Action<string> onMessageReceived;
        private int _Port;
        private UdpClient _UdpClient;
        private Thread _Thread;
        #endregion
        #region Constructor / Destructor
        /// <summary>
        /// <para>Serves the constructor to allow the port to be passed down and used for all subsequent requests.</para>
        /// </summary>
        /// <param name="port"></param>
        public SOLNOTECListener(int port)
        {
            Port = port;
            // ExclusiveAddressUse cannot change once the socket is bound, so it must be set here
            // before Start calls Bind.
            UdpClient = new UdpClient();
            UdpClient.ExclusiveAddressUse = false;
        }
        /// <summary>
        /// <para>Serves the port used to listen on as predefined in the constructor.</para>
        /// </summary>
        private int Port
        {
            get
            {
                return _Port;
            }
            set
            {
                _Port = value;
            }
        }
        /// <summary>
        /// <para>Serves the udp client as allocated in the constructor.</para>
        /// </summary>
        private UdpClient UdpClient
        {
            get
            {
                return _UdpClient;
            }
            set
            {
                _UdpClient = value;
            }
        }
        /// <summary>
        /// <para>Serves the dedicated single thread for listening.</para>
        /// </summary>
        private Thread Thread
        {
            get
            {
                return _Thread;
            }
            set
            {
                _Thread = value;
            }
        }
        /// <summary>
        /// <para>Serves as an internal dispose method to stop the thread outside a crestron environment.</para>
        /// </summary>
        public void Dispose()
        {
            onConsole?.Invoke("Dispose from SOLNOTECListener()");
            Stop();
        }
        #endregion
        #region Client Methods
        /// <summary>
        /// <para>Binds the udp client to the port and starts the listening thread.</para>
        /// </summary>
        public void Start()
        {
            try
            {
                onConsole?.Invoke(string.Format("Start from SOLNOTECListener() Port: {0}", Port));
                // The socket listens on all local interfaces. Calling Start a second time fails at
                // Bind and goes to onException.
                UdpClient.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
                // New threads are foreground by default, so this listener keeps the process alive
                // until Stop.
                Thread = new Thread(new ThreadStart(ListenForUDPBroadcasts));
                Thread.Start();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECListener.Start()", ex);
            }
        }
        /// <summary>
        /// <para>Aborts the listening thread and disposes the udp client.</para>
        /// </summary>
        public void Stop()
        {
            onConsole?.Invoke("Stop from SOLNOTECListener()");
            // Abort raises ThreadAbortException in the listener, which the catch filter keeps out
            // of onException. Disposing the client also ends a blocking Receive. Before Start,
            // Thread is null and only the client is disposed.
            Thread?.Abort();
            UdpClient?.Dispose();
        }
        /// <summary>
        /// <para>Serves as a dedicated thread to listen on its own thread udp communication port.</para>
        /// </summary>
        private void ListenForUDPBroadcasts()
        {
            try
            {
                onConsole?.Invoke(string.Format("ListenForUDPBroadcasts from SOLNOTECListener() Port: {0}", Port));
                do
                {
                    // Receive data, wait for the next UDP datagram.
                    IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
                    // Receive blocks until a datagram arrives and fills endpoint with the sender's
                    // address.
                    Byte[] data = UdpClient.Receive(ref endpoint);
                    // Get the text message from the udp datagram and return
                    var message = Encoding.ASCII.GetString(data);
                    onConsole?.Invoke(string.Format("ListenForUDPBroadcasts UdpClient.Receive->: {0} Endpoint->: {1}", message, endpoint));
                    // Handlers run on the listener thread, so a slow handler delays the next
                    // Receive.
                    onMessageReceived?.Invoke(message);
                }
                while (true);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                onException?.Invoke("SOLNOTECListener.ListenForUDPBroadcasts()", ex);
            }
            finally
            {
                // Stop listening for messages.
                UdpClient?.Close();
            }
        }
        #endregion
    }
}
