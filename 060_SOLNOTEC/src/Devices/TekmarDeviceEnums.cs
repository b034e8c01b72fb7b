namespace SOLNOTEC.Devices
{
    public enum tkmDevice
    {
        th432, th53, th5036, th5036r, th557, f432, rnet, th58421, tr58530, th553, unknown
    }
    public enum tkmDisplay
    {
        Ambient, Floor, OutSensor, Humidity, Off
    }
    public enum tkmMode
    {
        Off, Cool, Heat, Vent, Auto
    }
    public enum tkmDemand
    {
        None, Cool, Heat, Vent
    }
    public enum tkmUI
    {
        off, heat, slab, cool, vent, auto, autoslab, other
    }
    public enum tkmAnalog
    {
        humidity, heat, cool, slab, none
    }
    public enum tkmFan
    {
        /// <summary>
        /// Explicit numbers tie these names to fixed values. Keep them if the numbers are stored or
        /// exchanged.
        /// </summary>
        Off = 0, On = 1, Auto = 2
    }
    public enum tkmSBState
    {
        Off, Normal, Home, Sleep, Unocc, Away, Backout, On, NA
    }
    public enum tkmSBEvents
    {
        Disabled, Advance,
        AdvBoost, OffBoost, OffNoBoost, Keypad
    }
}
