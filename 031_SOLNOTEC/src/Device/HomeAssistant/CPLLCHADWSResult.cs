/*
 * Holds one device record from a Home Assistant websocket device list reply; property names are
 * snake_case to match the JSON keys, so Newtonsoft binds them without attributes.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHADWSResult
    {
        public CPLLCHADWSResult()
        {

        }
        /// <summary>
        /// Fields typed object, such as area_id and via_device_id, accept null or any JSON value.
        /// </summary>
        public object area_id { get; set; }
        public string configuration_url { get; set; }
        public List<string> config_entries { get; set; }
        /// <summary>
        /// connections and identifiers bind nested JSON arrays, with one inner string list per
        /// entry.
        /// </summary>
        public List<List<string>> connections { get; set; }
        public object disabled_by { get; set; }
        public string entry_type { get; set; }
        public string hw_version { get; set; }
        public string id { get; set; }
        public List<List<string>> identifiers { get; set; }
        public List<object> labels { get; set; }
        public string manufacturer { get; set; }
        public string model { get; set; }
        public string name_by_user { get; set; }
        public string name { get; set; }
        public object serial_number { get; set; }
        public string sw_version { get; set; }
        public object via_device_id { get; set; }
    }
}
