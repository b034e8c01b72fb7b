/*
 * Event envelope whose event, data and channel keys are bound by JsonProperty; the property is
 * named evt because event is a C# keyword.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class pushStateEvent
    {
        // Private fields ---------------------------------------------------------------------
        private string _event;
        /// <summary>
        /// data is kept as a raw string, unlike subChannel's typed data, so its contents need a
        /// second parse before use.
        /// </summary>
        private string _data;
        private string _channel;

        // Public properties ---------------------------------------------------------------------
        [Newtonsoft.Json.JsonProperty("event")]
        public string evt { get { return this._event; } set { this._event = value; } }
        [Newtonsoft.Json.JsonProperty("data")]
        public string data { get { return this._data; } set { this._data = value; } }
        [Newtonsoft.Json.JsonProperty("channel")]
        public string channel { get { return this._channel; } set { this._channel = value; } }
    }
}
