/*
 * JSON message pairing a type string with a list of csdPreset entries.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class csdTypePreset
    {
        public string type { get; set; }
        public List<csdPreset> data { get; set; }
    }
}
