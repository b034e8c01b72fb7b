/*
 * Presents a Bond bridge entry as a relay, where setClose powers it on and setOpen powers it off.
 * The owning bridge sends each action. The cached isOn flag, set by updateState from reported
 * power, lets turnOnPower and turnOffPower skip sending when the device already looks to be in the
 * wanted state.
 */
using System;
using Crestron.SimplSharp;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
	public class BondBridgeDevice : SOLNOTECRelayDevice, IBBDevice
	{
		private SOLNOTECBondBridge m_owner;
		private BondBridgeEntry m_device;
		private BondBridgeDeviceTypes m_type;

		#region Constructor

		public BondBridgeDevice(SOLNOTECBondBridge owner, BondBridgeEntry device, bool istesting = false)
		{
			Owner = owner;
			Device = device;
			ID = device.ID;
			Name = device.Name;
			Manufacturer = "Bond";
			Model = "Device";
			Type = BondBridgeDeviceTypes.device;
		}

		#endregion

		#region Events

		#endregion

		#region Properties
		public SOLNOTECBondBridge Owner
		{
			get { return m_owner; }
			set { m_owner = value; }
		}

		public BondBridgeEntry Device
		{
			get { return m_device; }
			set { m_device = value; }
		}

		public BondBridgeDeviceTypes Type { get => m_type; set => m_type = value; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Method to update the device state
		/// </summary>
		/// <param name="state"></param>
		public void updateState(JToken state)
		{
			JSONBondBridgeGenericState deviceState = state.ToObject<JSONBondBridgeGenericState>();
			// Overload resolution picks the private typed updateState here because deviceState is
			// a JSONBondBridgeGenericState, so this call does not recurse.
			updateState(deviceState);
		}

		// set close
		public override void setClose()
		{
			turnOnPower();
		}

		// set open
		public override void setOpen()
		{
			turnOffPower();
		}

		#endregion

		#region Private Methods

		private void updateState(JSONBondBridgeGenericState state)
		{
			if (state == null)
				return;

			isOn = state.power == 1;
		}

		#endregion

		#region Device Commands

		private void turnOnPower()
		{
			// If isOn is stale, for example still true after the hub turned the device off, this
			// returns without sending; the next state update resets isOn from the reported power.
			if (isOn) return;
			isOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOn, new JSONBondBridgeNull());
		}

		private void turnOffPower()
		{
			if (!isOn) return;
			isOn = false;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOff, new JSONBondBridgeNull());
		}

		private void togglePower()
		{
			isOn = !isOn;
			Owner.httpSendDeviceCommand(this, IBBActions.Toggle, new JSONBondBridgeNull());
		}

		#endregion
	}
}
