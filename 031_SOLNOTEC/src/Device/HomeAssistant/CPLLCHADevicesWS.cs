/*
 * Wraps a device list reply: the message id, message type, success flag and the list of device
 * records.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHADevicesWS
    {
        public CPLLCHADevicesWS()
        {

        }
        public int id { get; set; }
        public string type { get; set; }
        public bool success { get; set; }
        public List<CPLLCHADWSResult> result { get; set; }
    }
}
