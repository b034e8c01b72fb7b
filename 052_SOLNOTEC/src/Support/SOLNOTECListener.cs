/*
 * Receives UDP datagrams on one port on a background thread and hands each one on as text. Start
 * binds the socket to every local address and starts ReceiveLoop, which blocks in Receive and
 * calls onMessageReceived for each datagram. Stop and Dispose abort the thread and dispose the
 * client. Errors are reported through onException, not thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
/******************************************************************************/
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
/******************************************************************************/
namespace SOLNOTEC.Support
{
    public class SOLNOTECListener : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessageReceived;

        private int _port;
        private UdpClient _client;
        private Thread _receiveThread;

        public SOLNOTECListener(int port)
        {
            _port = port;
            _client = new UdpClient();
            // Set before Bind, since the socket does not allow this option to change once bound.
            _client.ExclusiveAddressUse = false;
        }

        public void Dispose()
        {
            onConsole?.Invoke($"Dispose()");

            Stop();

            return;
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke($"Start() Listening on UDP port='{_port}'");

                // Binding happens once per instance; a second Start fails here and is reported,
                // not thrown.
                _client.Client.Bind(new IPEndPoint(IPAddress.Any, _port));

                _receiveThread = new Thread(ReceiveLoop);

                _receiveThread.Start();
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Start() Error starting listener: ", ex);
            }
            return;
        }

        public void Stop()
        {
            onConsole?.Invoke($"Stop()");

            _receiveThread?.Abort();

            _client?.Dispose();

            return;
        }

        private void ReceiveLoop()
        {
            try
            {
                onConsole?.Invoke($"in ReceiveLoop Listening on UDP port='{_port}'");

                // Runs until the thread is aborted or Receive throws; finally closes the socket on
                // both paths.
                while (true)
                {
                    IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);

                    byte[] data = _client.Receive(ref remoteEndPoint);

                    // Each datagram is decoded whole, and bytes above 0x7F become '?'.
                    string message = Encoding.ASCII.GetString(data);

                    onConsole?.Invoke($"Receiving '{message}' from {remoteEndPoint}");

                    onMessageReceived?.Invoke(message);
                }
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // ThreadAbortException from Stop is left unreported; any other failure is reported
                // and ends the loop.
                onException?.Invoke($"ReceiveLoop() Error receiving: ", ex);
            }
            finally
            {
                _client.Close();
            }
        }
    }
}
