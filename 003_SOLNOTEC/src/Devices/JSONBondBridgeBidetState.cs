/*
 * Holds a single nullable power value, so an absent key stays null instead of reading as 0.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeBidetState
    {
        private int? _power;

        public JSONBondBridgeBidetState() {}

        public int? power
        {
            get { return this._power; }
            set { this._power = value; }
        }
    }
}
