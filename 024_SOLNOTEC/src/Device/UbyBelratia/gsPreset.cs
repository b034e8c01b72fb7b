/*
 * One preset as listed in gsRoot.presets. It has the same fields as csdPreset, but its outlets use
 * gsOutlet.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class gsPreset
    {
        public string greeting { get; set; }
        public int position { get; set; }
        public bool ready_pauses_water { get; set; }
        public bool ready_pushes_notification { get; set; }
        public bool ready_sounds_alert { get; set; }
        public int target_temperature { get; set; }
        public bool timer_enabled { get; set; }
        public bool timer_ends_shower { get; set; }
        public int timer_length { get; set; }
        public bool timer_sounds_alert { get; set; }
        public string title { get; set; }
        public List<gsOutlet> outlets { get; set; }
    }
}
