/*
 * Turns user attribute updates from the driver framework into events keyed by attribute id, one
 * event per value type. The constructor marks the protocol connected, and connection changes and
 * validated received data are left unhandled.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Extensions.Helper
{
    /// Protocol Transport for Steamist Driver
    public class Protocol : Crestron.RAD.Common.BasicDriver.ABaseDriverProtocol
    {
        /// <summary>
        /// Each event is raised by the SetUserAttribute overload of the same value type; with no
        /// subscriber, the update is dropped.
        /// </summary>
        public event AttributeChanged<string> onStringChanged;
        public event AttributeChanged<bool> onBoolChanged;
        public event AttributeChanged<ushort> onUShortChanged;
        public Protocol(ISerialTransport transport, byte id) : base(transport, id)
        {
            // Set to connected at construction without checking the transport.
            IsConnected = true;
        }

        protected override void ConnectionChangedEvent(bool connection) { }
        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData) { }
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
