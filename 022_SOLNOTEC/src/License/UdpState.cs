/*
 * Carries the UdpClient and endpoint from BeginReceive to its callback.
 */
using Crestron.SimplSharp;
using System.Net.Sockets;
using System.Net;

namespace SOLNOTEC.License
{
	public class UdpState
	{
		public UdpClient u;
		public IPEndPoint e;
	}
}
