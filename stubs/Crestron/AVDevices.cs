// Stand-in for Crestron's SDK: the side the AV switcher and AV receiver driver bases (AVSwitchers.cs, AVReceivers.cs)
// share, as the display base (Displays.cs) has it: the driver reads its JSON (embedded as <driver class>.json) at
// construction and declares its user attributes from it for the host, keeps its transport, logging switches and
// connected state, and reports to the host what its device reported (State).
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.Common.BasicDriver
{
    public abstract class AAVDeviceDriver : ABasicDriver, IDisposable
    {
        bool _logging, _rxDebug, _txDebug;

        protected AAVDeviceDriver()
        {
            DriverData = LoadDefinition();
            foreach (var a in DriverData.UserAttributes)
                AddUserAttribute(UserAttributeType.Custom, a.Id, a.Label, a.Description, true,
                    UserAttributeRequiredForConnectionType.None, a.DataType, a.DefaultValue);
        }

        /// <summary>The driver's JSON; a kind whose JSON holds more reads it into its own definition.</summary>
        protected virtual DriverDefinition LoadDefinition() { return DriverDefinition.Load(GetType()); }

        public byte Id { get; protected set; } = 1;
        public DriverDefinition DriverData { get; }
        public ComPortSpec ComSpec => DriverData.ComSpec;
        public ATransportDriver ConnectionTransport { get; set; }

        /// <summary>Host side: the driver's protocol, which takes the user attributes.</summary>
        public abstract ADeviceProtocol Protocol { get; }

        /// <summary>Host side: what the device reported, as the driver keeps it.</summary>
        public abstract IDictionary<string, object> State { get; }

        public bool InternalEnableLogging => _logging;
        public bool InternalEnableRxDebug => _rxDebug;
        public bool InternalEnableTxDebug => _txDebug;
        public Action<string> InternalCustomLogger { get; set; }

        public bool EnableLogging
        {
            get { return _logging; }
            set { _logging = value; if (ConnectionTransport != null) ConnectionTransport.EnableLogging = value; }
        }
        public bool EnableRxDebug
        {
            get { return _rxDebug; }
            set { _rxDebug = value; if (ConnectionTransport != null) ConnectionTransport.EnableRxDebug = value; }
        }
        public bool EnableTxDebug
        {
            get { return _txDebug; }
            set { _txDebug = value; if (ConnectionTransport != null) ConnectionTransport.EnableTxDebug = value; }
        }

        public bool Connected { get; protected set; }

        public virtual void Connect() { ConnectionTransport?.Start(); Connected = true; }
        public virtual void Disconnect() { ConnectionTransport?.Stop(); Connected = false; }

        public virtual void Dispose()
        {
            (Protocol as IDisposable)?.Dispose();
            Disconnect();
        }
    }
}
