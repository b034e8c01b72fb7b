/*
 * Holds one entity record from a Home Assistant websocket entity list reply; property names match
 * the JSON keys, and device_id ties the entity to a device record's id.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAEWSResult
    {
        public CPLLCHAEWSResult()
        {

        }
        /// <summary>
        /// area_id, hidden_by and icon are typed object, so null or any JSON value binds without a
        /// type error.
        /// </summary>
        public object area_id { get; set; }
        public CPLLCHAEWSCat categories { get; set; }
        public string config_entry_id { get; set; }
        public string device_id { get; set; }
        public string disabled_by { get; set; }
        public string entity_category { get; set; }
        public string entity_id { get; set; }
        public bool has_entity_name { get; set; }
        public object hidden_by { get; set; }
        public object icon { get; set; }
        public string id { get; set; }
        public List<string> labels { get; set; }
        public string name { get; set; }
        public Options options { get; set; }
        public string original_name { get; set; }
        public string platform { get; set; }
        public string translation_key { get; set; }
        public string unique_id { get; set; }
    }
}
