/*
 * A minimal state snapshot with nullable power, heat and timer values; a null field means the key
 * was absent when the object was filled from JSON, not a value of 0.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeGenericState
    {
        private int? _power;
        private int? _heat;
        private int? _timer;

        public JSONBondBridgeGenericState() {}

        public int? power
        {
            get { return this._power; }
            set { this._power = value; }
        }

        public int? heat
        {
            get { return this._heat; }
            set { this._heat = value; }
        }

        public int? timer
        {
            get { return this._timer; }
            set { this._timer = value; }
        }
    }
}
