/*
 * Holds a thermostat's state for UI and control: the unit flag, current and target temperatures,
 * the allowed range, slab and humidity values, which panels to show, and the available modes with
 * the current choice of each. Each mode set is a string-to-string dictionary, and currentMode,
 * currentFanMode, currentSwing and currentSmart hold the current entries. Commands go through
 * virtual methods whose bodies are empty here. A derived device overrides the ones it supports to
 * send the command and update these properties. Apart from ToString, the class only stores values
 * and runs no checks.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Thermostat Device Class
    /// </summary>
    public class CPLLCHVACDevice : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Only marks which unit the temperatures are in. Nothing in this class converts
        /// currentTemp, the targets or the range between units.
        /// </summary>
        public bool isCentigrade { get; set; } = false;
        public double currentTemp { get; set; } = 0;

        public double targetTempAuto { get; set; } = 0;

        public double targetTempHeat { get; set; } = 0;

        public double targetTempCool { get; set; } = 0;

        public bool displayTherm { get; set; } = false;

        public bool displaySlab { get; set; } = false;

        public bool displayModes { get; set; } = false;

        public bool displayFan { get; set; } = false;

        public bool displaySwing { get; set; } = false;

        public bool displaySmart { get; set; } = false;

        public bool displaySync { get; set; } = false;

        /// <summary>
        /// The four mode dictionaries start empty rather than null, so they can be filled or
        /// enumerated before any device data arrives.
        /// </summary>
        public Dictionary<string, string> modes { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> fanModes { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> swingModes { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> smartModes { get; set; } = new Dictionary<string, string>();

        public string currentMode { get; set; }

        public string currentFanMode { get; set; }

        public string currentSwing { get; set; }

        public string currentSmart { get; set; }

        public double min { get; set; } = 100;

        public double max { get; set; }

        public double step { get; set; }

        public double slab { get; set; }

        public double slabMin { get; set; }

        public double slabMax { get; set; }

        public double humidity { get; set; }

        public double humMin { get; set; }

        public double humMax { get; set; }

        public int fanSpeed { get; set; }

        public bool hasHumidity { get; set; }

        public double setPoint { get; set; }

        public bool useSingleSetPoint { get; set; }

        public override string ToString()
        {
            // Builds a one-line debug summary: ID, Name, the range as min:max:step, the auto
            // target, then the current temperature, mode, fan, swing and smart values. A null
            // current string prints as empty.
            return $"I:[{ID}] N:[{Name}] R:[{this.min}:{this.max}:{this.step}] TA:[{this.targetTempAuto}] C:[{currentTemp}:{currentMode}:{currentFanMode}:{currentSwing}:{currentSmart}]";
        }

        #region Void Methods

        /// <summary>
        /// An override does the real work. Calling any of these on a device that doesn't override
        /// it does nothing and raises no error.
        /// </summary>
        public virtual void sendModeCommand(string mode)
        {
        }

        public virtual void sendFanCommand(string command)
        {
        }

        public virtual void sendSwingCommand(string command)
        {
        }

        public virtual void sendSmartCommand(string command)
        {
        }

        public virtual void sync()
        {
        }

        public virtual void setFanSpeed(int speed)
        {
        }

        public virtual void setTargetTemp(double temp)
        {
        }

        public virtual void setCoolTemp(double temp)
        {
        }

        public virtual void setHeatTemp(double temp)
        {
        }

        public virtual void setAutoTemp(double temp)
        {
        }

        public virtual void setSlabTemp(double temp)
        {
        }

        #endregion

    }
}
