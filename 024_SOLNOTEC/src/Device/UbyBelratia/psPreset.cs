using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.Device.UbyBelratia
{
    /// <summary>
    /// One stored preset as reported by the device. Besides the position field, it holds the same
    /// settings that psData reports for the active preset.
    /// </summary>
    public class psPreset
    {
        // Private fields ---------------------------------------------------------------------
        private int _position;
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
        private System.Collections.Generic.List<psOutlet> _outlets;

        // Public properties ---------------------------------------------------------------------
        /// <summary>
        /// Always between 0 and 9, inclusive
        /// </summary>
        public int position // Changed based on an actual callback from the device
        {
            // The documented range is not enforced in the setter.
            get { return this._position; }
            set { this._position = value; }
        }
        /// <summary>
        /// User given title, maximum of 14 characters
        /// </summary>
        public string title // Changed based on an actual callback from the device
        {
            // The 14 character limit is not enforced here; longer text is kept as received.
            get { return this._title; }
            set { this._title = value; }
        }
        /// <summary>
        /// User given ready (or, standby) message, maximum of 20 characters
        /// </summary>
        public string greeting // Changed based on an actual callback from the device
        {
            // The 20 character limit is not enforced here either.
            get { return this._greeting; }
            set { this._greeting = value; }
        }
        /// <summary>
        /// The last known target temperature, given in celsius
        /// </summary>
        public int target_temperature // Changed based on an actual callback from the device
        {
            get { return this._targetTemperature; }
            set { this._targetTemperature = value; }
        }
        /// <summary>
        /// User set ready-pause setting. i.e. while the shower enters a ready state, either soft or hard shut off the flow of water.
        /// </summary>
        public bool ready_pauses_water // Changed based on an actual callback from the device
        {
            get { return this._readyPausesWater; }
            set { this._readyPausesWater = value; }
        }
        /// <summary>
        /// User set push-notification setting. i.e. while the shower enters a ready state, send the user a push notification to their BelratiaBlue mobile app.
        /// </summary>
        public bool ready_pushes_notification // Changed based on an actual callback from the device
        {
            get { return this._readyPushesNotification; }
            set { this._readyPushesNotification = value; }
        }
        /// <summary>
        /// User set sound-alert setting. i.e. while the shower enters a ready state, sound an alert on the MVP.
        /// </summary>
        public bool ready_sounds_alert // Changed based on an actual callback from the device
        {
            get { return this._readySoundsAlert; }
            set { this._readySoundsAlert = value; }
        }
        /// <summary>
        /// User set timer-enabled setting. i.e. timer is turned on for this preset.
        /// </summary>
        public bool timer_enabled // Changed based on an actual callback from the device
        {
            get { return this._timerEnabled; }
            set { this._timerEnabled = value; }
        }
        /// <summary>
        /// User set time in seconds.  Max value = 3540 seconds (59 minutes)
        /// </summary>
        public int timer_length // Changed based on an actual callback from the device
        {
            // No clamp is applied, so for example 3600 would be stored as is even though the
            // documented maximum is 3540.
            get { return this._timerLength; }
            set { this._timerLength = value; }
        }
        /// <summary>
        /// User set timer-ends-shower setting. i.e. while the timer waits to expire, and then ends, put the shower into ready state? If so, enable this property.
        /// </summary>
        public bool timer_ends_shower // Changed based on an actual callback from the device
        {
            get { return this._timerEndsShower; }
            set { this._timerEndsShower = value; }
        }
        /// <summary>
        /// User set timer-sound-alert setting. i.e. sound an alert when the timer expires? If so, enable this property. Implies that timer-ends-shower is enabled as well (or that the shower is also enabled for sound alert).
        /// </summary>
        public bool timer_sounds_alert // Changed based on an actual callback from the device
        {
            get { return this._timerSoundsAlert; }
            set { this._timerSoundsAlert = value; }
        }
        /// <summary>
        /// The last known state of the available outlets.  Currently there are four (4) outlets.
        /// </summary>
        public List<psOutlet> outlets // Changed based on an actual callback from the device
        {
            // Null when absent from the payload, and the count is not checked against the number
            // stated.
            get { return this._outlets; }
            set { this._outlets = value; }
        }
    }
}
