/*
 * Adapts a driver protocol base to plain callbacks and does no parsing of its own. Each received
 * string goes unchanged to onReceived, and each user attribute change goes to the event for its
 * value type. The constructor marks the protocol connected at once, and connection changes and
 * validated data are ignored.
 */
using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Extensions.Helper
{
    public class Protocol : ABaseDriverProtocol
    {
        public Action<string> onReceived;
        public event AttributeChanged<string> onStringChanged;
        public event AttributeChanged<bool> onBoolChanged;
        public event AttributeChanged<ushort> onUShortChanged;
        public Protocol(ISerialTransport transport, byte id)
            : base(transport, id)
        {
            IsConnected = true;
        }

        protected override void ConnectionChangedEvent(bool connection)
        {
        }

        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {
        }

        public override void DataHandler(string rx)
        {
            onReceived?.Invoke(rx);
        }

        /// <summary>
        /// Each overload raises only its own typed event and passes the attribute id and value
        /// through unchanged.
        /// </summary>
        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            onBoolChanged?.Invoke(attributeId, attributeValue);
        }

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            onStringChanged?.Invoke(attributeId, attributeValue);
        }

        public override void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            onUShortChanged?.Invoke(attributeId, attributeValue);
        }
    }

}
