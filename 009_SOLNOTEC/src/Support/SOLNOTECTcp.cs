/*
 * Wraps a TcpClient that sends text and reports received data through callbacks. Link stores the
 * address and calls Connect, which opens the socket with keep-alive set, marks the link live and
 * starts Rx, which raises onRx with raw bytes and onRxTrim with trimmed UTF-8 text. Rx and Tx both
 * call checkPoll to detect a closed peer. On a drop, establishReconnect either raises
 * onDisconnected or, when autoReconnect is set, starts a single Reconnect thread that retries
 * every five seconds and then starts a fresh reader. UnLink clears isLinked and autoReconnect
 * before it aborts the threads and closes the stream and client.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTcp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<Exception> onInvalidAddress;
        public Action<byte[]> onRx;
        public Action<string> onRxTrim;

        public Action onConnected;
        public Action onDisconnected;
        public Action onReconnecting;
        public Action onReconnected;

        /// <summary>
        /// Keep-alive timings in seconds; establishKeepAlive converts them to milliseconds.
        /// </summary>
        private int keepAliveStart { get; set; } = 10;
        private int keepAliveRepeat { get; set; } = 10;

        public bool autoReconnect { get; set; } = false;

        public SOLNOTECTcp() { }

        private string _ipAddress { get; set; }
        private int _ipPort { get; set; }

        private Thread _rxThread { get; set; }
        private Thread _rcThread { get; set; }
        private readonly object _rcLock = new object();

        private TcpClient _client { get; set; }
        private NetworkStream _stream { get; set; }

        /// <summary>
        /// Follows TcpClient.Connected, which reflects the socket state as of its last operation.
        /// </summary>
        public bool isConnected => _client.Connected;

        public bool isLinked { get; set; }

        public bool Link(string ipAddress, int ipPort)
        {
            onConsole?.Invoke($"TCP Link {ipAddress}:{ipPort}");
            try
            {
                _ipAddress = ipAddress;
                _ipPort = ipPort;
                Connect();
            }
            catch (SocketException sockEx)
            {
                onInvalidAddress?.Invoke(sockEx);
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP Link", e);
            }
            // Connect catches its own failures, so the result comes from the client's state, not
            // from an exception.
            return isConnected;
        }

        private void Connect()
        {
            try
            {
                onConsole?.Invoke($"TCP Connecting {_ipAddress}:{_ipPort}");
                // A new client is built for every connection, and keep-alive is applied to its
                // socket before connecting.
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
            catch (SocketException sockEx)
            {
                onInvalidAddress?.Invoke(sockEx);
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP Connect", e);
            }
        }

        private void Reconnect()
        {
            onConsole?.Invoke($"TCP Reconnecting {_ipAddress}:{_ipPort}");
            while (true)
            {
                // The previous client is closed before each attempt, so repeated failed tries
                // don't leave sockets open.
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
                catch (SocketException e)
                {
                    onConsole?.Invoke(e.Message ?? "");
                    onConsole?.Invoke("Unable to connect");
                    // Connection refusals and timeouts retry every 5 seconds with no limit, until
                    // a connect succeeds or UnLink aborts this thread.
                    Thread.Sleep(5000);
                }
                catch (Exception e)
                {
                    onException?.Invoke("TCP Reconnect", e);
                    // Any other error ends the retries. The finished thread then no longer counts
                    // as alive, so a later drop can start a new reconnect.
                    break;
                }
            }
        }

        public void Dispose()
        {
            UnLink();
        }

        public void UnLink()
        {
            onConsole?.Invoke("TCP Unlink");
            // Both flags are cleared before teardown. A reader or Tx that reaches checkPoll
            // afterwards stops, and an IOException raised by the close below leads to
            // onDisconnected instead of a reconnect.
            isLinked = false;
            autoReconnect = false;
            try
            {
                try { _rxThread?.Abort(); } catch( Exception ) { }
                try { _rcThread?.Abort(); } catch (Exception) { }
                // Closing the stream makes any pending ReadAsync in Rx end with an exception,
                // which Rx either ignores or reports.
                _stream?.Close();
                _client?.Close();
                _stream?.Dispose();
                _client?.Dispose();
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP UnLink", e);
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

        private void establishKeepAlive(int state)
        {
            try
            {
                onConsole?.Invoke($"establishKeepAlive {state} S:{keepAliveStart} R:{keepAliveRepeat}");
                // size is 4, so the option buffer is 12 bytes. It holds three unsigned values in
                // this order: on/off flag, idle time before the first probe, and interval between
                // probes.
                int size = System.Runtime.InteropServices.Marshal.SizeOf((uint)0);
                var inOptionValues = new byte[size * 3];
                Buffer.BlockCopy(BitConverter.GetBytes((uint)state), 0, inOptionValues, 0, size);
                // With the defaults of 10 seconds, both the idle time and the probe interval
                // become 10000 ms.
                Buffer.BlockCopy(BitConverter.GetBytes((uint)keepAliveStart * 1000), 0, inOptionValues, size * 1, size);
                Buffer.BlockCopy(BitConverter.GetBytes((uint)keepAliveRepeat * 1000), 0, inOptionValues, size * 2, size);
                _client.Client.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP establishKeepAlive", e);
            }
        }

        private async void Rx()
        {
            onConsole?.Invoke("TCP Rx");
            // One read returns at most 10000 bytes, so a longer burst arrives across several onRx
            // calls.
            var bts = new byte[10000];
            try
            {
                while (true)
                {
                    // Exits the loop when unlinked or when the peer has closed.
                    if( checkPoll() ) break;
                    var i = await _stream.ReadAsync(bts, 0, bts.Length);
                    onConsole?.Invoke($"Rx:[{i}]");
                    // A zero-byte read means the peer closed. The next checkPoll then sees the
                    // closed socket, starts a reconnect or onDisconnected, and ends the loop.
                    if (i == 0)
                    {
                    }
                    else
                    {
                        // Passes only the i bytes read.
                        var rx = new byte[i];
                        Buffer.BlockCopy(bts, 0, rx, 0, i);
                        onRx?.Invoke(rx);
                        // Trim removes leading and trailing whitespace, so "OK\r\n" arrives as
                        // "OK".
                        var rxs = Encoding.UTF8.GetString(bts, 0, i).Trim();
                        onRxTrim?.Invoke(rxs);
                    }
                }
            }
            catch (System.IO.IOException)
            {
                onConsole?.Invoke("TCP System.IO.IOException encountered");
                // A reset or broken connection surfaces here and goes either to a reconnect or to
                // onDisconnected, depending on autoReconnect.
                establishReconnect();
            }
            catch (ThreadAbortException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                onConsole?.Invoke($"{e}");
                onException?.Invoke("TCP Rx", e);
            }
        }

        /// <summary>
        /// Example: TxAppend("PING") sends "PING\r".
        /// </summary>
        public void TxAppend(string data, string append = "\r")
        {
            onConsole?.Invoke("SOLNOTECCs TxAppend " + data);
            Tx(data + append);
        }

        /// <summary>
        /// Because the method is async void, callers don't wait for the write, and failures are
        /// reported only through the callbacks.
        /// </summary>
        public async void Tx(string data)
        {
            onConsole?.Invoke($"Tx: {data.Length}");
            try
            {
                // When unlinked or the peer has closed, the data is dropped, not queued.
                if (checkPoll()) return;
                var buff = Encoding.UTF8.GetBytes(data);
                await _stream.WriteAsync(buff, 0, buff.Length);
            }
            catch (SocketException sockEx)
            {
                onInvalidAddress?.Invoke(sockEx);
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP Tx", e);
            }
        }

        //https://www.codeproject.com/Tips/268628/TcpClient-Poll-and-Determine-if-the-Connection-is
        private bool checkPoll()
        {
            // Checked before _client is touched, so an unlinked instance returns without polling.
            if (!isLinked) return true;

            bool blockingState = false;

            // A zero-timeout poll reports readable both when data is waiting and when the peer has
            // closed. The peek tells these apart: 0 bytes means closed, while any waiting data
            // stays in the buffer for Rx.
            if ((_client.Client.Poll(0, SelectMode.SelectRead)))
            {
                byte[] checkConn = new byte[1];
                if ((_client.Client.Receive(checkConn, SocketFlags.Peek) == 0))
                {
                    establishReconnect();
                    blockingState = true;
                }
            }
            onConsole?.Invoke($"TCP checkPoll {blockingState}");
            return blockingState;
        }

        /// <summary>
        /// Returns true when a reconnect thread was started or one is already running.
        /// </summary>
        private bool establishReconnect()
        {
            onConsole?.Invoke($"TCP establishReconnect {autoReconnect}");
            if (autoReconnect)
            {
                // One reconnect at a time: the reader and a Tx can both find the link dead.
                lock (_rcLock)
                {
                    // A reconnect thread that has finished, or was cleared by a successful
                    // Reconnect, lets a new one start.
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
            // With autoReconnect off the result is false, after onDisconnected has already been
            // raised.
            return autoReconnect;
        }
    }
}
