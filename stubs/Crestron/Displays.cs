// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.Display): the video display driver base ABasicVideoDisplay and
// its protocol ADisplayProtocol (the serial machinery is ADeviceProtocol, in Serial.cs). The display reads its JSON
// (embedded as <driver class>.json) at construction and declares its user attributes from it for the host; the host
// calls its actions (PowerOn, SetInputSource, ...) and reads what the device reported from State.
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.Common.Interfaces
{
    public interface IBasicVideoDisplay { }
}

namespace Crestron.RAD.DeviceTypes.Display
{
    public abstract class ADisplayProtocol : ADeviceProtocol
    {
        protected ADisplayProtocol(ISerialTransport transport, byte id) : base(transport, id) { }
    }

    public abstract class ABasicVideoDisplay : ABasicDriver, IBasicVideoDisplay, IDisposable
    {
        bool _logging, _rxDebug, _txDebug;

        protected ABasicVideoDisplay()
        {
            DriverData = DriverDefinition.Load(GetType());
            foreach (var a in DriverData.UserAttributes)
                AddUserAttribute(UserAttributeType.Custom, a.Id, a.Label, a.Description, true,
                    UserAttributeRequiredForConnectionType.None, a.DataType, a.DefaultValue);
        }

        public byte Id { get; protected set; } = 1;
        public DriverDefinition DriverData { get; }
        public ComPortSpec ComSpec => DriverData.ComSpec;
        public int Port => DriverData.Port;
        public ATransportDriver ConnectionTransport { get; set; }
        public ADisplayProtocol DisplayProtocol { get; set; }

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

        public bool Connected => ConnectionTransport != null && ConnectionTransport.IsConnected;

        public virtual void Connect() { ConnectionTransport?.Start(); }
        public virtual void Disconnect() { ConnectionTransport?.Stop(); }

        public void PowerOn() { DisplayProtocol.PowerOn(); }
        public void PowerOff() { DisplayProtocol.PowerOff(); }
        public void SetInputSource(StandardCommandsEnum input) { DisplayProtocol.SetInputSource(input); }
        public void VolumeUp() { DisplayProtocol.VolumeUp(); }
        public void VolumeDown() { DisplayProtocol.VolumeDown(); }
        public void MuteToggle() { DisplayProtocol.MuteToggle(); }
        public void MuteOn() { DisplayProtocol.MuteOn(); }
        public void MuteOff() { DisplayProtocol.MuteOff(); }

        /// <summary>Host side: what the display reported, as its feedback was parsed.</summary>
        public IDictionary<string, object> State => new Dictionary<string, object>
        {
            ["connected"] = Connected,
            ["power"] = DisplayProtocol?.PowerIsOn,
            ["mute"] = DisplayProtocol?.MuteIsOn,
            ["volume"] = DisplayProtocol?.Volume,
            ["input"] = DisplayProtocol?.InputSource
        };

        public virtual void Dispose()
        {
            DisplayProtocol?.Dispose();
            Disconnect();
        }
    }
}
