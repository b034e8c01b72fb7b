/*
 * Receives UDP datagrams on one port and passes each, decoded as ASCII, to onMessageReceived.
 * Start binds the socket on every local interface and starts a background thread that loops on
 * blocking receives. A handler exception is reported and the loop goes on, while a socket error
 * ends it. Stop, which Dispose calls, aborts the thread and disposes the client.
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
        #region action

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessageReceived;

        #endregion

        #region properties

        int _port;
        UdpClient _udpClient;
        Thread _receiveThread;

        #endregion

        public SOLNOTECListener(int port)
        {
            _port = port;
            _udpClient = new UdpClient();
            // Set here because the option can only be changed before the socket is bound, which
            // happens in Start.
            _udpClient.ExclusiveAddressUse = false;
        }

        #region IDisposable Support

        public void Dispose()
        {
            onConsole?.Invoke($"");
            Stop();
        }
        #endregion

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"start listening to |{_port}|");
                _udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, _port));
                // A background thread does not keep the process alive once the other threads end.
                _receiveThread = new Thread(new ThreadStart(ReceiveMessages)) { IsBackground = true };
                _receiveThread.Start();
            }
            catch (Exception e)
            {
                onException?.Invoke($"", e);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke($"");
            _receiveThread?.Abort();
            _udpClient?.Dispose();
        }

        void ReceiveMessages()
        {
            try
            {
                onConsole?.Invoke($"started listening to |{_port}|");
                while (true)
                {
                    // Receive overwrites this with the sender's address.
                    IPEndPoint source = new IPEndPoint(IPAddress.Any, 0);
                    var bytes = _udpClient.Receive(ref source);
                    String returnData = Encoding.ASCII.GetString(bytes);
                    onConsole?.Invoke($"Received |{returnData}| from |{source}|");
                    try
                    {
                        onMessageReceived?.Invoke(returnData);
                    }
                    catch (Exception e)
                    {
                        onException?.Invoke($"", e);
                    }
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                onException?.Invoke($"", e);
            }
            finally
            {
                // Runs however the loop ends, releasing the socket.
                _udpClient.Close();
            }
        }
    }
}
