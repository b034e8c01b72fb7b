// Stand-in for Crestron's SDK (Crestron.RAD.Common.Transports.ATransportDriver): the base of a driver's own transport;
// what the protocol sends goes to SendMethod.
using System;

namespace Crestron.RAD.Common.Transports
{
    public abstract class ATransportDriver : ISerialTransport
    {
        public Action<string> DataReceived { get; set; }
        public bool IsConnected { get; set; }

        public void Send(string message, object[] parameters) { SendMethod(message, parameters); }

        public abstract void SendMethod(string message, object[] paramaters);
        public abstract void Start();
        public abstract void Stop();
    }
}
