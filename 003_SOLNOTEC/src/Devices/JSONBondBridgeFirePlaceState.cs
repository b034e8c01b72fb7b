/*
 * Captures one fireplace state snapshot in which each field is a nullable int, so an absent key
 * reads as null rather than 0. The class only stores the values it is given. Besides the flame and
 * light values, it holds a separate power and speed pair under the fpfan_ prefix, kept apart from
 * the main power field so each can be set on its own.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeFirePlaceState
    {
        private int? _power;
        /// <summary>
        /// No range is enforced here, though JSONBondBridgeProperties holds a max_flame field.
        /// </summary>
        private int? _flame;
        private int? _light;
        private int? _brightness;
        private int? _up_light;
        private int? _down_light;
        private int? _up_light_brightness;
        private int? _down_light_brightness;
        /// <summary>
        /// Paired with max_fpfan_speed in JSONBondBridgeProperties, but nothing here keeps
        /// fpfan_speed within that bound.
        /// </summary>
        private int? _fpfan_power;
        private int? _fpfan_speed;
        private int? _timer;

        public JSONBondBridgeFirePlaceState() {}

        public int? power
        {
            get { return this._power; }
            set { this._power = value; }
        }

        public int? flame
        {
            get { return this._flame; }
            set { this._flame = value; }
        }

        public int? light
        {
            get { return this._light; }
            set { this._light = value; }
        }

        public int? brightness
        {
            get { return this._brightness; }
            set { this._brightness = value; }
        }

        public int? up_light
        {
            get { return this._up_light; }
            set { this._up_light = value; }
        }

        public int? down_light
        {
            get { return this._down_light; }
            set { this._down_light = value; }
        }

        public int? up_light_brightness
        {
            get { return this._up_light_brightness; }
            set { this._up_light_brightness = value; }
        }

        public int? down_light_brightness
        {
            get { return this._down_light_brightness; }
            set { this._down_light_brightness = value; }
        }

        public int? fpfan_power
        {
            get { return this._fpfan_power; }
            set { this._fpfan_power = value; }
        }

        public int? fpfan_speed
        {
            get { return this._fpfan_speed; }
            set { this._fpfan_speed = value; }
        }

        public int? timer
        {
            get { return this._timer; }
            set { this._timer = value; }
        }
    }
}
