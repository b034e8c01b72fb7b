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
	/// <summary>
	/// Ceiling fan with main, up and down lights, breeze mode and direction, mapped onto the hub's
	/// fan actions.
	/// </summary>
	public class BondBridgeFan : SOLNOTECFanDevice, IBBDevice
	{
		private SOLNOTECBondBridge m_owner;
		private BondBridgeEntry m_device;
		private BondBridgeDeviceTypes m_type;
		/// <summary>
		/// Minutes and AutoOff are only written by the fan timer helpers, and no shown path calls
		/// those helpers or sends either value to the hub.
		/// </summary>
		private ushort m_minutesOn;
		private bool m_autoOff;

		#region Constructor

		public BondBridgeFan(SOLNOTECBondBridge owner, BondBridgeEntry device, bool istesting = false)
		{
			Owner = owner;
			Device = device;
			ID = device.ID;
			Name = device.Name;
			Manufacturer = "Bond";
			Model = "Fan";
			Type = BondBridgeDeviceTypes.fan;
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
		public ushort Minutes { get => m_minutesOn; set => m_minutesOn = value; }
		public bool AutoOff { get => m_autoOff; set => m_autoOff = value; }

		#endregion

		#region Public Methods

		public void updateState(JToken state)
		{
			JSONBondBridgeFanState deviceState = state.ToObject<JSONBondBridgeFanState>();
			updateFanState(deviceState);
		}

		// sets direction...yes or no
		public override void setFanDirection(bool direction)
		{
			// false selects forward and true selects reverse, matching speedDirection, which the
			// state update sets true when the hub reports direction -1.
			if (!direction)
				fanForwardSet();
			else
				fanReverseSet();
		}

		// sets forward fan direction
		public override void setFanForwardDirection()
		{
			fanForwardSet();
		}

		// sets reverse direction
		public override void setFanReverseDirection()
		{
			fanReverseSet();
		}

		// sets breeze mode
		public override void setFanBreeze(bool state)
		{
			if (state)
				fanBreezeOn();
			else
				fanBreezeOff();
		}

		// sets breeze speed
		public override void setFanBreezeSpeed(long speed)
		{
			fanBreezeSpeedSet(speed);
		}

		// sets turn on
		public override void setFanOn()
		{
			fanPowerOn();
		}

		// sets turn off
		public override void setFanOff()
		{
			fanPowerOff();
		}

		// sets toggle
		public override void setFanToggle()
		{
			fanPowerToggle();
		}

		// sets speed oscillation
		public override void setFanOscillation(bool oscillation)
		{
		}

		// sets speed based on host SIMPL+ this#
		public override void setFanSpeed(long speed)
		{
			fanSpeedSet((int)speed);
		}

		// sets speed from the given value
		public override void setFanSpeed(double percentage)
		{
			// The percentage is scaled to speedMax, so 66.7 of a three-speed fan is speed 2.
			fanSpeedSet((int)Math.Round(percentage * speedMax / 100));
		}

		// set the light on
		public override void setLightOn()
		{
			fanLightOn(true);
		}

		// set the light off
		public override void setLightOff()
		{
			fanLightOff(true);
		}

		// set the light level
		public override void setLightLevel(long level)
		{
			fanLightLevelSet((int)level);
		}

		// set the light up on
		public override void setLightUpOn()
		{
			fanLightUpOn(true);
		}

		// set the light up off
		public override void setLightUpOff()
		{
			fanLightUpOff(true);
		}

		// set the light up level
		public override void setLightUpLevel(long level)
		{
			fanLightUpLevelSet((int)level);
		}

		// set the light down on
		public override void setLightDownOn()
		{
			fanLightDownOn(true);
		}

		// set the light down off
		public override void setLightDownOff()
		{
			fanLightDownOff(true);
		}

		// set the light down level
		public override void setLightDownLevel(long level)
		{
			fanLightDownLevelSet((int)level);
		}

		#endregion

		#region Private Methods

		private void updateFanState(JSONBondBridgeFanState state)
		{
			if (state == null)
				return;

			// fan
			isOn = state.power == 1;

			// direction
			speedDirection = state.direction == -1;

			// speed
			speedCurrent = state.speed;

			// set as single step
			speedCurrentStep = 1;

			// light
			lightIsOn = state.light == 1;

			// up
			upLightIsOn = state.up_light == 1;

			// down
			downLightIsOn = state.down_light == 1;

			// light level
			lightBrightness = state.brightness;

			// in case we have no light levels
			if (!hasSetBrightness)
				lightBrightness = lightIsOn ? 100 : 0;

			// up light
			upLightBrightness = state.up_light_brightness;

			// in case we have no light levels
			if (!hasSetBrightness)
				upLightBrightness = upLightIsOn ? 100 : 0;

			// down light
			downLightBrightness = state.down_light_brightness;

			// in case we have no light levels
			if (!hasSetBrightness)
				downLightBrightness = downLightIsOn ? 100 : 0;

			// breeze
			if (state.breeze != null && state.breeze.Length > 0)
				breeze = state.breeze[0] == 1;
		}

		#endregion

		#region Device Commands

		private void fanPowerOn()
		{
			if (isOn) return;
			isOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOn, new JSONBondBridgeNull());
		}

		private void fanPowerOff()
		{
			if (!isOn) return;
			isOn = false;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOff, new JSONBondBridgeNull());
		}

		private void fanPowerToggle()
		{
			isOn = !isOn;
			Owner.httpSendDeviceCommand(this, IBBActions.Toggle, new JSONBondBridgeNull());
		}

		private void fanBreezeOn()
		{
			// Turning breeze on also marks the fan as on locally, since breeze runs the motor.
			if (breeze) return;
			isOn = true;
			breeze = true;
			Owner.httpSendDeviceCommand(this, IBBActions.BreezeOn, new JSONBondBridgeNull());
		}

		private void fanBreezeOff()
		{
			if (!breeze) return;
			breeze = false;
			Owner.httpSendDeviceCommand(this, IBBActions.BreezeOff, new JSONBondBridgeNull());
		}

		private void fanBreezeSpeedSet(long p)
		{
			breeze = true;
			// The long speed is cast to int with no range check before it is sent.
			Owner.httpSendDeviceCommand(this, IBBActions.SetBreeze, new JSONBondBridgeArgument() { argument = (int)p });
		}

		private void fanTimerOn()
		{
			isOn = true;
			AutoOff = true;
		}

		private void fanTimerOff()
		{
			AutoOff = false;
		}

		private void fanTimerSet(int p)
		{
			Minutes = (ushort)p;
		}

		private void fanForwardSet()
		{
			// wrap method
			fanDirectionFWD();
		}

		private void fanReverseSet()
		{
			// wrap method
			fanDirectionRVS();
		}

		private void fanDirectionFWD()
		{
			// A forward request returns without sending while speedDirection is already false
			// (forward, as the state update sets it from direction 1).
			if (!speedDirection) return;
			speedDirection = false;
			Owner.httpSendDeviceCommand(this, IBBActions.SetDirection, new JSONBondBridgeArgument() { argument = 1 });
		}

		private void fanDirectionRVS()
		{
			// The reverse path mirrors that: it returns while speedDirection is already true.
			if (speedDirection) return;
			speedDirection = true;
			Owner.httpSendDeviceCommand(this, IBBActions.SetDirection, new JSONBondBridgeArgument() { argument = -1 });
		}

		private void fanDirectionToggle()
		{
			speedDirection = !speedDirection;
			Owner.httpSendDeviceCommand(this, IBBActions.ToggleDirection, new JSONBondBridgeNull());
		}

		private void fanSpeedSet(int p)
		{
			// A request equal to the cached speed is dropped while the fan is on, so repeating a
			// speed the hub never applied sends nothing.
			if (p == speedCurrent && isOn) return;
			speedCurrent = p;
			isOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.SetSpeed, new JSONBondBridgeArgument() { argument = p });
		}

		private void fanSpeedIncrease()
		{
			if (speedCurrent == speedMax) return;
			// speedCurrent is updated before fanSpeedSet, so fanSpeedSet sees an equal value and,
			// while the fan is on, returns without sending. As written, increase and decrease then
			// only change local state; neither is called in this class.
			int s = speedCurrent + 1;
			speedCurrent = s;
			fanSpeedSet(s);
		}

		private void fanSpeedDecrease()
		{
			if (speedCurrent == speedMin) return;
			int s = speedCurrent - 1;
			speedCurrent = s;
			fanSpeedSet(s);
		}

		private void fanLightOn(bool useLevel = false)
		{
			if (lightIsOn) return;
			lightIsOn = true;
			if (useLevel) lightBrightness = 100;
			Owner.httpSendDeviceCommand(this, IBBActions.LightOn, new JSONBondBridgeNull());
		}

		private void fanLightOff(bool useLevel = false)
		{
			if (!lightIsOn) return;
			lightIsOn = false;
			if (useLevel) lightBrightness = 0;
			Owner.httpSendDeviceCommand(this, IBBActions.LightOff, new JSONBondBridgeNull());
		}

		private void fanLightLevelSet(int p)
		{
			// Without level support, the stored level is forced to 100 before the on/off decision,
			// and the turn-off path then resets it to 0.
			lightBrightness = hasSetBrightness ? p : 100;
			if (hasSetBrightness)
			{
				// With level support, level 0 marks the light off but still sends SetBrightness 0,
				// not LightOff.
				lightIsOn = p != 0;
				Owner.httpSendDeviceCommand(this, IBBActions.SetBrightness, new JSONBondBridgeArgument() { argument = lightBrightness });
			}
			else
			{
				if (p > 0) fanLightOn(true);
				else fanLightOff(true);
			}
		}

		private void fanLightUpOn(bool useLevel = false)
		{
			if (upLightIsOn) return;
			upLightIsOn = true;
			if (useLevel) upLightBrightness = 100;
			Owner.httpSendDeviceCommand(this, IBBActions.UpLightOn, new JSONBondBridgeNull());
		}

		private void fanLightUpOff(bool useLevel = false)
		{
			if (!upLightIsOn) return;
			upLightIsOn = false;
			if (useLevel) upLightBrightness = 0;
			Owner.httpSendDeviceCommand(this, IBBActions.UpLightOff, new JSONBondBridgeNull());
		}

		private void fanLightUpLevelSet(int p)
		{
			upLightBrightness = hasSetBrightness ? p : 100;
			if (hasSetBrightness)
			{
				upLightIsOn = p != 0;
				Owner.httpSendDeviceCommand(this, IBBActions.SetUpBrightness, new JSONBondBridgeArgument() { argument = upLightBrightness });
			}
			else
			{
				// Unlike the main light, the up and down lights take the default useLevel of false
				// here, so their brightness stays at 100 after an off.
				if (p > 0) fanLightUpOn();
				else fanLightUpOff();
			}
		}

		private void fanLightDownOn(bool useLevel = false)
		{
			if (downLightIsOn) return;
			downLightIsOn = true;
			if (useLevel) downLightBrightness = 100;
			Owner.httpSendDeviceCommand(this, IBBActions.DownLightOn, new JSONBondBridgeNull());
		}

		private void fanLightDownOff(bool useLevel = false)
		{
			if (!downLightIsOn) return;
			downLightIsOn = false;
			if (useLevel) downLightBrightness = 0;
			Owner.httpSendDeviceCommand(this, IBBActions.DownLightOff, new JSONBondBridgeNull());
		}

		private void fanLightDownLevelSet(int p)
		{
			downLightBrightness = hasSetBrightness ? p : 100;
			if (hasSetBrightness)
			{
				downLightIsOn = p != 0;
				Owner.httpSendDeviceCommand(this, IBBActions.SetDownBrightness, new JSONBondBridgeArgument() { argument = downLightBrightness });
			}
			else
			{
				if (p > 0) fanLightDownOn();
				else fanLightDownOff();
			}
		}

		#endregion
	}
}
