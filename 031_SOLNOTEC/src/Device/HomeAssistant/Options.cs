/*
 * Maps a JSON object with the keys conversation, cloud.google_assistant, cloud.alexa, sensor and
 * sensor.private onto typed members through Newtonsoft.Json.
 */
using Newtonsoft.Json;
namespace SOLNOTEC.Device.HomeAssistant{
    public class Options {
        private CPLLCHAEWSConv _myConversation;
        private CPLLCHAEWSGoogle _myGoogle;
        private CPLLCHAEWSAlexa _myAlexa;
        private CPLLCHAEWSSensor _mySensor;
        private CPLLCHAEWSSensorP _mySensorP;
        public Options() {}
        public CPLLCHAEWSConv conversation { get { return _myConversation; } set { _myConversation = value; } }
        /// <summary>
        /// JsonProperty carries the dotted keys, which cannot be C# identifiers. conversation and
        /// sensor need no attribute because their property names match their keys. A key absent
        /// from the JSON leaves its member null.
        /// </summary>
        [JsonProperty("cloud.google_assistant")]
        public CPLLCHAEWSGoogle cloudgoogle_assistant { get { return _myGoogle; } set { _myGoogle = value; } }
        [JsonProperty("cloud.alexa")]
        public CPLLCHAEWSAlexa cloudalexa { get { return _myAlexa; } set { _myAlexa = value; } }
        public CPLLCHAEWSSensor sensor { get { return _mySensor; } set { _mySensor = value; } }
        [JsonProperty("sensor.private")]
        public CPLLCHAEWSSensorP sensorprivate { get { return _mySensorP; } set { _mySensorP = value; } }
    }
}
