// Stand-in for Crestron's SDK (Crestron.RAD.Common.Transports and BasicDriver): the transport and the driver protocol
// that receives the user attribute values the host sets.
using System;

namespace Crestron.RAD.Common.Transports
{
    public interface ISerialTransport
    {
        Action<string> DataReceived { get; set; }
        void Send(string message, object[] parameters);
    }

    /// <summary>A transport for drivers that talk HTTP themselves: nothing goes over it.</summary>
    public class HttpTransport : ISerialTransport
    {
        public bool EnableLogging { get; set; }
        public Action<string> CustomLogger { get; set; }
        public bool EnableRxDebug { get; set; }
        public bool EnableTxDebug { get; set; }
        public Action<string> DataReceived { get; set; }
        public void Send(string message, object[] parameters) { }
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    using Crestron.RAD.Common.Transports;

    public class ValidatedRxData
    {
        public ValidatedRxData() { }
        public ValidatedRxData(bool ready, string data) { Ready = ready; Data = data; }
        public bool Ready { get; set; }
        public Crestron.RAD.Common.Enums.CommonCommandGroupType CommandGroup { get; set; }
        public string Data { get; set; }
    }

    public abstract class ABaseDriverProtocol
    {
        protected ISerialTransport Transport { get; }
        protected byte Id { get; }
        public bool IsConnected { get; set; }
        public object DriverData { get; private set; }

        protected ABaseDriverProtocol(ISerialTransport transport, byte id)
        {
            Transport = transport;
            Id = id;
            if (transport != null) transport.DataReceived = DataHandler;
        }

        public virtual void Initialize(object driverData) { DriverData = driverData; }

        protected abstract void ConnectionChangedEvent(bool connection);
        protected abstract void ChooseDeconstructMethod(ValidatedRxData validatedData);

        public virtual void DataHandler(string rx) { ChooseDeconstructMethod(new ValidatedRxData { Data = rx }); }

        public virtual void SetUserAttribute(string attributeId, string attributeValue) { }
        public virtual void SetUserAttribute(string attributeId, bool attributeValue) { }
        public virtual void SetUserAttribute(string attributeId, ushort attributeValue) { }
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    /// <summary>Marks a driver that reaches its device through the cloud.</summary>
    public interface ICloudConnected { }

    /// <summary>Marks a driver that has a serial-style transport and protocol.</summary>
    public interface ISerial { }
}
