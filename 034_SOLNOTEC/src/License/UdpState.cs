/*
 * Carries the socket and sender endpoint from BeginReceive to its callback.
 */
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp;
using System.Net;
using System.Net.Sockets;

namespace SOLNOTEC.License {
    public class UdpState {
        public UdpClient u;
        public IPEndPoint e;
    }
}
