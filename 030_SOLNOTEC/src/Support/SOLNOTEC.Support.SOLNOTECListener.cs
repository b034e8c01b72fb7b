/*
 * Receives UDP datagrams on one port on a background thread and passes each one, decoded as ASCII,
 * to onMessageReceived. The constructor only creates an unbound socket. Start binds it to every
 * local address and launches the receive loop, and Stop or Dispose aborts the thread and disposes
 * the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
	public class SOLNOTECListener : IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action<string> onMessageReceived;

		int _port;
		UdpClient _client;
		Thread _thread;

		public SOLNOTECListener( int port )
		{
			Port = port;
			Client = new UdpClient();
			// ExclusiveAddressUse must be set before the socket is bound, which is why it is set
			// here rather than in Start.
			Client.ExclusiveAddressUse = false;
		}

		private int Port
		{
			get
			{
				return _port;
			}
			set
			{
				_port = value;
			}
		}

		private UdpClient Client
		{
			get
			{
				return _client;
			}
			set
			{
				_client = value;
			}
		}

		private Thread Thread
		{
			get
			{
				return _thread;
			}
			set
			{
				_thread = value;
			}
		}

		public void Dispose()
		{
			onConsole?.Invoke( "DEBUG::[SOLNOTECListener::Dispose] disposing resources..." );
			
			Stop();
		}

		public void Start()
		{
			try
			{
				onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECListener::Start] Starting listening on port: {0}", Port ) );
				
				// Bind fails if Start is called twice or the port is taken; the error goes to
				// onException and no thread starts.
				Client.Client.Bind( new IPEndPoint( IPAddress.Any, Port ) );

				Thread = new Thread( new ThreadStart( StartListener ) );
				Thread.Start();
			}

			catch ( Exception e )
			{
				onException?.Invoke( "[SOLNOTECListener::Start<Thread>]", e );
			}
		}

		public void Stop()
		{
			onConsole?.Invoke( "DEBUG::[SOLNOTECListener::Stop] Aborting thread and closing connection..." );

			Thread?.Abort();
			Client?.Dispose();
		}

		private void StartListener()
		{
			try
			{
				onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECListener::StartListener] Making thread listen on port: {0}", Port ) );
				while ( true )
				{
					IPEndPoint remoteIpEndPoint = new IPEndPoint( IPAddress.Any, 0 );
					Byte[] receiveBytes = Client.Receive( ref remoteIpEndPoint );
					// ASCII decoding turns bytes above 127 into '?'; onMessageReceived runs on
					// this listener thread, not on the caller's.
					String returnData = Encoding.ASCII.GetString( receiveBytes );

					onConsole?.Invoke( string.Format( "DEBUG::[SOLNOTECListener::StartListener] Received from socket:\n{0}\n Coming from:{1}", returnData, remoteIpEndPoint ) );

					onMessageReceived?.Invoke( returnData );
				}
			}
			catch ( Exception e ) when ( !( e is ThreadAbortException ) )
			{
				onException?.Invoke( "[SOLNOTECListener::StartListener]", e );
			}
			finally
			{
				Client.Close();
			}
		}
	}
}
