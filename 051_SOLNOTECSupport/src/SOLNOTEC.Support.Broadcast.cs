/*
 * Sends ASCII text as UDP datagrams to the broadcast address on a fixed port, using one UdpClient
 * with broadcasting enabled. The constructor creates that client and Dispose releases it. Send
 * reports each attempt through onConsole and passes any failure to onException instead of
 * throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support {
  public class SOLNOTECBroadcast : IDisposable {
    public SOLNOTECBroadcast(int port) {
      this.port = port;
      this.socket = new UdpClient {
        EnableBroadcast = true
      };
    }

    #region Console and Exception Handlers
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    public Action<string> onMessage;
    #endregion

    #region Member Variables
    #region int port
    private int port;
    #endregion
    #region UdpClient socket
    private UdpClient socket;
    #endregion
    #endregion

    public void Dispose() {
      onConsole?.Invoke("SOLNOTEC.Support.Broadcast.Dispose");
      socket?.Dispose();
    }

    public void Send(string message) {
      try {
        onConsole?.Invoke(String.Format("SOLNOTECBroadcast.send:port:{0}, message:{1}", port, message));
        var sendbuf = Encoding.ASCII.GetBytes(message);
        socket.Send(sendbuf, sendbuf.Length, new IPEndPoint(IPAddress.Broadcast, port));
        onConsole?.Invoke(String.Format("SOLNOTECBroadcast.send endpoint IP:{0}", port));
      } catch (Exception ex) {
        onException?.Invoke("SOLNOTECBroadcast.send failed", ex);
      }
    }
  }
}
