/*
 * Holds one entity's state snapshot: the value as text, free-form attributes, change times as
 * strings and the context.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAState
    {
        public CPLLCHAState()
        {

        }
        public string entity_id { get; set; }
        public string state { get; set; }
        public Dictionary<string,object> attributes { get; set; }
        public string last_changed { get; set; }
        public string last_updated { get; set; }
        public CPLLCHAContext context { get; set; }

        /// <summary>
        /// attributes must be set first; light.x in state on with three attributes gives "light.x
        /// (on) x3".
        /// </summary>
        public override string ToString()
        {
            return $"{entity_id} ({state}) x{attributes.Count:n0}";
        }
    }
}
