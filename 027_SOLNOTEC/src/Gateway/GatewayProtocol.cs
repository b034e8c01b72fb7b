/*
 * Gateway protocol that keeps a case-insensitive map of paired extensions and passes user
 * attribute changes on to subscribers. Add registers each extension with the base protocol once,
 * keyed by the Id from its getInfo. Dispose unpairs everything before the base cleanup runs. The
 * three SetUserAttribute overloads do nothing except raise the matching string, bool or ushort
 * callback, which SOLNOTECGatewayExtension.Initialize subscribes to.
 */
using System;
using System.Collections.Generic;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Gateway;

namespace SOLNOTEC.Gateway
{
	public class GatewayProtocol : AGatewayProtocol
	{
		#region Events		
		public Action<string, string> onStringChanged;
		public Action<string, bool> onBoolChanged;
		public Action<string, ushort> onUShortChanged;
		#endregion

		#region Debugging Methods		
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		#endregion

		/// <summary>
		/// Keyed by GatewayPairedDeviceInformation.Id with OrdinalIgnoreCase, so "AB" and "ab"
		/// count as the same device.
		/// </summary>
		private readonly Dictionary<string, IPlatformExtension> _pairedDevices = new Dictionary<string, IPlatformExtension>(StringComparer.OrdinalIgnoreCase);
		public GatewayProtocol(ISerialTransport transport, byte id) : base(transport, id) { }

		public bool Exists(string id) { return _pairedDevices.ContainsKey(id); }
		public void Add(IPlatformExtension device)
		{
			try
			{
				onConsole?.Invoke("Gateway Protocol Add Paired Extension " + device.ID + " " + device.Name);
				var info = device.getInfo();
				// A repeated Id returns silently, so AddPairedDevice is called at most once per
				// Id.
				if (_pairedDevices.ContainsKey(info.Id)) return;

				// The cast throws if the extension is not an ABasicDriver. The catch then reports
				// it through onException, and the map stays unchanged because the Add below never
				// runs.
				AddPairedDevice(info, (ABasicDriver)device);
				_pairedDevices.Add(info.Id, device);
				onConsole?.Invoke("Gateway Protocol Added Paired Extension");
			}
			catch (Exception e) { onException?.Invoke("Add", e); }
		}

		public override void Dispose()
		{
			onConsole?.Invoke("Gateway Protocol Dispose");

			try
			{
				// Base pairings are removed before the local map is cleared. base.Dispose still
				// runs if either step throws.
				RemoveAllPairedDevices();
				_pairedDevices.Clear();
			}
			catch (Exception e) { onException?.Invoke("Gateway Procotol Dispose", e); }
			base.Dispose();
		}

		public override void SetUserAttribute(string attributeId, string attributeValue)
		{
			onStringChanged?.Invoke(attributeId, attributeValue);
		}

		public override void SetUserAttribute(string attributeId, bool attributeValue)
		{
			onBoolChanged?.Invoke(attributeId, attributeValue);
		}

		public override void SetUserAttribute(string attributeId, ushort attributeValue)
		{
			onUShortChanged?.Invoke(attributeId, attributeValue);
		}
	}
}
