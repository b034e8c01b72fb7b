using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// One light feature of a fan or fireplace (main, up or down light), addressed through the
    /// parent's bridge entry and actions.
    /// </summary>
    public class BondBridgeFeatureLight : SOLNOTECLightDevice, IBBDevice
    {
        /// <summary>
        /// lightOn is the shared bulb state, lightUp is the state of this up or down channel, and
        /// lightDown is the last dimmed level in the 0-1 scale.
        /// </summary>
        private bool lightOn = false;
        private bool lightUp = true;
        private double lightDown = (double)1;
        private SOLNOTECBondBridge sOwner;
        private BondBridgeEntry zDevice;
        private BondBridgeDeviceTypes enType;

        public SOLNOTECBondBridge Owner { get { return sOwner; } set { sOwner = value; } }
        public BondBridgeEntry Device { get { return zDevice; } set { zDevice = value; } }
        public BondBridgeDeviceTypes Type { get { return enType; } set { enType = value; } }

        private IBBDevice zActor;
        public IBBDevice Parent { get { return zActor; } }
        private void __SetParent__(IBBDevice value) { zActor = value; }

        private BondBridgeLightFeature enFeature;
        public BondBridgeLightFeature Feature { get { return enFeature; } }
        private void __SetFeature__(BondBridgeLightFeature value) { enFeature = value; }

        public BondBridgeFeatureLight(IBBDevice parent, BondBridgeLightFeature feature)
        {
            string sFunction = feature == BondBridgeLightFeature.downLight ? @"Down" : feature == BondBridgeLightFeature.upLight ? @"Up" : @"Bond Light";
            // Throws InvalidCastException if the parent is not a SOLNOTECBaseDevice.
            var ICPLLC = (SOLNOTECBaseDevice)parent;

            this.Owner = parent.Owner;
            this.Device = parent.Device;
            this.__SetParent__(parent);
            this.__SetFeature__(feature);

            this.Type = BondBridgeDeviceTypes.light;

            // Unique to entity's parent and feature context.
            this.ID = parent.ID + @"." + feature.ToString().ToLowerInvariant();

            // Clean up the Bond naming to something more friendly.
            this.Name = ICPLLC.Name + @":" + sFunction;

            this.Manufacturer = @"Squiggle";
            this.Model = ICPLLC.Model + ":" + sFunction;

            // Dimmable only when the parent lists the brightness action that matches this feature.
            this.isDimmable = Device.has(__GetFunction__(@"SetBrightness", @"SetUpLightBrightness", @"SetDownLightBrightness"));

            // In case of dimmer, int scale by default to Bond-standard 0-100.
            this.IScale.deviceMin = 0;
            this.IScale.deviceMax = 100;

            this.isInitialized = true;  // Bond Bridge real-time streaming needs no further initiation.
        }

        /// <summary>
        /// Creates one light for each feature the parent's action list reveals; if none match, the
        /// list is empty.
        /// </summary>
        internal static List<BondBridgeFeatureLight> examineDevice(IBBDevice b)
        {
            ((SOLNOTECBaseDevice)b).onConsole?.Invoke(@"BondBridgeFeatureLight.examineDevice: " + b.ID);
            List<BondBridgeFeatureLight> zSpawn = new List<BondBridgeFeatureLight>();
            BondBridgeEntry zDevice = b.Device;
            if (zDevice.has(@"TurnLightOn") || zDevice.has(@"ToggleLight")) zSpawn.Add(new BondBridgeFeatureLight(b, BondBridgeLightFeature.light));
            if (zDevice.has(@"MoveUpLightBrightness") || zDevice.has(@"SetUpLightBrightness")) zSpawn.Add(new BondBridgeFeatureLight(b, BondBridgeLightFeature.upLight));
            if (zDevice.has(@"MoveDownLightBrightness") || zDevice.has(@"SetDownLightBrightness")) zSpawn.Add(new BondBridgeFeatureLight(b, BondBridgeLightFeature.downLight));
            return zSpawn;
        }

        public bool Link()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.Link: " + ID);

            return true;    // Nothing to do for Bond Bridge feature lights...
        }

        public void updateState(JToken state)
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.updateState: " + ID);
            // Light state arrives in the same shape as a fan state report, so fan-state fields are
            // read here.
            var needState = state?.ToObject<JSONBondBridgeFanState>();
            {
                if (needState != null) this.__SetLight__(needState.light, needState.brightness, needState.up_light, needState.down_light, needState.up_light_brightness, needState.down_light_brightness);
            }
        }

        internal void __SetLight__(long? bulb, long? power, long? up, long? down, long? upP, long? downP)
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.updateLight: " + ID);
            // Main light has no per-channel bit, so lightUp keeps its previous value for it.
            long? lightBit = (this.Feature == BondBridgeLightFeature.upLight ? up : this.Feature == BondBridgeLightFeature.downLight ? down : null);
            // Main light takes its level from the general brightness field; up and down take their
            // own fields.
            long? powerBit = (this.Feature == BondBridgeLightFeature.upLight ? upP : this.Feature == BondBridgeLightFeature.downLight ? downP : power);
            if (bulb != null) this.lightOn = bulb == 1;                                                                                     // Global light state.
            if (lightBit != null) this.lightUp = lightBit == 1;                                                                             // Differential Up/Down Light state.
            // A level of zero or less never overwrites the stored level, so turning back on
            // restores the last non-zero brightness.
            if (isDimmable && (powerBit != null) && ((long)powerBit > 0)) this.lightDown = IScale.fromDevice((long)powerBit);        // Differential Up/Down Power state.
            // Up and down lights are lit only when both the shared bulb state and their own
            // channel are on.
            this.isOn = (this.lightOn) && ((this.Feature == BondBridgeLightFeature.light) || (this.lightUp));                           // Running state; depends on feature & above states.
            // Non-dimmable lights report full, 1; off always reports 0.
            this.Isdk = this.isOn ? (this.isDimmable ? this.lightDown : 1) : 0;                                                                // Feature illumination, return result.
        }

        internal static void __SetLights__(List<BondBridgeFeatureLight> zFeatr, long? bulb, long? power, long? up, long? down, long? upP, long? downP)
        {
            // A pushed state waits for a level being sent (set below), which it would otherwise overwrite.
            foreach (BondBridgeFeatureLight zFeat in zFeatr)
                lock (zFeat) zFeat.__SetLight__(bulb, power, up, down, upP, downP);
        }

        /// <summary>
        /// The light feature a fan's or fireplace's tile control stands for (null where it has none), and that control
        /// switching or dimming it (0 - 100).
        /// </summary>
        internal static BondBridgeFeatureLight find(List<BondBridgeFeatureLight> lights, BondBridgeLightFeature feature)
        {
            return lights.Find(l => l.Feature == feature);
        }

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
                light.Isdk = level / 100.0;
                light.setI();
            }
        }

        public override string ToString() { return @"Light:" + this.isOn + @"@" + this.Isdk; }

        #region ICPLLCDevice
        public override void setOn()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.setOn: " + ID);
            this.lightUp = true;
            this.lightOn = true;
            this.isOn = true;
            this.Isdk = this.isDimmable ? this.lightDown : 1;
            Owner.setAction(this, __GetFunction__(@"TurnLightOn", @"TurnUpLightOn", @"TurnDownLightOn"));
        }
        public override void setOff()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.setOff: " + ID);
            // Off clears the shared state only for the main light; up and down clear just their
            // own channel.
            if (this.Feature == BondBridgeLightFeature.light) this.lightOn = false;
            else this.lightUp = false;
            this.isOn = false;
            this.Isdk = 0;
            // Up and down lights have no explicit off action, so they are sent ToggleLight.
            Owner.setAction(this, __GetFunction__(@"TurnLightOff", @"ToggleLight", @"ToggleLight"));
        }

        public void setToggle()
        {
            if (onConsole != null) onConsole(@"BondBridgeFeatureLight.setToggle: " + ID);

            // Up and down use their own toggle actions here.
            string sFunction = __GetFunction__(@"ToggleLight", @"ToggleUpLight", @"ToggleDownLight");
            // Without that action the toggle falls back to explicit on or off, chosen from the
            // cached state.
            if (!Device.has(sFunction))
            {
                if (this.isOn)
                    setOff();
                else
                    setOn();
            }
            else
            {
                this.isOn = !this.isOn;
                this.Isdk = this.isOn ? (this.isDimmable ? this.lightDown : 1) : 0;
                Owner.setAction(this, sFunction);
            }
        }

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
            // Any positive level is raised to at least 1 on the device scale, so a tiny non-zero
            // level never sends 0, which would read as off.
            if (value < 1) value = 1;

            this.lightUp = true;
            this.lightOn = true;
            this.isOn = true;
            this.lightDown = this.Isdk;

            Owner.setAction(this, __GetFunction__(@"SetBrightness", @"SetUpLightBrightness", @"SetDownLightBrightness"), value);
        }

        private string __GetFunction__(string global, string up, string down)
        {

            return Feature == BondBridgeLightFeature.upLight ? up : Feature == BondBridgeLightFeature.downLight ? down : global;
        }

        #endregion
    }
}
