/*
 * Describes a fireplace with optional flame, fan and three light channels: main, up and down. For
 * each part it keeps capability flags, a current state such as an on flag, level or speed, and for
 * flame and fan a min, max and step range. All properties store whatever is written with no
 * checks. Every command method is virtual with an empty body, so on this class no command reaches
 * the device or updates the state fields; that takes a derived class that overrides the commands.
 */
using Crestron.SimplSharp;                         	// For Basic SIMPL# Classes
using Crestron.SimplSharp.Reflection;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Inherits from SOLNOTECRelayDevice; everything declared here adds to that base.
    /// </summary>
    public class SOLNOTECFirePlaceDevice : SOLNOTECRelayDevice
    {

        /// <summary>
        /// Capability flags for flame control all default to false, so a new instance advertises no
        /// flame control until they are set.
        /// </summary>
        private bool _hasSetFlame;
        private bool _hasIncreaseFlame;
        private bool _hasDecreaseFlame;
        /// <summary>
        /// The current flame level and its range all default to 0, and nothing keeps currentFlame
        /// within flameMin..flameMax or aligned to flameStep. With min 0, max 10 and step 2, a
        /// stored 7 is accepted unchanged.
        /// </summary>
        private int _currentFlame;
        private int _flameMax;
        private int _flameMin;
        private int _flameStep;

        /// <summary>
        /// hasFan marks the fan as present, the other has flags mark which fan commands apply, and
        /// fanIsOn holds the last stored on state.
        /// </summary>
        private bool _hasFan;
        private bool _hasFanOn;
        private bool _hasFanOff;
        private bool _fanIsOn;
        private bool _hasSetFan;
        private bool _hasIncreaseFan;
        /// <summary>
        /// Follows the same unchecked range pattern as the flame fields; fanStep defaults to 0, and
        /// as an increment it would not move the speed until it is set.
        /// </summary>
        private int _currentFanSpeed;
        private int _fanMax;
        private int _fanMin;
        private int _fanStep;

        /// <summary>
        /// The main light, up light and down light each repeat the same shape: a presence flag,
        /// per-command flags, a brightness and an on state.
        /// </summary>
        private bool _hasLight;
        private bool _hasLightOn;
        private bool _hasLightOff;
        private bool _hasLightLevel;
        private bool _hasLightToggle;
        /// <summary>
        /// Brightness is kept apart from lightIsOn, so a nonzero level can be stored while the
        /// light is marked off, and the reverse.
        /// </summary>
        private int _lightBrightness;
        private bool _lightIsOn;

        private bool _hasUpLight;
        private bool _hasUpLightOn;
        private bool _hasUpLightOff;
        private bool _hasUpLightToggle;
        private bool _hasUpLightLevel;
        private int _upLightBrightness;
        private bool _upLightIsOn;

        private bool _hasDownLight;
        private bool _hasDownLightOn;
        private bool _hasDownLightOff;
        private bool _hasDownLightToggle;
        private bool _hasDownLightLevel;
        private int _downLightBrightness;
        private bool _downLightIsOn;

        public bool hasSetFlame { get => _hasSetFlame; set => _hasSetFlame = value; }
        public bool hasIncreaseFlame { get => _hasIncreaseFlame; set => _hasIncreaseFlame = value; }
        public bool hasDecreaseFlame { get => _hasDecreaseFlame; set => _hasDecreaseFlame = value; }
        public int currentFlame { get => _currentFlame; set => _currentFlame = value; }
        public int flameMax { get => _flameMax; set => _flameMax = value; }
        public int flameMin { get => _flameMin; set => _flameMin = value; }
        public int flameStep { get => _flameStep; set => _flameStep = value; }

        public bool hasFan { get => _hasFan; set => _hasFan = value; }
        public bool hasFanOn { get => _hasFanOn; set => _hasFanOn = value; }
        public bool hasFanOff { get => _hasFanOff; set => _hasFanOff = value; }
        public bool fanIsOn { get => _fanIsOn; set => _fanIsOn = value; }
        public bool hasSetFan { get => _hasSetFan; set => _hasSetFan = value; }
        public bool hasIncreaseFan { get => _hasIncreaseFan; set => _hasIncreaseFan = value; }
        public int currentFanSpeed { get => _currentFanSpeed; set => _currentFanSpeed = value; }
        public int fanMax { get => _fanMax; set => _fanMax = value; }
        public int fanMin { get => _fanMin; set => _fanMin = value; }
        public int fanStep { get => _fanStep; set => _fanStep = value; }

        public bool hasLight { get => _hasLight; set => _hasLight = value; }
        public bool hasLightOn { get => _hasLightOn; set => _hasLightOn = value; }
        public bool hasLightOff { get => _hasLightOff; set => _hasLightOff = value; }
        public bool hasLightLevel { get => _hasLightLevel; set => _hasLightLevel = value; }
        public bool hasLightToggle { get => _hasLightToggle; set => _hasLightToggle = value; }
        public int lightBrightness { get => _lightBrightness; set => _lightBrightness = value; }
        public bool lightIsOn { get => _lightIsOn; set => _lightIsOn = value; }

        public bool hasUpLight { get => _hasUpLight; set => _hasUpLight = value; }
        public bool hasUpLightOn { get => _hasUpLightOn; set => _hasUpLightOn = value; }
        public bool hasUpLightOff { get => _hasUpLightOff; set => _hasUpLightOff = value; }
        public bool hasUpLightToggle { get => _hasUpLightToggle; set => _hasUpLightToggle = value; }
        public bool hasUpLightLevel { get => _hasUpLightLevel; set => _hasUpLightLevel = value; }
        public int upLightBrightness { get => _upLightBrightness; set => _upLightBrightness = value; }
        public bool upLightIsOn { get => _upLightIsOn; set => _upLightIsOn = value; }

        public bool hasDownLight { get => _hasDownLight; set => _hasDownLight = value; }
        public bool hasDownLightOn { get => _hasDownLightOn; set => _hasDownLightOn = value; }
        public bool hasDownLightOff { get => _hasDownLightOff; set => _hasDownLightOff = value; }
        public bool hasDownLightToggle { get => _hasDownLightToggle; set => _hasDownLightToggle = value; }
        public bool hasDownLightLevel { get => _hasDownLightLevel; set => _hasDownLightLevel = value; }
        public int downLightBrightness { get => _downLightBrightness; set => _downLightBrightness = value; }
        public bool downLightIsOn { get => _downLightIsOn; set => _downLightIsOn = value; }

        public SOLNOTECFirePlaceDevice()
        {

        }


        /// <summary>
        /// Flame commands, empty here. setFirePlaceFlame takes a long while currentFlame is an int,
        /// so an override that stores the value has to narrow it.
        /// </summary>
        public virtual void setFirePlaceOn() { }
        public virtual void setFirePlaceOff() { }
        public virtual void setFirePlaceToggle() { }
        public virtual void setFirePlaceFlame(long flame) { }
        public virtual void setFirePlaceFlameUp() { }
        public virtual void setFirePlaceFlameDown() { }

        /// <summary>
        /// Fan commands, empty here; calling one changes neither fanIsOn nor currentFanSpeed.
        /// </summary>
        public virtual void setFanOn() { }
        public virtual void setFanOff() { }
        public virtual void setFanToggle() { }
        public virtual void setFanSpeed(long speed) { }

        /// <summary>
        /// Main light commands take long levels against an int brightness field, like the flame
        /// setter, and leave lightIsOn and lightBrightness unchanged.
        /// </summary>
        public virtual void setLightOn() { }
        public virtual void setLightOff() { }
        public virtual void setLightLevel(long level) { }

        /// <summary>
        /// Up light commands, empty on this class.
        /// </summary>
        public virtual void setLightUpOn() { }
        public virtual void setLightUpOff() { }
        public virtual void setLightUpLevel(long level) { }
       
        /// <summary>
        /// Down light commands, empty on this class; as with every command here, only an override
        /// gives them an effect.
        /// </summary>
        public virtual void setLightDownOn() { }
        public virtual void setLightDownOff() { }
        public virtual void setLightDownLevel(long level) { }

    }
}
