/*
 * Shower record that getShower deserializes from the shower endpoint. When the serial is not
 * found, an empty instance is kept instead, and the whole record is passed to Pusher.Initialize.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class gsRoot
    {
        public int active_preset { get; set; }
        /// <summary>
        /// establishPusher prefixes the socket authorization URL with this value, so it must be
        /// filled before that call.
        /// </summary>
        public string api_server { get; set; }
        /// <summary>
        /// Typed as object, so whatever JSON value arrives here is kept without a fixed type.
        /// </summary>
        public object battery_level { get; set; }
        public string channel { get; set; }
        public string current_firmware_version { get; set; }
        public int current_temperature { get; set; }
        public int display_brightness { get; set; }
        public int language { get; set; }
        public int max_temp { get; set; }
        public string mode { get; set; }
        public string name { get; set; }
        public bool off_on_idle { get; set; }
        public string preset_greeting { get; set; }
        public string preset_title { get; set; }
        public bool ready_pauses_water { get; set; }
        public bool ready_pushes_notification { get; set; }
        public bool ready_sounds_alert { get; set; }
        public string serial_number { get; set; }
        public bool single_outlet_mode { get; set; }
        public string target_firmware_version { get; set; }
        public int target_temperature { get; set; }
        public int temperature_units { get; set; }
        public int time_remaining { get; set; }
        public bool timer_enabled { get; set; }
        public bool timer_ends_shower { get; set; }
        public int timer_length { get; set; }
        public bool timer_sounds_alert { get; set; }
        public int timezone_offset { get; set; }
        public string token { get; set; }
        public List<gsCapability> capabilities { get; set; }
        public List<gsOutlet> outlets { get; set; }
        /// <summary>
        /// Preset list, each entry a gsPreset with its own outlets.
        /// </summary>
        public List<gsPreset> presets { get; set; }
    }
}
