/*
 * Receives UDP datagrams on one port and hands each one, decoded as ASCII, to onMessageReceived.
 * Start binds the socket to all local addresses and runs a loop on its own thread that blocks on
 * Receive. Stop aborts that thread and disposes the client, and Dispose calls Stop. Errors from
 * binding or receiving go to onException, and leaving the loop closes the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support {
    public class SOLNOTECListener : IDisposable {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onMessageReceived;

        private int _port;
        private UdpClient _client;
        private Thread _responseThread;
        public SOLNOTECListener(int port) {
            this._port = port;
            this._client = new UdpClient(); 

            // Address reuse is allowed so other sockets can bind the same port, and this must be
            // set before the Bind in Start.
            this._client.ExclusiveAddressUse = false;
        }
        public void Dispose() {
            onConsole?.Invoke($"{nameof(SOLNOTECListener)} Dispose");
            this.Stop();
        }
        public void Start() {
            try {
                onConsole?.Invoke($"{nameof(SOLNOTECListener)} Starting:{this._port}");
                // If Bind throws, no listening thread is started.
                this._client.Client.Bind(new IPEndPoint(IPAddress.Any, this._port));
                
                this._responseThread = new Thread(this.OnListen);
                this._responseThread.Start();
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECListener)} Exception", ex);
            }
        }
        public void Stop() {
            onConsole?.Invoke($"{nameof(SOLNOTECListener)} Stopping");
            this._responseThread?.Abort();
            this._client?.Dispose();
        }
        private void OnListen() {
            try {
                onConsole?.Invoke($"{nameof(SOLNOTECListener)} OnListen:{this._port}");
                while (true) {
                    // Receive overwrites anyEP with the sender's address, which the console line
                    // then reports.
                    IPEndPoint anyEP = new IPEndPoint(IPAddress.Any, 0);
                    byte[] dataBytes = this._client.Receive(ref anyEP);
                    string data = Encoding.ASCII.GetString(dataBytes);

                    onConsole?.Invoke($"{nameof(SOLNOTECListener)} Received:[{data}] from [{anyEP}]");
                    onMessageReceived?.Invoke(data);
                }
            }
            catch (ThreadAbortException) {
            }
            catch (Exception ex) {
                onException?.Invoke($"{nameof(SOLNOTECListener)} Exception", ex);
            }
            finally {
                this._client.Close();
            }
        }
    }
}
