/*
 * Adapts the driver base protocol into plain callbacks. Received text and each typed
 * user-attribute change go to the matching public delegate, and nothing happens when that delegate
 * is unset. The constructor marks the protocol connected at once. The connection-change and
 * validated-data hooks are empty, so no frames are parsed here.
 */
using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Newtonsoft.Json.Linq;
using static SOLNOTEC.Extensions.t;
using static SOLNOTEC.Extensions.x;

namespace SOLNOTEC.Extensions {
    #region Protocol

    public class Protocol : ABaseDriverProtocol {
        public Action<string, string> onStringChanged;
        public Action<string, bool> onBoolChanged;
        public Action<string, ushort> onUShortChanged;
        public Action<string> onReceived;

        public Protocol(ISerialTransport transport, byte id) : base(transport, id) {
            IsConnected = true;
        }

        protected override void ConnectionChangedEvent(bool connection) {
        }

        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData) {
        }

        /// <summary>
        /// Raw text goes to onReceived whole, with no framing or validation in this class.
        /// </summary>
        public override void DataHandler(String rx) {
            onReceived?.Invoke(rx);
        }

        /// <summary>
        /// The three overloads differ only in value type, and each one routes to the delegate for
        /// its type.
        /// </summary>
        public override void SetUserAttribute(String attributeId, bool attributeValue) {
            onBoolChanged?.Invoke(attributeId, attributeValue);
        }

        public override void SetUserAttribute(String attributeId, String attributeValue) {
            onStringChanged?.Invoke(attributeId, attributeValue);
        }

        public override void SetUserAttribute(String attributeId, ushort attributeValue) {
            onUShortChanged?.Invoke(attributeId, attributeValue);
        }
    }

    #endregion
}
