/*
 * Holds a fireplace's state as plain int properties with no checks. All of them start at 0, so a
 * missing key and a 0 value look the same.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeFirePlaceState
    {
		int _power;
		int _light;
		int _flame;
		int _up_light;
		int _down_light;
		/// <summary>
		/// fpfan_power and fpfan_speed are kept apart from power, and nothing here ties them
		/// together or bounds the speed.
		/// </summary>
		int _fpfan_power;
		int _fpfan_speed;


		public JSONBondBridgeFirePlaceState() { }

		public int power
		{
			get { return this._power; }
			set { this._power = value; }
		}
		public int light
		{
			get { return this._light; }
			set { this._light = value; }
		}
		public int flame
		{
			get { return this._flame; }
			set { this._flame = value; }
		}
		public int up_light
		{
			get { return this._up_light; }
			set { this._up_light = value; }
		}
		public int down_light
		{
			get { return this._down_light; }
			set { this._down_light = value; }
		}
		public int fpfan_power
		{
			get { return this._fpfan_power; }
			set { this._fpfan_power = value; }
		}
		public int fpfan_speed
		{
			get { return this._fpfan_speed; }
			set { this._fpfan_speed = value; }
		}
	}
}
