/*
 * Adapts the RAD base driver protocol to the extension by forwarding each user attribute value, by
 * type, and each received string to public delegate fields. ChooseDeconstructMethod returns
 * immediately, so no frame parsing happens here.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using System;

namespace SOLNOTEC.Extensions.Helper
{
    public class Protocol : ABaseDriverProtocol
    {
        /// <summary>
        /// Public delegate fields, null until assigned; the null-conditional invocations drop
        /// values when nothing is subscribed.
        /// </summary>
        public Action<string, string> onStringChanged;
        public Action<string, bool> onBoolChanged;
        public Action<string, ushort> onUShortChanged;
        public Action<string> onReceived;

        public Protocol(ISerialTransport transport, byte id)
            : base(transport, id)
        {
            // Reports itself connected from construction onward, whatever the transport's state.
            IsConnected = true;
        }

        protected override void ConnectionChangedEvent(bool connection)
        {
            /*
             * Provide an implementation of the ISerial life-cycle event only if this protocol is supporting
             * a serial connection.
             */
        }

        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {
            return;
        }

        /// <summary>
        /// Passes received text through unparsed.
        /// </summary>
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
