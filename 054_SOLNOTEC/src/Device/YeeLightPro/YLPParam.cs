/*
 * A typed group of node parameter fields: two flags (p and o), four integers (l, ct, c and m) and
 * a text state. Each is a plain get/set over its backing field, in contrast to the untyped
 * dictionary that YLPNode.p and YLPScene.p use.
 */
namespace SOLNOTEC.Device.YeeLightPro
    {
    public class YLPParam
        {
        /// <summary>
        /// No range checks apply: any value given is stored as it is, and a field never set keeps
        /// its default (false, 0 or null).
        /// </summary>
        private bool _p;

        public bool p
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

        private int _l;

        public int l
            {
            get
                {
                return _l;
                }

            set
                {
                _l = value;
                }
            }

        private int _ct;

        public int ct
            {
            get
                {
                return _ct;
                }

            set
                {
                _ct = value;
                }
            }

        private int _c;

        public int c
            {
            get
                {
                return _c;
                }

            set
                {
                _c = value;
                }
            }

        private int _m;

        public int m
            {
            get
                {
                return _m;
                }

            set
                {
                _m = value;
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

        private string _state;

        public string state
            {
            get
                {
                return _state;
                }

            set
                {
                _state = value;
                }
            }
        }
    }
