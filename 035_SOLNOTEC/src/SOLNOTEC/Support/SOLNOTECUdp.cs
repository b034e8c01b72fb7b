/*
 * Sends and receives UDP on a single port. The constructor parses ip into sendEndpoint, using the
 * same port. Start binds a UdpClient to that port on all interfaces, can join ip as a multicast
 * group, and starts a listener thread. That thread reports each datagram as raw bytes and as an
 * ASCII string, along with the sender. The synchronous Send overloads use a new short-lived socket
 * for every datagram, while SendAsync uses the bound client, so SendAsync needs Start to have run.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECUdp : IDisposable
    {
        public Action<string> onConsole;
        public Action<IPEndPoint, string> onDataString;
        public Action<IPEndPoint, byte[]> onDataBytes;
        public Action<string, Exception> onException;

        private string ip;
        private int port;
        private bool loopback, broadcast, multicast;

        private UdpClient udp;
        private Thread thread;
        private IPEndPoint serverEndpoint;
        private IPEndPoint sendEndpoint;

        public SOLNOTECUdp(string ip, int port, bool loopback = false, bool multicast = false, bool broadcast = true)
        {
            this.ip = ip;
            this.port = port;
            this.multicast = multicast;
            this.loopback = loopback;
            this.broadcast = broadcast;

            this.serverEndpoint = new IPEndPoint(IPAddress.Any, this.port);
            // IPAddress.Parse throws on an invalid ip, and this constructor does not catch it.
            this.sendEndpoint = new IPEndPoint(IPAddress.Parse(this.ip), this.port);
        }

        public void Start()
        {
            try
            {
                onConsole?.Invoke(string.Format(Strings.message1, ip, port));

                // Binding to this port fails if it is already in use; the error then goes to
                // onException and no listener starts.
                this.udp = new UdpClient(port: this.port) { DontFragment = true, MulticastLoopback = this.loopback, EnableBroadcast = this.broadcast };

                if (this.multicast)
                {
                    onConsole?.Invoke(Strings.message2);
                    // Joins the group with a multicast time-to-live of 10.
                    this.udp.JoinMulticastGroup(IPAddress.Parse(this.ip), 10);
                }

                thread = new Thread(new ThreadStart(listener));
                thread.Start();
            }
            catch (Exception e)
            {
                onException?.Invoke(Strings.message20, e);
            }
        }

        public void Stop()
        {
            onConsole?.Invoke(Strings.message13);

            this.thread?.Abort();
            this.udp?.Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        void listener()
        {
            onConsole?.Invoke(Strings.message14);
            // The outer loop restarts receiving after a reported error. A caught
            // ThreadAbortException is re-raised at the end of its catch block, so Stop still ends
            // the thread.
            while (true)
            {
                try
                {
                    while (true)
                    {
                        // Result blocks until a datagram arrives. A failure surfaces as an
                        // AggregateException, which the general catch reports.
                        var receiveResult = this.udp.ReceiveAsync().Result;

                        onConsole?.Invoke(string.Format(Strings.message17, receiveResult.Buffer.Length));
                        // The bytes callback runs first, then the string callback, and both get
                        // the same buffer.
                        onDataBytes?.Invoke(receiveResult.RemoteEndPoint, receiveResult.Buffer);

                        // Incoming data is decoded as ASCII, while outgoing strings are encoded as
                        // UTF-8, so received non-ASCII bytes turn into '?'.
                        var receiveString = Encoding.ASCII.GetString(receiveResult.Buffer);
                        onDataString?.Invoke(receiveResult.RemoteEndPoint, receiveString);
                    }
                }
                catch (ThreadAbortException)
                {
                    //Abort is purposeful
                }
                catch (Exception e)
                {
                    onException?.Invoke(Strings.exception24, e);
                }
            }
        }

        public void Send(string data)
        {
            // Sends to the address and port fixed in the constructor.
            Send(data, this.sendEndpoint);
        }

        public void Send(string data, IPEndPoint ep)
        {
            onConsole?.Invoke(Strings.message21 + data);

            try
            {
                // The inner overload catches socket errors itself. This catch covers encoding
                // failures, such as null data.
                Send(Encoding.UTF8.GetBytes(data), ep);
            }
            catch (Exception e)
            {
                onException?.Invoke(Strings.exception18, e);
            }
        }

        public void Send(byte[] data)
        {
            Send(data, this.sendEndpoint);
        }

        public void Send(byte[] data, IPEndPoint ep)
        {
            onConsole?.Invoke(string.Format(Strings.message9, data.Length));

            try
            {
                // Each call opens and closes its own socket, so the datagram leaves from a
                // system-chosen source port rather than the bound one.
                using (Socket x = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    x.EnableBroadcast = this.broadcast;
                    x.SendTo(data, ep);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(Strings.exception17, e);
            }
        }
        public void SendAsync(string data)
        {
            onConsole?.Invoke(Strings.message21 + data);

            try
            {
                SendAsync(Encoding.UTF8.GetBytes(data));
            }
            catch (Exception e)
            {
                onException?.Invoke(Strings.exception18, e);
            }
        }

        public void SendAsync(byte[] data)
        {
            onConsole?.Invoke(string.Format(Strings.message9, data.Length));

            try
            {
                // The returned task is not awaited, so only errors thrown before it starts are
                // caught here. If Start has not run, udp is null and the call goes into the catch.
                udp.SendAsync(data, data.Length, this.sendEndpoint);
            }
            catch (Exception e)
            {
                onException?.Invoke(Strings.exception17, e);
            }
        }
    }
}
