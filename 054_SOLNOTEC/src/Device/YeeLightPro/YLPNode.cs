/*
 * Holds one node as read from JSON with Newtonsoft.Json. YLPLight reads id, nt, n, type and pid in
 * initializeDevice, and the parameter map p in updateDevice. Properties bind to JSON keys of the
 * same name, except that p binds to "params" and key is excluded. Every property is a plain
 * get/set with no checks, so absent parts stay null or 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SOLNOTEC.Device.YeeLightPro
    {
    /// <summary>
    /// Generic Node
    /// </summary>
    public class YLPNode
        {
        private int _id;

        /// <summary>
        /// Numeric node id; key renders it as decimal text, so 12 becomes "12".
        /// </summary>
        public int id
            {
            get
                {
                return _id;
                }

            set
                {
                _id = value;
                }
            }

        /// <summary>
        /// The node's id as text, matched with a device's Key; not part of the JSON.
        /// </summary>
        [JsonIgnore]
        public string key
            {
            get
                {
                return string.Format("{0}", id);
                }
            }

        private int _nt;

        /// <summary>
        /// Copied into YLPLight.nt and echoed back in that light's set commands.
        /// </summary>
        public int nt
            {
            get
                {
                return _nt;
                }

            set
                {
                _nt = value;
                }
            }

        private string _n;

        /// <summary>
        /// Display name; initializeDevice copies it into the light's Name.
        /// </summary>
        public string n
            {
            get
                {
                return _n;
                }

            set
                {
                _n = value;
                }
            }

        private int _type;

        /// <summary>
        /// Capability level read by initializeDevice. Values 1 to 4 enable progressively more of
        /// dimming, colour temperature and colour, and other values change no flag.
        /// </summary>
        public int type
            {
            get
                {
                return _type;
                }

            set
                {
                _type = value;
                }
            }

        private string _fv;

        public string fv
            {
            get
                {
                return _fv;
                }

            set
                {
                _fv = value;
                }
            }

        private int _pid;

        /// <summary>
        /// Product id; the light stores its text as Model unless it is one of the two ids given a
        /// name.
        /// </summary>
        public int pid
            {
            get
                {
                return _pid;
                }

            set
                {
                _pid = value;
                }
            }

        private int _pt;

        public int pt
            {
            get
                {
                return _pt;
                }

            set
                {
                _pt = value;
                }
            }

        private Dictionary<string, object> _p;

        /// <summary>
        /// Parameter map keyed by CPLLCYLProP names such as BRIGHTNESS or POWER_STATE. Values are
        /// held as plain objects, so YLPLight reads them through hasParameter and
        /// getValue&lt;T&gt;.
        /// </summary>
        [JsonProperty("params")]
        public Dictionary<string,object> p
            {
            get
                {
                return _p;
                }

            set
                {
                _p = value;
                }
            }

        private List<YLPScene> _scenes;

        /// <summary>
        /// Scenes for this node, each carrying its own "params" map.
        /// </summary>
        public List<YLPScene> scenes
            {
            get
                {
                return _scenes;
                }

            set
                {
                _scenes = value;
                }
            }

        private string _value;

        public string value
            {
            get
                {
                return _value;
                }

            set
                {
                _value = value;
                }
            }

        private bool _o;

        public bool o
            {
            get
                {
                return _o;
                }

            set
                {
                _o = value;
                }
            }

        private int _duration;

        public int duration
            {
            get
                {
                return _duration;
                }

            set
                {
                _duration = value;
                }
            }

        private int _delay;

        public int delay
            {
            get
                {
                return _delay;
                }

            set
                {
                _delay = value;
                }
            }

        private YLPSet _set;

        /// <summary>
        /// Nested set command of the same shape that YLPLight.SendSet sends.
        /// </summary>
        public YLPSet set
            {
            get
                {
                return _set;
                }

            set
                {
                _set = value;
                }
            }
        }
    }
