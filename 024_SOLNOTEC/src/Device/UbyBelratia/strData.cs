using System.Collections.Generic;

namespace SOLNOTEC.Device.UbyBelratia
{
    /// <summary>
    /// Shower settings. Each ints is stored as a raw code or value with no validation.
    /// </summary>
    public class strData
    {
        // Private fields ---------------------------------------------------------------------
        private string _showerName;
        private int _displayBrightness;
        private int _language;
        private int _timeZone;
        private int _maxTemperature;
        /// <summary>
        /// Null when absent from the payload, with no check that each position appears only once.
        /// </summary>
        private System.Collections.Generic.List<strOutlet> _outletIcon;
        /// <summary>
        /// This flag only controls how temperatures are displayed. Temperatures elsewhere in these
        /// models are in Celsius.
        /// </summary>
        private bool _useFahrenheit;
        private bool _idleDisplayOff;

        // Public properties ---------------------------------------------------------------------
        public string shower_name { get { return this._showerName; } set { this._showerName = value; } }  // Some default like 'MVP Kitchen'
        public int display_brightness { get { return this._displayBrightness; } set { this._displayBrightness = value; } }
        public int language { get { return this._language; } set { this._language = value; } }
        public int time_zone { get { return this._timeZone; } set { this._timeZone = value; } }
        public int max_temperature { get { return this._maxTemperature; } set { this._maxTemperature = value; } }
        public List<strOutlet> outlet_icon { get { return this._outletIcon; } set { this._outletIcon = value; } }
        /// <summary>
        /// True if temperatures should be displayed in Fahrenheit.
        /// </summary>
        public bool use_fahrenheit { get { return this._useFahrenheit; } set { this._useFahrenheit = value; } }  // With US locale this should be set to true.  With fiji should be set to false.
        public bool idle_display_off { get { return this._idleDisplayOff; } set { this._idleDisplayOff = value; } }
    }
}
