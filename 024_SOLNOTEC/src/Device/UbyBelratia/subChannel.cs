/*
 * Message with an event name and a typed scData payload; the JsonProperty on evt is needed because
 * event is a C# keyword.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class subChannel
    {
        // Private fields ---------------------------------------------------------------------
        private string _event;
        private scData _data;
        
        // Public properties ---------------------------------------------------------------------
        [Newtonsoft.Json.JsonProperty("event")]
        public string evt { get { return this._event; } set { this._event = value; } }
        /// <summary>
        /// Unlike in pushStateEvent, data here is an object, not a string.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("data")]
        public scData data { get { return this._data; } set { this._data = value; } }
    }
}
