using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.Device.UbyBelratia
{
    /// <summary>
    /// Snapshot of the shower's live state plus its preset list, filled from device callbacks. The
    /// lower-case property names are what the JSON binds to, so renaming a property stops that
    /// field from being filled.
    /// </summary>
    public class psData
    {
        // Private fields ---------------------------------------------------------------------
        private string _currentMode;
        /// <summary>
        /// Every int and bool here defaults to 0 or false when the payload leaves it out, so a
        /// missing field reads the same as a real zero.
        /// </summary>
        private int _currentTemperature;
        private int _activePreset;
        private string _title;
        private string _greeting;
        private int _targetTemperature;
        private bool _readyPausesWater;
        private bool _readyPushesNotification;
        private bool _readySoundsAlert;
        private bool _timerEnabled;
        private int _timerLength;
        private bool _timerEndsShower;
        private bool _timerSoundsAlert;
        /// <summary>
        /// Both lists stay null until a payload that carries them is deserialized, so callers must
        /// check for null before iterating.
        /// </summary>
        private System.Collections.Generic.List<psOutlet> _outlets;
        private System.Collections.Generic.List<psPreset> _presets;
        private int _timeRemaining;
        private object _batteryLevel;
        private bool _batteryPowered;

        // Public properties ---------------------------------------------------------------------
        /// <summary>
        /// The current shower activity, one of the following: "stopped", "running", "ready".
        /// </summary>
        public string current_mode  // Changed based on an actual callback from the device. Typically one of the following: "stopped", "running". without_reset_notifications == "ready"
        {
            // Stored exactly as received, with no check that the text is one of the documented
            // modes.
            get { return this._currentMode; }
            set { this._currentMode = value; }
        }
        /// <summary>
        /// The current temperature, given in degrees celsius
        /// </summary>
        public int current_temperature  // Changed based on an actual callback from the device. 'actual temp'
        {
            get { return this._currentTemperature; }
            set { this._currentTemperature = value; }
        }
        /// <summary>
        /// The tracking id of the active Preset
        /// </summary>
        public int active_preset  // Changed based on an actual callback from the device. Can change to a value between 0 and 9 inclusive. It maps to the 10 presets available on the MVP
        {
            // No range check is made here, so a value outside 0 to 9 is kept as given.
            get { return this._activePreset; }
            set { this._activePreset = value; }
        }
        /// <summary>
        /// The current Preset's title.
        /// </summary>
        public string title  // Changed based on an actual callback from the device
        {
            get { return this._title; }
            set { this._title = value; }
        }
        /// <summary>
        /// The current Preset's greeting, i.e. the message to show while ready.
        /// </summary>
        public string greeting // Changed based on an actual callback from the device
        {
            get { return this._greeting; }
            set { this._greeting = value; }
        }
        /// <summary>
        /// The current Preset's target (set point) temperature, given in degrees celsius.
        /// </summary>
        public int target_temperature // Changed based on an actual callback from the device
        {
            get { return this._targetTemperature; }
            set { this._targetTemperature = value; }
        }
        /// <summary>
        /// The current Preset's ready-pause setting.
        /// </summary>
        public bool ready_pauses_water // Changed based on an actual callback from the device
        {
            get { return this._readyPausesWater; }
            set { this._readyPausesWater = value; }
        }
        /// <summary>
        /// The current Preset's push-notification setting.
        /// </summary>
        public bool ready_pushes_notification // Changed based on an actual callback from the device
        {
            get { return this._readyPushesNotification; }
            set { this._readyPushesNotification = value; }
        }
        /// <summary>
        /// The current Preset's sound alert setting.
        /// </summary>
        public bool ready_sounds_alert // Changed based on an actual callback from the device
        {
            get { return this._readySoundsAlert; }
            set { this._readySoundsAlert = value; }
        }
        /// <summary>
        /// The current Preset's timer enabled setting.
        /// </summary>
        public bool timer_enabled // Changed based on an actual callback from the device
        {
            get { return this._timerEnabled; }
            set { this._timerEnabled = value; }
        }
        /// <summary>
        /// The current Preset's timer duration, given in seconds (max 3540).
        /// </summary>
        public int timer_length // Changed based on an actual callback from the device
        {
            // Stored in seconds with no clamp; a value above 3540 passes through unchanged.
            get { return this._timerLength; }
            set { this._timerLength = value; }
        }
        /// <summary>
        /// The current Preset's timer-ends-shower setting.
        /// </summary>
        public bool timer_ends_shower // Changed based on an actual callback from the device
        {
            get { return this._timerEndsShower; }
            set { this._timerEndsShower = value; }
        }
        /// <summary>
        /// The current Preset's timer sound alert setting.
        /// </summary>
        public bool timer_sounds_alert // Changed based on an actual callback from the device
        {
            get { return this._timerSoundsAlert; }
            set { this._timerSoundsAlert = value; }
        }
        /// <summary>
        /// The state of all eight outlets
        /// </summary>
        public List<psOutlet> outlets // Changed based on an actual callback from the device
        {
            // The list is taken as given, with no check on its length or on duplicate positions.
            get { return this._outlets; }
            set { this._outlets = value; }
        }
        /// <summary>
        /// All available presets.  Max = 10. From offical documentation: position (integer, values 0 - 9 inclusive): your ten presets are always on the device
        /// </summary>
        public List<psPreset> presets // Changed based on an actual callback from the device
        {
            // There is no lookup by position, so a caller who wants a given preset must search by
            // psPreset.position and not by list index.
            get { return this._presets; }
            set { this._presets = value; }
        }
        /// <summary>
        /// The time remaining on the timer.
        /// </summary>
        public int time_remaining // Changed based on an actual callback from the device
        {
            // Not limited to timer_length; the value is whatever the device last reported.
            get { return this._timeRemaining; }
            set { this._timeRemaining = value; }
        }
        /// <summary>
        /// Typed as object so the value binds whatever JSON type arrives, including null; callers
        /// must check its runtime type before using it.
        /// </summary>
        public object battery_level // Changed based on an actual callback from the device
        {
            get { return this._batteryLevel; }
            set { this._batteryLevel = value; }
        }
        /// <summary>
        /// Defaults to false when the field is absent from the payload.
        /// </summary>
        public bool battery_powered // Changed based on an actual callback from the device
        {
            get { return this._batteryPowered; }
            set { this._batteryPowered = value; }
        }
    }
}
