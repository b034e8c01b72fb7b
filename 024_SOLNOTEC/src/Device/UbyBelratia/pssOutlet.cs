/*
 * One entry in a pssShower's outlets list, filled from one outlet of a Preset.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class pssOutlet
    {
        // Private fields ---------------------------------------------------------------------
        private bool _active;
        private int _icon;
        private int _iconIndex;
        private int _position;

        // Public properties ---------------------------------------------------------------------
        public bool active { get { return this._active; } set { this._active = value; } }
        /// <summary>
        /// pssShower sets icon and icon_index from the same source value, so the two are equal for
        /// every outlet it builds.
        /// </summary>
        public int icon { get { return this._icon; } set { this._icon = value; } }
        public int icon_index { get { return this._iconIndex; } set { this._iconIndex = value; } }
        public int position { get { return this._position; } set { this._position = value; } }
    }
}
