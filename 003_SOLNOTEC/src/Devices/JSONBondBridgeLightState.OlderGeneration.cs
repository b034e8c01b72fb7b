/*
 * Holds a light's state as plain int properties with no logic; every value starts at 0 and is
 * stored exactly as set.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeLightState
    {
		int _light;
		int _brightness;
		int _up_light;
		int _down_light;
		/// <summary>
		/// hue, saturation and color_temp accept any int, and no range is enforced here, so any
		/// limits must be applied by whoever sets them.
		/// </summary>
		int _hue;
		int _saturation;
		int _color_temp;


		public JSONBondBridgeLightState() { }

		public int light
		{
			get { return this._light; }
			set { this._light = value; }
		}
		public int brightness
		{
			get { return this._brightness; }
			set { this._brightness = value; }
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
		public int hue
		{
			get { return this._hue; }
			set { this._hue = value; }
		}
		public int saturation
		{
			get { return this._saturation; }
			set { this._saturation = value; }
		}
		public int color_temp
		{
			get { return this._color_temp; }
			set { this._color_temp = value; }
		}
	}
}
