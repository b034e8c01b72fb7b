/*
 * Holds one text value, msg, as a plain property with no processing.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Device.YeeLightPro
{
    public class YLPData
    {
        private string _msg;

        public string msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
    }
}
