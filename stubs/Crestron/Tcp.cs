// Stand-in for Crestron's SDK, the TCP side of a driver that reaches its device over the network (018): ITcp (a driver
// the host hands an IP address and port; Port is the driver's own, from its JSON) and TcpTransport, the transport over a
// TCP connection. The connection is plain and real, the COM port stand-in's wire (ComPort) to that address: opened with
// the first send, and again on a send after the device went away; Stop closes it.
using System.Net;
using Crestron.RAD.Common.Interfaces;

namespace Crestron.RAD.Common.Interfaces
{
    /// <summary>A driver that talks to its device over TCP: the host calls Initialize with the device's address.</summary>
    public interface ITcp
    {
        void Initialize(IPAddress ipAddress, int port);
        int Port { get; }
    }
}

namespace Crestron.RAD.ProTransports
{
    /// <summary>The transport over a TCP connection; TX/RX debug lines as CommonSerialComport's.</summary>
    public class TcpTransport : CommonSerialComport
    {
        readonly ComPort _wire;

        public TcpTransport(IPAddress ipAddress, int port) : this(new ComPort(ipAddress.ToString(), port)) { }

        TcpTransport(ComPort wire) : base(wire) { _wire = wire; }

        public override void Stop()
        {
            base.Stop();
            _wire.Dispose();
        }
    }
}
