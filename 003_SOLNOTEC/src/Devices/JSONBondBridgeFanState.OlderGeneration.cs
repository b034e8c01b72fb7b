/*
 * Holds one fan's state as plain get/set properties with no logic or validation. The property
 * names are lower case with underscores, so renaming one changes the key that a name-matching JSON
 * serializer binds to.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeFanState
    {
		/// <summary>
		/// Every int field starts at 0, so a key missing from the input reads the same as an
		/// explicit 0.
		/// </summary>
		int _power;
		int _speed;
		int _direction;
		int _light;
		int _up_light;
		int _down_light;
		int _brightness;
		int _up_light_brightness;
		int _down_light_brightness;
		/// <summary>
		/// Stays null until assigned, and no length or range is enforced on the array.
		/// </summary>
		int[] _breeze;


		public JSONBondBridgeFanState() { }

		public int power
		{
			get { return this._power; }
			set { this._power = value; }
		}
		public int speed
		{
			get { return this._speed; }
			set { this._speed = value; }
		}
		public int direction
		{
			get { return this._direction; }
			set { this._direction = value; }
		}
		public int light
		{
			get { return this._light; }
			set { this._light = value; }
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
		public int brightness
		{
			get { return this._brightness; }
			set { this._brightness = value; }
		}
		public int up_light_brightness
		{
			get { return this._up_light_brightness; }
			set { this._up_light_brightness = value; }
		}
		public int down_light_brightness
		{
			get { return this._down_light_brightness; }
			set { this._down_light_brightness = value; }
		}
		public int [] breeze
		{
			get { return this._breeze; }
			set { this._breeze = value; }
		}
	}
}
