/*
 * Adapts a standalone bridge light entry to the light base device, covering on and off, dimming,
 * ramping, color temperature, and hue and saturation. Link reads capabilities from the entry's
 * action names and the color temperature limits from the bridge properties, sets a 0 to 100
 * brightness scale, and asks the owner for state; unlike the fan and fireplace, it catches errors
 * and returns false. Reports arrive as JSON through updateState. Commands set isOn before sending
 * one named action through the owner, choosing light-specific action names where the entry lists
 * them.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class BondBridgeLight : SOLNOTECLightDevice, IBBDevice
    {
        private SOLNOTECBondBridge _owner;
        private BondBridgeEntry _device;
        private BondBridgeDeviceTypes _type;

        public SOLNOTECBondBridge Owner { get { return _owner; } set { _owner = value; } }
        public BondBridgeEntry Device { get { return _device; } set { _device = value; } }
        public BondBridgeDeviceTypes Type { get { return _type; } set { _type = value; } }

        public BondBridgeLight(SOLNOTECBondBridge owner, BondBridgeEntry device)
        {
            Owner = owner;

            Device = device;
            ID = device.ID;
            Name = device.Name;

            Manufacturer = @"Squiggle";
            Model = @"Bond Light";
            Type = BondBridgeDeviceTypes.light;
        }

        public bool Link()
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.Link: " + Device.ID);
            try
            {
                var remote = Owner.getProperties(this);

                // Each capability is an exact action name in the entry. Ramping needs all three:
                // start increasing, start decreasing and Stop.
                this.isDimmable = Device.has(@"SetBrightness");
                this.isCCT = Device.has(@"SetColorTemp");
                this.isColor = Device.has(@"SetColor");
                this.hasIntRamp = Device.has(@"StartIncreasingBrightness") && Device.has(@"StartDecreasingBrightness") && Device.has(@"Stop");

                // Brightness is exchanged with the bridge on a 0 to 100 scale, while Isdk stays 0
                // to 1.
                this.IScale.deviceMin = 0;
                this.IScale.deviceMax = 100;

                // Missing limits keep cct's existing min and max, which bondColorTemp clamps to.
                if (remote.min_color_temp != null) cct.min = ((long)remote.min_color_temp);
                if (remote.max_color_temp != null) cct.max = ((long)remote.max_color_temp);
                cct.step = 100;   // Bond JS have min and max but don't know what interpolation is allowed. Forcing Crestron-standard 100.

                // The light's state as the bridge reports it now, applied through updateState(JToken).
                Owner.readState(this);
                this.isInitialized = true;

                return true;
            }
            catch (System.Exception e)
            {
                // Any failure, including one from getProperties or readState, is reported through
                // onException. Link then returns false and leaves isInitialized unset.
                if (onException != null) onException(@"Bond Exception: ", e);
            }
            return false;
        }

        public void updateState(JToken state)
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.updateState: " + Device.ID);
            applyState(state?.ToObject<JSONBondBridgeLightState>());
        }

        private void applyState(JSONBondBridgeLightState lightState)
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.updateState: " + Device.ID + ":" + (lightState == null ? @" no state" : string.Empty));
            if (lightState == null) return;

            // light is preferred over power. With neither present, isOn keeps its last value.
            if (lightState.light != null)
                this.isOn = lightState.light == 1;
            else
            if (lightState.power != null)
                this.isOn = lightState.power == 1;

            // A dimmable light that is on takes the reported brightness through IScale, and off
            // always gives 0. A non-dimmable light, or a missing brightness, gives 1 or 0 from
            // isOn.
            if (this.isDimmable && lightState.brightness != null) this.Isdk = this.isOn ? this.IScale.fromDevice((long)lightState.brightness) : 0;
            else this.Isdk = this.isOn ? 1 : 0;

            // A color temperature of 0, or a missing one, is ignored and T is kept.
            if (this.isCCT) if ((lightState.color_temp != null) && ((long)lightState.color_temp > 0)) this.T = (short)lightState.color_temp;
            if (this.isColor && lightState.hsv != null)
            {
                // Hue and saturation pass through their own scales separately, so a report with
                // only one keeps the other.
                if (lightState.hsv.h != null) this.Hsdk = this.HScale.fromDevice((long)lightState.hsv.h);
                if (lightState.hsv.s != null) this.Ssdk = this.SScale.fromDevice((long)lightState.hsv.s);
            }
        }

        #region ICPLLCDevice

        public override void setOn()
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.setOn: " + Device.ID);
            this.isOn = true;
            // Prefers the light-specific action when the entry lists it, and falls back to the
            // general one otherwise.
            Owner.setAction(this, Device.has(@"TurnLightOn") ? @"TurnLightOn" : @"TurnOn");
        }

        public override void setOff()
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.setOff: " + Device.ID);
            this.isOn = false;
            Owner.setAction(this, Device.has(@"TurnLightOff") ? @"TurnLightOff" : @"TurnOff");
        }

        public void setToggle()
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.setToggle: " + Device.ID);
            // Local isOn is flipped from its last known value before the toggle is sent.
            this.isOn = !this.isOn;
            Owner.setAction(this, Device.has(@"ToggleLight") ? @"ToggleLight" : @"Toggle");
        }

        public override void setI()
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeLight.setLevel: {0}->{1}", Device.ID, Isdk));

            // The caller sets Isdk before this runs. Zero or less turns the light off, and a
            // non-dimmable light just turns on.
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

            this.isOn = true;
            // toDeviceLevel keeps a positive level from going out as 0.
            Owner.setAction(this, @"SetBrightness", this.toDeviceLevel(Isdk));
        }

        public override void setT()
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeLight.setColorTemp: {0}->{1}", Device.ID, T));
            // Ignored unless the entry lists SetColorTemp.
            if (!this.isCCT) return;
            this.isOn = true;

            Owner.setAction(this, @"SetColorTemp", this.bondColorTemp());
        }
        public override void setTV()
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeLight.setCCT: {0}->{1}:{2}", Device.ID, T, Isdk));
            // Sends two actions in turn, color temperature and then brightness. An Isdk of 0 makes
            // the second one turn the light off.
            this.setT();
            this.setI();
        }

        public override void setH()
        {
            this.sendColor(false);
        }

        public override void setS()
        {
            this.sendColor(false);
        }

        public override void setHSV()
        {
            this.sendColor(true);
        }

        public override void setIntUp()
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.setIntUp: " + Device.ID);
            if (!this.hasIntRamp) return;
            Owner.setAction(this, @"StartIncreasingBrightness");
        }

        public override void setIntDown()
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.setIntDown: " + Device.ID);
            if (!this.hasIntRamp) return;
            Owner.setAction(this, @"StartDecreasingBrightness");
        }

        public override void setIntStop()
        {
            if (onConsole != null) onConsole(@"BondBridgeLight.setIntStop: " + Device.ID);
            if (!this.hasIntRamp) return;
            Owner.setAction(this,@"Stop");
        }

        /// <summary>
        /// With light false, only hue and saturation are sent. With light true, the level v is
        /// added, and a level of 0 or less turns the light off instead of sending a color.
        /// </summary>
        private void sendColor(bool light)
        {
            if (onConsole != null) onConsole(string.Format(@"BondBridgeLight.H:S.I: {0}->{1}:{2}:{3}", Device.ID, Hsdk, Ssdk, (light ? Isdk.ToString() : string.Empty)));
            if (!this.isColor) return;

            // Hue is wrapped with % 360, so a scaled hue of 360 goes out as 0.
            Dictionary<string, long> hsv = new Dictionary<string, long>() { { @"h", this.HScale.toDevice(this.Hsdk) % 360 }, { @"s", this.SScale.toDevice(this.Ssdk) } };
            if (light)
            {
                if (this.Isdk <= 0)
                {
                    this.setOff();
                    return;
                }

                hsv[@"v"] = this.toDeviceLevel(Isdk);
            }

            this.isOn = true;

            Owner.setAction(this, @"SetColor", hsv);
        }

        #endregion

        /// <summary>
        /// Scales a 0 to 1 level to the device's 0 to 100, and any result below 1 becomes 1.
        /// </summary>
        private long toDeviceLevel(double value)
        {
            long temp = IScale.toDevice(value);
            return temp < 1 ? 1 : temp;
        }

        /// <summary>
        /// Bond expects color temperature in 100-Kelvin increments.
        /// This method formats the device default to the Bond default.
        /// </summary>
        private int bondColorTemp()
        {
            // With limits 2000 to 6500, T 2750 gives 27.5, which Math.Round takes to the even 28,
            // so 2800 is sent. T 8000 is clamped to 6500 first.
            return (int)(System.Math.Round((System.Math.Max(cct.min, System.Math.Min(cct.max, (double)T))) / 100) * 100);
        }
    }
}
