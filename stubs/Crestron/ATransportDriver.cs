// Stand-in for Crestron's SDK (Crestron.RAD.Common.Transports.ATransportDriver): a driver's transport. Send hands the
// message to the driver's SendMethod; what arrives goes to DataReceived.
using System;

namespace Crestron.RAD.Common.Transports
{
    public abstract class ATransportDriver : ISerialTransport
    {
        public bool EnableLogging { get; set; }
        public Action<string> CustomLogger { get; set; }
        public bool EnableRxDebug { get; set; }
        public bool EnableTxDebug { get; set; }
        public Action<string> DataReceived { get; set; }
        public bool IsConnected { get; set; }

        public void Send(string message, object[] parameters) { SendMethod(message, parameters); }

        public abstract void SendMethod(string message, object[] paramaters);
        public abstract void Start();
        public abstract void Stop();
    }
}
