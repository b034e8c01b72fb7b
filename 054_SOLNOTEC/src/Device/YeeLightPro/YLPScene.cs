/*
 * A named scene with a numeric id and an untyped parameter map. Newtonsoft.Json binds p to the
 * "params" key, as YLPNode does for its own parameters, and YLPNode.scenes holds a list of these.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SOLNOTEC.Device.YeeLightPro
    {
    public class YLPScene
        {
        private int _id;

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

        private string _n;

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

        private Dictionary<string, object> _p;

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
        }
    }
