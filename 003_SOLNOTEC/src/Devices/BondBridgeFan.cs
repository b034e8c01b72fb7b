/*
 * Adapts one fan entry from the bridge to the fan base device, so the tile's fan and light
 * controls become bridge actions and bridge reports become tile state. Link must run first: it
 * reads capabilities from the entry's action names and the top speed from the bridge properties,
 * creates the fan's light features, and then asks the owner for state. Reports arrive as JSON
 * through updateState and are applied field by field to power, speed, direction, breeze and
 * lights. Commands set local state first and then send one named action through the owner, and
 * light commands go to the matching BondBridgeFeatureLight.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class BondBridgeFan : SOLNOTECFanDevice, IBBDevice, IBBLights
    {
        private SOLNOTECBondBridge _owner;
        public SOLNOTECBondBridge Owner { get { return _owner; } set { _owner = value; } }

        private BondBridgeEntry _device;
        public BondBridgeEntry Device { get { return _device; } set { _device = value; } }

        private BondBridgeDeviceTypes _type;
        public BondBridgeDeviceTypes Type { get { return _type; } set { _type = value; } }

        /// <summary>
        /// Breeze variance in percent, sent as the third SetBreeze value. It stays at 50 until a
        /// reported breeze array carries its own.
        /// </summary>
        private double _breezeVariance = 50;
        public double breezeVariance { get { return _breezeVariance; } set { _breezeVariance = value; } }

        public BondBridgeFan(SOLNOTECBondBridge owner, BondBridgeEntry device)
        {
            Owner = owner;

            Device = device;
            // ID and Name come from the entry. The light features built in Link prefix their IDs
            // with this ID.
            ID = device.ID;
            Name = device.Name;

            Manufacturer = @"Squiggle";
            Model = @"Bond Bridge";
            Type = BondBridgeDeviceTypes.fan;
        }

        /// <summary>
        /// Empty until Link replaces it, so light commands before Link find no feature and do
        /// nothing.
        /// </summary>
        private List<BondBridgeFeatureLight> _lights = new List<BondBridgeFeatureLight>();
        public List<BondBridgeFeatureLight> Lights { get { return _lights; } }
        private void setLights(List<BondBridgeFeatureLight> value) { _lights = value; }

        /// <summary>
        /// Link: the capabilities from the device's actions, the top speed from its properties, its light features
        /// (each a light device of its own), then its state.
        /// </summary>
        public bool Link()
        {
            if (onConsole != null) onConsole(@"BondBridgeFan.Link: " + Device.ID);
            // Properties are read before the limits below. A missing max_speed leaves the base's
            // speedMax unchanged.
            var properties = Owner.getProperties(this);
            hasSetSpeed = Device.has(@"SetSpeed");
            // Direction is offered for either action, while hasToggleDirection marks entries that
            // list the toggle.
            hasDirection = Device.has(@"SetDirection") || Device.has(@"ToggleDirection");
            hasToggleDirection = Device.has(@"ToggleDirection");
            hasBreezeOn = Device.has(@"BreezeOn");
            hasBreezeOff = Device.has(@"BreezeOff");
            hasBreezeSet = Device.has(@"SetBreeze");
            hasBreeze = hasBreezeOn || hasBreezeOff;
            hasBreezeSpeed = hasBreezeSet;
            // The breeze's mean speed, as the bridge takes it (0 - 100).
            breezeMax = 100;
            breezeStep = 1;
            if (properties.max_speed != null) speedMax = (int)properties.max_speed;
            // Features must exist before the has-light flags below and before readState, since
            // applyState feeds reported light fields to this list.
            setLights(BondBridgeFeatureLight.examineDevice(this));
            // The tile's light controls, for the light features the fan has.
            hasLight = light(BondBridgeLightFeature.light) != null;
            hasLightLevel = hasLight && light(BondBridgeLightFeature.light).isDimmable;
            hasUpLight = light(BondBridgeLightFeature.upLight) != null;
            hasUpLightLevel = hasUpLight && light(BondBridgeLightFeature.upLight).isDimmable;
            hasDownLight = light(BondBridgeLightFeature.downLight) != null;
            hasDownLightLevel = hasDownLight && light(BondBridgeLightFeature.downLight).isDimmable;
            // State is read last, after the capabilities and light features are in place. Errors
            // from the owner are not caught here, so a return of true means every step finished.
            Owner.readState(this);
            isInitialized = true;
            return true;
        }

        public void updateState(JToken state)
        {
            if (onConsole != null) onConsole(@"BondBridgeFan.updateState: " + Device.ID);
            // A null token or a failed conversion reaches applyState below as null, and the
            // whole report is then ignored.
            applyState(state?.ToObject<JSONBondBridgeFanState>());
        }

        /// <summary>
        /// Only fields present in the report are applied, so a partial report keeps the other known
        /// values.
        /// </summary>
        private void applyState(JSONBondBridgeFanState value)
        {
            if (onConsole != null) onConsole(@"BondBridgeFan.updateState: " + Device.ID + ":" + (value == null ? @" no state" : string.Empty));
            if (value == null) return;

            if (value.power != null)
            {
                isOn = value.power == 1;
                // The fan reuses the move-state model: on maps to Closed and off to Open, matching
                // setClose and setOpen.
                state = isOn ? SOLNOTECMoveState.Closed : SOLNOTECMoveState.Open;
            }

            if (value.speed != null) speedCurrent = (int)value.speed;
            // A direction of -1 means reverse. Any other reported value, such as 1, sets forward.
            if (value.direction != null) speedDirection = value.direction == -1;

            // The breeze array is read by position: [0] the on flag, [1] the mean speed, [2] the
            // variance. A shorter array updates only what it holds.
            if (value.breeze != null && value.breeze.Length > 0)
            {
                breeze = value.breeze[0] == 1;
                // For example, [1, 0.455, 0.2] gives breezeSpeed 45 (45.5 cut to int) and
                // breezeVariance 20.
                if (value.breeze.Length > 1) breezeSpeed = (int)toPercent(value.breeze[1]);
                if (value.breeze.Length > 2) breezeVariance = toPercent(value.breeze[2]);
            }

            BondBridgeFeatureLight.applyLights(Lights, value.light, value.brightness, value.up_light, value.down_light, value.up_light_brightness, value.down_light_brightness);
            var main = light(BondBridgeLightFeature.light);
            // The tile mirrors the main light only. Its 0 to 1 Isdk becomes a whole percent, so
            // 0.75 gives 75.
            if (main != null) { lightIsOn = main.isOn; lightBrightness = (int)(main.Isdk * 100); }
        }

        /// <summary>
        /// Treats a value strictly between 0 and 1 as a fraction and scales it to percent. So 0.4
        /// gives 40, while 0, 1 and 60 pass through unchanged.
        /// </summary>
        private static double toPercent(double value)
        {
            return (value > 0) && (value < 1) ? value * 100 : value;
        }

        #region ICPLLCDevice

        /// <summary>
        /// isOn is set before the action goes out, so the tile shows the change before any report
        /// confirms it.
        /// </summary>
        public override void setClose()
        {
            if (onConsole != null) onConsole(@"BondBridgeFan.setClose: " + this.Device.ID);
            this.isOn = true;
            Owner.setAction(this, @"TurnOn");
        }
        public override void setOpen()
        {
            if (onConsole != null) onConsole(@"BondBridgeFan.setOff: " + this.Device.ID);
            this.isOn = false;
            Owner.setAction(this, @"TurnOff");
        }

        /// <summary>
        /// Flips the local flag from its last known value. A later report carrying power overwrites
        /// it.
        /// </summary>
        public void setToggle()
        {
            if (onConsole != null) onConsole(@"BondBridgeFan.setToggle: " + this.Device.ID);
            this.isOn = !this.isOn;
            Owner.setAction(this, @"TogglePower");
        }

        /// <summary>The fan adapter switches the fan by these: on is close, off is open.</summary>
        public override void setFanOn() { setClose(); }
        public override void setFanOff() { setOpen(); }
        public override void setFanToggle() { setToggle(); }

        /// <summary>
        /// Zero or negative speed turns the fan off instead of sending SetSpeed. Positive values
        /// are sent as given, with no clamp to speedMax.
        /// </summary>
        public override void setFanSpeed(long value)
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeFan.setLevel: {0}[{1}]", Device.ID, value));
            if (value <= 0)
            {
                this.setOpen();
                return;
            }

            this.speedCurrent = (int)value;
            this.isOn = true;
            // A fixed speed ends breeze mode in the local state.
            this.breeze = false;

            Owner.setAction(this, @"SetSpeed", value);
        }

        public override void setFanDirection(bool reverse)
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeFan.setReverse: {0}->{1}", Device.ID, reverse));
            // With SetDirection, reverse sends -1 and forward sends 1. Otherwise ToggleDirection
            // goes out only when the request differs from the last known direction, since toggling
            // an already matching direction would flip it away.
            if (Device.has(@"SetDirection"))
                Owner.setAction(this, @"SetDirection", reverse ? -1 : 1);
            else
            if (reverse != speedDirection)
                Owner.setAction(this, @"ToggleDirection", null);

            // The local direction takes the requested value whichever branch ran.
            this.speedDirection = reverse;
        }

        public override void setFanBreeze(bool on)
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeFan.setBreeze: {0}->{1}", Device.ID, on));
            // Turning breeze on also marks the fan on. Turning it off leaves isOn as it was.
            this.breeze = on;
            if (on) this.isOn = true;

            Owner.setAction(this, on ? @"BreezeOn" : @"BreezeOff", null);
        }

        public override void setFanBreezeSpeed(long value)
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeFan.setBreezeValue: {0}->{1}", Device.ID, value));
            this.breezeSpeed = (int)value;
            this.breeze = true;
            this.isOn = true;

            // The array is [enabled, mean speed, variance]: speed 30 with the default variance
            // sends [1, 30, 50]. breezeVariance is cut to int, so 42.7 goes out as 42.
            Owner.setAction(this, @"SetBreeze", new int[] { 1, (int)value, (int)this.breezeVariance });
        }

        // The fan adapter's light controls drive the fan's light features.
        private BondBridgeFeatureLight light(BondBridgeLightFeature feature) { return BondBridgeFeatureLight.find(Lights, feature); }

        /// <summary>
        /// Both setLight overloads do nothing when the fan lacks the feature, so a tile button for
        /// an absent light is ignored.
        /// </summary>
        private void setLight(BondBridgeLightFeature feature, bool on) { BondBridgeFeatureLight.set(Lights, feature, on); }

        private void setLight(BondBridgeLightFeature feature, long level) { BondBridgeFeatureLight.set(Lights, feature, level); }

        public override void setLightOn() { setLight(BondBridgeLightFeature.light, true); }
        public override void setLightOff() { setLight(BondBridgeLightFeature.light, false); }
        /// <summary>
        /// level runs 0 to 100 and is divided by 100 into the feature's Isdk. A level of 0 turns
        /// the feature off.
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
