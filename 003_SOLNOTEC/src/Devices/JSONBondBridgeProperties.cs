/*
 * Holds a device's capability settings: upper limits for speed, flame and fan speed, feature
 * flags, color temperature and tilt bounds, and a few behavior flags. Every field is nullable, so
 * a missing key reads as null rather than 0 or false. The class keeps no link between fields,
 * stores each value as given and applies none of them itself.
 */
using System;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeProperties
    {
        private int? _max_speed;
        private int? _max_flame;
        private int? _max_fpfan_speed;
        /// <summary>
        /// Boolean? rather than bool, so null means the key was absent, and code must choose how to
        /// treat that case instead of assuming false.
        /// </summary>
        private Boolean? _feature_light;
        private Boolean? _feature_up_down_light;
        private Boolean? _feature_brightness;
        /// <summary>
        /// No check keeps min_color_temp at or below max_color_temp; both are stored exactly as
        /// set.
        /// </summary>
        private int? _max_color_temp;
        private int? _min_color_temp;
        /// <summary>
        /// The tilt pair works the same way: min_tilt and max_tilt are independent and unvalidated.
        /// </summary>
        private int? _min_tilt;
        private int? _max_tilt;
        private Boolean? _open_raises;
        private Boolean? _open_retracts;
        /// <summary>
        /// No unit is stated here, and the raw number is kept unchanged.
        /// </summary>
        private int? _course_time;
        /// <summary>
        /// Nullable like the other flags, so a reader has three cases to handle: null, false and
        /// true.
        /// </summary>
        private Boolean? _trust_state;

        public JSONBondBridgeProperties() {}

        public int? max_speed
        {
            get { return this._max_speed; }
            set { this._max_speed = value; }
        }

        public int? max_flame
        {
            get { return this._max_flame; }
            set { this._max_flame = value; }
        }

        public int? max_fpfan_speed
        {
            get { return this._max_fpfan_speed; }
            set { this._max_fpfan_speed = value; }
        }

        public Boolean? feature_light
        {
            get { return this._feature_light; }
            set { this._feature_light = value; }
        }

        public Boolean? feature_up_down_light
        {
            get { return this._feature_up_down_light; }
            set { this._feature_up_down_light = value; }
        }

        public Boolean? feature_brightness
        {
            get { return this._feature_brightness; }
            set { this._feature_brightness = value; }
        }

        public int? max_color_temp
        {
            get { return this._max_color_temp; }
            set { this._max_color_temp = value; }
        }

        public int? min_color_temp
        {
            get { return this._min_color_temp; }
            set { this._min_color_temp = value; }
        }

        public int? min_tilt
        {
            get { return this._min_tilt; }
            set { this._min_tilt = value; }
        }

        public int? max_tilt
        {
            get { return this._max_tilt; }
            set { this._max_tilt = value; }
        }

        public Boolean? open_raises
        {
            get { return this._open_raises; }
            set { this._open_raises = value; }
        }

        public Boolean? open_retracts
        {
            get { return this._open_retracts; }
            set { this._open_retracts = value; }
        }

        public int? course_time
        {
            get { return this._course_time; }
            set { this._course_time = value; }
        }

        public Boolean? trust_state 
        {
            get { return this._trust_state; }
            set { this._trust_state = value; }
        }
    }
}
