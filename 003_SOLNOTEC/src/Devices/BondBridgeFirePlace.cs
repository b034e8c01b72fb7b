/*
 * Adapts one fireplace entry from the bridge to the fireplace base device, covering power, flame
 * height, the built-in fan and any light features. Link reads which actions the entry lists and
 * the flame and fan limits from the bridge properties, creates the light features, and then asks
 * the owner for state. State arrives as JSON through updateState and is applied field by field.
 * Commands set local state before sending one named action through the owner, and light commands
 * go to the matching BondBridgeFeatureLight, doing nothing when the fireplace lacks that light.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class BondBridgeFirePlace : SOLNOTECFirePlaceDevice, IBBDevice, IBBLights
    {
        private SOLNOTECBondBridge _owner;
        public SOLNOTECBondBridge Owner { get { return _owner; } set { _owner = value; } }

        private BondBridgeEntry _device;
        public BondBridgeEntry Device { get { return _device; } set { _device = value; } }

        private BondBridgeDeviceTypes _type;
        public BondBridgeDeviceTypes Type { get { return _type; } set { _type = value; } }

        public BondBridgeFirePlace(SOLNOTECBondBridge owner, BondBridgeEntry device)
        {
            Owner = owner;

            Device = device;
            // ID and Name come from the entry. The light features built in Link prefix their IDs
            // with this ID.
            ID = device.ID;
            Name = device.Name;

            Manufacturer = @"Squiggle";
            Model = @"Bond FirePlace";
            Type = BondBridgeDeviceTypes.fireplace;
        }

        /// <summary>
        /// Empty until Link replaces it, so light commands before Link find no feature and do
        /// nothing.
        /// </summary>
        private List<BondBridgeFeatureLight> _lights = new List<BondBridgeFeatureLight>();
        public List<BondBridgeFeatureLight> Lights { get { return _lights; } }
        private void setLights(List<BondBridgeFeatureLight> value) { _lights = value; }

        /// <summary>
        /// Link: the capabilities from the device's actions, the flame and fan limits from its properties, its light
        /// features (each a light device of its own), then its state.
        /// </summary>
        public bool Link()
        {
            if (onConsole != null) onConsole(@"BondBridgeFirePlace.Link: " + Device.ID);
            // Properties are read before the limits below. A missing max_flame or max_fpfan_speed
            // leaves the base's value unchanged.
            var properties = Owner.getProperties(this);
            hasSetFlame = Device.has(@"SetFlame");
            hasIncreaseFlame = Device.has(@"IncreaseFlame");
            hasDecreaseFlame = Device.has(@"DecreaseFlame");
            hasFanOn = Device.has(@"TurnFpFanOn");
            hasFanOff = Device.has(@"TurnFpFanOff");
            hasSetFan = Device.has(@"SetFpFan");
            // The fan counts as present when any one of its three actions is listed.
            hasFan = hasFanOn || hasFanOff || hasSetFan;
            if (properties.max_flame != null) flameMax = (int)properties.max_flame;
            if (properties.max_fpfan_speed != null) fanMax = (int)properties.max_fpfan_speed;
            // Features are built before the has-light flags and before readState, since applyState
            // feeds reported light fields to this list.
            setLights(BondBridgeFeatureLight.examineDevice(this));
            // The tile's light controls, for the light features the fireplace has.
            hasLight = light(BondBridgeLightFeature.light) != null;
            hasLightLevel = hasLight && light(BondBridgeLightFeature.light).isDimmable;
            hasUpLight = light(BondBridgeLightFeature.upLight) != null;
            hasUpLightLevel = hasUpLight && light(BondBridgeLightFeature.upLight).isDimmable;
            hasDownLight = light(BondBridgeLightFeature.downLight) != null;
            hasDownLightLevel = hasDownLight && light(BondBridgeLightFeature.downLight).isDimmable;
            // State is read last, after capabilities and lights are in place. Errors from the
            // owner are not caught here, so true means every step finished.
            Owner.readState(this);
            isInitialized = true;
            return true;
        }

        public void updateState(JToken state)
        {
            if (onConsole != null) onConsole(@"FirePlace.updateState: " + Device.ID);
            // An absent or unconvertible state becomes null, which applyState drops.
            applyState(state?.ToObject<JSONBondBridgeFirePlaceState>());
        }

        /// <summary>
        /// Only fields present in the report are applied, so a partial report keeps the other known
        /// values.
        /// </summary>
        private void applyState(JSONBondBridgeFirePlaceState value)
        {
            if (onConsole != null) onConsole(@"FirePlace.updateState: " + Device.ID + ":" + (value == null ? @" no state" : string.Empty));
            if (value == null) return;

            if (value.power != null)
            {
                isOn = value.power == 1;
                // On maps to Closed and off to Open, matching setClose and setOpen.
                state = isOn ? SOLNOTECMoveState.Closed : SOLNOTECMoveState.Open;
            }

            if (value.flame != null)
                currentFlame = (int)value.flame;

            // fanIsOn follows fpfan_power alone, independent of the fireplace's power field.
            if (value.fpfan_power != null)
                fanIsOn = (long)value.fpfan_power == 1;

            if (value.fpfan_speed != null)
                currentFanSpeed = (int)value.fpfan_speed;

            // Every light feature takes the same report and picks out its own bit and level.
            BondBridgeFeatureLight.applyLights(Lights, value.light, value.brightness, value.up_light, value.down_light, value.up_light_brightness, value.down_light_brightness);
            var main = light(BondBridgeLightFeature.light);
            // The tile mirrors the main light only, so an Isdk of 0.75 becomes lightBrightness 75.
            if (main != null) { lightIsOn = main.isOn; lightBrightness = (int)(main.Isdk * 100); }
        }

        #region ICPLLCDevice

        /// <summary>
        /// isOn is set before the action goes out, so the tile shows the change before a report
        /// confirms it.
        /// </summary>
        public override void setClose()
        {
            if (onConsole != null) onConsole(@"FirePlace.setClose: " + this.Device.ID);
            this.isOn = true;
            Owner.setAction(this, @"TurnOn");
        }
        public override void setOpen()
        {
            if (onConsole != null) onConsole(@"FirePlace.setOff: " + this.Device.ID);
            this.isOn = false;
            Owner.setAction(this, @"TurnOff");
        }

        // The fireplace adapter switches the fireplace with these.
        public override void setFirePlaceOn() { setClose(); }

        public override void setFirePlaceOff() { setOpen(); }

        /// <summary>
        /// Flips the local flag from its last known value and sends TogglePower. A later report
        /// carrying power overwrites it.
        /// </summary>
        public void setToggle()
        {
            if (onConsole != null) onConsole(@"FirePlace.setToggle: " + this.Device.ID);
            this.isOn = !this.isOn;
            Owner.setAction(this, @"TogglePower");
        }

        /// <summary>
        /// Sends Stop without changing any local state.
        /// </summary>
        public void setStop()
        {
            if (onConsole != null) onConsole(@"FirePlace.setStop: " + this.Device.ID);
            Owner.setAction(this, @"Stop");
        }

        /// <summary>
        /// Zero or negative flame turns the fireplace off instead of sending SetFlame. Positive
        /// values are sent as given, with no clamp to flameMax.
        /// </summary>
        public override void setFirePlaceFlame(long value)
        {
            if (onConsole != null) onConsole(string.Format(@"FirePlace.setFlame: {0}[{1}]", Device.ID, value));
            if (value <= 0)
            {
                this.setOpen();
                return;
            }

            this.currentFlame = (int)value;
            this.isOn = true;

            Owner.setAction(this, @"SetFlame", value);
        }

        /// <summary>
        /// Raising the flame marks the fireplace on. amount is passed as the action's argument, one
        /// step by default.
        /// </summary>
        public void setFlameUp(int amount = 1)
        {
            if (onConsole != null) onConsole(string.Format(@"FirePlace.setFlameUp: {0}:{1}", Device.ID, amount));
            this.isOn = true;

            Owner.setAction(this, @"IncreaseFlame", amount);
        }
        /// <summary>
        /// Lowering the flame leaves isOn as it is; only a report changes it.
        /// </summary>
        public void setFlameDown(int amount = 1)
        {
            if (onConsole != null) onConsole(string.Format(@"FirePlace.setFlameDown:{0}:{1}", Device.ID, amount));
            Owner.setAction(this, @"DecreaseFlame", amount);
        }

        // The fireplace adapter's flame up and down buttons step the flame once.
        public override void setFirePlaceFlameUp() { setFlameUp(); }

        public override void setFirePlaceFlameDown() { setFlameDown(); }

        /// <summary>
        /// These switch only the fireplace's fan, not the fire.
        /// </summary>
        public override void setFanOn()
        {
            if (onConsole != null) onConsole(@"FirePlace.setFanOn: " + this.Device.ID);
            this.fanIsOn = true;
            Owner.setAction(this, @"TurnFpFanOn");
        }

        public override void setFanOff()
        {
            if (onConsole != null) onConsole(@"FirePlace.setFanOff: " + this.Device.ID);
            this.fanIsOn = false;
            Owner.setAction(this, @"TurnFpFanOff");
        }

        /// <summary>
        /// Zero or negative speed turns only the fan off. Positive values go out with SetFpFan
        /// unchanged, with no clamp to fanMax.
        /// </summary>
        public override void setFanSpeed(long value)
        {
            if (onConsole != null) onConsole(string.Format(@"FirePlace.setFanSpeed: {0}[{1}]", Device.ID, value));
            if (value <= 0)
            {
                this.setFanOff();
                return;
            }

            this.currentFanSpeed = (int)value;
            this.fanIsOn = true;

            Owner.setAction(this, @"SetFpFan", value);
        }


        // The fireplace adapter's light controls drive the fireplace's light features.
        private BondBridgeFeatureLight light(BondBridgeLightFeature feature) { return BondBridgeFeatureLight.find(Lights, feature); }

        /// <summary>
        /// Both setLight overloads ignore a feature the fireplace lacks.
        /// </summary>
        private void setLight(BondBridgeLightFeature feature, bool on) { BondBridgeFeatureLight.set(Lights, feature, on); }

        private void setLight(BondBridgeLightFeature feature, long level) { BondBridgeFeatureLight.set(Lights, feature, level); }

        public override void setLightOn() { setLight(BondBridgeLightFeature.light, true); }
        public override void setLightOff() { setLight(BondBridgeLightFeature.light, false); }
        /// <summary>
        /// level runs 0 to 100 and becomes the feature's Isdk after division by 100. A level of 0
        /// turns the feature off.
        /// </summary>
        public override void setLightLevel(long level) { setLight(BondBridgeLightFeature.light, level); }
        public override void setLightUpOn() { setLight(BondBridgeLightFeature.upLight, true); }
        public override void setLightUpOff() { setLight(BondBridgeLightFeature.upLight, false); }
        public override void setLightUpLevel(long level) { setLight(BondBridgeLightFeature.upLight, level); }
        public override void setLightDownOn() { setLight(BondBridgeLightFeature.downLight, true); }
        public override void setLightDownOff() { setLight(BondBridgeLightFeature.downLight, false); }
        public override void setLightDownLevel(long level) { setLight(BondBridgeLightFeature.downLight, level); }
        #endregion
    }
}
