/*
 * Three nullable ints, h, s and v, read as a nested object. Any of them may be null on its own,
 * and no range is enforced on them.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeHSV
    {
        private int? _h;
        private int? _s;
        private int? _v;

        public JSONBondBridgeHSV() {}

        public int? h
        {
            get { return this._h; }
            set { this._h = value; }
        }

        public int? s
        {
            get { return this._s; }
            set { this._s = value; }
        }

        public int? v
        {
            get { return this._v; }
            set { this._v = value; }
        }
    }
}
