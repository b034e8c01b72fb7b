// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.Gateway): a gateway driver and the protocol through which it
// pairs child devices with the host. The host side is plain: the paired devices are kept, and the host is told of each
// one added or removed, so it can start it as a driver of its own.
using System;
using System.Collections.Generic;
using System.IO;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Newtonsoft.Json;

namespace Crestron.RAD.DeviceTypes.Gateway
{
    /// <summary>What a gateway reports of one paired device.</summary>
    public class GatewayPairedDeviceInformation
    {
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public string Manufacturer { get; }
        public string Model { get; }
        public string DeviceType { get; }
        public string DeviceSubType { get; }

        public GatewayPairedDeviceInformation(string id, string name, string description, string manufacturer, string model,
            string deviceType, string deviceSubType)
        {
            Id = id;
            Name = name;
            Description = description;
            Manufacturer = manufacturer;
            Model = model;
            DeviceType = deviceType;
            DeviceSubType = deviceSubType;
        }
    }

    /// <summary>One paired device: its information and the driver that runs it.</summary>
    public class GatewayPairedDevice
    {
        public GatewayPairedDeviceInformation Information { get; set; }
        public ABasicDriver Driver { get; set; }
    }

    public abstract class AGatewayProtocol : ABaseDriverProtocol
    {
        readonly List<GatewayPairedDevice> _paired = new List<GatewayPairedDevice>();

        public bool EnableLogging { get; set; }
        public Action<string> CustomLogger { get; set; }

        /// <summary>Host side: told of each device paired and of each device's id when it is removed.</summary>
        public event Action<GatewayPairedDevice> PairedDeviceAdded;
        public event Action<string> PairedDeviceRemoved;

        /// <summary>Host side: the devices paired now.</summary>
        public IList<GatewayPairedDevice> PairedDevices { get { lock (_paired) return _paired.ToArray(); } }

        protected AGatewayProtocol(ISerialTransport transport, byte id) : base(transport, id) { }

        protected void AddPairedDevice(GatewayPairedDeviceInformation information, ABasicDriver driver)
        {
            driver.PairedDeviceId = information.Id;
            var device = new GatewayPairedDevice { Information = information, Driver = driver };
            lock (_paired) _paired.Add(device);
            PairedDeviceAdded?.Invoke(device);
        }

        protected void RemoveAllPairedDevices()
        {
            GatewayPairedDevice[] removed;
            lock (_paired)
            {
                removed = _paired.ToArray();
                _paired.Clear();
            }
            foreach (var device in removed) PairedDeviceRemoved?.Invoke(device.Information.Id);
        }

        protected override void ConnectionChangedEvent(bool connection) { IsConnected = connection; }
        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData) { }

        public virtual void Dispose() { }
    }

    public abstract class AGateway : ABasicDriver, IDisposable
    {
        AGatewayProtocol _protocol;

        public byte Id { get; } = 1;
        public bool Connected { get; set; }
        public bool InternalEnableLogging { get; set; }
        public Action<string> InternalCustomLogger { get; set; }
        public bool InternalEnableRxDebug { get; set; }
        public bool InternalEnableTxDebug { get; set; }
        public ISerialTransport ConnectionTransport { get; set; }
        /// <summary>A serial gateway's COM port setup, from its driver JSON (embedded as &lt;driver class&gt;.json).</summary>
        public ComPortSpec ComSpec => DriverDefinition.Load(GetType()).ComSpec;

        public AGatewayProtocol Protocol
        {
            get { return _protocol; }
            set
            {
                _protocol = value;
                if (value == null) return;
                value.PairedDeviceAdded += d => PairedDeviceAdded?.Invoke(d);
                value.PairedDeviceRemoved += id => PairedDeviceRemoved?.Invoke(id);
            }
        }

        /// <summary>Host side: told of each device the gateway pairs or removes, whichever protocol it runs.</summary>
        public event Action<GatewayPairedDevice> PairedDeviceAdded;
        public event Action<string> PairedDeviceRemoved;

        /// <summary>Host side: the devices paired now.</summary>
        public IList<GatewayPairedDevice> PairedDevices => _protocol?.PairedDevices ?? new GatewayPairedDevice[0];

        public virtual void Connect() { Connected = true; }
        public virtual void Disconnect() { Connected = false; }
        public virtual void Dispose() { }
    }
}
