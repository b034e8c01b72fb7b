/*
 * Keeps one TCP client connection with keep-alive, a receive loop and optional reconnection. Link
 * stores the address and port and calls initialLink, which connects, sets isLinked and starts
 * ProcessRx on a new thread. ProcessRx hands each read to onRx as bytes and to onRxTrim as trimmed
 * UTF-8 text. When the peer closes or a read fails, TCPConnectionDown either raises onDisconnected
 * or, with autoReconnect, starts doReconnect on its own thread, which retries every five seconds
 * and then starts a fresh ProcessRx. UnLink clears isLinked and autoReconnect before aborting
 * threads and closing the socket.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTcp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Gets the SocketException from connecting or sending, kept apart from onException, which
        /// gets the other errors.
        /// </summary>
        public Action<Exception> onInvalidAddress;
        /// <summary>
        /// Both get every read: onRx the exact bytes, onRxTrim the same bytes as UTF-8 text with
        /// surrounding whitespace trimmed.
        /// </summary>
        public Action<byte[]> onRx;
        public Action<string> onRxTrim;
        public Action onConnected;
        public Action onDisconnected;
        public Action onReconnecting;
        public Action onReconnected;

        private string ipAddress_;
        private int ipPort_;
        /// <summary>
        /// Multiplied by 1000 in IOControl and sent as the keep-alive wait time; the default 10
        /// gives 10000 ms.
        /// </summary>
        private int retryFrequency_ = 10; // In Seconds
        /// <summary>
        /// Sent the same way as the keep-alive interval; the default 10 gives 10000 ms.
        /// </summary>
        private int inactiveAlive_ = 10; // In Seconds
        /// <summary>
        /// The current receive thread, replaced on each connect and reconnect.
        /// </summary>
        private Thread TCPStartAck_;
        /// <summary>
        /// The running reconnect thread, or null once a reconnect has succeeded.
        /// </summary>
        private Thread TCPReconnect_;
        /// <summary>
        /// Client and stream are replaced together on each connect; the stream always comes from
        /// the current client.
        /// </summary>
        private TcpClient tcpClient_;
        private NetworkStream tcpStream_;
        /// <summary>
        /// Off by default; while off, a dropped link only raises onDisconnected.
        /// </summary>
        private bool isAutoReconnect_ = false;
        /// <summary>
        /// Checked first by isTcpConnectionDown; false before initialLink succeeds and after
        /// UnLink.
        /// </summary>
        private bool isLinked_ = false;
        /// <summary>
        /// Serializes the check-and-start of the reconnect thread in TCPConnectionDown.
        /// </summary>
        private readonly object reconnectLock_ = new object();

        public SOLNOTECTcp()
        {

        }

        private string ipAddress()
        {
            return this.ipAddress_;
        }
        private void ipAddress(string ipAddress)
        {
            this.ipAddress_ = ipAddress;
        }
        private int ipPort()
        {
            return this.ipPort_;
        }
        private void ipPort(int ipPort)
        {
            this.ipPort_ = ipPort;
        }
        private Thread TCPStartAck()
        {
            return this.TCPStartAck_;
        }
        private void TCPStartAck(Thread tcpStart)
        {
            this.TCPStartAck_ = tcpStart;
        }
        private Thread TCPReconnect()
        {
            return this.TCPReconnect_;
        }
        private void TCPReconnect(Thread tcpReconnect)
        {
            this.TCPReconnect_ = tcpReconnect;
        }
        private TcpClient tcpClient()
        {
            return this.tcpClient_;
        }
        private void tcpClient(TcpClient tcpClient)
        {
            this.tcpClient_ = tcpClient;
        }
        private NetworkStream tcpStream()
        {
            return this.tcpStream_;
        }
        private void tcpStream(NetworkStream networkStream)
        {
            this.tcpStream_ = networkStream;
        }

        private int retryFrequency()
        {
            return this.retryFrequency_;

        }

        private void retryFrequency(int retryFrequency)
        {
            this.retryFrequency_ = retryFrequency;
        }

        private int inactiveAlive()
        {
            return this.inactiveAlive_;

        }

        private void inactiveAlive(int inactiveAlive)
        {
            this.inactiveAlive_ = inactiveAlive;
        }

        /// <summary>
        /// Reads the current TcpClient, so it needs Link to have created one; after a failed
        /// connect it reads false.
        /// </summary>
        public bool isConnected => tcpClient().Connected;

        public bool autoReconnect
        {
            get { return isAutoReconnect_; }
            set { isAutoReconnect_ = value; }
        }

        public bool isLinked
        {
            get { return isLinked_; }
            set { isLinked_ = value; }
        }

        /// <summary>
        /// Makes a single attempt and returns whether the client is connected afterwards. A connect
        /// failure is reported through onInvalidAddress and gives false, and no reconnect is
        /// started from here.
        /// </summary>
        public bool Link(string ipAddress, int ipPort)
        {
            onConsole?.Invoke(string.Format("Link( {0}, {1} ) attempting link...", ipAddress, ipPort));

            /******************************************************/
            try
            {
                this.ipAddress(ipAddress);

                this.ipPort(ipPort);

                initialLink();
            }
            catch (SocketException e)
            {
                onInvalidAddress?.Invoke(e);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Link() ", ex);
            }
            /******************************************************/

            return isConnected;
        }

        /// <summary>
        /// Each call makes a new TcpClient and sets keep-alive on it before Connect.
        /// </summary>
        void initialLink()
        {
            /***************************************************************/
            try
            {
                onConsole?.Invoke($"in initialLink({ipAddress()}, {ipPort()})");

                tcpClient(new TcpClient());

                enableKeepAlive();

                // Connect blocks the calling thread until it succeeds or throws.
                tcpClient().Connect(ipAddress(), ipPort());

                tcpStream(tcpClient().GetStream());

                // The flag is set before the receive thread starts, since isTcpConnectionDown
                // returns true while it is false.
                isLinked = true; // This is so the TCPStartAck() has this attribute ready for the PROCESSRX()

                TCPStartAck(new Thread(ProcessRx));

                TCPStartAck().Start();

                // onConnected fires only after the receive thread is running.
                onConnected?.Invoke();
            }
            catch (SocketException e)
            {
                onInvalidAddress?.Invoke(e);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"initialLink() ", ex);
            }
            /***************************************************************/
            return;
        }

        /// <summary>
        /// Runs on the TCPReconnect thread and loops until one connect succeeds. A SocketException
        /// waits 5000 ms and retries, and any other exception is reported and ends the loop without
        /// a new receive thread.
        /// </summary>
        void doReconnect()
        {
            /***************************************************************/
            onConsole?.Invoke($"doReconnect({ipAddress()}, {ipPort()})");

            while (true)
            {
                /***********************************************************/
                tcpClient().Close();

                // Each attempt starts from a new TcpClient with keep-alive set, the same as
                // initialLink.
                tcpClient(new TcpClient());

                enableKeepAlive();

                try
                {
                    tcpClient().Connect(ipAddress(), ipPort());

                    tcpStream(tcpClient().GetStream());

                    TCPReconnect(null); // done: a drop the new receive thread finds starts the next reconnect

                    TCPStartAck(new Thread(ProcessRx));

                    TCPStartAck().Start();

                    onReconnected?.Invoke();
                }
                catch (SocketException e)
                {
                    onConsole?.Invoke(e.Message ?? string.Empty);
                    onConsole?.Invoke("re-connecting in 5 seconds");

                    // The attempts have no limit, so only a successful connect, a non-socket error
                    // or UnLink ends the retries.
                    Thread.Sleep(5000);

                    continue;
                }
                catch (Exception ex)
                {
                    onException?.Invoke($"doReconnect() ", ex);
                }

                break;
            }
            return;
        }

        public void Dispose()
        {
            UnLink();
        }

        /// <summary>
        /// The flags are cleared first, so a receive loop that sees the link go down during
        /// shutdown does not start a new reconnect.
        /// </summary>
        public void UnLink()
        {
            onConsole?.Invoke($"UnLink()");

            isLinked = false; // This is so the TCPStartAck() has this attribute ready for the PROCESSRX()

            autoReconnect = false;

            /***************************************************************/
            try
            {
                /***********************************************************/
                try
                {
                    // Each Abort has its own try, so a failure in one still lets the other Abort
                    // and the socket close run.
                    TCPStartAck()?.Abort();
                }
                catch (Exception)
                {

                }
                /***********************************************************/
                try
                {
                    TCPReconnect()?.Abort();
                }
                catch (Exception)
                {

                }
                /***********************************************************/
                tcpStream()?.Close();

                // Stream before client, each closed and then disposed; the ?. calls cover UnLink
                // before any Link.
                tcpClient()?.Close();

                tcpStream()?.Dispose();

                tcpClient()?.Dispose();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"UnLink() ", ex);
            }
            /***************************************************************/
            return;
        }

        /// <summary>
        /// Both resend the current retryFrequency and inactiveAlive with the switch off or on, and
        /// act only on the current tcpClient.
        /// </summary>
        public void disableKeepAlive()
        {
            IOControl(0);
        }

        public void enableKeepAlive()
        {
            IOControl(1);
        }

        /// <summary>
        /// Packs three 4-byte uints in machine byte order: with the defaults, 1, 10000 and 10000
        /// fill bytes 0-3, 4-7 and 8-11. Any failure, such as having no client yet, is reported and
        /// does not stop the connect that follows.
        /// </summary>
        void IOControl(int onSwitch)
        {
            /***************************************************************/
            try
            {
                onConsole?.Invoke($"IOControl( {onSwitch}, {retryFrequency()}, {inactiveAlive()} )");
                /***********************************************************/
                // declare the bit size of the three inputs and the total length of they are packed in a buffer
                uint dummy = 0;

                int inOptionSize = Marshal.SizeOf(dummy);      //  4 bytes of a unit

                byte[] input = new byte[inOptionSize * 3];          //  12 byte buffer

                // pack three uint values (On/Off flag, keep alive wait time, and keep alive interval) into byte[] input
                System.Buffer.BlockCopy(BitConverter.GetBytes((uint)onSwitch), 0, input, 0, inOptionSize);             // On/Off flag

                System.Buffer.BlockCopy(BitConverter.GetBytes((uint)(retryFrequency() * 1000)), 0, input, inOptionSize, inOptionSize);      // wait time

                System.Buffer.BlockCopy(BitConverter.GetBytes((uint)(inactiveAlive() * 1000)), 0, input, inOptionSize * 2, inOptionSize);      // interval time

                tcpClient().Client.IOControl(IOControlCode.KeepAliveValues, input, null);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"IOControl ", ex);
            }
            /***************************************************************/
        }

        /// <summary>
        /// Reuses one 10000-byte buffer, so a single read passes at most 10000 bytes and a longer
        /// message can arrive split over several onRx and onRxTrim calls.
        /// </summary>
        private async void ProcessRx()
        {
            /***************************************************************/
            onConsole?.Invoke($"ProcessRx()");

            byte[] data = new byte[10000];

            while (true)
            {
                try
                {
                    // Checked before every read, so a link cleared by UnLink ends the loop.
                    if (isTcpConnectionDown())
                    {
                        break;
                    }

                    int bytesToRead = await tcpStream().ReadAsync(data, 0, data.Length);

                    onConsole?.Invoke($"bytesToRead='{bytesToRead}'");

                    // A zero-byte read means the peer closed: reconnect or report the disconnect.
                    if (bytesToRead == 0)
                    {
                        TCPConnectionDown();

                        break;
                    }

                    // Only the bytesToRead bytes read are passed.
                    byte[] received = new byte[bytesToRead];

                    Buffer.BlockCopy(data, 0, received, 0, bytesToRead);

                    onRx?.Invoke(received);

                    // Trim removes leading and trailing whitespace, so a reply such as "?3,5\r\n"
                    // reaches onRxTrim as "?3,5".
                    string parsedData = System.Text.Encoding.UTF8.GetString(data, 0, bytesToRead).Trim();

                    onRxTrim?.Invoke(parsedData);
                }
                catch (IOException)
                {
                    onConsole?.Invoke($"IOException link is down");

                    // A failed read is handled the same way as a peer close.
                    TCPConnectionDown();

                    break;
                }
                catch (ThreadAbortException)
                {
                    /*******************************************************/
                    // When the thread closes it throws an exception.
                    /*******************************************************/
                    break;
                }
                catch (System.ObjectDisposedException)
                {
                    /*******************************************************/
                    // The socket may already be closed.
                    /*******************************************************/
                    break;
                }
                catch (Exception ex)
                {
                    /*******************************************************/
                    onConsole?.Invoke(string.Format("ProcessRx() exception {0}", ex));

                    onException?.Invoke($"ProcessRx()", ex);

                    break;
                }
            }
            return;
        }

        /// <summary>
        /// Example: TxAppend("PING") sends "PING\r" through the fire-and-forget Tx.
        /// </summary>
        public void TxAppend(string data, string append = "\r")
        {
            onConsole?.Invoke("TxAppend( " + data);

            Tx(data + append);

            return;
        }

        /// <summary>
        /// Being async void, callers cannot await it or see failures; errors arrive only through
        /// onInvalidAddress or onException, and nothing is sent while isTcpConnectionDown returns
        /// true.
        /// </summary>
        public async void Tx(string data)
        {
            onConsole?.Invoke($"Tx() data.length='{data.Length}'");

            try
            {
                if (isTcpConnectionDown())
                {
                    return;
                }
                /*******************************************************/
                byte[] sData = System.Text.Encoding.UTF8.GetBytes(data);

                await tcpStream().WriteAsync(sData, 0, sData.Length);
            }
            catch (SocketException e)
            {
                onInvalidAddress?.Invoke(e);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Tx ", ex);
            }
            return;
        }

        /// <summary>
        /// Blocking counterpart of Tx: true once Write returns, false when the link check says down
        /// or the write throws.
        /// </summary>
        public bool TxSend(string data)
        {
            onConsole?.Invoke($"TxSend() data.length='{data.Length}'");

            try
            {
                if (isTcpConnectionDown())
                {
                    return false;
                }

                /***********************************************************/
                byte[] sData = System.Text.Encoding.UTF8.GetBytes(data);
                /***********************************************************/
                tcpStream().Write(sData, 0, sData.Length);

                return true;

            }
            catch (SocketException e)
            {
                onInvalidAddress?.Invoke(e);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Tx ", ex);
            }

            return false;
        }

        /// <summary>
        /// Needs a client whenever isLinked is true. Poll with a zero timeout reports readable both
        /// when data waits and when the peer has closed, and a Peek returning zero bytes picks out
        /// the closed case without taking data from the stream. In that case it returns
        /// TCPConnectionDown's result, so a check from Tx or ProcessRx can itself start a
        /// reconnect.
        /// </summary>
        bool isTcpConnectionDown()
        {
            /***************************************************************/
            if (!isLinked)
            {
                return true;
            }
            /***************************************************************/
            bool returned = false;

            if (tcpClient().Client.Poll(0, SelectMode.SelectRead))
            {
                byte[] checkConn = new byte[1];

                if (tcpClient().Client.Receive(checkConn, SocketFlags.Peek) == 0)
                {
                    returned = TCPConnectionDown();
                }
            }

            onConsole?.Invoke($"isTcpConnectionDown() returned='{returned}'");

            return returned;
        }

        /// <summary>
        /// Without autoReconnect it raises onDisconnected and returns false. With it, it starts
        /// doReconnect on a new thread unless one is already alive, and returns true either way.
        /// </summary>
        bool TCPConnectionDown()
        {
            onConsole?.Invoke($"TCPConnectionDown() autoReconnect={autoReconnect}");
            /***************************************************************/
            if (!autoReconnect)
            {
                onDisconnected?.Invoke();
            }
            /***************************************************************/
            else
            {
                // One reconnect at a time: ProcessRx and a Tx can both find the link down.
                lock (reconnectLock_)
                {
                    // A caller that finds the reconnect thread alive returns without starting
                    // another.
                    if (TCPReconnect()?.IsAlive == true)
                    {
                        return true;
                    }

                    onReconnecting?.Invoke();

                    TCPReconnect(new Thread(doReconnect));

                    TCPReconnect().Start();
                }
            }
            /***************************************************************/
            return autoReconnect;
        }

    }
}
