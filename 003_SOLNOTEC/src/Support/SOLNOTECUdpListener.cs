using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// SOLNOTECUdpListener — listens for UDP broadcasts and delivers them to
    /// the parent app through callbacks (onDataBytes, onDataString, onConsole, onException).
    /// Dispose-safe, cancellable, and thread-safe.
    /// </summary>
    public partial class SOLNOTECUdpListener : IDisposable
    {
        #region * Callbacks
        /// <summary>
        /// console callback
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// delivers as string
        /// </summary>
        public Action<IPEndPoint, string> onDataString;

        /// <summary>
        /// delivers as byte array
        /// </summary>
        public Action<IPEndPoint, byte[]> onDataBytes;

        /// <summary>
        /// sends an exception back to the parent app
        /// </summary>
        public Action<string, Exception> onException;
        #endregion
        #region * Internal members (accessors)
        int portNumber                                                      { get; set; }
        UdpClient listener                                                  { get; set; }
        Thread listenerThread                                               { get; set; }
        CancellationTokenSource cancelTokenSource                           { get; set; }
        #endregion 
        #region * readonly
        readonly UTF8Encoding Text_Encoder = new UTF8Encoding(false, false);
        #endregion 
        #region * constructor / destructor
        /// <summary>
        /// Creates a SOLNOTECUdpListener that listens on the supplied port number (UDP).
        /// If no port is supplied, it will use port 30007 by default.
        /// </summary>
        /// <param name="port">port number to listen on</param>
        public SOLNOTECUdpListener(int port = 30007)
        {
            portNumber = port;
        }

        /// <summary>
        /// Dispose the server and it threads
        /// </summary>
        public void Dispose()
        {
            // Stop runs before the disposals so the receive thread is told to exit before its
            // socket and token source go away.
            onConsole?.Invoke("SOLNOTECUdpListener. Shutdown requested.");

            try
            {
                Stop();
            }
            catch
            {

            }

            cancelTokenSource?.Dispose();
            listener?.Dispose();
        }
        #endregion
        #region * Public method (Link)
        /// <summary>
        /// Prepares the UDP listener.
        /// - creates the listener
        /// - sets options (ExclusiveAddressUse, ReuseAddress, Broadcast)
        /// - binds to our port number
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECUdpListener. Linking to port {portNumber}.");
                listener = new UdpClient();
                // Clearing ExclusiveAddressUse before setting ReuseAddress lets another process or
                // listener bind the same UDP port, so broadcast datagrams reach both sockets.
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, false);
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                // Binding to IPAddress.Any accepts datagrams on every interface; if the port is
                // taken or an option fails, the error goes to onException and listener may be left
                // unbound but not null.
                listener.Client.Bind(new IPEndPoint(IPAddress.Any, portNumber));
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECUdpListener. Link error.", ex);
            }
        }
        #endregion
        #region * Public methods (Start, Stop)
        /// <summary>
        /// Starts the UDP listener thread
        /// </summary>
        public void Start()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECUdpListener. Starting listener on port {portNumber}.");

                // make our listener first if we didn't (Link never called)
                if (listener == null)
                {
                    // Start links lazily, so calling Start alone is enough; a failed Link still
                    // leaves a UdpClient in place and the thread starts anyway.
                    Link();
                }

                // avoid double starts
                if (listenerThread != null &&listenerThread.IsAlive)
                {
                    return;
                }

                // A fresh token source per start is needed because Stop cancels and then drops the
                // previous one; a cancelled source cannot be reused.
                cancelTokenSource = new CancellationTokenSource();

                listenerThread = new Thread(RunReceiveLoop)
                {
                    IsBackground = true,
                    Name = $"SOLNOTEC.UDP.{portNumber}"
                };

                listenerThread.Start();
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECUdpListener Start error.", ex); // as faar as it goes in the parent app.
            }
        }

        /// <summary>
        /// stop the listener and it's thread
        /// </summary>
        public void Stop()
        {
            try
            {
                // Cancelling alone does not wake ReceiveAsync, which takes no token, so the socket
                // must also be closed next.
                cancelTokenSource?.Cancel();

                // close UDP to break out of ReceiveAsync
                listener?.Close();

                // wait for the thread to end. not usually an issue. the core thread may have closed the stream right before this activation.
                if (listenerThread != null && listenerThread.IsAlive)
                {
                    // The join is bounded at 1500 ms so a stuck callback cannot hang shutdown; the
                    // thread is a background thread, so it will not keep the process alive if it
                    // overruns.
                    if (!listenerThread.Join(1500)) // small wait
                    {
                        onConsole?.Invoke("SOLNOTECUdpListener. WARN: Listener thread did not exit within 1500ms.");
                    }
                }

                // Nulling the fields lets a later Start or Link build a new socket and thread,
                // since Start only links when listener is null.
                listener = null;
                listenerThread = null;
                cancelTokenSource = null;
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECUdpListener. Stop spawned an error.", ex);
            }
        }
        #endregion

        #region * Local async core (ReceiveLoop)
        /// <summary>
        /// Listener thread body: runs the receive loop until it ends.
        /// </summary>
        void RunReceiveLoop()
        {
            try
            {
                // The listener runs on its own dedicated thread, so blocking it on the async loop
                // ties the loop's lifetime to that thread and lets Join in Stop wait for it.
                ReceiveLoop(cancelTokenSource.Token).GetAwaiter().GetResult(); // sync-over-async on the listener thread
            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECUdpListener. Listener thread error.", ex);
            }
        }

        /// <summary>
        /// Receives UDP datagrams and invokes callbacks.
        /// Delivers the raw bytes through onDataBytes and
        /// the UTF-8 decoded string through onDataString.
        /// </summary>
        /// <param name="token">cancellation token</param>
        /// <returns>Task (async)</returns>
        async Task ReceiveLoop(CancellationToken token)
        {
            onConsole?.Invoke("SOLNOTECUdpListener. RX loop starting.");

            // The loop ends on cancellation, a null listener, or the exceptions a closed socket
            // raises; other errors retry after 250 ms.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (listener == null)
                    {
                        break;
                    }

                    // wait for a datagram
                    UdpReceiveResult result = await listener.ReceiveAsync().ConfigureAwait(false);

                    try
                    {
                        // Callback failures are caught in this inner block so a faulty handler
                        // does not end the receive loop.
                        onConsole?.Invoke($"SOLNOTECUdpListener. RECV {result.Buffer.Length} bytes.");

                        // deliver raw bytes
                        onDataBytes?.Invoke(result.RemoteEndPoint,  result.Buffer);

                        // deliver decoded string
                        string message = Text_Encoder.GetString(result.Buffer);
                        // Decoding is not strict, so invalid UTF-8 bytes become replacement
                        // characters instead of throwing.
                        onDataString?.Invoke(result.RemoteEndPoint, message);
                    }
                    catch (Exception ex)
                    {
                        // callback error isolation
                        onException?.Invoke("SOLNOTECUdpListener. OnRx callback error.", ex);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // normal shutdown
                    break;
                }
                catch (OperationCanceledException)
                {
                    // normal shutdown
                    break;
                }
                catch (SocketException ex)
                {
                    // idle timeout or stop closing the socket
                    if (token.IsCancellationRequested)
                    {
                        // Once Stop has cancelled, a SocketException from the closed socket is
                        // treated as shutdown and not reported.
                        break;
                    }

                    // quick retry
                    onException?.Invoke("SOLNOTECUdpListener. Socket error.", ex);
                    // The delay takes the token, so a Stop during the wait throws
                    // OperationCanceledException, which escapes the loop and is reported by
                    // RunReceiveLoop.
                    await Task.Delay(250, token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    onException?.Invoke("SOLNOTECUdpListener. RX loop error.", ex);
                    await Task.Delay(250, token).ConfigureAwait(false);
                }
            }

            onConsole?.Invoke("SOLNOTECUdpListener. RX loop exiting.");
        }
        #endregion 
    }
}
