/*
 * Captures one fan state snapshot in which every value is nullable, so a key missing from the
 * parsed JSON stays null and can be told apart from an explicit 0. The class only stores values
 * and checks none of them. Nothing here holds speed within any range, and the max_speed field in
 * JSONBondBridgeProperties is not consulted.
 */
using System;
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeFanState
    {
        private int? _power;
        private int? _speed;
        private int? _direction;
        private int? _light;
        private int? _up_light;
        private int? _down_light;
        private int? _brightness;
        private int? _up_light_brightness;
        private int? _down_light_brightness;
        /// <summary>
        /// A JSON array of numbers read as a Double array; it is null when absent, and this class
        /// fixes no length for it.
        /// </summary>
        private Double[] _breeze;
        /// <summary>
        /// Nullable like the rest, so test HasValue before reading Value, because reading Value
        /// when it is null throws InvalidOperationException.
        /// </summary>
        private int? _timer;

        public JSONBondBridgeFanState() {}

        public int? power
        {
            get { return this._power; }
            set { this._power = value; }
        }

        public int? speed
        {
            get { return this._speed; }
            set { this._speed = value; }
        }

        public int? direction
        {
            get { return this._direction; }
            set { this._direction = value; }
        }

        public int? light
        {
            get { return this._light; }
            set { this._light = value; }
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

        public int? brightness
        {
            get { return this._brightness; }
            set { this._brightness = value; }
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

        public Double[] breeze
        {
            get { return this._breeze; }
            set { this._breeze = value; }
        }

        public int? timer
        {
            get { return this._timer; }
            set { this._timer = value; }
        }
    }
}
