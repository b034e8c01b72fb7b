using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.License
{
	/// <summary>
	/// Carries the client into a receive callback. Neither MCBegin nor UCBegin fills e, so
	/// EndReceive starts from null and writes the sender's endpoint into it.
	/// </summary>
	public class UdpState
	{ 
		public UdpClient u;
		public IPEndPoint e;
	}

	public class SOLNOTECSsdp : IDisposable
	{
		public Action<string> onMCMessageReceived;
		public Action<string> onUCMessageReceived;

		public Action<string> onConsole;
		public Action<string, Exception> onException;

		#region Private Properties
		private UdpClient _mClient { get; set; }
		private UdpClient _uClient { get; set; }

		private bool _isDev { get; set; } = false;

		public bool isRunning { get; set; } = false;
		private string _mIp { get; set; } = "239.255.255.250";
		private int _mPort { get; set; } = 1900;


		private int _uPort { get; set; } = 57377;

        /// <summary>
        /// Matched as a substring of incoming multicast text and sent as the ST urn in Search.
        /// Start replaces it when the development flag file exists.
        /// </summary>
        private string _filter { get; set; } = "solnotec-license-manager:device:license:1";
        #endregion
        #region "Multi Cast Receiver"

        void MCReceiverCB(IAsyncResult ar)
		{
			try
			{
				onConsole?.Invoke("MCReceiverCB");
				var u = ((UdpState)ar.AsyncState).u;
				var e = ((UdpState)ar.AsyncState).e;

				// A closed client has a null Client, so the read is skipped. The loop still
				// re-arms if isRunning is true.
				if (u?.Client != null)
				{
					var receiveBytes = u?.EndReceive(ar, ref e);
					string receiveString = Encoding.UTF8.GetString(receiveBytes);
					if (receiveString.Contains(_filter)) onMCMessageReceived?.Invoke(receiveString);
				}

                // Each callback arms the next receive, so the socket keeps listening for as long
                // as isRunning holds.
                if (isRunning) MCBegin();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTECSsdp MCReceiverCB", e);
			}
		}

		private void MCBegin()
		{
			try
			{
				onConsole?.Invoke("SOLNOTECSsdp MCBegin");
				var groupEp = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
				_mClient?.BeginReceive(new AsyncCallback(MCReceiverCB), new UdpState() { u = _mClient });
			}
			catch (Exception e) { onException?.Invoke("SOLNOTECSsdp MCBegin", e); }
		}
		#endregion

		#region "Uni Cast Receiver"		
		void UCReceiverCB(IAsyncResult ar)
		{
			try
			{
				onConsole?.Invoke("UCReceiverCB");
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
			catch (ObjectDisposedException) { }
			catch (SocketException) { }
			catch (Exception e) { onException?.Invoke("SOLNOTECSsdp UCReceiverCB", e); }
		}

		private void UCBegin()
		{
			onConsole?.Invoke("SOLNOTECSsdp UCBegin");
			var localEp = new IPEndPoint(IPAddress.Any, _uPort);

			_uClient.BeginReceive(new AsyncCallback(UCReceiverCB), new UdpState() { u = _uClient });
		}
        #endregion
        #region "Timer"		
		Support.SOLNOTECTimer _timer { get; set; }

        /// <summary>
        /// Sends one search now, then creates a SOLNOTECTimer built with 30 and true whose timeouts
        /// call Search again. The retry flag is only logged. Disposing the previous timer first
        /// keeps a single repeat loop.
        /// </summary>
        public void Search(bool retry)
		{
			onConsole?.Invoke($"SOLNOTECSsdp Search {retry}");
			_timer?.Dispose();

			Search();

			_timer = new Support.SOLNOTECTimer(30, true);
			_timer.onTimedout += Search;
        }
        #endregion

        #region "SSDP Messages"		
        public void Search()
		{
			onConsole?.Invoke("SOLNOTECSsdp Search");
			// MX 1 tells responders to reply within one second, as SSDP defines.
			var msg =
				"M-SEARCH * HTTP/1.1\r\n" +
				$"HOST: {_mIp}:{_mPort}\r\n" +
				"MAN:   \"ssdp:discover\"\r\n" +
				"MX:    1\r\n" +
				$"ST:    urn:{_filter}\r\n" +
				"\r\n";

			Send(msg);
		}

		public void Respond(string ip, int port)
		{
			onConsole?.Invoke($"SOLNOTECSsdp Response {ip}:{port}");
			var msg =
				"HTTP/1.1 200 OK\r\n" +
				"CACHE-CONTROL: max-age=3600\r\n" +
				"ST:        solnotec-license-manager\r\n" +
				"USN:       solnotec-license-manager\r\n" +
				"SERVER:    SOLNOTEC License Manager\r\n" +
				$"LOCATION:  http://{ip}:{port}\r\n" +
				"\r\n";

			onConsole?.Invoke("Respond: " + msg);
			Send(msg);
		}

		public void Notify(string ip, int port)
		{
			onConsole?.Invoke($"SOLNOTECSsdp Notify {ip}:{port}");
			var msg =
				"NOTIFY * HTTP/1.1\r\n" +
				$"HOST:      {_mIp}:{_mPort}\r\n" +
				$"NT:        {_filter}\r\n" +
				"NTS:       ssdp:alive\r\n" +
				"USN:       solnotec-license-manager\r\n" +
				"SERVER:    SOLNOTEC License Manager\r\n" +
				$"LOCATION:  {ip}:{port}\r\n" +
				"\r\n";
			onConsole?.Invoke(msg ?? "");
			Send(msg);
		}
		#endregion
		#region "SSDP Comms"		
		/// <summary>
		/// Every message, responses included, goes to the multicast group through the unicast
		/// client. Calling this before Start fails on the null client, and onException reports it.
		/// </summary>
		public void Send(string message)
		{
			try
			{
                var send = Encoding.UTF8.GetBytes(message);
                var gEp = new IPEndPoint(IPAddress.Parse(_mIp), _mPort);
                var sent = _uClient.Send(send, send.Length, gEp);
				onConsole?.Invoke($"SOLNOTECSsdp Send {sent}");
            }
            catch (Exception e) { onException?.Invoke("SOLNOTECSsdp Send", e); }
		}

		public void Start(bool mc = true, bool uc = false)
		{
			try
			{
				onConsole?.Invoke("SOLNOTECSsdp Start");

				var file = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
				var lfile = new FileInfo(file);
				_isDev = lfile.Exists;

				if (_isDev) _filter = "solnotec-license-manager:device:license:2";
				onConsole?.Invoke("SOLNOTECSsdp Filter " + _filter);

                // Binds the fixed unicast port first, then 1900. If either bind fails, the catch
                // reports it and isRunning stays false.
                _uClient = new UdpClient(_uPort);
                _uClient.MulticastLoopback = true;

                _mClient = new UdpClient(_mPort);
                _mClient.MulticastLoopback = true;
				_mClient.JoinMulticastGroup(IPAddress.Parse(_mIp));
                
				// Set before the first BeginReceive so that the callbacks re-arm.
				isRunning = true;
				if (uc) UCBegin();
                if (mc) MCBegin();
            }
			catch (Exception e) { onException?.Invoke("SOLNOTECSsdp Start", e);  }
		}

		/// <summary>
		/// isRunning is cleared before the sockets close, so callbacks triggered by the close do
		/// not start new receives.
		/// </summary>
		public void Stop()
		{
			onConsole?.Invoke("SOLNOTECSsdp Stop");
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
		#endregion
	}
}
