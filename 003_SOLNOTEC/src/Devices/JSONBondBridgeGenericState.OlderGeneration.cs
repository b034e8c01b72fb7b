/*
 * Holds a generic device's power value and two counters as plain int properties; each starts at 0
 * and none is checked.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeGenericState
    {
		int _power;
		int _counter1;
		int _counter2;


		public JSONBondBridgeGenericState() { }

		public int power
		{
			get { return this._power; }
			set { this._power = value; }
		}
		public int counter1
		{
			get { return this._counter1; }
			set { this._counter1 = value; }
		}
		public int counter2
		{
			get { return this._counter2; }
			set { this._counter2 = value; }
		}
	}
}
