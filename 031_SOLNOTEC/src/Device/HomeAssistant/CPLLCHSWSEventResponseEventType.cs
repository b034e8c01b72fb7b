/*
 * Binds a websocket event message whose event object carries only event_type, alongside the
 * message id and type.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHSWSEventResponseEventType
    {
        public CPLLCHSWSEventResponseEventType()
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
        /// "event" is a C# keyword, so the property is named e and JsonProperty maps the key.
        /// </summary>
        CPLLCHSWSEventType _event;
        [JsonProperty("event")]
        public CPLLCHSWSEventType e
        {
            get => _event;
            set => _event = value;
        }
    }
}
