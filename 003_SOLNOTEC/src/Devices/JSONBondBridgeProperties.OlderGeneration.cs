/*
 * Holds a device's capability flags and limits as plain properties with no logic. Numbers default
 * to 0 and flags to false, so a key missing from the input reads as a zero limit or an absent
 * feature.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeProperties
    {
		/// <summary>
		/// The max_ limits are stored as given, and no state value is checked against them in this
		/// class.
		/// </summary>
		int _max_speed;
		int _max_flame;
		int _max_fpfan_speed;
		int _max_position;
		/// <summary>
		/// Each feature_ flag is independent; for example, feature_brightness can be true while
		/// feature_light is false, because nothing cross-checks them.
		/// </summary>
		bool _feature_light;
		bool _feature_up_down_light;
		bool _feature_brightness;
		bool _feature_dimmable;
		bool _feature_color;
		bool _feature_color_temp;
		bool _feature_fp_fan;
		bool _feature_breeze;
		bool _feature_open;
		int _low_end_trim;
		/// <summary>
		/// max_color_temp and min_color_temp are not ordered or validated, so a minimum above the
		/// maximum is kept as it is.
		/// </summary>
		int _max_color_temp;
		int _min_color_temp;
		bool _feature_position;
		/// <summary>
		/// course_time is a bare int with no unit recorded here.
		/// </summary>
		int _course_time;
		/// <summary>
		/// Defaults to false when never set.
		/// </summary>
		bool _trust_state;


		public JSONBondBridgeProperties() { }

		public int max_speed
		{
			get { return this._max_speed; }
			set { this._max_speed = value; }
		}
		public int max_flame
		{
			get { return this._max_flame; }
			set { this._max_flame = value; }
		}
		public int max_fpfan_speed
		{
			get { return this._max_fpfan_speed; }
			set { this._max_fpfan_speed = value; }
		}
		public int max_position
		{
			get { return this._max_position; }
			set { this._max_position = value; }
		}
		public bool feature_light
		{
			get { return this._feature_light; }
			set { this._feature_light = value; }
		}
		public bool feature_up_down_light
		{
			get { return this._feature_up_down_light; }
			set { this._feature_up_down_light = value; }
		}
		public bool feature_brightness
		{
			get { return this._feature_brightness; }
			set { this._feature_brightness = value; }
		}
		public bool feature_dimmable
		{
			get { return this._feature_dimmable; }
			set { this._feature_dimmable = value; }
		}
		public bool feature_color
		{
			get { return this._feature_color; }
			set { this._feature_color = value; }
		}
		public bool feature_color_temp
		{
			get { return this._feature_color_temp; }
			set { this._feature_color_temp = value; }
		}
		public bool feature_fp_fan
		{
			get { return this._feature_fp_fan; }
			set { this._feature_fp_fan = value; }
		}
		public bool feature_breeze
		{
			get { return this._feature_breeze; }
			set { this._feature_breeze = value; }
		}
		public bool feature_open
		{
			get { return this._feature_open; }
			set { this._feature_open = value; }
		}
		public int low_end_trim
		{
			get { return this._low_end_trim; }
			set { this._low_end_trim = value; }
		}
		public int max_color_temp
		{
			get { return this._max_color_temp; }
			set { this._max_color_temp = value; }
		}
		public int min_color_temp
		{
			get { return this._min_color_temp; }
			set { this._min_color_temp = value; }
		}
		public bool feature_position
		{
			get { return this._feature_position; }
			set { this._feature_position = value; }
		}
		public int course_time
		{
			get { return this._course_time; }
			set { this._course_time = value; }
		}
		public bool trust_state
        {
			get { return this._trust_state; }
			set { this._trust_state = value; }
        }
	}
}
