/*
 * Presents a Bond bridge entry as a fireplace with flame, fan and light. Base-class set calls map
 * to private commands that update the cached state and then ask the owning bridge to send a Bond
 * action. Most of these commands return early when the cache already matches the request.
 * updateState turns a JSON state token into JSONBondBridgeFirePlaceState and overwrites the cached
 * power, flame, light and fan values, converting the hub's fan speed to steps 1 to 3. The up and
 * down light calls and the fan toggle do nothing for this device.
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
	public class BondBridgeFirePlace : SOLNOTECFirePlaceDevice, IBBDevice
	{
		private SOLNOTECBondBridge m_owner;
		private BondBridgeEntry m_device;
		private BondBridgeDeviceTypes m_type;

		#region Constructor

		public BondBridgeFirePlace(SOLNOTECBondBridge owner, BondBridgeEntry device, bool istesting = false)
		{
			Owner = owner;
			Device = device;
			ID = device.ID;
			Name = device.Name;
			Manufacturer = "Bond";
			Model = "Fireplace";
			Type = BondBridgeDeviceTypes.fireplace;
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

		public void updateState(JToken state)
		{
			JSONBondBridgeFirePlaceState deviceState = state.ToObject<JSONBondBridgeFirePlaceState>();
			updateFirePlaceState(deviceState);
		}

		// sets turn on
		public override void setFirePlaceOn()
		{
			fireplacePowerOn();
		}

		// sets turn off
		public override void setFirePlaceOff()
		{
			fireplacePowerOff();
		}

		// sets toggle
		public override void setFirePlaceToggle()
		{
			fireplacePowerToggle();
		}

		// sets flame level
		public override void setFirePlaceFlame(long flame)
		{
			fireplaceFlameSet((int)flame);
		}

		// increase flame
		public override void setFirePlaceFlameUp()
		{
			// Flame up and down send a step of 1 and change no cached value, so currentFlame keeps
			// its old value until the next state update.
			fireplaceFlameUp(1);
		}

		// decrease flame
		public override void setFirePlaceFlameDown()
		{
			fireplaceFlameDown(1);
		}

		// sets turn on
		public override void setFanOn()
		{
			fireplaceFanOn();
		}

		// sets turn off
		public override void setFanOff()
		{
			fireplaceFanOff();
		}

		// sets toggle
		public override void setFanToggle()
		{
		}

		// sets speed based on host SIMPL+ this#
		public override void setFanSpeed(long speed)
		{
			// The long speed is cast to int; fireplaceFanSpeedSet treats it as a step, where 0
			// means off and 1 to 3 map to hub speeds.
			fireplaceFanSpeedSet((int)speed);
		}

		// set the light on
		public override void setLightOn()
		{
			fireplaceLightOn();
		}

		// set the light off
		public override void setLightOff()
		{
			fireplaceLightOff();
		}

		// set the light level
		public override void setLightLevel(long level)
		{
			fireplaceLightLevelSet((int)level);
		}

		// set the light up on
		public override void setLightUpOn()
		{
		}

		// set the light up off
		public override void setLightUpOff()
		{
		}

		// set the light up level
		public override void setLightUpLevel(long level)
		{
		}

		// set the light down on
		public override void setLightDownOn()
		{
		}

		// set the light down off
		public override void setLightDownOff()
		{
		}

		// set the light down level
		public override void setLightDownLevel(long level)
		{
		}

		#endregion

		#region Private Methods

		private void updateFirePlaceState(JSONBondBridgeFirePlaceState state)
		{
			// A token that deserializes to null leaves every cached value unchanged.
			if (state == null)
				return;

			// fireplace
			isOn = state.power == 1;

			// flame
			currentFlame = state.flame;

			// light
			lightIsOn = state.light == 1;

			// fan
			fanIsOn = state.fpfan_power == 1;

			// fan speed
			if (state.fpfan_speed == 0) currentFanSpeed = 1;
			// Hub fan speed maps to steps: 0 to 49 give 1, 50 to 99 give 2, and 100 gives 3, so a
			// reported 75 becomes step 2. A value below 0 or above 100 matches no branch and
			// leaves the previous step in place.
			if (state.fpfan_speed >= 1 && state.fpfan_speed < 50) currentFanSpeed = 1;
			if (state.fpfan_speed >= 50 && state.fpfan_speed < 100) currentFanSpeed = 2;
			if (state.fpfan_speed == 100) currentFanSpeed = 3;
		}

		#endregion

		#region Device Commands

		private void fireplacePowerOn()
		{
			if (isOn) return;
			isOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOn, new JSONBondBridgeNull());
		}

		private void fireplacePowerOff()
		{
			if (!isOn) return;
			isOn = false;
			Owner.httpSendDeviceCommand(this, IBBActions.TurnOff, new JSONBondBridgeNull());
		}

		/// <summary>
		/// Toggle sends without touching isOn, so the cached power changes only at the next state
		/// update.
		/// </summary>
		private void fireplacePowerToggle()
		{
			Owner.httpSendDeviceCommand(this, IBBActions.Toggle, new JSONBondBridgeNull());
		}

		private void fireplaceFanToggle()
		{
			Owner.httpSendDeviceCommand(this, IBBActions.FanToggle, new JSONBondBridgeNull());
		}

		private void fireplaceFlameUp(int p)
		{
			Owner.httpSendDeviceCommand(this, IBBActions.FlameUp, new JSONBondBridgeArgument() { argument = p });
		}

		private void fireplaceFlameDown(int p)
		{
			Owner.httpSendDeviceCommand(this, IBBActions.FlameDown, new JSONBondBridgeArgument() { argument = p });
		}

		private void fireplaceFlameSet(int p)
		{
			// A flame equal to the cached one sends nothing; a flame of 0 also marks the fireplace
			// off.
			if (currentFlame == p) return;
			currentFlame = p;
			isOn = p != 0;
			Owner.httpSendDeviceCommand(this, IBBActions.SetFlame, new JSONBondBridgeArgument() { argument = currentFlame });
		}

		private void fireplaceFanOn()
		{
			// fanIsOn comes from fpfan_power in state updates; when it already reads on, nothing
			// is sent.
			if (fanIsOn) return;
			fanIsOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.FanOn, new JSONBondBridgeNull());
		}

		private void fireplaceFanOff()
		{
			if (!fanIsOn) return;
			fanIsOn = false;
			Owner.httpSendDeviceCommand(this, IBBActions.FanOff, new JSONBondBridgeNull());
		}

		private void fireplaceFanSpeedSet(int p)
		{
			// The guard compares the step p with currentFanSpeed, which holds the step.
			if (currentFanSpeed == p) return;
			currentFanSpeed = p;
			// Step 0 marks the fan off and sends FanOff in place of a speed.
			fanIsOn = p != 0;
			if (p == 0)
			{
				Owner.httpSendDeviceCommand(this, IBBActions.FanOff, new JSONBondBridgeNull());
				return;
			}
			// Maps step to the hub scale: step 1 gives 0, raised to 1 below; step 2 gives 50; step
			// 3 gives 100. Step 0 turns the fan off instead.
			int hubSpeed = (p - 1) * 50;
			if (hubSpeed == 0) hubSpeed = 1;
			Owner.httpSendDeviceCommand(this, IBBActions.SetFanSpeed, new JSONBondBridgeArgument() { argument = hubSpeed });
		}

		private void fireplaceLightOn()
		{
			if (lightIsOn) return;
			lightIsOn = true;
			Owner.httpSendDeviceCommand(this, IBBActions.LightOn, new JSONBondBridgeNull());
		}

		private void fireplaceLightOff()
		{
			if (!lightIsOn) return;
			lightIsOn = false;
			Owner.httpSendDeviceCommand(this, IBBActions.LightOff, new JSONBondBridgeNull());
		}

		private void fireplaceLightLevelSet(int p)
		{
			// Same guard as for flame: an unchanged level sends nothing, and level 0 marks the
			// light off while still sending SetBrightness with 0.
			if (lightBrightness == p) return;
			lightBrightness = p;
			lightIsOn = p != 0;
			Owner.httpSendDeviceCommand(this, IBBActions.SetBrightness, new JSONBondBridgeArgument() { argument = p });
		}

		#endregion
	}
}
