/*
 * Stores the feature flags and current state of a fan on the relay base. This covers direction,
 * oscillation, preset modes, a speed range with steps, breeze mode, and three light channels
 * (main, up and down), each with on, off and level flags, a brightness and an on state. Every
 * property is a plain stored value that starts false, 0 or null, so setup code or a subclass must
 * switch on whichever features a device really has. The set... methods are empty virtual hooks
 * that do nothing here until a subclass overrides them. Nothing in this class checks a has... flag
 * before a hook runs, so flags and commands are linked only by subclasses.
 */
using Crestron.DeviceDrivers.SDK.Vaulting;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Enums;
using Crestron.DeviceDrivers.SDK.Attributes;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECFanDevice : SOLNOTECRelayDevice
    {
		/// <summary>
		/// speedDirection is a bool, so direction has just two states. setFanDirection takes the
		/// same bool, while setFanForwardDirection and setFanReverseDirection are separate
		/// no-argument hooks for each state.
		/// </summary>
		private bool _speedDirection;
		public bool speedDirection
		{
			get
			{
				return _speedDirection;
			}
			set
			{
				_speedDirection = value;
			}
		}

		private bool _hasDirection;
		public bool hasDirection
		{
			get
			{
				return _hasDirection;
			}
			set
			{
				_hasDirection = value;
			}
		}

		private bool _hasToggleDirection;
		public bool hasToggleDirection
		{
			get
			{
				return _hasToggleDirection;
			}
			set
			{
				_hasToggleDirection = value;
			}
		}

		/// <summary>
		/// hasOscillation marks the feature, and speedOscillation holds whether it is currently on.
		/// The two are set separately.
		/// </summary>
		private bool _hasOscillation;
		public bool hasOscillation
		{
			get
			{
				return _hasOscillation;
			}
			set
			{
				_hasOscillation = value;
			}
		}

		private bool _hasPresetModes;
		public bool hasPresetModes
		{
			get
			{
				return _hasPresetModes;
			}
			set
			{
				_hasPresetModes = value;
			}
		}

		private bool _hasSetSpeed;
		public bool hasSetSpeed
		{
			get
			{
				return _hasSetSpeed;
			}
			set
			{
				_hasSetSpeed = value;
			}
		}

		/// <summary>
		/// The breeze flags split into a general feature (hasBreeze) plus speed, on, off and set
		/// variants. Each one defaults to false and must be enabled on its own.
		/// </summary>
		private bool _hasBreeze;
		public bool hasBreeze
		{
			get
			{
				return _hasBreeze;
			}
			set
			{
				_hasBreeze = value;
			}
		}

		private bool _hasBreezeSpeed;
		public bool hasBreezeSpeed
		{
			get
			{
				return _hasBreezeSpeed;
			}
			set
			{
				_hasBreezeSpeed = value;
			}
		}

		private bool _hasBreezeOn;
		public bool hasBreezeOn
		{
			get
			{
				return _hasBreezeOn;
			}
			set
			{
				_hasBreezeOn = value;
			}
		}

		private bool _hasBreezeOff;
		public bool hasBreezeOff
		{
			get
			{
				return _hasBreezeOff;
			}
			set
			{
				_hasBreezeOff = value;
			}
		}

		private bool _hasBreezeSet;
		public bool hasBreezeSet
		{
			get
			{
				return _hasBreezeSet;
			}
			set
			{
				_hasBreezeSet = value;
			}
		}

		/// <summary>
		/// breezeSpeed is an int, but breezeStep, breezeMin and breezeMax are long and
		/// setFanBreezeSpeed takes a long. Moving a value between them narrows long to int.
		/// </summary>
		private int _breezeSpeed;
		public int breezeSpeed
		{
			get
			{
				return _breezeSpeed;
			}
			set
			{
				_breezeSpeed = value;
			}
		}

		private bool _hasLight;
		public bool hasLight
		{
			get
			{
				return _hasLight;
			}
			set
			{
				_hasLight = value;
			}
		}

		private bool _hasLightOn;
		public bool hasLightOn
		{
			get
			{
				return _hasLightOn;
			}
			set
			{
				_hasLightOn = value;
			}
		}

		private bool _hasLightOff;
		public bool hasLightOff
		{
			get
			{
				return _hasLightOff;
			}
			set
			{
				_hasLightOff = value;
			}
		}

		private bool _hasLightLevel;
		public bool hasLightLevel
		{
			get
			{
				return _hasLightLevel;
			}
			set
			{
				_hasLightLevel = value;
			}
		}

		/// <summary>
		/// lightBrightness is an int, but setLightLevel takes a long. No range is enforced on
		/// either.
		/// </summary>
		private int _lightBrightness;
		public int lightBrightness
		{
			get
			{
				return _lightBrightness;
			}
			set
			{
				_lightBrightness = value;
			}
		}

		private bool _lightIsOn;
		public bool lightIsOn
		{
			get
			{
				return _lightIsOn;
			}
			set
			{
				_lightIsOn = value;
			}
		}

		/// <summary>
		/// The up light repeats the main light's fields and adds a toggle flag that the main light
		/// does not have. The down light below follows the same layout.
		/// </summary>
		private bool _hasUpLight;
		public bool hasUpLight
		{
			get
			{
				return _hasUpLight;
			}
			set
			{
				_hasUpLight = value;
			}
		}

		private bool _hasUpLightOn;
		public bool hasUpLightOn
		{
			get
			{
				return _hasUpLightOn;
			}
			set
			{
				_hasUpLightOn = value;
			}
		}

		private bool _hasUpLightOff;
		public bool hasUpLightOff
		{
			get
			{
				return _hasUpLightOff;
			}
			set
			{
				_hasUpLightOff = value;
			}
		}

		private bool _hasUpLightToggle;
		public bool hasUpLightToggle
		{
			get
			{
				return _hasUpLightToggle;
			}
			set
			{
				_hasUpLightToggle = value;
			}
		}

		private bool _hasUpLightLevel;
		public bool hasUpLightLevel
		{
			get
			{
				return _hasUpLightLevel;
			}
			set
			{
				_hasUpLightLevel = value;
			}
		}

		private int _upLightBrightness;
		public int upLightBrightness
		{
			get
			{
				return _upLightBrightness;
			}
			set
			{
				_upLightBrightness = value;
			}
		}

		private bool _upLightIsOn;
		public bool upLightIsOn
		{
			get
			{
				return _upLightIsOn;
			}
			set
			{
				_upLightIsOn = value;
			}
		}

		private bool _hasDownLight;
		public bool hasDownLight
		{
			get
			{
				return _hasDownLight;
			}
			set
			{
				_hasDownLight = value;
			}
		}

		private bool _hasDownLightOn;
		public bool hasDownLightOn
		{
			get
			{
				return _hasDownLightOn;
			}
			set
			{
				_hasDownLightOn = value;
			}
		}

		private bool _hasDownLightOff;
		public bool hasDownLightOff
		{
			get
			{
				return _hasDownLightOff;
			}
			set
			{
				_hasDownLightOff = value;
			}
		}

		private bool _hasDownLightToggle;
		public bool hasDownLightToggle
		{
			get
			{
				return _hasDownLightToggle;
			}
			set
			{
				_hasDownLightToggle = value;
			}
		}

		private bool _hasDownLightLevel;
		public bool hasDownLightLevel
		{
			get
			{
				return _hasDownLightLevel;
			}
			set
			{
				_hasDownLightLevel = value;
			}
		}

		private int _downLightBrightness;
		public int downLightBrightness
		{
			get
			{
				return _downLightBrightness;
			}
			set
			{
				_downLightBrightness = value;
			}
		}

		private bool _downLightIsOn;
		public bool downLightIsOn
		{
			get
			{
				return _downLightIsOn;
			}
			set
			{
				_downLightIsOn = value;
			}
		}

		private bool _hasIncreaseBrightness;
		public bool hasIncreaseBrightness
		{
			get
			{
				return _hasIncreaseBrightness;
			}
			set
			{
				_hasIncreaseBrightness = value;
			}
		}

		private bool _hasDecreaseBrightness;
		public bool hasDecreaseBrightness
		{
			get
			{
				return _hasDecreaseBrightness;
			}
			set
			{
				_hasDecreaseBrightness = value;
			}
		}

		private bool _hasSetBrightness;
		public bool hasSetBrightness
		{
			get
			{
				return _hasSetBrightness;
			}
			set
			{
				_hasSetBrightness = value;
			}
		}

		/// <summary>
		/// speedCurrent, speedCurrentStep, speedMin, speedMax and speedSteps all start at 0 and are
		/// set independently. Nothing here derives the step from the speed or keeps speedCurrent
		/// between speedMin and speedMax.
		/// </summary>
		private int _speedCurrent;
		public int speedCurrent
		{
			get
			{
				return _speedCurrent;
			}
			set
			{
				_speedCurrent = value;
			}
		}

		private int _speedCurrentStep;
		public int speedCurrentStep
		{
			get
			{
				return _speedCurrentStep;
			}
			set
			{
				_speedCurrentStep = value;
			}
		}

		private int _speedMax;
		public int speedMax
		{
			get
			{
				return _speedMax;
			}
			set
			{
				_speedMax = value;
			}
		}

		private int _speedMin;
		public int speedMin
		{
			get
			{
				return _speedMin;
			}
			set
			{
				_speedMin = value;
			}
		}

		private int _speedSteps;
		public int speedSteps
		{
			get
			{
				return _speedSteps;
			}
			set
			{
				_speedSteps = value;
			}
		}

		private bool _speedOscillation;
		public bool speedOscillation
		{
			get
			{
				return _speedOscillation;
			}
			set
			{
				_speedOscillation = value;
			}
		}

		private bool _hasIncreaseSpeed;
		public bool hasIncreaseSpeed
		{
			get
			{
				return _hasIncreaseSpeed;
			}
			set
			{
				_hasIncreaseSpeed = value;
			}
		}

		private bool _hasDecreaseSpeed;
		public bool hasDecreaseSpeed
		{
			get
			{
				return _hasDecreaseSpeed;
			}
			set
			{
				_hasDecreaseSpeed = value;
			}
		}

        /// <summary>
        /// breeze holds the current breeze state, while hasBreeze only marks that the device
        /// supports it.
        /// </summary>
        private bool _breeze;
		public bool breeze
		{
			get
			{
				return _breeze;
			}
			set
			{
				_breeze = value;
			}
		}

		private long _breezeStep;
		public long breezeStep
		{
			get
			{
				return _breezeStep;
			}
			set
			{
				_breezeStep = value;
			}
		}

		private long _breezeMin;
		public long breezeMin
		{
			get
			{
				return _breezeMin;
			}
			set
			{
				_breezeMin = value;
			}
		}

		private long _breezeMax;
		public long breezeMax
		{
			get
			{
				return _breezeMax;
			}
			set
			{
				_breezeMax = value;
			}
		}

		/// <summary>
		/// speedBreezeText has no initialiser and stays null until set.
		/// </summary>
		private string _speedBreezeText;
		public string speedBreezeText
		{
			get
			{
				return _speedBreezeText;
			}
			set
			{
				_speedBreezeText = value;
			}
		}

		/// <summary>
		/// Direction hooks: this one takes the bool form used by speedDirection.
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
		/// setFanSpeed is overloaded with a double percentage and a long speed. An int argument
		/// binds to the long overload, because int to long is the better conversion, while a float
		/// or double argument binds to this one.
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

		public virtual void setFanOscillation(bool oscillation)
		{

		}

		public virtual void setFanSpeed(long speed)
		{

		}

		/// <summary>
		/// The light hooks for the main, up and down channels all take a long level, whereas the
		/// stored brightness fields are int.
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
