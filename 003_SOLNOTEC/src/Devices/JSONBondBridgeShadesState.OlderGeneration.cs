/*
 * Holds shade state. open and position are nullable, so null marks a missing value as distinct
 * from 0, while counter1, counter2 and moving fall back to 0.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeShadesState
    {
		int? _open;
		int _counter1;
		int _counter2;
		int? _position;
		/// <summary>
		/// moving is an int rather than a bool, so any value is kept.
		/// </summary>
		int _moving;


		public JSONBondBridgeShadesState() { }

		public int? open
		{
			get { return this._open; }
			set { this._open = value; }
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
		public int? position
		{
			get { return this._position; }
			set { this._position = value; }
		}
		public int moving
		{
			get { return this._moving; }
			set { this._moving = value; }
		}
	}
}
