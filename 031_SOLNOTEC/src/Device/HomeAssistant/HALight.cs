/*
 * Wraps a Home Assistant light, or an HASwitch presented as a light, as a SOLNOTEC light device.
 * establishObject reads the name and colour temperature range, sets the type flags in
 * establishLightType, calls establishCategory, then fills values; ManageState repeats only the
 * value step on later snapshots. establishValues switches on Category to read brightness, hue and
 * saturation, or colour temperature. Commands pass from the set* overrides to Handle methods.
 * These post to Keeper's light/ or switch/ services, using nested payload classes that copy the
 * device's fields when they are built.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.HomeAssistant
{
    public partial class HALight : SOLNOTECLightDevice, IHAEntityState
    {
        IHAEntityState _Parent;
        CPLLCHA _Owner;
        string _Domain;
        string _Key;
        HAStates _State;
        CPLLCHAState _Prior;
        CPLLCHAState _Current;
        bool _Active;
        bool _Changed;
        bool _Subordinate;
        /// <summary>
        /// True for a switch presented as a light; selects switch/ service paths for on and off and
        /// a plain type in establishLightType.
        /// </summary>
        bool _switchOverride;
        private Dictionary<string, IHAEntityState> _SubStates = new Dictionary<string, IHAEntityState>();

        public HALight(CPLLCHA owner)
        {
            this.Owner = owner;
            this.Iadj = 255;
            this.Sadj = 100;
            this.Hadj = 360;
            this.TTadj = 1000;
            this.Radj = 255;
            this.Gadj = 255;
            this.Badj = 255;
            this.Wadj = 255;
            this.Cadj = 255;
            // isAvailable starts true and switchOverride false until establishValues or the switch
            // constructor changes them.
            this.isAvailable = true;
            this.switchOverride = false;
        }
        /// <summary>
        /// Builds a light from an existing HASwitch, copying its owner, identity, parent and on
        /// state.
        /// </summary>
        public HALight(HASwitch s):this(s.Owner)
        {
            this.ID = s.ID;
            this.Keeper = s.Keeper;
            this.Manufacturer = s.Manufacturer;
            this.Model = s.Model;
            this.Parent = s.Parent;
            this.Name = s.Name;
            this.isOn = s.isOn;
            this.useSaveState = false;
            // Makes establishLightType clear the colour flags and sends on and off to the switch/
            // services.
            this.switchOverride=true;
        }

        public IHAEntityState Parent { get => _Parent; set => _Parent = value; }
        public CPLLCHA Owner { get => _Owner; set => _Owner = value; }
        public string Domain { get => _Domain; set => _Domain = value; }
        public string Key { get => _Key; set => _Key = value; }
        public HAStates State { get => _State; set => _State = value; }
        public CPLLCHAState Prior { get => _Prior; set => _Prior = value; }
        public CPLLCHAState Current { get => _Current; set => _Current = value; }
        public bool Active { get => _Active; set => _Active = value; }
        public bool Changed { get => _Changed; set => _Changed = value; }
        public bool Subordinate { get => _Subordinate; set => _Subordinate = value; }
        public bool switchOverride { get => _switchOverride; set => _switchOverride = value; }
        
        public Dictionary<string, IHAEntityState> SubStates { get => _SubStates; set => _SubStates = value; }

        public override string ToString()
        {
            return $"{"HALight"}: {Name} On: {isOn} State: {State} ID: {ID} H: {H} S: {S} I: {I} Mode: {Mode} T: {T}";
        }

        public override void setOn()
        {
            HandleOn();
        }
        public override void setOff()
        {
            HandleOff();
        }
        /// <summary>
        /// setI posts brightness alone, through postLightingBrightnessFB.
        /// </summary>
        public override void setI()
        {
            HandleBrightness();
        }
        /// <summary>
        /// Every colour setter, the RGB and W ones included, goes to HandleHSV, which posts hue and
        /// saturation.
        /// </summary>
        public override void setH()
        {
            HandleHSV();
        }
        public override void setS()
        {
            HandleHSV();
        }
        public override void setR()
        {
            HandleHSV();
        }
        public override void setG()
        {
            HandleHSV();
        }
        public override void setB()
        {
            HandleHSV();
        }
        public override void setW()
        {
            HandleHSV();
        }
        public override void setRGB()
        {
            HandleHSV();
        }
        public override void setRGBW()
        {
            HandleHSV();
        }
        public override void setHSV()
        {
            HandleHSV();
        }
        /// <summary>
        /// Both temperature setters post color_temp_kelvin through HandleCT.
        /// </summary>
        public override void setT()
        {
            HandleCT();
        }
        public override void setTV()
        {
            HandleCT();
        }

        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke($"{"HALight"}: Manage State - {this}");
                // The cast throws for an entity that is not an HALight; the catch reports it
                // through onException.
                HALight hal = (HALight)entity;
                // Only the state field is compared, so a brightness or colour change alone leaves
                // Changed false.
                hal.Changed = entity.Current.state != entity.Prior.state;
                // The values go into this object, while Changed was set on the entity passed in.
                establishValues(entity.Current);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{"HALight"} - ManageState()", e);
            }
        }
        public SOLNOTECBaseDevice establishObject(CPLLCHAState js)
        {
            try
            {
                onConsole?.Invoke($"{"HALight"}: establish LightObject - {Name}");
                // The warmest colour temperature (kelvin) is stored as Warm and the coolest as
                // Cool; the defaults apply when the attributes are missing.
                this.Name = HAExtract.getAttribute(js, "friendly_name", string.Empty);
                this.Warm = HAExtract.getAttribute<short>(js, "min_color_temp_kelvin", 1500);
                this.Cool = HAExtract.getAttribute<short>(js, "max_color_temp_kelvin", 8000);
                // establishValues switches on Category, so it has to run after the type flags and
                // establishCategory.
                establishLightType(js);
                establishCategory();
                establishValues(js);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{"HALight"}: establish LightObject - {Name}", e);
            }
            // Returned even after an exception, so the caller may get a partly set up light.
            return this;
        }
        public void establishLightType(CPLLCHAState state)
        {
            if (switchOverride)
            {
                isDevice = false;
                isHS = false;
                isRGB = false;
                isRGBW = false;
                isCCT = false;
                isColor = false;
                return;
            }
            // Only an on/off light has no dimmer; colour and colour-temperature lights dim too.
            isDimmable = !doesAttributeEqual(state, "onoff");
            isHS = doesAttributeEqual(state, "hs");
            isRGB = doesAttributeEqual(state, "rgb");
            isRGBW = doesAttributeEqual(state, "rgbw");
            isXY = doesAttributeEqual(state, "xy");
            isCCT = doesAttributeEqual(state, "color_temp");
            // isColor covers hs, rgb, rgbw and xy but not color_temp, so a light with only colour
            // temperature has isColor false and isCCT true.
            isColor = isHS | isRGB | isRGBW | isXY;
        }
        public void establishValues(CPLLCHAState js)
        {
            onConsole?.Invoke($"{"HALight"}: establish Values {Category} - {Name}"); // logging
            State = HAExtract.getState(js);
            bool old = isOn;
            isOn = State == HAStates.on;
            isAvailable = State != HAStates.unavailable;
            // hasChanged compares the on flag before and after, so it follows on and off changes,
            // not brightness or colour.
            hasChanged = old != isOn;
            // When unavailable, brightness and colour keep their last values.
            if (State == HAStates.unavailable) { return; }
            // The switched category, and any category not listed, gets only the on, available and
            // state values set above.
            switch (Category)
            {
                case SOLNOTECLightCat.dimmable:
                    I = HAExtract.getAttribute<short>(js, "brightness", 0);
                    break;
                case SOLNOTECLightCat.dimmableTunable:
                    establishTunable(js);
                    break;
                case SOLNOTECLightCat.colorHSV:
                    establishColorHSV(js);
                    break;
                case SOLNOTECLightCat.colorHSVTunable:
                    // Mode is true for any color_mode other than color_temp, a missing one
                    // included. Example: "hs" reads hue and saturation, while "color_temp" reads
                    // the temperature.
                    Mode = HAExtract.getAttribute(js, "color_mode", string.Empty) != "color_temp";
                    if (Mode)
                    {
                        establishColorHSV(js);
                    }
                    else
                    {
                        establishTunable(js);
                    }
                    break;
                case SOLNOTECLightCat.switched:break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Brightness is read even when off, as 0 when absent; hue and saturation only while on, so
        /// an off light keeps its last colour.
        /// </summary>
        private void establishColorHSV(CPLLCHAState b)
        {
            I = HAExtract.getAttribute<short>(b, "brightness", 0);
            if (!isOn) { return; }
            List<double> _hs = HAExtract.getAttributeValues(b, "hs_color");
            // An empty list means no hs_color, and H and S keep their old values. Rounding is half
            // to even: 30.5 gives 30 and 31.5 gives 32.
            if (_hs.Count == 0) { return; }
            H = (short)Math.Round(_hs[0], MidpointRounding.ToEven);
            S = (short)Math.Round(_hs[1], MidpointRounding.ToEven);
            onConsole?.Invoke($"{"HALight"} - H {H}/{Hsdk} S {S}/{Ssdk} I {I}/{Isdk}");
        }
        private void establishTunable(CPLLCHAState b)
        {
            I = HAExtract.getAttribute<short>(b, "brightness", 0);
            if (!isOn) { return; }
            // Falls back to Warm when color_temp_kelvin is absent.
            T = HAExtract.getAttribute<short>(b, "color_temp_kelvin", (short)Warm);
            onConsole?.Invoke($"{"HALight"} - I: {I}/{Isdk} T: {T}");
        }
        private void HandleOn()
        {
            onConsole?.Invoke($"{"HALight"}: HandleOn to {this}"); // logging
            string objectString = switchOverride ? "switch/" : "light/";
            ((CPLLCHA)Keeper).postService(objectString + "turn_on", new postLightOnOff(this));
            // isOn is set without waiting for HA's reply; the next ManageState replaces it with
            // the reported state.
            isOn = true;
        }
        private void HandleOff()
        {
            onConsole?.Invoke($"{"HALight"}: HandleOff to {this}"); // logging
            string objectString = switchOverride ? "switch/" : "light/";
            ((CPLLCHA)Keeper).postService(objectString + "turn_off", new postLightOnOff(this));
            isOn = false;
        }
        private void HandleBrightness()
        {
            onConsole?.Invoke($"{"HALight"}: HandleBrightness \t to {this}");
            ((CPLLCHA)Keeper).postService("light/turn_on", new postLightingBrightnessFB(this));
        }
        private void HandleHSV()
        {
            onConsole?.Invoke($"{"HALight"}: HandleHSV \t to {this}");
            ((CPLLCHA)Keeper).postService("light/turn_on", new postLightingHSV(this));
        }
        private void HandleCT()
        {
            onConsole?.Invoke($"{"HALight"}: HandleHSV \t to {this}");
            ((CPLLCHA)Keeper).postService("light/turn_on", new postLightingCT(this));
        }

        /// <summary>
        /// Payload that adds transition, copied from TT; postLightingBrightness and the colour and
        /// temperature payloads build on it.
        /// </summary>
        public class postLightOnOff : CPLLCHApostState
        {
            double _transition;
            public double transition { get => _transition; set => _transition = value; }
            public postLightOnOff(HALight device) : base(device)
            {
                transition = device.TT;
            }
        }

        /// <summary>
        /// Adds brightness, copied from I, on top of the transition.
        /// </summary>
        public class postLightingBrightness : postLightOnOff
        {
            int _brightness;
            public int brightness { get => _brightness; set => _brightness = value; }
            public postLightingBrightness(HALight device) : base(device)
            {
                brightness = device.I;
            }
        }

        /// <summary>
        /// Same brightness field as postLightingBrightness, but derived straight from
        /// CPLLCHApostState, so it carries no transition.
        /// </summary>
        public class postLightingBrightnessFB : CPLLCHApostState
        {
            int _brightness;
            public int brightness { get => _brightness; set => _brightness = value; }
            public postLightingBrightnessFB(HALight device) : base(device)
            {
                brightness = device.I;
            }
        }

        /// <summary>
        /// Sends brightness, transition and color_temp_kelvin, copied from T.
        /// </summary>
        public class postLightingCT : postLightingBrightness
        {
            int _color_temp_kelvin;
            public int color_temp_kelvin { get => _color_temp_kelvin; set => _color_temp_kelvin = value; }
            public postLightingCT(HALight device) : base(device)
            {
                color_temp_kelvin = device.T;
            }
        }

        /// <summary>
        /// hs_color as the list [H, S], in the same order establishColorHSV reads it.
        /// </summary>
        public class postLightingHSV : postLightingBrightness
        {
            List<int> _hs_color;
            public List<int> hs_color { get => _hs_color; set => _hs_color = value; }
            public postLightingHSV(HALight device) : base(device)
            {
                hs_color = new List<int> { device.H, device.S };
            }
        }

        /// <summary>
        /// rgb_color as the list [R, G, B].
        /// </summary>
        public class postLightingRGB : postLightingBrightness
        {
            List<int> _rgb_color;
            public List<int> rgb_color { get => _rgb_color; set => _rgb_color = value; }
            public postLightingRGB(HALight device) : base(device)
            {
                rgb_color = new List<int> { device.R, device.G, device.B };
            }
        }

        /// <summary>
        /// rgbw_color as [R, G, B, C], with C in the fourth place.
        /// </summary>
        public class postLightingRGBW : postLightingBrightness
        {
            List<int> _rgbw_color;
            public List<int> rgbw_color { get => _rgbw_color; set => _rgbw_color = value; }
            public postLightingRGBW(HALight device) : base(device)
            {
                rgbw_color = new List<int> { device.R,device.G,device.B,device.C };
            }
        }

        /// <summary>
        /// rgbww_color as [R, G, B, C, W], with C before W.
        /// </summary>
        public class postLightingRGBWW : postLightingBrightness
        {
            List<int> _rgbww_color;
            public List<int> rgbww_color { get => _rgbww_color; set => _rgbww_color = value; }
            public postLightingRGBWW(HALight device) : base(device)
            {
                rgbww_color = new List<int> { device.R, device.G, device.B, device.C,device.W };
            }
        }
    }
}
