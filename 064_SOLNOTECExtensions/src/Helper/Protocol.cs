/*
 * A driver protocol with no receive handling that turns each SetUserAttribute overload into an
 * event for its value type, so the owning device can react to string, bool and ushort user
 * attributes. The constructor marks it connected at once, and connection changes are ignored.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;

namespace SOLNOTEC.Extensions.Helper
{
    public class Protocol : ABaseDriverProtocol
    {
        public Protocol(ISerialTransport transport, byte id) : base(transport, id)
        {
            IsConnected = true;
        }

        public event AttributeChanged<string> onStringChanged;
        public event AttributeChanged<bool> onBoolChanged;
        public event AttributeChanged<ushort> onUShortChanged;

        protected override void ConnectionChangedEvent(bool connection)
        {
        }

        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {}

        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            // The null check skips raising the event when nothing has subscribed; the other two
            // overloads do the same.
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
    /// <summary>
    /// Signature shared by the three attribute events: the attribute id, then its new value.
    /// </summary>
    public delegate void AttributeChanged<T>(string key, T value);
}
