/*
 * Holds the state of a climate-control device as a flat set of read-write properties and declares
 * the commands a concrete device can act on. Each property passes straight through to its backing
 * field with no validation, events or range checks, so any value a caller writes is stored as is.
 * The command methods are virtual with empty bodies, so on this class they change nothing. State
 * only moves when code sets the properties, and commands only take effect through a derived class
 * that overrides them.
 */
using System.Collections.Generic;
using Crestron.SimplSharp;                          // For Basic SIMPLSharp Library
using Crestron.SimplSharpProFramework;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.Reflection;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Derives from SOLNOTECBaseDevice, whose ID and Name feed ToString below.
    /// </summary>
    public class CPLLCHVACDevice : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Stored flag only; nothing in this class converts between scales, so every temperature
        /// field holds whatever unit the writer used.
        /// </summary>
        private bool _isCentigrade;
        private double _currentTemp;
        /// <summary>
        /// Three separate targets are kept and this class does not choose between them;
        /// useSingleSetPoint and setPoint sit alongside them without being tied to them.
        /// </summary>
        private double _targetTempAuto;
        private double _targetTempHeat;
        private double _targetTempCool;

        /// <summary>
        /// Visibility flags for parts of the device; this class never reads any of them.
        /// </summary>
        private bool _displayTherm;
        private bool _displaySlab;
        private bool _displayModes;
        private bool _displayFan;
        private bool _displaySwing;
        private bool _displaySmart;
        private bool _displaySync;

        /// <summary>
        /// Current selections are free strings; nothing checks that they appear among the keys or
        /// values of the matching dictionary below.
        /// </summary>
        private string _currentMode;
        private string _currentFanMode;
        private string _currentSwing;
        private string _currentSmart;

        /// <summary>
        /// These start empty rather than null, so reading Count or iterating works before anything
        /// is loaded; the public setters can still replace them with null.
        /// </summary>
        private Dictionary<string, string> _modes = new Dictionary<string, string>();
        private Dictionary<string, string> _fanModes = new Dictionary<string, string>();
        private Dictionary<string, string> _swingModes = new Dictionary<string, string>();
        private Dictionary<string, string> _smartModes = new Dictionary<string, string>();

        /// <summary>
        /// Starts at 100 while _max starts at 0, so until both are written min is greater than max;
        /// code that computes a range from them must not assume min &lt;= max.
        /// </summary>
        private double _min = 100;
        private double _max;
        /// <summary>
        /// Defaults to 0, so a loop that advances a temperature by step would not progress until it
        /// is set.
        /// </summary>
        private double _step;
        private double _slab;
        private double _slabMin;
        private double _slabMax;
        private double _humidity;
        private double _humMin;
        private double _humMax;
        private int _fanSpeed;
        /// <summary>
        /// Only a flag; humidity, humMin and humMax are stored whether or not it is set.
        /// </summary>
        private bool _hasHumidity;
        private double _setPoint;
        private bool _useSingleSetPoint;

        public bool isCentigrade { get => _isCentigrade; set => _isCentigrade = value; }
        public double currentTemp { get => _currentTemp; set => _currentTemp = value; }
        public double targetTempAuto { get => _targetTempAuto; set => _targetTempAuto = value; }
        public double targetTempHeat { get => _targetTempHeat; set => _targetTempHeat = value; }
        public double targetTempCool { get => _targetTempCool; set => _targetTempCool = value; }

        public bool displayTherm { get => _displayTherm; set => _displayTherm = value; }
        public bool displaySlab { get => _displaySlab; set => _displaySlab = value; }
        public bool displayModes { get => _displayModes; set => _displayModes = value; }
        public bool displayFan { get => _displayFan; set => _displayFan = value; }
        public bool displaySwing { get => _displaySwing; set => _displaySwing = value; }
        public bool displaySmart { get => _displaySmart; set => _displaySmart = value; }
        public bool displaySync { get => _displaySync; set => _displaySync = value; }

        public string currentMode { get => _currentMode; set => _currentMode = value; }
        public string currentFanMode { get => _currentFanMode; set => _currentFanMode = value; }
        public string currentSwing { get => _currentSwing; set => _currentSwing = value; }
        public string currentSmart { get => _currentSmart; set => _currentSmart = value; }

        public Dictionary<string, string> modes { get => _modes; set => _modes = value; }
        public Dictionary<string, string> fanModes { get => _fanModes; set => _fanModes = value; }
        public Dictionary<string, string> swingModes { get => _swingModes; set => _swingModes = value; }
        public Dictionary<string, string> smartModes { get => _smartModes; set => _smartModes = value; }

        public double min { get => _min; set => _min = value; }
        public double max { get => _max; set => _max = value; }
        public double step { get => _step; set => _step = value; }
        public double slab { get => _slab; set => _slab = value; }
        public double slabMin { get => _slabMin; set => _slabMin = value; }
        public double slabMax { get => _slabMax; set => _slabMax = value; }
        public double humidity { get => _humidity; set => _humidity = value; }
        public double humMin { get => _humMin; set => _humMin = value; }
        public double humMax { get => _humMax; set => _humMax = value; }
        public int fanSpeed { get => _fanSpeed; set => _fanSpeed = value; }
        public bool hasHumidity { get => _hasHumidity; set => _hasHumidity = value; }
        public double setPoint { get => _setPoint; set => _setPoint = value; }
        public bool useSingleSetPoint { get => _useSingleSetPoint; set => _useSingleSetPoint = value; }

        /// <summary>
        /// Constructor of SIMPL# Class
        /// </summary>
        public CPLLCHVACDevice()
        {
            
        }

        public override string ToString()
        {
            // Builds multi-line text with CRLF between fields, formatting numbers in the current
            // culture. It reports ID, name, range, step, the auto target, the current temperature
            // and the four mode strings, and leaves out the heat, cool, slab, humidity and
            // fan-speed values. With min 16, max 30 and step 0.5, the third to fifth lines read
            // min:16, max:30 and step:0.5 under a culture that uses a point as the decimal
            // separator.
            return string.Format("ID:{0}\r\nname:{1}\r\nmin:{2}\r\nmax:{3}\r\nstep:{4}\r\ntargetTempAuto:{5}\r\ncurrentTemp:{6}\r\nmode:{7}\r\nfanMode:{8}\r\nswing:{9}\r\nsmart:{10}", ID, Name, min, max, step, targetTempAuto, currentTemp, currentMode, currentFanMode, currentSwing, currentSmart);
        }


        /// <summary>
        /// No-op on this class; the argument is a free string, and sending one does not update
        /// currentMode or the other selection fields.
        /// </summary>
        public virtual void sendModeCommand(string mode) { }
        public virtual void sendFanCommand(string command) { }
        public virtual void sendSwingCommand(string command) { }
        public virtual void sendSmartCommand(string command) { }

        /// <summary>
        /// Empty here, so nothing in this class refreshes its state on its own.
        /// </summary>
        public virtual void sync() { }

        /// <summary>
        /// Empty here; these setters do not write fanSpeed, setPoint or the target fields, so
        /// stored state only changes through the properties.
        /// </summary>
        public virtual void setFanSpeed(int speed) { }
        public virtual void setTargetTemp(double temp) { }
        public virtual void setCoolTemp(double temp) { }
        public virtual void setHeatTemp(double temp) { }
        public virtual void setAutoTemp(double temp) { }
        public virtual void setSlabTemp(double temp) { }


    }
}
