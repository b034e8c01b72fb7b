using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;


namespace SOLNOTEC.Devices
{
	///<summary>
	///<para>Provides the interface to a single device.</para>
	/// </summary>
	public class BondBridgeDevice : BaseClass.SOLNOTECRelayDevice, IBBDevice
	{
		/// <summary>Internal value used for SOLNOTECBondBridge.</summary>

		private SOLNOTECBondBridge _Owner;
		/// <summary>Internal value used for BondBridgeEntry.</summary>

		private BondBridgeEntry _Device;
		/// <summary>Internal value used for BondBridgeDeviceTypes.</summary>

		private BondBridgeDeviceTypes _Type;

		/// <summary>
		/// The driver owner or parent class
		///</summary>

		public SOLNOTECBondBridge Owner { get => _Owner; set => _Owner = value; }

		/// <summary>
		///The device information
		///</summary>

		public BondBridgeEntry Device { get => _Device; set => _Device = value; }

		/// <summary>
		///Device Type (or group).
		///</summary>

		public BondBridgeDeviceTypes Type { get => _Type; set => _Type = value; }

		/// <summary>
		/// Class Constructor
		/// </summary>

		public BondBridgeDevice(SOLNOTECBondBridge owner, BondBridgeEntry device)
			: base()
		{
			Owner = owner;
			Device = device;
			// ID and Name come from the hub entry, so device must not be null.
			ID = device.ID;
			Name = device.Name;
			Manufacturer = "SOLNOTEC.Devices.BondBridgeDevice";
			// Type follows the hub entry, unlike the bidet class, which fixes its own type.
			Type = device.Type;

			// Only the model label depends on the type; every type shares the same commands.
			switch (device.Type)
			{
				case BondBridgeDeviceTypes.smartSwitch:
					Model = "BondBridgeSwitch";
					break;
				case BondBridgeDeviceTypes.heater:
					Model = "BondBridgeHeater";
					break;
				default:
					Model = "BondBridgeDevice";
					break;
			}
		}

		/// <summary>
		/// Update state from json
		/// </summary>
		/// <param name="state"></param>
		/// <summary>
		/// Link: reads the device's state from the bridge.
		/// </summary>
		public bool Link()
		{
			onConsole?.Invoke("Linking device: " + Device.ID);
			Owner.readState(this);
			isInitialized = true;
			return true;
		}
		public void updateState(JToken state)
		{
			onConsole?.Invoke("Updating deviceState for device: " + Device.ID);

			// A null token yields a null result, which applyState logs and then ignores.
			applyState(state?.ToObject<JSONBondBridgeGenericState>());
		}

		/// <summary>
		/// Apply a parsed state to the device
		/// </summary>
		/// <param name="result"></param>
		private void applyState(JSONBondBridgeGenericState result)
		{
			onConsole?.Invoke("Updating deviceState for device: " + Device.ID + " : " + (result == null ? "NULL JSON" : string.Empty));

			if (result == null) return;

			// A state without a power field leaves isOn and state unchanged.
			if (result.power.HasValue)
			{
				// Only a power value of 1 counts as on; any other number reads as off.
				isOn = result.power.GetValueOrDefault() == 1;
				// An on device reports the closed move state and an off one reports open, as setClose
				// and setOpen switch it.
				state = isOn ? BaseClass.SOLNOTECMoveState.closed : BaseClass.SOLNOTECMoveState.open;
			}
		}

		/// <summary>
		/// Event to turn on switch with off/on override
		/// </summary>

		public override void setClose()
		{
			// Close means current passes, so setClose turns the load on.
			onConsole?.Invoke(@"Turning device on - " + Device.ID);
			// isOn is set before the request goes out, so it shows the requested state until the
			// next hub update.
			isOn = true;
			Owner.setAction(this, "TurnOn", null);
		}

		/// <summary>
		/// Event to turn off switch with off/on override
		/// </summary>

		public override void setOpen()
		{
			// Open means current stops, so setOpen turns the load off.
			onConsole?.Invoke(@"Turning device off - " + Device.ID);
			isOn = false;
			Owner.setAction(this, "TurnOff", null);
		}

		public void setToggle()
		{
			onConsole?.Invoke(@"Toggling device - " + Device.ID);
			// Toggling flips the local flag, so a stale isOn sends the opposite of what the device
			// really is.
			isOn = !isOn;
			Owner.setAction(this, "TogglePower", null);
		}
	}
}
