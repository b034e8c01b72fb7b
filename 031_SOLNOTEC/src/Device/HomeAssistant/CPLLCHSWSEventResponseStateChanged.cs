/*
 * Binds a websocket state-change event message: the message id, message type and the full event
 * payload.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHSWSEventResponseStateChanged
    {
        public CPLLCHSWSEventResponseStateChanged()
        {

        }
        int aid;
        public int id
        {
            get => aid;
            set => aid = value;
        }
        string atype;
        public string type
        {
            get => atype;
            set => atype = value;
        }
        /// <summary>
        /// JsonProperty maps the JSON key "event", a C# keyword, onto e.
        /// </summary>
        CPLLCHSWSEvent _event;
        [JsonProperty("event")]
        public CPLLCHSWSEvent e
        {
            get => _event;
            set => _event = value;
        }
    }
}
