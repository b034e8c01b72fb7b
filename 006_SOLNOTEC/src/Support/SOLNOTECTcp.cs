/*
 * Wraps a TCP client. Link stores the address and connects with keep-alive on, then starts a
 * reader that emits each received chunk both as raw bytes and as trimmed UTF-8 text. A dead link
 * shows up as a zero-byte read, an IOException, or a poll-and-peek check before each read and
 * write. establishReconnect then either starts a single reconnect thread, which retries every 5
 * seconds, or raises onDisconnected. isLinked gates the reader and Tx, and UnLink clears it along
 * with autoReconnect before tearing down threads and socket.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTcp
    {
        #region Public Properties

        /// <summary>
        /// When true, a dead link starts a background reconnect; when false it only raises
        /// onDisconnected. UnLink clears it.
        /// </summary>
        public bool autoReconnect { get; set; } = false;

        /// <summary>
        /// Reads the current TcpClient, which is replaced on every connect and reconnect.
        /// </summary>
        public bool isConnected
        {
            get
            {
                return _client.Connected;
            }
        }

        /// <summary>
        /// Gates the reader and Tx: checkPoll reports the link as finished while this is false.
        /// </summary>
        public bool isLinked { get; set; }

        public Action<string> onConsole;

        public Action<Exception> onInvalidAddress;

        public Action<string, Exception> onException;

        public Action<byte[]> onRx;

        public Action<string> onRxTrim;

        public Action onConnected;

        public Action onDisconnected;

        public Action onReconnecting;

        public Action onReconnected;

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Keep-alive idle time and probe interval, in seconds; establishKeepAlive converts them to
        /// milliseconds.
        /// </summary>
        private int keepAliveStart { get; set; } = 10;

        private int keepAliveRepeat { get; set; } = 10;

        private string _ipAddress { get; set; }

        private int _ipPort { get; set; }
        private Thread _rxThread { get; set; }

        /// <summary>
        /// The running reconnect thread, if any; establishReconnect doesn't start another while
        /// this one is alive.
        /// </summary>
        private Thread _rcThread { get; set; }

        /// <summary>
        /// Serialises the check-and-start in establishReconnect.
        /// </summary>
        private readonly object _rcLock = new object();

        private TcpClient _client { get; set; }

        private NetworkStream _stream { get; set; }

        #endregion Private Properties

        #region Public Constructors

        public SOLNOTECTcp()
        { }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns whether the socket is connected after one attempt. Failures are reported through
        /// the callbacks, not thrown, so the caller only sees false.
        /// </summary>
        public bool Link(string ipAddress, int ipPort)
        {
            onConsole?.Invoke($"TCP Link {ipAddress}:{ipPort}");
            try
            {
                _ipAddress = ipAddress;
                _ipPort = ipPort;
                Connect();
            }
            catch (SocketException sx)
            {
                onInvalidAddress?.Invoke(sx);
            }
            catch (Exception ex)
            {
                onException?.Invoke("TCP Link", ex);
            }

            return isConnected;
        }

        /// <summary>
        /// Keep-alive is set on the new socket before it connects. onConnected fires only once the
        /// stream and reader are in place. A failed connect leaves isLinked unchanged.
        /// </summary>
        private void Connect()
        {
            try
            {
                onConsole?.Invoke($"TCP Connecting {_ipAddress}:{_ipPort}");
                _client = new TcpClient();
                enableKeepAlive();
                _client.Connect(_ipAddress, _ipPort);
                _stream = _client.GetStream();
                // Set before the reader starts: checkPoll ends it at once while isLinked is false.
                isLinked = true;
                _rxThread = new Thread(Rx);
                _rxThread.Start();
                onConnected?.Invoke();
            }
            catch (SocketException sx)
            {
                onInvalidAddress?.Invoke(sx);
            }
            catch (Exception ex)
            {
                onException?.Invoke("TCP Connect", ex);
            }
        }

        /// <summary>
        /// Runs on its own thread and retries until connected. Each pass closes the previous client
        /// and builds a new one with keep-alive. A SocketException waits 5000 ms and tries again;
        /// any other exception ends the attempts without raising onReconnected.
        /// </summary>
        private void Reconnect()
        {
            onConsole?.Invoke($"TCP Reconnecting {_ipAddress}:{_ipPort}");
            while (true)
            {
                _client.Close();
                _client = new TcpClient();
                enableKeepAlive();
                try
                {
                    _client.Connect(_ipAddress, _ipPort);
                    _stream = _client.GetStream();
                    _rcThread = null; // done: a drop the new reader finds starts the next reconnect
                    _rxThread = new Thread(Rx);
                    _rxThread.Start();
                    onReconnected?.Invoke();
                    break;
                }
                catch (SocketException ex)
                {
                    onConsole?.Invoke(ex.Message);
                    onConsole?.Invoke("Unable to connect");
                    Thread.Sleep(5000);
                    continue;
                }
                catch (Exception ex)
                {
                    onException?.Invoke("TCP Reconnect", ex);
                    break;
                }
            }
        }

        /// <summary>
        /// Clearing isLinked and autoReconnect first means a reader or Tx still running stops at
        /// its next checkPoll, and any drop it still sees raises onDisconnected rather than
        /// starting a reconnect.
        /// </summary>
        public void UnLink()
        {
            onConsole?.Invoke($"TCP Unlink");
            isLinked = false;
            autoReconnect = false;
            try
            {
                try { _rxThread?.Abort(); } catch (Exception) { }
                try { _rcThread?.Abort(); } catch (Exception) { }
                _stream?.Close();
                _client?.Close();
                _stream?.Dispose();
                _client?.Dispose();
            }
            catch (Exception ex)
            {
                onException?.Invoke("TCP UnLink", ex);
            }
        }

        public void disableKeepAlive()
        {
            establishKeepAlive(0);
        }

        public void enableKeepAlive()
        {
            establishKeepAlive(1);
        }

        /// <summary>
        /// Builds the three-uint structure that IOControlCode.KeepAliveValues takes: an on/off
        /// flag, then the idle time and the probe interval, both in milliseconds. With a uint size
        /// of 4 the buffer is 12 bytes, and the defaults of 10 give 10000 ms each.
        /// </summary>
        private void establishKeepAlive(int state)
        {
            try
            {
                onConsole?.Invoke($"establishKeepAlive {state} S:{keepAliveStart} R:{keepAliveRepeat}");
                int size = Marshal.SizeOf((uint)0);
                byte[] keepAlive = new byte[size * 3];
                Buffer.BlockCopy(BitConverter.GetBytes((uint)state), 0, keepAlive, 0, size);
                Buffer.BlockCopy(BitConverter.GetBytes((uint)(keepAliveStart * 1000)), 0, keepAlive, size, size);
                Buffer.BlockCopy(BitConverter.GetBytes((uint)(keepAliveRepeat * 1000)), 0, keepAlive, size * 2, size);
                _client.Client.IOControl(IOControlCode.KeepAliveValues, keepAlive, null);
            }
            catch (Exception ex)
            {
                onException?.Invoke("TCP establishKeepAlive", ex);
            }
        }

        /// <summary>
        /// Reads up to 10000 bytes per pass and raises both callbacks for each chunk. A chunk is
        /// whatever one read returned, so text may be split or joined across chunks. As an async
        /// void method it has no task for callers to observe, so all exceptions are handled here.
        /// </summary>
        private async void Rx()
        {
            onConsole?.Invoke("TCP Rx");
            byte[] bts = new byte[10000];
            try
            {
                while (true)
                {
                    // Checked before each read, so a closed or unlinked socket ends the loop.
                    if (checkPoll())
                        break;
                    int n = await _stream.ReadAsync(bts, 0, bts.Length);
                    onConsole?.Invoke($"Rx:[{n}]");
                    if (n == 0)
                    {
                        // The peer closed: reconnect or report the disconnect.
                        establishReconnect();
                        break;
                    }
                    else
                    {
                        // emit raw binary byte[]
                        byte[] rx = new byte[n];
                        Buffer.BlockCopy(bts, 0, rx, 0, n);
                        onRx?.Invoke(rx);
                        // emit as a trimmed string
                        string s = System.Text.Encoding.UTF8.GetString(bts, 0, n).Trim();
                        onRxTrim?.Invoke(s);
                    }
                }
            }
            catch (IOException) // unable to write to transport stream which is normally the ENET cable under control of other processes
            {
                onConsole?.Invoke("TCP System.IO.IOException encountered");
                // An IOException is treated like a closed connection.
                establishReconnect();
            }
            catch (ThreadAbortException) { }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                onConsole?.Invoke($"{ex}");
                onException?.Invoke("TCP Rx", ex);
            }
        }

        /// <summary>
        /// Checks the link first and doesn't write when checkPoll reports it closed or unlinked. A
        /// SocketException goes to onInvalidAddress, as a connect failure does.
        /// </summary>
        public async void Tx(string data)
        {
            onConsole?.Invoke($"Tx: {data.Length}");
            try
            {
                if (checkPoll())
                    return;
                byte[] bts = System.Text.Encoding.UTF8.GetBytes(data);
                await _stream.WriteAsync(bts, 0, bts.Length);
            }
            catch (SocketException sx)
            {
                onInvalidAddress?.Invoke(sx);
            }
            catch (Exception ex)
            {
                onException?.Invoke("TCP Tx", ex);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns true when the caller should stop: when unlinked, or when a readable poll
        /// followed by a zero-byte peek shows the peer closed and establishReconnect reports a
        /// reconnect under way. The peek doesn't consume data, so the next read still gets any byte
        /// that is waiting.
        /// </summary>
        private bool checkPoll()
        {
            if (!isLinked)
                return true;
            bool disconnected = false;
            if (_client.Client.Poll(0, SelectMode.SelectRead))
            {
                byte[] buff = new byte[1];
                if (_client.Client.Receive(buff, SocketFlags.Peek) == 0)
                {
                    disconnected = establishReconnect();
                }
            }
            onConsole?.Invoke($"TCP checkPoll {disconnected}");
            return disconnected;
        }

        /// <summary>
        /// Returns autoReconnect. True tells the caller that a reconnect is running or starting and
        /// it should stop; false means onDisconnected was raised.
        /// </summary>
        private bool establishReconnect()
        {
            onConsole?.Invoke($"TCP establishReconnect {autoReconnect}");
            if (autoReconnect)
            {
                // if auto reconnect attempt a reconnect - reconnect will be started, one at a time:
                // the reader and a Tx can both find the link dead.
                lock (_rcLock)
                {
                    if (_rcThread?.IsAlive == true) return true;
                    onReconnecting?.Invoke();
                    _rcThread = new Thread(Reconnect);
                    _rcThread.Start();
                }
            }
            else
            {
                onDisconnected?.Invoke();
            }
            return autoReconnect;
        }

        #endregion Private Methods
    }
}
