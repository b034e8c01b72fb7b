/*
 * Holds one shades state snapshot as three nullable ints: open, position and tilt_position. A null
 * means the key was absent, and nothing here ties tilt_position to min_tilt or max_tilt.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeShadesState
    {
        private int? _open;
        private int? _position;
        private int? _tilt_position;

        public JSONBondBridgeShadesState() {}

        public int? open
        {
            get { return this._open; }
            set { this._open = value; }
        }

        public int? position
        {
            get { return this._position; }
            set { this._position = value; }
        }

        public int? tilt_position
        {
            get { return this._tilt_position; }
            set { this._tilt_position = value; }
        }
    }
}
