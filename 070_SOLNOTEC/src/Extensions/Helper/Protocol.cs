/*
 * Turns user attribute values set by the driver framework into typed events, one event per value
 * type; the keypad driver subscribes to these to receive its configured labels and license key.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Extensions.Helper
{
    public class Protocol : ABaseDriverProtocol
    {
        public event AttributeChanged<string> onStringChanged;
        public event AttributeChanged<bool> onBoolChanged;
        public event AttributeChanged<ushort> onUShortChanged;

        public Protocol(ISerialTransport transport, byte id) : base(transport, id)
        {
            IsConnected = true;
        }

        protected override void ConnectionChangedEvent(bool connection)
        {
        }

        /// <summary>
        /// Received data is not parsed here; values reach the driver only through the
        /// SetUserAttribute overloads.
        /// </summary>
        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {
        }

        /// <summary>
        /// Each overload passes the id and value on unchanged; if nothing is subscribed, the value
        /// is dropped.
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
