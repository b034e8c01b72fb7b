/*
 * Groups four values, p, c, ct and b, as plain properties with no logic. c is a long and ct and b
 * are ints; each defaults to zero or false.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Device.YeeLightPro
{
    public class YLPLamp
    {
        private bool _p;
        private long _c;
        private int _ct;
        private int _b;

        public bool p
        {
            get { return _p; }
            set { _p = value; }
        }
        public long c
        {
            get { return _c; }
            set { _c = value; }
        }
        public int ct
        {
            get { return _ct; }
            set { _ct = value; }
        }
        public int b
        {
            get { return _b; }
            set { _b = value; }
        }
    }
}
