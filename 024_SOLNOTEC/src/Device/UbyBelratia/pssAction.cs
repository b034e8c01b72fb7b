/*
 * Pairs an action string with a pssShower built from a Preset; pssTrigger wraps it as its data.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class pssAction
    {
        // Private fields ---------------------------------------------------------------------
        private string _action;
        private pssShower _params;

        // Public properties ---------------------------------------------------------------------
        public pssAction(string action, Preset preset)
        {
            act = action;
            // The shower is built once here, so prms is a snapshot of the preset at construction
            // time; a null preset throws as soon as pssShower reads its fields.
            prms = new pssShower(preset);
        }
        [Newtonsoft.Json.JsonProperty("action")]
        public string act { get { return this._action; } set { this._action = value; } }
        [Newtonsoft.Json.JsonProperty("params")]
        public pssShower prms { get { return this._params; } set { this._params = value; } }
    }
}
