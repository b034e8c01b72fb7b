/*
 * Carries one node's part of an outgoing set command. YLPLight.SendSet fills id and nt from the
 * light, delay with 0, duration with the light's TT, and set with the parameter dictionary. It
 * travels inside the nodes list of a YLPSet.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.YeeLightPro
    {
    public class YLPNodeSet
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

        private int _nt;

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

        /// <summary>
        /// A long here; SendSet fills it from the light's TT.
        /// </summary>
        private long _duration;

        public long duration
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

        private Dictionary<string, object> _set;

        /// <summary>
        /// Keys are CPLLCYLProP names such as POWER_STATE, BRIGHTNESS, RGB or TEMP. Because this is
        /// a dictionary, each key appears at most once.
        /// </summary>
        public Dictionary<string, object> set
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
