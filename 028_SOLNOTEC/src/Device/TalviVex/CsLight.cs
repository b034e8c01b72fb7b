/*
 * Wraps one light on the bus and turns each base-class light operation into a command sent through
 * the owning SOLNOTECCs keeper. Single-value setters (I, R, G, B, W, H, S, presets, on/off,
 * circadian, dissolves) go through SendIntensity, passing this light, a value or command tag, and
 * the transition time. Combined colour setters (RGBW, HSI, TV) build a comma-separated text
 * command themselves and send it through SendSing. The on/off state is updated locally next to
 * each send, so callers can read isOn and hasChanged straight after calling a setter.
 */
using SOLNOTEC.BaseClass;
using System.Collections.Generic;

namespace SOLNOTEC.Device.TalviVex
{
    /// <summary>
    /// Light on the lighting bus; every command goes through the owning SOLNOTECCs keeper, so
    /// Keeper must be that type or each setter throws an invalid cast.
    /// </summary>
    public class CsLight : SOLNOTECLightDevice, ICsDevice
    {
        /// <summary>
        /// Address parts and bus flags are plain stored values; nothing in this class checks them
        /// before they are used in commands.
        /// </summary>
        string _port = string.Empty;
        string type;
        int zone;
        int group;
        int node;
        bool addressed;
        int num_channels;
        bool bus;
        bool device;
        int d1;
        int d2;
        short sun;
        bool circadian;

        /// <summary>
        /// Sub-devices of this light; a light that is itself a channel has a non-null owner
        /// instead.
        /// </summary>
        List<ICsDevice> channels = new List<ICsDevice>();

        SOLNOTECBaseDevice owner;
        bool added;

        public CsLight()
        {
            // Defaults set before any command is sent; they only take effect through the base
            // class's use of these properties.
            Iadj = 240;
            Sadj = 240;
            Hadj = 240;

            TTadj = 1000L;

            Warm = 1700;
            Cool = 7000;

            isAvailable = true;
        }

        public string Port { get { return _port; } set { _port = value; } }

        public string Type { get { return type; } set { type = value; } }

        public int Zone { get { return zone; } set { zone = value; } }

        public int Group { get { return group; } set { group = value; } }

        public int Node { get { return node; } set { node = value; } }
        public bool isAddressed { get { return addressed; } set { addressed = value; } }

        public int zgn
        {
            // Packs the three address parts into one key, for example zone 1, group 2, node 3
            // gives 65536 + 512 + 3 = 66051; group and node must stay below 256 or they spill into
            // the next field.
            get { return (zone << 16) + (group << 8) + node; }
        }

        public int numChannels
        {
            get { return num_channels; }
            set { num_channels = value; }
        }

        public bool Bus { get { return bus; } set { bus = value; } }

        public bool Device { get { return device; } set { device = value; } }

        /// <summary>
        /// True only when the base class reports both colour and CCT capability.
        /// </summary>
        public bool isSolar { get { return isColor && isCCT; } }

        public bool isCirc { get { return circadian; } set { circadian = value; } }

        public int D1 { get { return d1; } set { d1 = value; } }

        public int D2 { get { return d2; } set { d2 = value; } }

        public short Sun { get { return sun; } set { sun = value; } }
        public List<ICsDevice> Channels { get { return channels; } set { channels = value; } }

        public SOLNOTECBaseDevice Owner { get { return owner; } set { owner = value; } }

        public bool isChannel { get { return owner != null; } }

        public bool isAdded { get { return added; } set { added = value; } }

        public override string ToString()
        {
            return $"INFO: CsLight - ID: {ID}, Address: {Address}, Name: {Name}, Category: {Category}, Number of Channels: {numChannels}";
        }

        public override void setI()
        {
            bool was = isOn;
            isOn = I != 0;
            hasChanged = was != isOn;
            ((SOLNOTECCs)Keeper).SendIntensity(this, I, "setI", TT);
        }

        public override void setRecall(short value)
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, value, "Preset", TT);
        }

        public override void setStore(short value)
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, value, "Store", TT);
        }

        public override void setR()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, R, "setR", TT);
            // isOn is recomputed after the send from all four channels, so setting R to 0 leaves
            // the light on if G, B or W is still non-zero.
            isOn = R != 0 || G != 0 || B != 0 || W != 0;
        }

        public override void setG()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, G, "setG", TT);
            isOn = R != 0 || G != 0 || B != 0 || W != 0;
        }

        public override void setB()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, B, "setB", TT);
            isOn = R != 0 || G != 0 || B != 0 || W != 0;
        }

        public override void setW()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, W, "setW", TT);
            isOn = R != 0 || G != 0 || B != 0 || W != 0;
        }

        public override void setH()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, H, "setH", TT);
        }

        public override void setS()
        {
            ((SOLNOTECCs)Keeper).SendIntensity(this, S, "setS", TT);
        }

        public override void setT()
        {
            // Colour temperature is always sent together with the current intensity through the TV
            // command.
            setTV();
        }

        public override void setOn()
        {
            isOn = true;
            // On and off always mark a change, even if the light was already in that state, and
            // use the keeper overload that takes no level.
            hasChanged = true;
            ((SOLNOTECCs)Keeper).SendIntensity(this, "setOn", TT);
        }

        public override void setOff()
        {
            isOn = false;
            hasChanged = true;
            ((SOLNOTECCs)Keeper).SendIntensity(this, "setOff", TT);
        }

        public override void setCircOn()
        {
            // Circadian commands are sent with a transition time of 0 rather than TT.
            isCirc = true;
            ((SOLNOTECCs)Keeper).SendIntensity(this, "setCircOn", 0);
        }

        public override void setCircOff()
        {
            isCirc = false;
            ((SOLNOTECCs)Keeper).SendIntensity(this, "setCircOff", 0);
        }

        public override void setRGB()
        {
            // W is forced to 0 so that plain RGB goes out as an RGBW command with no white
            // component.
            W = 0;
            setRGBW();
        }

        public override void setRGBW()
        {
            // The fields are sent in a fixed order of address, R, G, B, W and TT, so the values
            // must be set before this call.
            onConsole?.Invoke($"INFO: setRGBW to CsLight ({Name}) - R: {R}, G: {G}, B: {B}, W: {W}, TT: {TT}.");
            ((SOLNOTECCs)Keeper).SendSing($"SRGBW,{Address},{R},{G},{B},{W},{TT}");
        }

        public override void setHSV()
        {
            // The on-state bookkeeping runs before the command is sent, so callers see the updated
            // state even if the send fails.
            isOnHasChanged();
            onConsole?.Invoke($"INFO: setHSV to CsLight ({Name}) - H: {H}, S: {S}, I: {I}, TT: {TT}.");
            ((SOLNOTECCs)Keeper).SendSing($"SHSI,{Address},{H},{S},{I},{TT}");
        }

        public override void setTV()
        {
            isOnHasChanged();
            onConsole?.Invoke($"INFO: setTV to CsLight ({Name}) - T: {T}, I: {I}, TT: {TT}.");
            ((SOLNOTECCs)Keeper).SendSing($"STVR,{Address},{T},{I},{TT}");
        }

        public void setDissolve1()
        {
            // The current transition time is stored as D1, cast to int, and the keeper is given
            // slot number 1; setDissolve2 does the same with D2 and slot 2.
            D1 = (int)TT;
            ((SOLNOTECCs)Keeper).SendIntensity(this, 1, TT);
        }

        public void setDissolve2()
        {
            D2 = (int)TT;
            ((SOLNOTECCs)Keeper).SendIntensity(this, 2, TT);
        }
    };
}
