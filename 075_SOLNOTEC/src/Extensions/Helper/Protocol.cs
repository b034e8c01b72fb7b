/*
 * Minimal driver protocol whose only job is to turn the platform's user-attribute writes into
 * typed events. It exchanges no device data, so frame handling and connection changes are left
 * empty. A listener subscribes to onStringChanged, onBoolChanged or onUShortChanged to receive
 * each write by attribute id.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions.Helper
{
    public class Protocol : ABaseDriverProtocol
    {
        public Protocol(ISerialTransport transport, byte id)
            : base(transport, id)
        {
            // With no real link behind it, the protocol reports itself connected from
            // construction.
            IsConnected = true;
        }

        protected override void ConnectionChangedEvent(bool connection)
        {

        }

        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {

        }

        public event AttributeChanged<string> onStringChanged;
        public event AttributeChanged<bool> onBoolChanged;
        public event AttributeChanged<ushort> onUShortChanged;

        /// <summary>
        /// With no subscriber, the null-conditional call drops the value silently.
        /// </summary>
        public override void SetUserAttribute(string attributeId, bool attributeValue) => onBoolChanged?.Invoke(attributeId, attributeValue);
        public override void SetUserAttribute(string attributeId, string attributeValue) => onStringChanged?.Invoke(attributeId, attributeValue);
        public override void SetUserAttribute(string attributeId, ushort attributeValue) => onUShortChanged?.Invoke(attributeId, attributeValue);
    }
}
