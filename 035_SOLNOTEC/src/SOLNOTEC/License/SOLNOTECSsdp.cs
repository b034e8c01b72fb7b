/*
 *
 * Mock bare minimum SSDP talk functions to add and remove MC and UC detection
 *
 * Many other services don't exist.
 *
 * MC is on 239.255.255.250 : 1900
 *
 * UC is also on local : port via UdpClient
 *
 */

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Crestron.SimplSharp;

using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
	/// <summary>
	/// Minimal SSDP participant. Start binds a unicast socket on 57377 and a multicast socket on
	/// 1900 joined to 239.255.255.250. Each armed listener issues the next BeginReceive from its
	/// own callback while isRunning is true. Multicast datagrams reach onMCMessageReceived only if
	/// they contain the search key, while unicast ones pass through unfiltered. Search, Respond and
	/// Notify build HTTP-style SSDP text, and all of it goes to the multicast group through Send.
	/// Stop clears isRunning and closes both sockets, which ends the receive loops.
	/// </summary>
	public class SOLNOTECSsdp : IDisposable
	{
		public Action<string> onMCMessageReceived;
		public Action<string> onUCMessageReceived;
		public Action<string> onConsole;
		public Action<string, Exception> onException;

		private bool running;
		public bool isRunning
		{
			get { return running; }
			set { running = value; }
		}

		/// <summary>
		/// Created along with the object, so the debug file is read once per instance; Start uses
		/// it to override the search key.
		/// </summary>
		Developing dev = new Developing();
		public Developing devFlags
		{
			get { return dev; }
			set { dev = value; }
		}

		// use  239.255.255.250 : 1900 for ssdp and 57377 for local directory udp request

		private string _defaultDestination = "239.255.255.250";
		private string default_destination() { return _defaultDestination; }
		private void default_destination(string b) { _defaultDestination = b; }

		private int _multicastPort = 1900;
		private int multicast_port() { return _multicastPort; }
		private void multicast_port(int b) { _multicastPort = b; }

		private int _unicastPort = 57377;
		private int unicast_port() { return _unicastPort; }
		private void unicast_port(int b) { _unicastPort = b; }

		private UdpClient _multicastClient;
		private UdpClient multicastClient() { return _multicastClient; }
		private void multicastClient(UdpClient b) { _multicastClient = b; }

		private UdpClient _unicastClient;
		private UdpClient unicastClient() { return _unicastClient; }
		private void unicastClient(UdpClient b) { _unicastClient = b; }

		/// <summary>
		/// Search target written into each M-SEARCH and used as the filter for incoming multicast
		/// text.
		/// </summary>
		private string _searchKey = "urn:Crestron-com:device:SOLNOTEC:1";
		private string searchKey() { return _searchKey; }
		private void searchKey(string b) { _searchKey = b; }

		private void MulticastReceiveCallback(IAsyncResult result)
		{
			try
			{
				onConsole?.Invoke("SOLNOTEC>SSDP> MC Receive Started");

				UdpClient u = ((UdpState)(result.AsyncState)).u;
				IPEndPoint e = ((UdpState)(result.AsyncState)).e;

				// UdpState is created without an endpoint, so EndReceive supplies the sender's
				// endpoint here.
				if (u?.Client != null)
				{
					byte[] receiveBytes = u?.EndReceive(result, ref e);
					string receiveString = Encoding.UTF8.GetString(receiveBytes);

					onConsole?.Invoke("SOLNOTEC>SSDP> Received: " + e.Address.ToString());

					// ignore messages that aren't search
					if (receiveString.Contains(searchKey()))
					{
						// With loopback on, this host's own M-SEARCH, whose ST line holds the key,
						// can also pass this filter.
						onMCMessageReceived?.Invoke(receiveString);
					}
				}

				// The next receive is armed only after handling, so an exception from a handler
				// skips this and ends the chain.
				if (isRunning)
				{
					StartMulticastListener();
				}
			}
			catch (ObjectDisposedException) { }
			catch (SocketException) { }
			catch (Exception e)
			{
				// ObjectDisposedException and SocketException, raised when Stop closes the socket
				// under a pending receive, are swallowed without a report; any error here also
				// ends the receive chain.
				onException?.Invoke("SOLNOTEC>SSDP> MulticastReceivedCallback", e);
			}
		}

		private void StartMulticastListener()
		{
			try
			{
				onConsole?.Invoke("SOLNOTEC>SSDP> Attaching MC Receive");

				IPEndPoint multicast_endpoint = new IPEndPoint(IPAddress.Parse(default_destination()), multicast_port());

				// The client itself is passed as state, so the callback ends the receive on the
				// socket that started it.
				multicastClient()?.BeginReceive(new AsyncCallback(MulticastReceiveCallback), new UdpState { u = multicastClient() });
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTEC>SSDP> StartMulticastListener", e);
			}
		}

		private void UnicastReceiveCallback(IAsyncResult result)
		{
			try
			{
				onConsole?.Invoke("SOLNOTEC>SSDP> UC Receive Started");

				UdpClient u = ((UdpState)(result.AsyncState)).u;
				byte[] receiveBytes;
				string receiveString;
				IPEndPoint e = ((UdpState)(result.AsyncState)).e;

				if (u.Client != null)
				{
					receiveBytes = u.EndReceive(result, ref e);
					receiveString = Encoding.UTF8.GetString(receiveBytes);

					// Unicast text is passed on unfiltered; under SSDP, answers to an M-SEARCH are
					// sent back to the sender's port, which is this socket.
					onUCMessageReceived?.Invoke(receiveString);
				}

				if (isRunning)
				{
					StartUnicastListener();
				}
			}
			catch (ObjectDisposedException) { }
			catch (SocketException) { }
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTEC>SSDP> UnicastReceivedCallback", e);
			}
		}

		private void StartUnicastListener()
		{
			onConsole?.Invoke("SOLNOTEC>SSDP> Attaching UC Receive");

			IPEndPoint unicast_endpoint = new IPEndPoint(IPAddress.Any, unicast_port());
			// This has no try/catch or null check, so a failure propagates to Start or to the
			// callback, and their catches report it.
			unicastClient().BeginReceive(new AsyncCallback(UnicastReceiveCallback), new UdpState { u = unicastClient() });
		}

		SOLNOTECTimer _searchTimer;
		SOLNOTECTimer searchTimer() { return _searchTimer; }
		void searchTimer(SOLNOTECTimer b) { _searchTimer = b; }

		
		/// <summary>
		/// Searches now and repeats the search every 30 seconds
		/// </summary>
		/// <param name="retry" >reported in the console</param>
		public void Search(bool retry)
		{
			onConsole?.Invoke("SOLNOTEC>SSDP> Search: retry until found:" + retry);
			searchTimer()?.Dispose();
			Search();
			// The timer calls the parameterless Search, so the retry flag only affects the log
			// line; calling this again replaces the previous timer.
			searchTimer(new SOLNOTECTimer(30, true, false));
			searchTimer().onTimedout += Search;
		}

		/// <summary>
		/// do the M-SEARCH
		/// </summary>
		public void Search()
		{
			onConsole?.Invoke("SOLNOTEC>SSDP> Search()");

			string m_search_string = "M-SEARCH * HTTP/1.1\r\n";

			m_search_string += string.Format("HOST: {0}:{1}\r\n", default_destination(), multicast_port());
			m_search_string += "MAN: \"ssdp:discover\"\r\n";
			m_search_string += string.Format("ST: {0}\r\n", searchKey());
			// The blank line ends the header block, because SSDP messages use HTTP framing.
			m_search_string += "\r\n";

			Send(m_search_string);
		}

		/// <summary>
		/// Respond to an M-SEARCH
		/// </summary>
		public void Respond(string ip, int port)
		{
			onConsole?.Invoke("SOLNOTEC>SSDP> Search Response to " + ip + ":" + port);
			string m_search_result = "HTTP/1.1 200 OK\r\n";
			m_search_result += string.Format("LOCATION: {0}:{1}\r\n", ip, port);
			m_search_result += "\r\n";
			onConsole?.Invoke("SOLNOTEC>SSDP> Sending: " + m_search_result);

			// Send always targets the multicast group, so ip and port appear only in the LOCATION
			// header, not as the destination.
			Send(m_search_result);
		}

		/// <summary>
		/// add and advert to the network
		/// </summary>
		public void Notify(string ip, int port, string filter)
		{
			onConsole?.Invoke("SOLNOTEC>SSDP> Notify:" + filter + " to " + ip + ":" + port);
			string nt =
				"NOTIFY * HTTP/1.1\r\n"
				+ string.Format("HOST: {0}:{1}\r\n", default_destination(), multicast_port())
				+ "CACHE-CONTROL: max-age = 600\r\n"
				+ "NTS: ssdp:alive\r\n"
				+ "NT: " + filter + "\r\n"
				+ string.Format("LOCATION: {0}:{1}\r\n", ip, port)
				+ "\r\n";
			onConsole?.Invoke(nt ?? string.Empty);

			Send(nt);
		}

		/// <summary>
		/// Sends the multicast packet(s) necessary to advertise this service to others based on ssdp:discover
		/// </summary>
		public void Send(string message)
		{
			// Sending from the unicast socket means replies return to port 57377, where the
			// unicast listener receives them; before Start, unicastClient is null and the
			// resulting exception is reported.
			try
			{
				//convert message to bytes
				byte[] sendbuf = Encoding.UTF8.GetBytes(message);

				//create a destination IPEndPoint object 239.255.255.250 : 1900
				IPEndPoint ep = new IPEndPoint(IPAddress.Parse(default_destination()), multicast_port());

				//send the message
				int bytes = unicastClient().Send(sendbuf, sendbuf.Length, ep);

				onConsole?.Invoke("SOLNOTEC>SSDP> Send: Bytes Sent:" + bytes);
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTEC>SSDP> Send", e);
			}
		}

		/// <summary>
		/// Starts the whole ret.
		/// default uses MC on receive
		/// </summary>
		public void Start(bool mc = true, bool uc = false)
		{
			try
			{
				onConsole?.Invoke("SOLNOTEC>SSDP> Start: mc:" + mc + " udp:" + uc);

				// A debug.json entry under the key ssdp_port replaces the search target; without
				// one the default URN is kept.
				searchKey(devFlags.getParameter("ssdp_port", "urn:Crestron-com:device:SOLNOTEC:1"));

				onConsole?.Invoke(
						"SOLNOTEC>SSDP> " +
						"Address:" + default_destination() + "; " +
						"Port: " + multicast_port() + "; " +
						"Port: " + searchKey()
						);

				// For UC
				unicastClient(new UdpClient(unicast_port()));
				// Binding happens on construction, so a port already in use throws here and the
				// catch reports it, leaving the later socket uncreated; loopback lets this host
				// receive its own multicast sends.
				unicastClient().MulticastLoopback = true;

				// For MC
				multicastClient(new UdpClient(multicast_port()));
				multicastClient().MulticastLoopback = true;

				// MC necessary to sent on default port
				multicastClient().JoinMulticastGroup(IPAddress.Parse(default_destination()));

				// Set before arming so the first callback re-arms; by default only mc is armed.
				isRunning = true;

				if (uc)
				{
					StartUnicastListener();
				}

				if (mc)
				{
					StartMulticastListener();
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTEC>SSDP> Start", e);
			}
		}

		public void Stop()
		{
			onConsole?.Invoke("SOLNOTEC>SSDP> Stop");
			// Cleared before the sockets close, so callbacks that complete with errors do not
			// start another receive.
			isRunning = false;

			searchTimer()?.Dispose();

			unicastClient()?.Close();
			unicastClient()?.Dispose();

			multicastClient()?.Close();
			multicastClient()?.Dispose();
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
