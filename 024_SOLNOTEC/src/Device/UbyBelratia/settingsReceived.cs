/*
 * Pairs a type string with a strData settings object; data stays null until it is assigned, so
 * check it before reading any setting.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class settingsReceived
    {
        // Private fields ---------------------------------------------------------------------
        private strData _data;
        private string _type;

        // Public properties ---------------------------------------------------------------------
        public strData data { get { return this._data; } set { this._data = value; } }
        public string type { get { return this._type; } set { this._type = value; } }
    }
}
