/*
 * Data classes for the bridge's push protocol: the request body that turns broadcasting on, the
 * envelope of each pushed message, and a flat set of integer state values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// These are non-nullable ints, so any key absent from the JSON reads as 0.
    /// </summary>
    public class JSONBondBridgeBPUPState
    {
        int _power;
        public int power { get => _power; set => _power = value; }
        int _light;
        public int light { get => _light; set => _light = value; }
        int _flame;
        public int flame { get => _flame; set => _flame = value; }
        int _fpfan_power;
        public int fpfan_power { get => _fpfan_power; set => _fpfan_power = value; }
        int _fpfan_speed;
        public int fpfan_speed { get => _fpfan_speed; set => _fpfan_speed = value; }
        int _speed;
        public int speed { get => _speed; set => _speed = value; }
        int _brightness;
        public int brightness { get => _brightness; set => _brightness = value; }
        int _open;
        public int open { get => _open; set => _open = value; }
        int _close;
        public int close { get => _close; set => _close = value; }
    }

    /// <summary>
    /// The bridge class splits t on '/' and takes the second segment as the device ID, so t =
    /// "devices/abc/update" gives "abc". It then passes b, kept as a raw token, to that device's
    /// updateState.
    /// </summary>
    public class JSONBondBridgeBPUPResponse
    {
            string _B;
            public string B { get => _B; set => _B = value; }
            string _d;
            public string d { get => _d; set => _d = value; }
            string _v;
            public string v { get => _v; set => _v = value; }
            string _t;
            public string t { get => _t; set => _t = value; }
            string _i;
            public string i { get => _i; set => _i = value; }
            string _s;
            public string s { get => _s; set => _s = value; }
            string _x;
            public string x { get => _x; set => _x = value; }
            JToken _b;
            public JToken b { get => _b; set => _b = value; }
    }

    public class JSONBondBridgeBPUP
    {
        /// <summary>
        /// Defaults to true, so a new instance serializes as a request with broadcast enabled.
        /// </summary>
        private bool _broadcast = true;

        public bool broadcast { get => _broadcast; set => _broadcast = value; }
    }

}
