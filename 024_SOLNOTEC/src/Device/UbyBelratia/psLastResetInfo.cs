/*
 * Holds three integer reset fields as one nested object of psRoot, which reaches it through
 * last_reset_info.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class psLastResetInfo
    {
        // Private fields ---------------------------------------------------------------------
        private int _resetReqValves;
        private int _resetValves;
        private int _resetReason;

        // Public properties ---------------------------------------------------------------------
        [Newtonsoft.Json.JsonProperty("reset-req-valves")]
        public int ResetReqValves { get { return this._resetReqValves; } set { this._resetReqValves = value; } }
        /// <summary>
        /// JsonProperty binds hyphenated JSON keys, which are not legal C# identifiers, to these
        /// PascalCase properties; a property can be renamed freely, but changing a key string
        /// breaks the mapping.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("reset-valves")]
        public int ResetValves { get { return this._resetValves; } set { this._resetValves = value; } }
        [Newtonsoft.Json.JsonProperty("reset-reason")]
        public int ResetReason { get { return this._resetReason; } set { this._resetReason = value; } }
    }
}
