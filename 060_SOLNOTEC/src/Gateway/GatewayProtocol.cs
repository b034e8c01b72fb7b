/*
 * Connects a gateway driver to its paired tile devices. Add pairs each IPlatformExtension with the
 * base protocol under the Id from getInfo and records it in a case-insensitive map. Exists looks
 * ids up in that map, and Dispose unpairs every device before the base teardown. User attribute
 * values that the base class delivers by type go out unchanged through onString, onBool and
 * onUShort.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.Support;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;

namespace SOLNOTEC.Gateway
{
        public class GatewayProtocol : AGatewayProtocol
        {
                /// <summary>
                /// Each callback is invoked with ?., so a call made before the owner assigns the
                /// callback is dropped.
                /// </summary>
                public Action<string,string> onString;
                public Action<string, bool> onBool;
                public Action<string, ushort> onUShort;
                public Action<string> onConsole;
                public Action<string, Exception> onException;

                private readonly Dictionary<string, IPlatformExtension> _pairedDevices = new Dictionary<string, IPlatformExtension>(StringComparer.OrdinalIgnoreCase);

                public GatewayProtocol(ISerialTransport transport, byte id) : base(transport, id)
                {
                }

                /// <summary>
                /// The ids are compared ignoring case, so an id in any case finds the device Add
                /// stored.
                /// </summary>
                public bool Exists(string id)
                {
                        return _pairedDevices.ContainsKey(id);
                }

                public void Add(IPlatformExtension device)
                {
                        try
                        {
                                onConsole?.Invoke("Gateway Protocol Add Paired Extension "+device.ID+" "+device.Name);
                                var info = device.getInfo();
                                // A second Add for an id already held returns before
                                // AddPairedDevice, so the base protocol never pairs one id twice
                                // and the first device object is kept.
                                if(_pairedDevices.ContainsKey(info.Id)) return;
                                // The device must also be an ABasicDriver. Otherwise the cast
                                // throws, the exception goes to onException, and nothing is
                                // recorded.
                                AddPairedDevice(info, (ABasicDriver)device);
                                // The device is recorded only after pairing returns, so a failed
                                // pairing leaves the map unchanged.
                                _pairedDevices.Add(info.Id, device);
                                onConsole?.Invoke("Gateway Protocol Added Paired Extension");
                        }
                        catch(Exception e) { onException?.Invoke("Add", e); }
                }

                public override void Dispose()
                {
                        onConsole?.Invoke("Gateway Protocol Dispose");
                        try
                        {
                                // If unpairing throws, the exception is reported and base.Dispose
                                // still runs.
                                RemoveAllPairedDevices();
                                _pairedDevices.Clear();
                        }
                        catch (Exception ex) { onException?.Invoke("Gateway Procotol Dispose", ex); }
                        base.Dispose();
                }

                public override void SetUserAttribute(string attributeId, string attributeValue) { onString?.Invoke(attributeId, attributeValue); }
                public override void SetUserAttribute(string attributeId, bool attributeValue) { onBool?.Invoke(attributeId, attributeValue); }
                public override void SetUserAttribute(string attributeId, ushort attributeValue){ onUShort?.Invoke(attributeId, attributeValue); }
        }
}
