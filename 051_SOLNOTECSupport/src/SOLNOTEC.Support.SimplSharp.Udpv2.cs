/*
 * Binds a UDP socket to a local port, can join a multicast group, and raises each received
 * datagram both as raw bytes and as ASCII text, together with the sender. Start creates the socket
 * and the receive thread, so receiving and SendAsync both need Start to have run first. Stop,
 * which Dispose also calls, aborts the thread and disposes the socket. Send opens a new socket for
 * each call, while SendAsync sends through the bound socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support {
  public class SOLNOTECUdp : IDisposable {
    #region Console and Exception Handlers
    public Action<string> onConsole;
    public Action<IPEndPoint, string> onDataString;
    public Action<IPEndPoint, byte[]> onDataBytes;
    public Action<string, Exception> onException;
    #endregion

    #region Member Variables
    #region Socket socket
    private string ip;
    private int port;
    private bool multicast;
    private bool multicastLoopback;
    private bool broadcast;
    private UdpClient socket;
    #endregion
    #region Thread thread
    Thread thread;
    #endregion
    #region IPEndPoint
    private IPEndPoint socketEndpoint;
    private IPEndPoint sendEndpoint;
    #endregion
    #endregion

    public SOLNOTECUdp(string ip, int port, bool loopback = false, bool multicast = false, bool broadcast = true) {
      this.ip = ip;
      this.port = port;
      this.multicast = multicast;
      this.multicastLoopback = loopback;
      this.broadcast = broadcast;
      this.socketEndpoint = new IPEndPoint(IPAddress.Any, this.port);
      // The address is parsed here, so a malformed ip throws from the constructor instead of
      // reaching onException. The same address is the default send target and the multicast group.
      this.sendEndpoint = new IPEndPoint(IPAddress.Parse(this.ip), this.port);
    }

    #region Methods
    public void Start() {
      try {
        onConsole?.Invoke(String.Format("CPLLCUDPv2.Start: IP:{0}, Port:{1}", ip, port));
        // UdpClient(port) binds that port on every local address; if the binding fails, Start
        // reports it through onException.
        socket = new UdpClient(port) {
          DontFragment = true,
          MulticastLoopback = multicastLoopback,
          EnableBroadcast = broadcast, 
        };
        if(multicast) {
          onConsole?.Invoke(String.Format("CPLLCUDPv2.Start: MulticastGroup"));
          // The second argument is the time-to-live for multicast datagrams sent from this socket.
          socket.JoinMulticastGroup(IPAddress.Parse(ip), 10);
        }
        thread = new Thread(new ThreadStart(action));
        thread.Start();
      } catch (Exception ex) {
        onException?.Invoke("CPLLCUDPv2.Start failed", ex);
      }
    }

    public void Stop() {
      onConsole?.Invoke("CPLLCUDPv2.Stop");
      thread?.Abort();
      socket?.Dispose();
    }

    public void Dispose() {
      Stop();
    }

    private void action() {
      onConsole?.Invoke("CPLLCUDPv2.Action");
      while(true) { 
        try {
          // this is a blocking call and will be called over and over again
          while(true) {
            // Waiting on Result makes the asynchronous receive block this thread. Each datagram
            // goes to onDataBytes before onDataString.
            var result = socket.ReceiveAsync().Result;
            onConsole?.Invoke(String.Format("CPLLCUDPv2.Action, {0}", result.Buffer.Length));

            onDataBytes?.Invoke(result.RemoteEndPoint, result.Buffer);
            var data = Encoding.ASCII.GetString(result.Buffer);
            onDataString?.Invoke(result.RemoteEndPoint, data);
          }
        } catch (ThreadAbortException) {

        } catch (Exception ex) {
          // A failed receive is reported, and the outer loop then starts receiving again, so a
          // single failure does not end the thread.
          onException?.Invoke("CPLLCUDPv2.Action failed", ex);
        }
      }
    }

    public void Send(string data) {
      Send(data, sendEndpoint);
    }

    public void Send(string data, IPEndPoint ep) {
      onConsole?.Invoke("CPLLCUDPv2.Send " + data);
      try {
        // Text is encoded as UTF-8 before sending; for plain ASCII text this gives the same bytes
        // as ASCII.
        var bytes = Encoding.UTF8.GetBytes(data);
        this.Send(bytes, ep);
      } catch (Exception ex) {
        onException?.Invoke("CPLLCUDPv2.Send failed", ex);
        return;
      }
    }

    public void Send(byte[] data) {
      Send (data, sendEndpoint);
    }

    public void Send(byte[] data, IPEndPoint ep) {
      onConsole?.Invoke(String.Format("CPLLCUDPv2.Sendv2 {0}", data.Length));
      try {
        // A new socket for each call sends from a local port the system chooses, not from the
        // bound port, and it works even before Start.
        using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
          s.SendTo(data, ep);
        }
      } catch (Exception ex) {
        onException?.Invoke("CPLLCUDPv2.Sendv2 failed", ex);
        return;
      }
    }

    public void SendAsync(string data) {
      onConsole?.Invoke("CPLLCUDPv2.Send " + data);
      try {
        var bytes = Encoding.UTF8.GetBytes(data);
        this.SendAsync(bytes);
      } catch (Exception ex) {
        onException?.Invoke("CPLLCUDPv2.Send failed", ex);
        return;
      }
    }

    public void SendAsync(byte[] data) {
      onConsole?.Invoke(String.Format("CPLLCUDPv2.Sendv2 {0}", data.Length));
      try {
        // this version will send with the current Socket / local Port
        socket.SendAsync(data, data.Length, sendEndpoint);
      } catch (Exception ex) {
        onException?.Invoke("CPLLCUDPv2.Sendv2 failed", ex);
        return;
      }

    }
    #endregion
  }
}
