/*
 * Minimal SSDP endpoint built on two UdpClients. _mClient is bound to port 1900 and joins the
 * standard SSDP multicast group. _uClient is bound to port 57377, sends every outgoing message and
 * can optionally receive unicast. Start reads a "filter" override from Developing, creates both
 * sockets and begins async receives. Each callback decodes UTF-8, forwards the text (multicast
 * only when it contains _filter), and re-arms itself while isRunning. Stop clears isRunning before
 * closing the sockets, and the exceptions that closing raises in pending callbacks are swallowed.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
	public class SOLNOTECSsdp : IDisposable
	{
		public Action<string> onMCMessageReceived;
		public Action<string> onUCMessageReceived;
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Developing devFlags { get; set; }
		public bool isRunning { get; set; } = false;

		/// <summary>
		/// The standard SSDP multicast group and port.
		/// </summary>
		private string _mIp { get; set; } = "239.255.255.250";
		private int _mPort { get; set; } = 1900;
		private string _filter { get; set; } = "solnotec-license-manager:device:license:1";
		private int _uPort { get; set; } = 57377;
		private UdpClient _mClient { get; set; }
		private UdpClient _uClient { get; set; }

		public SOLNOTECSsdp()
		{
		}
		private void MCReceiverCB(IAsyncResult ar)
		{
			try
			{
				onConsole?.Invoke(@"SOLNOTECSsdp MCReceiverCB");
				// UdpState arrives with only u set, and EndReceive fills the endpoint through ref.
				var u = ((UdpState)ar.AsyncState).u;
				var e = ((UdpState)ar.AsyncState).e;

				if (u?.Client != null)
				{
					var receiveBytes = u?.EndReceive(ar, ref e);
					string receiveString = Encoding.UTF8.GetString(receiveBytes);
					onConsole?.Invoke(@"SOLNOTECSsdp e:" + e.Address.ToString());
					// Only announcements containing the search target reach the handler, and
					// everything else is read and dropped.
					if (receiveString.Contains(_filter)) onMCMessageReceived?.Invoke(receiveString);
				}
				// Each callback starts the next receive, so listening continues until Stop clears
				// isRunning.
				if (isRunning) MCBegin();
			}
			catch (ObjectDisposedException) { }                     //may occur during close
			catch (SocketException) { }                             //may occur during close
			catch (Exception e)
			{
				onException?.Invoke(@"SOLNOTECSsdp MCReceiverCB", e);
			}
		}
		private void MCBegin()
		{
			try
			{
				onConsole?.Invoke(@"SOLNOTECSsdp MCBegin");
				var receiveIP = new IPEndPoint( IPAddress.Parse(_mIp), _mPort);
				_mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
			}
			catch (Exception e)
			{
				onException?.Invoke(@"SOLNOTECSsdp MCBegin", e);
			}
		}

		private void UCReceiverCB(IAsyncResult ar)
		{
			try
			{
				onConsole?.Invoke(@"SOLNOTECSsdp UCReceiverCB");
				var u = ((UdpState)ar.AsyncState).u;
				var e = ((UdpState)ar.AsyncState).e;

				if (u.Client != null)
				{
					var receiveBytes = u.EndReceive(ar, ref e);
					string receiveString = Encoding.UTF8.GetString(receiveBytes);
					onUCMessageReceived?.Invoke(receiveString);
				}
				if (isRunning) UCBegin();
			}
			catch (ObjectDisposedException) { }                     //may occur during close
			catch (SocketException) { }
			catch (Exception e)
			{
				onException?.Invoke(@"SOLNOTECSsdp UCReceiverCB", e);
			}
		}
		private void UCBegin()
		{
			onConsole?.Invoke(@"SOLNOTECSsdp UCBegin");
			var receiveIP = new IPEndPoint(IPAddress.Any, _uPort);
			// Throws a NullReferenceException if called before Start has created _uClient.
			_uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
		}

		private SOLNOTECTimer _timer { get; set; }
		public void Search(bool retry)
		{
			onConsole?.Invoke(string.Format(@"SOLNOTECSsdp Search {0}", retry));
			_timer?.Dispose();
			Search();
			// One search is sent at once, and the timer then calls Search again with the interval
			// given here. The retry argument is only logged.
			_timer = new SOLNOTECTimer(30, true);
			_timer.onTimedout = Search;
		}
		public void Search()
		{
			onConsole?.Invoke(@"SOLNOTECSsdp Search");
			// The search target is "urn:" followed by the filter, so the handler's Contains check
			// matches replies that echo it.
			string message = "M-SEARCH * HTTP/1.1\r\n"
				+ string.Format(@"HOST: {0}:{1}", _mIp, _mPort)
				+ "\r\nMAN:   \"ssdp:discover\"\r\nMX:    1\r\nST:    urn:"
				+ _filter
				+ "\r\n\r\n";
			Send(message);
		}
		public void Respond(string ip, int port)
		{
			onConsole?.Invoke(string.Format(@"SOLNOTECSsdp Response {0}:{1}", ip, port));
			string message = @"HTTP/1.1 200 OK"
				+ "\r\nCACHE-CONTROL: max-age=3600"
				+ "\r\nST:        solnotec-license-manager"
				+ "\r\nUSN:       solnotec-license-manager"
				+ "\r\nSERVER:    SOLNOTEC License Manager"
				+ string.Format("\r\nLOCATION:  http://{0}:{1}", ip, port)
				+ "\r\n\r\n";
			onConsole?.Invoke("Respond: " + message);
			Send(message);
		}
		public void Notify(string ip, int port, string filter)
		{
			onConsole?.Invoke(string.Format(@"SOLNOTECSsdp Notify {0}:{1}:{2}", ip, port, filter));

			string message = "NOTIFY * HTTP/1.1\r\n"
				+ string.Format(@"HOST:      {0}:{1}", _mIp, _mPort)
				+ "\r\nNT:        " + filter
				+ "\r\nNTS:       ssdp:alive"
				+ "\r\nUSN:       solnotec-license-manager"
				+ "\r\nSERVER:    SOLNOTEC License Manager"
				+ string.Format("\r\nLOCATION:  {0}:{1}", ip, port)
				+ "\r\n\r\n";
			onConsole?.Invoke(message);
			Send(message);
		}
		public void Send(string message)
		{
			try
			{
				byte[] sendBytes = Encoding.UTF8.GetBytes(message);
				var e = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
				// Sent from the socket bound to port 57377, so unicast replies come back to
				// _uClient.
				int sent = _uClient.Send(sendBytes, sendBytes.Length, e);
				onConsole?.Invoke(string.Format(@"SOLNOTECSsdp Send {0}", sent));
			}
			catch (Exception e)
			{
				onException?.Invoke(@"SOLNOTECSsdp Send", e);
			}
		}
		public void Start(bool mc = true, bool uc = false)
		{
			try
			{
				onConsole?.Invoke(string.Format(@"SOLNOTECSsdp Start {0}:{1}", mc, uc));
				devFlags = new Developing();
				_filter = devFlags.getParameter("filter", @"solnotec-license-manager:device:license:1");
				onConsole?.Invoke(string.Format(@"SOLNOTECSsdp Start {0}:{1}:{2}", _mIp, _mPort, _filter));
				// If either port is already bound, construction throws, the error is reported, and
				// isRunning stays false, so no receive begins.
				_uClient = new UdpClient(_uPort);
				_uClient.MulticastLoopback = true;
				_mClient = new UdpClient(_mPort);
				_mClient.MulticastLoopback = true;
				_mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));
				isRunning = true;
				// LicenseKey calls Start(true, false), so only multicast listening runs there.
				if (uc) UCBegin();
				if (mc) MCBegin();
			}
			catch (Exception e)
			{
				onException?.Invoke(@"SOLNOTECSsdp Start", e);
			}
		}
		public void Stop()
		{
			onConsole?.Invoke(@"SOLNOTECSsdp Stop");
			// Cleared first so that callbacks completing during Close do not re-arm.
			isRunning = false;
			_timer?.Dispose();
			_uClient?.Close();
			_uClient?.Dispose();
			_mClient?.Close();
			_mClient?.Dispose();
		}
		public void Dispose()
		{
			Stop();
		}
	}
}
