/*
 * Flattens a Preset into the parameter object of a pssAction. The constructor copies each scalar
 * setting across and rebuilds the outlets as new pssOutlet objects, so the result shares no outlet
 * objects with the preset. Most names match the preset's, but active_preset and ready_sound_alert
 * are renamed.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class pssShower
    {
        // Private fields ---------------------------------------------------------------------
        private int _activePreset;
        private string _greeting;
        private System.Collections.Generic.List<pssOutlet> _outlets;
        private bool _readyPausesWater;
        private bool _readyPushesNotification;
        private bool _readySoundAlert;
        private int _targetTemperature;
        private bool _timerEnabled;
        private bool _timerEndsShower;
        private long _timerLength;
        private bool _timerSoundsAlert;
        private string _title;

        // Public properties ---------------------------------------------------------------------
        public pssShower(Preset preset)
        {
            // The preset's position becomes active_preset, so the command names its preset slot by
            // position.
            active_preset = preset.position;
            greeting = preset.greeting;
            ready_pauses_water = preset.ready_pauses_water;
            ready_pushes_notification = preset.ready_pushes_notification;
            // This property is ready_sound_alert while the preset's is ready_sounds_alert; only
            // the value crosses over, not the name.
            ready_sound_alert = preset.ready_sounds_alert;
            target_temperature = preset.target_temperature;
            timer_enabled = preset.timer_enabled;
            timer_ends_shower = preset.timer_ends_shower;
            // timer_length is a long here, so any int value from the preset widens into it without
            // loss.
            timer_length = preset.timer_length;
            timer_sounds_alert = preset.timer_sounds_alert;
            title = preset.title;
            // The list is always created, so a preset with no outlets gives an empty list rather
            // than null; a null preset.outlets throws in the foreach.
            outlets = new List<pssOutlet>();
            foreach (gsOutlet outlet in preset.outlets)
            {
                // Both icon and icon_index take outlet.icon_index. Outlets keep the preset's
                // order, and their position values are copied, not renumbered.
                outlets.Add(new pssOutlet() { icon = outlet.icon_index, icon_index = outlet.icon_index, position = outlet.position, active = outlet.active});
            }
        }
        public int active_preset { get { return this._activePreset; } set { this._activePreset = value; } }
        public string greeting { get { return this._greeting; } set { this._greeting = value; } }
        public List<pssOutlet> outlets { get { return this._outlets; } set { this._outlets = value; } }
        public bool ready_pauses_water { get { return this._readyPausesWater; } set { this._readyPausesWater = value; } }
        public bool ready_pushes_notification { get { return this._readyPushesNotification; } set { this._readyPushesNotification = value; } }
        public bool ready_sound_alert { get { return this._readySoundAlert; } set { this._readySoundAlert = value; } }
        public int target_temperature { get { return this._targetTemperature; } set { this._targetTemperature = value; } }
        public bool timer_enabled { get { return this._timerEnabled; } set { this._timerEnabled = value; } }
        public bool timer_ends_shower { get { return this._timerEndsShower; } set { this._timerEndsShower = value; } }
        public long timer_length { get { return this._timerLength; } set { this._timerLength = value; } }
        public bool timer_sounds_alert { get { return this._timerSoundsAlert; } set { this._timerSoundsAlert = value; } }
        public string title { get { return this._title; } set { this._title = value; } }
    }
}
