/*
 * Receives UDP datagrams on a port and passes each one, decoded as ASCII, to onMessageReceived on
 * a background thread. Start binds the socket and starts the thread. Stop, which Dispose also
 * calls, aborts that thread and disposes the client. The client is created only once, in the
 * constructor, so listening again after Stop needs a new instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support {
  public class SOLNOTECListener : IDisposable {
    #region Console and Exception Handlers
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    public Action<string> onMessageReceived;
    #endregion
    #region Member Variables
    #region int port
    private int port;
    #endregion
    #region UdpClient listener
    private UdpClient listener;
    #endregion
    #region Thread thread
    Thread thread;
    #endregion
    #endregion

    public SOLNOTECListener(int port) {
      this.port = port;
      listener = new UdpClient();
      // Turning off exclusive use lets other sockets bind the same port; this has to be set before
      // the Bind in Start.
      listener.ExclusiveAddressUse = false;
    }

    public void Dispose() {
      onConsole?.Invoke("SOLNOTECListener.Dispose");
      this.Stop();
    }

    #region Methods
    public void Start() {
      try {
        onConsole?.Invoke(String.Format("SOLNOTECListener.Start:{0}", port));
        listener.Client.Bind(new IPEndPoint(IPAddress.Any, port));
        thread = new Thread(new ThreadStart(action));
        thread.Start();
      } catch (Exception ex) {
        onException?.Invoke("SOLNOTECListener.Start failed", ex);
      }
    }

    public void Stop() {
      onConsole?.Invoke(String.Format("SOLNOTECListener.Stop"));
      thread?.Abort();
      listener?.Dispose();
    }

    private void action() {
      try {
        onConsole?.Invoke(String.Format("SOLNOTECListener.Start:{0}", port));
        while (true) {
          var endpoint = new IPEndPoint(IPAddress.Any, 0);
          // Receive blocks until a datagram arrives and fills endpoint with the sender's address.
          var data = listener.Receive(ref endpoint);
          var message = Encoding.ASCII.GetString(data);

          onConsole?.Invoke(String.Format("SOLNOTECListener.Action:{0}, endpoint:{1}", message, endpoint));
          onMessageReceived?.Invoke(message);
        }
      } catch (Exception ex) when (!(ex is ThreadAbortException)) {
        onException?.Invoke("SOLNOTECListener.action failed", ex);
      } finally {
        listener.Close();
      }
    }
    #endregion
  }
}
