// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.ExtensionDevice): what an extension device that is also a serial
// driver (ISerialComport) reads from its base: the COM port set-up of its driver JSON (embedded as <driver class>.json;
// the defaults where there is none), the host's logging flags it hands its transport, and EnableRxOut.
using System;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public abstract partial class AExtensionDevice
    {
        DriverDefinition _definition;

        public ComPortSpec ComSpec => (_definition ?? (_definition = DriverDefinition.Load(GetType()))).ComSpec;

        public bool InternalEnableLogging { get; set; }
        public Action<string> InternalCustomLogger { get; set; }
        public bool InternalEnableRxDebug { get; set; }
        public bool InternalEnableTxDebug { get; set; }

        /// <summary>Whether received data is passed on to the driver; the transport passes it on regardless.</summary>
        public bool EnableRxOut { get; set; }
    }
}
