using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// TCP client link with OS keep-alives. A reader thread watches for a dead link and, if
    /// autoReconnect is set, reconnects on a separate thread.
    /// </summary>
    public class SOLNOTECTcp
    {
        //comms
        public Action<string> onConsole; //console object
        public Action<string, Exception> onException; //To be used as callback
        public Action<Exception> onInvalidAddress;  //Found address isnt right
        public Action<byte[]> onRx;
        public Action<string> onRxTrim;
        public Action onConnected;
        public Action onDisconnected;
        public Action onReconnecting;
        public Action onReconnected;
        string _ipAddress { get; set; }
        int _ipPort { get; set; }
        int keepAliveStart { get; set; } = 10;
        int keepAliveRepeat { get; set; } = 10;
        Thread _rxThread { get; set; }
        Thread _rcThread { get; set; }
        readonly object _rcLock = new object();
        TcpClient _client { get; set; }
        NetworkStream _stream { get; set; }
        public bool autoReconnect { get; set; } = false;
        public bool isConnected => _client.Connected;
        public SOLNOTECTcp() { }
        public bool Link(string ipAddress, int ipPort)
        {
            try
            {
                _ipAddress = ipAddress;
                _ipPort = ipPort;
                Connect();
            }
            catch (SocketException e)
            {
                onInvalidAddress?.Invoke(e); //User needs to deal with this - do NOT execute exit commands as cws hasnt loaded
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP Link", e);
            }
            // Reads _client, which stays null if the TcpClient was never created.
            return isConnected;
        }

        private void Connect()
        {
            try
            {
                onConsole?.Invoke(string.Format("Connecting {0}:{1}", _ipAddress, _ipPort));
                _client = new TcpClient();
                // Keep-alive is set on the new socket before Connect, so it applies to this
                // connection.
                enableKeepAlive();

                _client.Connect(_ipAddress, _ipPort);
                _stream = _client.GetStream();
                _rxThread = new Thread(Rx);
                _rxThread.Start();
                onConnected?.Invoke();
            }
            catch (SocketException e)
            {
                onInvalidAddress?.Invoke(e); //User needs to deal with this - do NOT execute exit commands as cws hasnt loaded
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP Connect", e);
            }
        }

        private void Reconnect()
        {
            onConsole?.Invoke(string.Format("Reconnecting {0}:{1}", _ipAddress, _ipPort));
            while (true)
            {
                // A closed TcpClient cannot connect again, so a new one is made. Keep-alive is then
                // applied again because it belongs to the socket.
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
                    onConsole?.Invoke(e.Message);
                    onConsole?.Invoke("Unable to connect");
                    // Retries every 5 s with no limit until connected or the thread is aborted.
                    // Any other error ends the attempts.
                    Thread.Sleep(5000); /// in ms count
                    continue;
                }
                catch (Exception e)
                {
                    onException?.Invoke("TCP Reconnect", e);
                }
                break;
            }
        }
        /// <summary>
        /// Exits the TCP link
        /// </summary>
        public void UnLink()
        {
            // An unlinked client stays down: its reader ending starts no reconnect.
            autoReconnect = false;
            try
            {
                try
                {
                    _rxThread?.Abort();
                    _rcThread?.Abort();
                }
                catch (Exception) { }
                _client?.Dispose(); //Destroy if it exists
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP UnLink", e);
            }
        }
        /// <summary>
        /// Turns keep alives off
        /// </summary>
        public void disableKeepAlive()
        {
            establishKeepAlive(0);
        }
        /// <summary>
        /// Turns keep alives on
        /// </summary>
        public void enableKeepAlive()
        {
            establishKeepAlive(1);
        }
        /// <summary>
        /// Send keepalive at a certain start time and repeat value
        /// </summary>
        /// <param name="state">1 to enable, 0 to disable</param>
        private void establishKeepAlive(int state)
        {
            try
            {
                onConsole?.Invoke(string.Format("establishKeepAlive {0} S:{1} R:{2}", state, keepAliveStart, keepAliveRepeat));

                // The option block is three 32-bit values in this order: on/off, idle time before
                // the first probe in ms, and the interval between probes in ms. With the defaults
                // that is 10000 and 10000.
                int size = Marshal.SizeOf(default(uint)); //Should be 4 bytes
                byte[] inOptionValues = new byte[size * 3]; // 4 * 3 = 12 bytes
                BitConverter.GetBytes((uint)state).CopyTo(inOptionValues, 0);
                BitConverter.GetBytes((uint)(keepAliveStart * 1000)).CopyTo(inOptionValues, size);
                BitConverter.GetBytes((uint)(keepAliveRepeat * 1000)).CopyTo(inOptionValues, size * 2);
                _client.Client.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP establishKeepAlive", e);
            }
        }
        /// <summary>
        /// async void: failures are caught here because the caller cannot observe them.
        /// </summary>
        private async void Rx()
        {
            onConsole?.Invoke("Rx");
            byte[] bts = new byte[10000];
            try
            {
                while (true)//Loop used for listening
                {
                    // Poll plus a one-byte Peek returning 0 means the peer closed cleanly; if so,
                    // reconnect or disconnect is started and reading stops.
                    if (checkPoll()) break; //Dead link
                    int length = await _stream.ReadAsync(bts, 0, bts.Length);
                    onConsole?.Invoke(string.Format("Rx:[{0}]", length));
                    // Length = 0 means the peer closed: reconnect, or report the disconnect.
                    if (length == 0) { establishReconnect(); break; }
                    else
                    {
                        // Only the length bytes read are passed.
                        byte[] rx = new byte[length];
                        Buffer.BlockCopy(bts, 0, rx, 0, length);
                        onRx?.Invoke(rx);
                        string text = Encoding.UTF8.GetString(bts, 0, length).Trim();
                        onRxTrim?.Invoke(text);
                    }
                }
            }
            catch (System.IO.IOException)
            {
                onConsole?.Invoke("System.IO.IOException encountered");
                // Reconnect runs on its own thread, so this reader ends and the reconnect starts a
                // fresh one.
                establishReconnect();
            }
            catch (ThreadAbortException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                onConsole?.Invoke(string.Format("{0}",e));
                onException?.Invoke("TCP Rx", e);
            }
        }

        /// <summary>
        /// Appends a carriage return by default, as line-terminated protocols expect (from 009's copy).
        /// </summary>
        public void TxAppend(string data, string append = "\r")
        {
            onConsole?.Invoke("SOLNOTECCs TxAppend " + data);
            Tx(data + append);
        }

        public async void Tx(string data) //Function used by user to send data
        {
            try
            {
                if (checkPoll()) return;
                byte[] b = Encoding.UTF8.GetBytes(data);
                await _stream.WriteAsync(b, 0, b.Length);
            }
            catch (SocketException ex) //Catch IF the socket is valid but the socket is forcibly closed
            {
                onInvalidAddress?.Invoke(ex); //User needs to deal with this - do NOT execute anything as though a device is connected 
            }
            catch (Exception e)
            {
                onException?.Invoke("TCP Tx", e);
            }
        }
        /// <summary>
        /// Returns true only when a dead link was found and autoReconnect is on. With it off,
        /// onDisconnected fires but false is returned.
        /// </summary>
        private bool checkPoll()
        {
            bool b = false;
            // Poll is also true while bytes wait. Tx polls beside the reader, which may take them
            // before a blocking Peek could, so a dead link is one that polls readable with nothing
            // to read, twice.
            if (_client.Client.Poll(0, SelectMode.SelectRead) && _client.Client.Available == 0
                && _client.Client.Poll(0, SelectMode.SelectRead) && _client.Client.Available == 0)
            {
                b = establishReconnect();
            }
             onConsole?.Invoke(string.Format("checkPoll {0}", b));
            return b;
        }

        private bool establishReconnect()
        {
            onConsole?.Invoke(string.Format("establishReconnect {0}", autoReconnect));
            {
                if (!autoReconnect)
                {
                    onDisconnected?.Invoke();
                }
                else
                {
                    // One reconnect at a time: the reader and a Tx can both find the link dead, and
                    // a Tx while the reconnect still retries polls its unconnected client.
                    lock (_rcLock)
                    {
                        if (_rcThread?.IsAlive == true) return true;
                        onReconnecting?.Invoke();
                        _rcThread = new Thread(Reconnect);
                        _rcThread.Start();
                    }
                }
            }
            return autoReconnect;
        }
    }
}
