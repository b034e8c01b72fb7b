/*
 * Wraps an entity list reply: the message id, message type, success flag and the list of entity
 * records.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHAEntitiesWS
    {
        public CPLLCHAEntitiesWS()
        {

        }
        public int id { get; set; }
        public string type { get; set; }
        public bool success { get; set; }
        public List<CPLLCHAEWSResult> result { get; set; }  
    }
}
