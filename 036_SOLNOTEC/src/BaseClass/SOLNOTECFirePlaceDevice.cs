/*
 * Models a fireplace on top of the relay device. It covers the flame level, an optional fan, and
 * main, up and down lights. Each feature has has flags, current state and int range fields.
 * Control is through virtual methods with empty bodies that a derived device overrides. Nothing
 * here clamps a level to its min, max and step, and the fields all start at 0 or false.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECFirePlaceDevice : SOLNOTECRelayDevice
    {



        /// <summary>
        /// The flame fields start at 0. A derived device sets flameMin, flameMax and flameStep
        /// before currentFlame can be placed in a range.
        /// </summary>
        public bool hasSetFlame { get; set; }

        public bool hasIncreaseFlame { get; set; }

        public bool hasDecreaseFlame { get; set; }

        public int currentFlame { get; set; }

        public int flameMax { get; set; }

        public int flameMin { get; set; }

        public int flameStep { get; set; }



        /// <summary>
        /// The fan group mirrors the flame group, with its own on and off flags and a separate
        /// fanIsOn state.
        /// </summary>
        public bool hasFan { get; set; }

        public bool hasFanOn { get; set; }

        public bool hasFanOff { get; set; }

        public bool fanIsOn { get; set; }

        public bool hasSetFan { get; set; }

        public bool hasIncreaseFan { get; set; }

        public int currentFanSpeed { get; set; }

        public int fanMax { get; set; }

        public int fanMin { get; set; }

        public int fanStep { get; set; }



        public bool hasLight { get; set; }

        public bool hasLightOn { get; set; }

        public bool hasLightOff { get; set; }

        public bool hasLightLevel { get; set; }

        public bool hasLightToggle { get; set; }

        public int lightBrightness { get; set; }

        public bool lightIsOn { get; set; }



        public bool hasUpLight { get; set; }

        public bool hasUpLightOn { get; set; }

        public bool hasUpLightOff { get; set; }

        public bool hasUpLightToggle { get; set; }

        public bool hasUpLightLevel { get; set; }

        public int upLightBrightness { get; set; }

        public bool upLightIsOn { get; set; }



        public bool hasDownLight { get; set; }

        public bool hasDownLightOn { get; set; }

        public bool hasDownLightOff { get; set; }

        public bool hasDownLightToggle { get; set; }

        public bool hasDownLightLevel { get; set; }

        public int downLightBrightness { get; set; }

        public bool downLightIsOn { get; set; }



        /// <summary>
        /// Sits beside the inherited relay setOpen and setClose. Nothing here routes one to the
        /// other, unlike the outlet, which maps its own on and off to them.
        /// </summary>
        public virtual void setFirePlaceOn() { }

        public virtual void setFirePlaceOff() { }

        public virtual void setFirePlaceToggle() { }

        /// <summary>
        /// Flame, fan speed and light levels are passed as long while the stored fields are int. An
        /// override must narrow the value and check it against the min and max fields.
        /// </summary>
        public virtual void setFirePlaceFlame(long flame) { }

        public virtual void setFirePlaceFlameUp() { }

        public virtual void setFirePlaceFlameDown() { }



        /// <summary>
        /// These fan methods share names with SOLNOTECFanDevice, but the two classes are siblings
        /// under the relay device. An override in one does not affect the other.
        /// </summary>
        public virtual void setFanOn() { }

        public virtual void setFanOff() { }

        public virtual void setFanToggle() { }

        public virtual void setFanSpeed(long speed) { }



        public virtual void setLightOn() { }

        public virtual void setLightOff() { }

        public virtual void setLightLevel(long level) { }

        public virtual void setLightUpOn() { }

        public virtual void setLightUpOff() { }

        public virtual void setLightUpLevel(long level) { }

        public virtual void setLightDownOn() { }

        public virtual void setLightDownOff() { }

        public virtual void setLightDownLevel(long level) { }



    }
}
