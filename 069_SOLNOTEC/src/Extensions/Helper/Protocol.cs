/*
 * A minimal driver protocol that turns user attribute updates into events, one per value type, and
 * parses no device data. It marks itself connected when constructed, and its connection and
 * receive hooks do nothing.
 */
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using SOLNOTEC.License;

namespace SOLNOTEC.Extensions.Helper {
    /// <summary>
    /// Carries the attribute id and its new value to subscribers.
    /// </summary>
    public delegate void AttributeChanged<T>(string key, T value);
  public class Protocol : ABaseDriverProtocol {



    public event AttributeChanged<string> onStringChanged;
    public event AttributeChanged<bool> onBoolChanged;
    public event AttributeChanged<ushort> onUShortChanged;

    public Protocol(ISerialTransport transport, byte id)
      : base(transport, id) {
      IsConnected = true;
    }

    protected override void ConnectionChangedEvent(bool connection) {
    }

    protected override void ChooseDeconstructMethod(
      ValidatedRxData validatedData) {
    }

    /// <summary>
    /// Each overload raises its event only when a handler is attached; if none is attached, the
    /// value is dropped.
    /// </summary>
    public override void SetUserAttribute(string attributeId, bool attributeValue) {
      onBoolChanged?.Invoke(attributeId, attributeValue);
    }
    public override void SetUserAttribute(string attributeId, string attributeValue) {
      onStringChanged?.Invoke(attributeId, attributeValue);
    }
    public override void SetUserAttribute(string attributeId, ushort attributeValue) {
      onUShortChanged?.Invoke(attributeId, attributeValue);
    }
  }
}
