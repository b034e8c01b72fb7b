/*
 * Icon choice for one outlet within strData's outlet_icon list, keyed by position.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class strOutlet
    {
        // Private fields ---------------------------------------------------------------------
        private int _icon;
        private int _position;

        // Public properties ---------------------------------------------------------------------
        public int icon { get { return this._icon; } set { this._icon = value; } }
        /// <summary>
        /// position is the only link to a particular outlet, and nothing here checks its range or
        /// uniqueness.
        /// </summary>
        public int position { get { return this._position; } set { this._position = value; } }
    }
}
