/*
 * Wraps one Bond bridge entry as a bidet that only tracks power. updateState turns a JSON state
 * token into JSONBondBridgeBidetState and sets isOn from its power field. Each of the three
 * commands changes isOn first and then asks the owning bridge to send the matching action with an
 * empty argument object. The constructor copies ID and name from the entry, so the entry must not
 * be null.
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
	public class BondBridgeBidet : SOLNOTECBaseDevice, IBBDevice
	{
		private SOLNOTECBondBridge m_owner;
		private BondBridgeEntry m_device;
		private BondBridgeDeviceTypes m_type;

		#region Constructor

		public BondBridgeBidet(SOLNOTECBondBridge owner, BondBridgeEntry device, bool istesting = false)
		{
			Owner = owner;
			Device = device;
			ID = device.ID;
			Name = device.Name;
			Manufacturer = "Bond";
			Model = "Bidet";
			Type = BondBridgeDeviceTypes.bidet;
		}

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
		/// Method to update the bidet state
		/// </summary>
		/// <param name="state"></param>
		public void updateState(JToken state)
		{
			// The token itself must be non-null; the null check in updateBidetState covers only a
			// token that deserializes to null.
			JSONBondBridgeBidetState deviceState = state.ToObject<JSONBondBridgeBidetState>();
			updateBidetState(deviceState);
		}

		#endregion

		#region Private Methods

		private void updateBidetState(JSONBondBridgeBidetState state)
		{
			try
			{
				if (state == null)
					return;

				// Only a power value of exactly 1 counts as on; 0 or any other number leaves the
				// bidet off.
				isOn = state.power == 1;
			}
			catch (Exception e)
			{
				if (onException != null)
					onException(string.Format("[BONDBRIDGE] - SOLNOTEC.Devices.updateBidetState(JSONBondBridgeBidetState state) - Error "), e);
			}
		}

		#endregion

		#region Device Commands

		public void turnOnPower()
		{
			isOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOn, new JSONBondBridgeNull());
		}

		public void turnOffPower()
		{
			isOn = false;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOff, new JSONBondBridgeNull());
		}

		public void togglePower()
		{
			// Toggle flips the cached flag and sends Toggle with no guard, so repeated calls each
			// send a command.
			isOn = !isOn;
			Owner.httpSendDeviceCommand(this, IBBActions.Toggle, new JSONBondBridgeNull());
		}

		#endregion
	}
}
