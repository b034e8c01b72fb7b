/*
 * Adapts the platform driver protocol so that received text and user-attribute values are not
 * parsed here but handed straight to delegates set by the owning extension, one delegate per value
 * type. An unassigned delegate turns the matching call into a no-op.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using System;

namespace SOLNOTEC.Extensions
{
    public class Protocol : ABaseDriverProtocol
    {
        public Action<string, string> onStringChanged;
        public Action<string, bool> onBoolChanged;
        public Action<string, ushort> onUShortChanged;
        public Action<string> onReceived;
        public Protocol(ISerialTransport transport, byte id)
            :base(transport, id)
        {
            // Set connected at construction, because ConnectionChangedEvent does nothing and so
            // nothing here ever updates this flag.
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
