/*
 * Captures one light state snapshot with nullable power, brightness, up and down light and color
 * temperature values, plus a nested JSONBondBridgeHSV object for the h, s and v trio.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeLightState
    {
        private int? _power;
        private int? _light;
        private int? _brightness;
        private int? _up_light;
        private int? _down_light;
        /// <summary>
        /// No bound is enforced here; min_color_temp and max_color_temp are held in
        /// JSONBondBridgeProperties.
        /// </summary>
        private int? _color_temp;
        /// <summary>
        /// Null when the nested object is absent, so check it before reading hsv.h and the other
        /// members.
        /// </summary>
        private JSONBondBridgeHSV _hsv;

        public JSONBondBridgeLightState(){}

        public int? power
        {
            get { return this._power; }
            set { this._power = value; }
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

        public int? color_temp
        {
            get { return this._color_temp; }
            set { this._color_temp = value; }
        }

        public JSONBondBridgeHSV hsv
        {
            get { return this._hsv; }
            set { this._hsv = value; }
        }
    }
}
