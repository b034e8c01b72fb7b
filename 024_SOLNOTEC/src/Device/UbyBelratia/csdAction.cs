/*
 * JSON binding for an action message: an action name plus its parameters.
 */
using Newtonsoft.Json;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class csdAction
    {
        [JsonProperty("action")] public string action { get; set; }
        /// <summary>
        /// Maps the JSON key params onto prms, since params is a reserved C# keyword.
        /// </summary>
        [JsonProperty("params")] public csdParams prms { get; set; }
    }

}
