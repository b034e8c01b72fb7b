/*
 * Adds fan settings on top of the relay device: speed, direction, oscillation, breeze and whoosh,
 * and main, up and down lights. Each feature has has flags that say which commands apply, plus
 * fields for the current state such as speedCurrent, lightBrightness and lightIsOn. Commands are
 * virtual methods with empty bodies, which a derived fan overrides to send them and refresh the
 * state fields. Nothing here links the flags to the state, clamps a level or checks a range.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECFanDevice : SOLNOTECRelayDevice
    {
        public bool speedDirection { get; set; }

        public bool hasDirection { get; set; }

        public bool hasToggleDirection { get; set; }

        public bool hasOscillation { get; set; }

        public bool hasPresetModes { get; set; }

        public bool hasSetSpeed { get; set; }

        public bool hasBreeze { get; set; }

        public bool hasWhoosh { get; set; }

        public bool speedWoosh { get; set; }

        public bool hasBreezeSpeed { get; set; }

        public bool hasBreezeOn { get; set; }

        public bool hasBreezeOff { get; set; }

        public bool hasBreezeSet { get; set; }

        public int breezeSpeed { get; set; }

        public bool hasLight { get; set; }

        public bool hasLightOn { get; set; }

        public bool hasLightOff { get; set; }

        public bool hasLightLevel { get; set; }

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

        public bool hasIncreaseBrightness { get; set; }

        public bool hasDecreaseBrightness { get; set; }

        public bool hasSetBrightness { get; set; }

        /// <summary>
        /// These int speed fields all start at 0. A derived fan must fill speedMin, speedMax and
        /// speedSteps before they describe a usable range, and speedCurrent is not held inside
        /// them.
        /// </summary>
        public int speedCurrent { get; set; }

        public int speedCurrentStep { get; set; }

        public int speedMax { get; set; }

        public int speedMin { get; set; }

        public int speedSteps { get; set; }

        public bool speedOscillation { get; set; }

        public bool hasIncreaseSpeed { get; set; }

        public bool hasDecreaseSpeed { get; set; }

        public bool breeze { get; set; }

        /// <summary>
        /// The breeze range fields are long while the main speed fields are int, so code that mixes
        /// the two must convert.
        /// </summary>
        public long breezeStep { get; set; }

        public long breezeMin { get; set; }

        public long breezeMax { get; set; }

        public string speedBreezeText { get; set; }

        /// <summary>
        /// Direction can be set with a bool or with the parameterless forward and reverse methods.
        /// They are separate virtual methods, so an override of one does not cover the others.
        /// </summary>
        public virtual void setFanDirection(bool direction)
        {
        }

        public virtual void setFanForwardDirection()
        {
        }

        public virtual void setFanReverseDirection()
        {
        }

        public virtual void setFanBreeze(bool state)
        {
        }

        public virtual void setFanBreezeSpeed(long speed)
        {
        }

        /// <summary>
        /// There are two setFanSpeed overloads. An int argument binds to the long version, because
        /// int-to-long is the better conversion, while a double such as 50.0 binds to the
        /// percentage version. An override must cover the one callers actually reach.
        /// </summary>
        public virtual void setFanSpeed(double percentage)
        {
        }

        public virtual void setFanOn()
        {
        }

        public virtual void setFanOff()
        {
        }

        public virtual void setFanToggle()
        {
        }

        /// <summary>
        /// Whoosh (a natural-breeze mode some fans have), with hasWhoosh and speedWoosh.
        /// </summary>
        public virtual void setFanWhoosh(bool state)
        {
        }

        public virtual void setFanOscillation(bool oscillation)
        {
        }

        public virtual void setFanSpeed(long speed)
        {
        }

        /// <summary>
        /// The main, up and down lights each get their own on, off and level methods. The levels
        /// arrive as long though the brightness fields are int, so an override must narrow and
        /// range-check them itself.
        /// </summary>
        public virtual void setLightOn()
        {
        }

        public virtual void setLightOff()
        {
        }

        public virtual void setLightLevel(long level)
        {
        }

        public virtual void setLightUpOn()
        {
        }

        public virtual void setLightUpOff()
        {
        }

        public virtual void setLightUpLevel(long level)
        {
        }

        public virtual void setLightDownOn()
        {
        }

        public virtual void setLightDownOff()
        {
        }

        public virtual void setLightDownLevel(long level)
        {
        }
    }
}
