/*
 * Presents a Bond bridge entry as a light. Link reads the hub's feature flags through the owner's
 * httpGetProperties and checks the entry's action names to set dimming, colour, colour temperature
 * and on, off, toggle and preset capabilities. updateState records reported power and brightness
 * in PowerState and Brightness, apart from isOn. The on, off and level commands set isOn and then
 * have the owner send the Bond action.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
	public class BondBridgeLight : SOLNOTECLightDevice, IBBDevice
	{
		private SOLNOTECBondBridge m_owner;
		private BondBridgeEntry m_device;
		private BondBridgeDeviceTypes m_type;
		private bool m_hasPowerState;
		private int m_brightness;
		private bool m_hasPreset;
		private bool m_hasSetBrightness;
		private bool m_hasIncreaseBrightness;
		private bool m_hasDecreaseBrightness;

		#region Constructor

		public BondBridgeLight(SOLNOTECBondBridge owner, BondBridgeEntry device, bool istesting = false)
		{
			Owner = owner;
			Device = device;
			ID = device.ID;
			Name = device.Name;
			Manufacturer = "Bond";
			Model = "Light";
			Type = BondBridgeDeviceTypes.light;
			Iadj = 100;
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

		public bool PowerState
		{
			get { return m_hasPowerState; }
			set { m_hasPowerState = value; }
		}

		public int Brightness
		{
			get { return m_brightness; }
			set { m_brightness = value; }
		}

		public bool Preset
		{
			get { return m_hasPreset; }
			set { m_hasPreset = value; }
		}

		public bool SetBrightness
		{
			get { return m_hasSetBrightness; }
			set { m_hasSetBrightness = value; }
		}

		public bool IncreaseBrightness
		{
			get { return m_hasIncreaseBrightness; }
			set { m_hasIncreaseBrightness = value; }
		}

		public bool DecreaseBrightness
		{
			get { return m_hasDecreaseBrightness; }
			set { m_hasDecreaseBrightness = value; }
		}

		#endregion

		#region Public Methods

		public bool Link()
		{
			try
			{
				if (onConsole != null)
					onConsole("[BondBridgeLight] - Linking Device - " + Device.ID);

				// link to the device
				JSONBondBridgeProperties device = Owner.httpGetProperties(this);

				// set linked properties
				isCCT = device.feature_color_temp;
				isDimmable = device.feature_brightness;
				isColor = device.feature_color;
				// hasClose is set from the TurnLightOn action and hasOpen from TurnLightOff.
				// Action names must match exactly, because List Contains compares strings
				// case-sensitively.
				hasClose = Device.Actions.Contains("TurnLightOn");
				hasOpen = Device.Actions.Contains("TurnLightOff");
				hasToggle = Device.Actions.Contains("ToggleLight");
				hasPresets = Device.Actions.Contains("Preset");

				// Returns true only when the properties call and every flag assignment finish; any
				// exception is reported through onException, when it is set, and gives false.
				return true;
			}
			catch (Exception e)
			{
				if (onException != null)
					onException(String.Format("[BondBridgeLight] - Error - Linking Device"), e);
			}

			return false;
		}

		public void updateState(JToken state)
		{
			JSONBondBridgeLightState deviceState = state.ToObject<JSONBondBridgeLightState>();
			if (deviceState == null)
				return;

			// Only a light value of exactly 1 counts as on.
			PowerState = deviceState.light == 1;
			Brightness = deviceState.brightness;
		}

		#endregion

		#region Device Commands

		/// <summary>
		/// The three power commands send every time, with no check of the cached isOn.
		/// </summary>
		private void turnOnPower()
		{
			isOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOn, new JSONBondBridgeNull());
		}

		private void turnOffPower()
		{
			isOn = false;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOff, new JSONBondBridgeNull());
		}

		private void togglePower()
		{
			isOn = !isOn;
			Owner.httpSendDeviceCommand(this, IBBActions.Toggle, new JSONBondBridgeNull());
		}

		#endregion

		#region Action Methods

		public override void setOn()
		{
			if (onConsole != null)
				onConsole("[BondBridgeLight] - SetOn()");

			turnOnPower();
		}

		public override void setOff()
		{
			if (onConsole != null)
				onConsole("[BondBridgeLight] - SetOff()");

			turnOffPower();
		}

		private void setLevel(double p)
		{
			if (onConsole != null)
				onConsole(String.Format("[BondBridgeLight] - SetI() - Level:{0}", p));
			isOn = (I == 0) ? false : true;
			Owner.httpSendDeviceCommand(this, IBBActions.SetBrightness, new JSONBondBridgeArgument() { argument = Isdk });
		}

		public override void setI()
		{
			if (onConsole != null)
				onConsole(String.Format("[BondBridgeLight] - SetI() - iLevel:{0} - iSDK:{1} - iAdj:{2}", I, Isdk, Iadj));
			setLevel((double)I);
		}
		#endregion
	}
}
