/*
 * Sends and receives UDP datagrams through a UdpClient bound to a local port. The constructor
 * fixes a remote endpoint from ip and port. Start binds the port, applies the loopback and
 * broadcast options, joins ip as a multicast group when asked, and starts a dedicated thread that
 * reports each datagram both as raw bytes and as ASCII text. The Send overloads open a new socket
 * for each call and work without Start, while SendAsync goes through the bound client and so needs
 * Start first. Stop and Dispose abort the thread and dispose the client.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public  class SOLNOTECUdp:IDisposable
	{
		#region Events

		public Action<string> onConsole;
		/// <summary>
		/// Gets the sender and the payload decoded as ASCII, where bytes above 127 become '?'.
		/// </summary>
		public Action<IPEndPoint, string> onDataString;
		/// <summary>
		/// Raw payload, invoked before onDataString for the same datagram.
		/// </summary>
		public Action<IPEndPoint, byte[]> onDataBytes;
		public Action<string, Exception> onException;


		#endregion

		#region Private Properties

		private string _ip;
		private int _port;
		private bool _multicast;
		private bool _loopback;
		private bool _broadcast;

		private UdpClient _udpServer;
		private Thread _thread;
		private IPEndPoint _multicastEndpoint;
		private IPEndPoint _remoteEndpoint;


		#endregion

		#region Constructor
		/// <summary>
		/// ip must parse as an IPAddress, or the constructor throws FormatException. port is both
		/// the local bind port and the remote destination port.
		/// </summary>
		public SOLNOTECUdp(string ip, int port, bool loopback = false, bool multicast = false, bool broadcast = true)
		{
			this.Ip = ip;
			this.Port = port;
			this.Multicast =  multicast ;
			this.Loopback = loopback ;
			this.Broadcast = broadcast;

			this.multicastEndpoint = new IPEndPoint(IPAddress.Any, this.Port);
			// Default destination for the Send and SendAsync overloads that take no endpoint.
			this.remoteEndpoint = new IPEndPoint(IPAddress.Parse(this.Ip), this.Port);

		}
		#endregion

		#region Properties

		private string Ip { get => _ip; set => _ip = value; }
		private int Port { get => _port; set => _port = value; }

		private bool Multicast { get => _multicast; set => _multicast = value; }
		private bool Loopback { get => _loopback; set => _loopback = value; }
		private bool Broadcast { get => _broadcast; set => _broadcast = value; }
		private UdpClient udpServer { get => _udpServer; set => _udpServer = value; }
		private Thread thread { get => _thread; set => _thread = value; }
		private IPEndPoint multicastEndpoint { get => _multicastEndpoint; set => _multicastEndpoint = value; }
		private IPEndPoint remoteEndpoint { get => _remoteEndpoint; set => _remoteEndpoint = value; }
		#endregion

		#region Starting/Stopping UDP
		public  void Start()
		{
			try
			{
				onConsole?.Invoke($"[SOLNOTECUdp] Binding to {this.Ip}:{this.Port}");
				// Binds Port on all local addresses; Ip is used only as the multicast group and
				// the send destination. DontFragment sets the IP don't-fragment flag.
				udpServer = new UdpClient(this.Port) { DontFragment = true };
				// Decides whether this host receives its own multicast sends.
				udpServer.MulticastLoopback = this.Loopback;
				udpServer.EnableBroadcast = this.Broadcast;

				if (this.Multicast)
                {
					onConsole?.Invoke("[SOLNOTECUdp] adding multicast group");
					// Joins group Ip with a time-to-live of 10 for multicast sends.
					udpServer.JoinMulticastGroup(IPAddress.Parse(this.Ip), 10);
				}

				// receive thread
				thread = new Thread(new ThreadStart(UDPListen));
				// A dedicated thread rather than the pool, so Stop can end it with Abort.
				thread.Start();
			}
			catch (Exception ex)
			{
                // A bind failure such as a port already in use is reported here, and the listener
                // does not start.
                onException?.Invoke("[SOLNOTECUdp] Start Failed to execute", ex);
			}
		}

		public  void Stop()
		{
			onConsole?.Invoke("[SOLNOTECUdp] Stopping");
			thread?.Abort();
			udpServer?.Dispose();
		}

		public void Dispose()
        {
			Stop();
        }

		#endregion

		#region UDP Receiving
		private void UDPListen()
		{
			onConsole?.Invoke("[SOLNOTECUdp] Starting Listening");
			while (true)
			{
				try
				{
					// .Result blocks this thread until a datagram arrives.
					UdpReceiveResult receivedResults = udpServer.ReceiveAsync().Result;

					//Bytes received from other
					onConsole?.Invoke($"[SOLNOTECUdp] Received bytes: {receivedResults.Buffer.Length}");
					onDataBytes?.Invoke(receivedResults.RemoteEndPoint, receivedResults.Buffer);

					string returnData = Encoding.ASCII.GetString(receivedResults.Buffer);

					//string from other computer
					onDataString?.Invoke(receivedResults.RemoteEndPoint, returnData);
                }
				catch (ThreadAbortException)
                {

				}
                catch(Exception ex)
                {
					// Other receive errors are reported, and the loop goes on to the next receive.
					onException?.Invoke("[SOLNOTECUdp] [UDPServer] Listen", ex);
                }
			}

		}
		#endregion


		#region UDP Sending
		public void Send(string data)
		{
			this.Send(data, this.remoteEndpoint);
		}
		public  void Send(string data, IPEndPoint ep)
		{
			onConsole?.Invoke("[SOLNOTECUdp] [UDPSend] Sending: " + data);
			try
			{
				// Text is encoded as UTF-8 before sending.
				this.Send(Encoding.UTF8.GetBytes(data), ep);
			}
			catch (Exception ex)
			{
                onException?.Invoke("[SOLNOTECUdp] [UDPSend]", ex);
			}
		}

		public void Send(byte[] data)
        {
			this.Send(data, this.remoteEndpoint);
        }
		public  void Send(byte[] data, IPEndPoint ep)
		{
			onConsole?.Invoke($"[SOLNOTECUdp] [UDPSend] Bytes: {data.Length}");
			try
			{
				
				// Each call opens a new unbound socket, so the source port is an ephemeral one
				// chosen by the system, not Port.
				using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) 
                {
					// A broadcast destination needs this enabled, or SendTo throws
					// SocketException.
					client.EnableBroadcast = this.Broadcast;
					// The whole array goes out as one datagram.
					client.SendTo(data, ep);
                }
			}
			catch (Exception ex)
			{
                onException?.Invoke("[SOLNOTECUdp] [UDPSend]", ex);
			}

		}


		public void SendAsync(string data)
		{
			onConsole?.Invoke("[SOLNOTECUdp] [UDPSend] Sending: " + data);
			try
			{
				// Failures of the unawaited send below are not seen by this catch.
				this.SendAsync(Encoding.UTF8.GetBytes(data));
			}
			catch (Exception ex)
			{
				onException?.Invoke("[SOLNOTECUdp] [UDPSend]", ex);
			}
		}
		public void SendAsync(byte[] data)
		{
			onConsole?.Invoke($"[SOLNOTECUdp] [UDPSend] Bytes: {data.Length}");
			try
			{
				
				// Not awaited, so this try catches only errors thrown before the task starts, such
				// as udpServer being null before Start.
				this.udpServer.SendAsync(data, data.Length, this.remoteEndpoint);
			}
			catch (Exception ex)
			{
				onException?.Invoke("[SOLNOTECUdp] [UDPSend]", ex);
			}

		}


		#endregion




	}
}
