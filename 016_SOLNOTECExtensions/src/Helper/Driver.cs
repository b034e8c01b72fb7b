/*
 * Provides two driver pieces. Transport is a transport that reports itself connected and does
 * nothing on send, start or stop. Protocol is a protocol that ignores received data and connection
 * changes. It turns the framework's user attribute sets into typed events, so the owning driver
 * decides which keys it handles.
 */
using Crestron.SimplSharp;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Extensions.Helper
{
    public class Transport : ATransportDriver
    {
        public Transport()
        {
            // The transport reports itself connected as soon as it is constructed.
            IsConnected = true;
        }

        /// <summary>
        /// Outgoing messages are discarded.
        /// </summary>
        public override void SendMethod(string message, object[] paramaters)
        {
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
        }
    }

    public class Protocol : ABaseDriverProtocol
    {
        public Protocol(ISerialTransport transport, byte id)
                  : base(transport, id)
        {
            // The protocol is marked connected at construction, independent of the transport
            // state.
            IsConnected = true;
        }

        protected override void ConnectionChangedEvent(bool connection)
        {
            
        }

        /// <summary>
        /// Received data is not decoded, so no device feedback reaches the driver.
        /// </summary>
        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {
            
        }

        /// <summary>
        /// There is one event per attribute type, and each fires for every key of that type.
        /// </summary>
        public event AttributeChanged<string> onStringChanged;
        public event AttributeChanged<bool> onBoolChanged;
        public event AttributeChanged<ushort> onUShortChanged;
        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            // When nothing is subscribed, the change is dropped silently.
            if (onBoolChanged != null) onBoolChanged(attributeId, attributeValue);
        }

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            if (onStringChanged != null) onStringChanged(attributeId, attributeValue);
        }

        public override void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            if (onUShortChanged != null) onUShortChanged(attributeId, attributeValue);
        }
    }
}
