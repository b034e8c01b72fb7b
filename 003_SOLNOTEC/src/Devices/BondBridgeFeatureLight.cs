/*
 * Represents one light channel of a fan or fireplace, either the main light or its up or down
 * light, as a light device of its own. It shares the parent's owner and bridge entry, so its
 * actions go to the parent device, and its ID, name and model are built from the parent's.
 * examineDevice creates the features the parent's actions allow, applyLights feeds each report to
 * all of them, and find and set route the parent's tile controls to one feature. A feature's on
 * state combines the shared bulb bit with its own channel bit, and its level Isdk runs 0 to 1
 * against a device scale of 0 to 100.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class BondBridgeFeatureLight : SOLNOTECLightDevice, IBBDevice
    {
        /// <summary>
        /// lightOn is the shared bulb state, channelOn is the state of this up or down channel, and
        /// dimLevel is the last dimmed level in the 0-1 scale.
        /// </summary>
        private bool lightOn = false;
        /// <summary>
        /// channelOn starts true, so an up or down feature is on from the bulb bit alone until a
        /// report carries its channel bit. dimLevel starts at full.
        /// </summary>
        private bool channelOn = true;
        private double dimLevel = 1;
        private SOLNOTECBondBridge _owner;
        private BondBridgeEntry _device;
        private BondBridgeDeviceTypes _type;

        public SOLNOTECBondBridge Owner { get { return _owner; } set { _owner = value; } }
        public BondBridgeEntry Device { get { return _device; } set { _device = value; } }
        public BondBridgeDeviceTypes Type { get { return _type; } set { _type = value; } }

        private IBBDevice _parent;
        public IBBDevice Parent { get { return _parent; } }
        private void setParent(IBBDevice value) { _parent = value; }

        private BondBridgeLightFeature _feature;
        public BondBridgeLightFeature Feature { get { return _feature; } }
        private void setFeature(BondBridgeLightFeature value) { _feature = value; }

        public BondBridgeFeatureLight(IBBDevice parent, BondBridgeLightFeature feature)
        {
            // Up and Down label those channels, and any other feature is labelled as the main
            // light.
            string label = feature == BondBridgeLightFeature.downLight ? @"Down" : feature == BondBridgeLightFeature.upLight ? @"Up" : @"Bond Light";
            // Throws InvalidCastException if the parent is not a SOLNOTECBaseDevice.
            var parentDevice = (SOLNOTECBaseDevice)parent;

            // Owner and Device are shared with the parent, so every action this feature sends
            // targets the parent's bridge entry.
            this.Owner = parent.Owner;
            this.Device = parent.Device;
            this.setParent(parent);
            this.setFeature(feature);

            this.Type = BondBridgeDeviceTypes.light;

            // Unique to entity's parent and feature context.
            this.ID = parent.ID + @"." + feature.ToString().ToLowerInvariant();

            // Clean up the Bond naming to something more friendly.
            this.Name = parentDevice.Name + @":" + label;

            // The model follows the name's pattern: the parent's model, a colon and the label.
            this.Manufacturer = @"Squiggle";
            this.Model = parentDevice.Model + ":" + label;

            // Dimming is offered only when the parent's entry lists the brightness action for this
            // channel.
            this.isDimmable = Device.has(featureAction(@"SetBrightness", @"SetUpLightBrightness", @"SetDownLightBrightness"));

            // In case of dimmer, int scale by default to Bond-standard 0-100.
            this.IScale.deviceMin = 0;
            this.IScale.deviceMax = 100;

            this.isInitialized = true;  // Bond Bridge real-time streaming needs no further initiation.
        }

        /// <summary>
        /// Features are created in the order main, up, down, each only when the parent lists one of
        /// its on or brightness actions, so a parent with none gets an empty list. b must be a
        /// SOLNOTECBaseDevice, because both this method and the constructor cast it.
        /// </summary>
        internal static List<BondBridgeFeatureLight> examineDevice(IBBDevice b)
        {
            ((SOLNOTECBaseDevice)b).onConsole?.Invoke(@"BondBridgeFeatureLight.examineDevice: " + b.ID);
            List<BondBridgeFeatureLight> lights = new List<BondBridgeFeatureLight>();
            BondBridgeEntry device = b.Device;
            if (device.has(@"TurnLightOn") || device.has(@"ToggleLight")) lights.Add(new BondBridgeFeatureLight(b, BondBridgeLightFeature.light));
            if (device.has(@"MoveUpLightBrightness") || device.has(@"SetUpLightBrightness")) lights.Add(new BondBridgeFeatureLight(b, BondBridgeLightFeature.upLight));
            if (device.has(@"MoveDownLightBrightness") || device.has(@"SetDownLightBrightness")) lights.Add(new BondBridgeFeatureLight(b, BondBridgeLightFeature.downLight));
            return lights;
        }

        public bool Link()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.Link: " + ID);

            return true;    // Nothing to do for Bond Bridge feature lights...
        }

        public void updateState(JToken state)
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.updateState: " + ID);
            // Light fields are read with the fan state schema whatever kind the parent is. A null
            // token or a failed conversion changes nothing.
            var lightState = state?.ToObject<JSONBondBridgeFanState>();
            {
                if (lightState != null) this.applyLight(lightState.light, lightState.brightness, lightState.up_light, lightState.down_light, lightState.up_light_brightness, lightState.down_light_brightness);
            }
        }

        /// <summary>
        /// Takes the raw fields of one report and keeps only those that apply to this feature: up
        /// and down read their channel bit and their own brightness, while the main light reads
        /// brightness.
        /// </summary>
        internal void applyLight(long? bulb, long? brightness, long? up, long? down, long? upBrightness, long? downBrightness)
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.updateLight: " + ID);
            // Main light has no per-channel bit, so channelOn keeps its previous value for it.
            long? channelBit = (this.Feature == BondBridgeLightFeature.upLight ? up : this.Feature == BondBridgeLightFeature.downLight ? down : null);
            long? level = (this.Feature == BondBridgeLightFeature.upLight ? upBrightness : this.Feature == BondBridgeLightFeature.downLight ? downBrightness : brightness);
            if (bulb != null) this.lightOn = bulb == 1;                                                                                     // Global light state.
            if (channelBit != null) this.channelOn = channelBit == 1;                                                                             // Differential Up/Down Light state.
            // A missing level or a level of 0 leaves dimLevel alone, so the last nonzero level
            // returns on the next setOn.
            if (isDimmable && (level != null) && ((long)level > 0)) this.dimLevel = IScale.fromDevice((long)level);        // Differential Up/Down Power state.
            // For an up feature with bulb 1 and up 0, lightOn is true and channelOn false, so isOn
            // is false and Isdk is 0. The main light would be on in the same report.
            this.isOn = (this.lightOn) && ((this.Feature == BondBridgeLightFeature.light) || (this.channelOn));                           // Running state; depends on feature & above states.
            this.Isdk = this.isOn ? (this.isDimmable ? this.dimLevel : 1) : 0;                                                                // Feature illumination, return result.
        }

        /// <summary>
        /// An empty list does nothing, and each feature is locked only while it applies the report.
        /// </summary>
        internal static void applyLights(List<BondBridgeFeatureLight> lights, long? bulb, long? brightness, long? up, long? down, long? upBrightness, long? downBrightness)
        {
            // A pushed state waits for a level being sent (set below), which it would otherwise overwrite.
            foreach (BondBridgeFeatureLight light in lights)
                lock (light) light.applyLight(bulb, brightness, up, down, upBrightness, downBrightness);
        }

        /// <summary>
        /// The light feature a fan's or fireplace's tile control stands for (null where it has none), and that control
        /// switching or dimming it (0 - 100).
        /// </summary>
        internal static BondBridgeFeatureLight find(List<BondBridgeFeatureLight> lights, BondBridgeLightFeature feature)
        {
            // Returns the first feature of that kind, or null when the list has none.
            return lights.Find(l => l.Feature == feature);
        }

        /// <summary>
        /// Does nothing when the parent lacks the feature.
        /// </summary>
        internal static void set(List<BondBridgeFeatureLight> lights, BondBridgeLightFeature feature, bool on)
        {
            var light = find(lights, feature);
            if (light == null) return;
            if (on) light.setOn();
            else light.setOff();
        }

        internal static void set(List<BondBridgeFeatureLight> lights, BondBridgeLightFeature feature, long level)
        {
            var light = find(lights, feature);
            if (light == null) return;
            lock (light)
            {
                // The 0 to 100 tile level becomes Isdk, so 75 gives 0.75, and 0 or less makes setI
                // turn the feature off. The lock keeps a report from applyLights from changing
                // Isdk between here and setI.
                light.Isdk = level / 100.0;
                light.setI();
            }
        }

        public override string ToString() { return @"Light:" + this.isOn + @"@" + this.Isdk; }

        #region ICPLLCDevice
        /// <summary>
        /// Switching on sets both the bulb and channel bits. A dimmable feature gets its remembered
        /// level back, and any other gets full level.
        /// </summary>
        public override void setOn()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.setOn: " + ID);
            this.channelOn = true;
            this.lightOn = true;
            this.isOn = true;
            this.Isdk = this.isDimmable ? this.dimLevel : 1;
            Owner.setAction(this, featureAction(@"TurnLightOn", @"TurnUpLightOn", @"TurnDownLightOn"));
        }
        public override void setOff()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.setOff: " + ID);
            // The main light clears the shared bulb bit. Up and down clear only their own channel
            // bit, leaving the bulb and the other channel as they were.
            if (this.Feature == BondBridgeLightFeature.light) this.lightOn = false;
            else this.channelOn = false;
            this.isOn = false;
            this.Isdk = 0;
            Owner.setAction(this, featureAction(@"TurnLightOff", @"TurnUpLightOff", @"TurnDownLightOff"));
        }

        public void setToggle()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.setToggle: " + ID);

            // Up and down use their own toggle actions here.
            string action = featureAction(@"ToggleLight", @"ToggleUpLight", @"ToggleDownLight");
            // Without a toggle action for this channel, the toggle becomes an explicit on or off
            // chosen from the local isOn.
            if (!Device.has(action))
            {
                if (this.isOn)
                    setOff();
                else
                    setOn();
            }
            else
            {
                // Only isOn and Isdk flip here. lightOn and channelOn keep their values until a
                // report or an on or off call sets them.
                this.isOn = !this.isOn;
                this.Isdk = this.isOn ? (this.isDimmable ? this.dimLevel : 1) : 0;
                Owner.setAction(this, action);
            }
        }

        /// <summary>
        /// The caller sets Isdk before this runs, as set does. Zero or less turns the feature off,
        /// and a non-dimmable feature just turns on.
        /// </summary>
        public override void setI()
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeFeatureLight.setLevel: {0}->{1}", ID, Isdk));

            if (this.Isdk <= 0)
            {
                this.setOff();
                return;
            }

            if (!this.isDimmable)
            {
                this.setOn();
                return;
            }

            long value = this.IScale.toDevice(this.Isdk);
            // A positive level never goes out as 0, because a scaled result below 1 is raised to
            // 1.
            if (value < 1) value = 1;

            this.channelOn = true;
            this.lightOn = true;
            this.isOn = true;
            // The requested level is remembered so a later setOn returns to it.
            this.dimLevel = this.Isdk;

            Owner.setAction(this, featureAction(@"SetBrightness", @"SetUpLightBrightness", @"SetDownLightBrightness"), value);
        }

        /// <summary>
        /// Picks the action name for this feature's channel. The main light takes the first,
        /// unprefixed name.
        /// </summary>
        private string featureAction(string global, string up, string down)
        {

            return Feature == BondBridgeLightFeature.upLight ? up : Feature == BondBridgeLightFeature.downLight ? down : global;
        }

        #endregion
    }
}
