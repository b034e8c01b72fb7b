/*
 * Outer wrapper for a preset command: a fixed type string plus a pssAction built from the given
 * action and preset.
 */
using SOLNOTEC.Extensions;

namespace SOLNOTEC.Device.UbyBelratia
{
    public class pssTrigger
    {
        // Private fields ---------------------------------------------------------------------
        private string _type;
        private pssAction _data;

        // Public properties ---------------------------------------------------------------------
        public pssTrigger(string action, Preset preset)
        {
            // type does not depend on the arguments, so every trigger gets the same value.
            type = t.cj(-979998915); // shower_control
            data = new pssAction(action, preset);
        }
        public string type { get { return this._type; } set { this._type = value; } }
        public pssAction data { get { return this._data; } set { this._data = value; } }
    }
}
