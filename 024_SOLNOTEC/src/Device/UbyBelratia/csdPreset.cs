/*
 * JSON binding for one preset: its timer, alerts, target temperature, texts and outlets.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class csdPreset
    {
        public bool timer_enabled { get; set; }
        public bool ready_pushes_notification { get; set; }
        public int position { get; set; }
        public bool ready_sounds_alert { get; set; }
        public bool timer_ends_shower { get; set; }
        public string title { get; set; }
        public bool ready_pauses_water { get; set; }
        public int target_temperature { get; set; }
        public int timer_length { get; set; }
        public bool timer_sounds_alert { get; set; }
        public string greeting { get; set; }
        /// <summary>
        /// Holds csdOutlet entries, which have no icon_index, unlike gsOutlet.
        /// </summary>
        public List<csdOutlet> outlets { get; set; }
    }
}
