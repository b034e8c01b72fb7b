/*
 * Describes one callable service: its name, its description and its input fields keyed by field
 * name.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAService
    {
        public CPLLCHAService()
        {

        }
        public string name { get; set; }
        public string description { get; set; }
        public Dictionary<string, CPLLCHAField> Fields { get; set; }

        /// <summary>
        /// Fields must be set first; two fields with name x and description y give "2 x:y".
        /// </summary>
        public override string ToString()
        {
            return $"{Fields.Count:n0} {name}:{description}";
        }
    }
}
