/*
 * Holds the state of a climate-control device as plain get/set properties over private fields:
 * current and target temperatures, a slab reading and range, humidity and its range, fan speed,
 * the selected mode names with four string dictionaries of options, and a set of boolean display
 * flags. No property validates, clamps or updates another, so setting setPoint leaves
 * targetTempAuto unchanged. The command methods are virtual and empty here, so they act only in a
 * derived type that overrides them. ToString reports a subset of the state.
 */
using System.Collections.Generic;

using SOLNOTEC;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// ID and Name, used by ToString, are not declared here and come from SOLNOTECBaseDevice.
    /// </summary>
    public class CPLLCHVACDevice : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Only a stored flag; nothing in this class converts any temperature according to it.
        /// </summary>
        bool _isCentigrade = false;
        double _currentTemp = 0;
        double _targetTempAuto = 0;
        double _targetTempHeat = 0;
        double _targetTempCool = 0;
        bool _displayTherm = false;
        bool _displaySlab = false;
        bool _displayModes = false;
        bool _displayFan = false;
        bool _displaySwing = false;
        bool _displaySmart = false;
        bool _displaySync = false;
        /// <summary>
        /// These four strings start null; ToString renders a null as an empty string, so an unset
        /// mode leaves a blank after its label.
        /// </summary>
        string _currentMode;
        string _currentFanMode;
        string _currentSwing;
        string _currentSmart;
        /// <summary>
        /// Each dictionary starts empty rather than null, so callers can add entries or count them
        /// before any setter runs.
        /// </summary>
        Dictionary<string, string> _modes = new Dictionary<string, string>();
        Dictionary<string, string> _fanModes = new Dictionary<string, string>();
        Dictionary<string, string> _swingModes = new Dictionary<string, string>();
        Dictionary<string, string> _smartModes = new Dictionary<string, string>();
        /// <summary>
        /// Min starts at 100 and max at 0, so min exceeds max until both are assigned.
        /// </summary>
        double _min = 100;
        double _max = 0;
        double _step = 0;
        double _slab = 0;
        double _slabMin = 0;
        double _slabMax = 0;
        double _humidity = 0;
        double _humMin = 0;
        double _humMax = 0;
        /// <summary>
        /// Stored separately from setFanSpeed, which is empty here and does not write this field.
        /// </summary>
        int _fanSpeed = 0;
        bool _hasHumidity = false;
        double _setPoint = 0;
        bool _useSingleSetPoint = false;

        public CPLLCHVACDevice()
		{

		}

        public bool isCentigrade
        {
            get { return _isCentigrade; }
            set
            {
                _isCentigrade = value;
            }
        }

        public double currentTemp
        {
            get { return _currentTemp; }
            set { _currentTemp = value; }
        }

        public double targetTempAuto
        {
            get { return _targetTempAuto; }
            set { _targetTempAuto = value; }
        }

        public double targetTempHeat
        {
            get { return _targetTempHeat; }
            set { _targetTempHeat = value; }
        }

        public double targetTempCool
        {
            get { return _targetTempCool; }
            set { _targetTempCool = value; }
        }

        public bool displayTherm
        {
            get { return _displayTherm; }
            set { _displayTherm = value; }
        }

        public bool displaySlab
        {
            get { return _displaySlab; }
            set { _displaySlab = value; }
        }

        public bool displayModes
        {
            get { return _displayModes; }
            set { _displayModes = value; }
        }

        public bool displayFan
        {
            get { return _displayFan; }
            set { _displayFan = value; }
        }

        public bool displaySwing
        {
            get { return _displaySwing; }
            set { _displaySwing = value; }
        }

        public bool displaySmart
        {
            get { return _displaySmart; }
            set { _displaySmart = value; }
        }

        public bool displaySync
        {
            get { return _displaySync; }
            set { _displaySync = value; }
        }

        public string currentMode
        {
            get { return _currentMode; }
            set { _currentMode = value; }
        }

        public string currentFanMode
        {
            get { return _currentFanMode; }
            set { _currentFanMode = value; }
        }

        public string currentSwing
        {
            get { return _currentSwing; }
            set { _currentSwing = value; }
        }

        public string currentSmart
        {
            get { return _currentSmart; }
            set { _currentSmart = value; }
        }

        /// <summary>
        /// The getter hands out the stored instance, so adding to or clearing the returned
        /// dictionary changes this device's options directly. The setter accepts null, after which
        /// callers reading modes get null back.
        /// </summary>
        public Dictionary<string, string> modes
        {
            get { return _modes; }
            set { _modes = value; }
        }

        public Dictionary<string, string> fanModes
        {
            get { return _fanModes; }
            set { _fanModes = value; }
        }

        public Dictionary<string, string> swingModes
        {
            get { return _swingModes; }
            set { _swingModes = value; }
        }

        public Dictionary<string, string> smartModes
        {
            get { return _smartModes; }
            set { _smartModes = value; }
        }

        public double min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double max
        {
            get { return _max; }
            set { _max = value; }
        }

        public double step
        {
            get { return _step; }
            set { _step = value; }
        }

        public double slab
        {
            get { return _slab; }
            set { _slab = value; }
        }

        public double slabMin
        {
            get { return _slabMin; }
            set { _slabMin = value; }
        }

        public double slabMax
        {
            get { return _slabMax; }
            set { _slabMax = value; }
        }

        public double humidity
        {
            get { return _humidity; }
            set { _humidity = value; }
        }

        public double humMin
        {
            get { return _humMin; }
            set { _humMin = value; }
        }

        public double humMax
        {
            get { return _humMax; }
            set { _humMax = value; }
        }

        public int fanSpeed
        {
            get { return _fanSpeed; }
            set { _fanSpeed = value; }
        }

        public bool hasHumidity
        {
            get { return _hasHumidity; }
            set { _hasHumidity = value; }
        }

        public double setPoint
        {
            get { return _setPoint; }
            set { _setPoint = value; }
        }

        public bool useSingleSetPoint
        {
            get { return _useSingleSetPoint; }
            set { _useSingleSetPoint = value; }
        }

        /// <summary>
        /// Uses targetTempAuto as the reported target, ignoring heat, cool and setPoint. For ID 5,
        /// Name Hall, min 16, max 30, step 0.5, target 22, current 21 and mode Cool with the other
        /// modes null, the result is "id: 5 name: Hall min 16 max 30 step 0.5 target 22 current21
        /// mode Cool fan swing smart".
        /// </summary>
        public override string ToString()
        {
            return string.Format("id: {0} name: {1} min {2} max {3} step {4} target {5} current{6} mode {7} fan{8} swing{9} smart{10}", ID, Name, min, max, step, targetTempAuto, currentTemp, currentMode, currentFanMode, currentSwing, currentSmart);
        }

        /// <summary>
        /// Does nothing here, and currentMode is not updated.
        /// </summary>
        public virtual void sendModeCommand(string mode)
        {

        }

        /// <summary>
        /// Like sendModeCommand, these do nothing in this class and change no field, so calling
        /// them on a plain CPLLCHVACDevice has no effect.
        /// </summary>
        public virtual void sendFanCommand(string command) { }
        public virtual void sendSwingCommand(string command) { }
        public virtual void sendSmartCommand(string command) { }
        public virtual void sync() { }
        public virtual void setFanSpeed(int speed) { }
        /// <summary>
        /// None of the temperature setters writes a property here, so targetTempAuto,
        /// targetTempHeat, targetTempCool, setPoint and slab change only through their property
        /// setters.
        /// </summary>
        public virtual void setTargetTemp(double temp) { }
        public virtual void setCoolTemp(double temp) { }
        public virtual void setHeatTemp(double temp) { }
        public virtual void setAutoTemp(double temp) { }
        public virtual void setSlabTemp(double temp) { }
  }
}
