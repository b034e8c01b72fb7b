using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// The names the device wrappers call the bridge by: an action (setAction) and the properties (getProperties).
    /// </summary>
    public partial class SOLNOTECBondBridge
    {
        internal bool __Issue__(IBBDevice device, string action, object arg = null) { return setAction(device, action, arg); }

        internal bool aPIPUT(IBBDevice device, string action, object arg) { return setAction(device, action, arg); }

        internal JSONBondBridgeProperties __GetProperties__(IBBDevice device) { return getProperties(device); }

        /// <summary>A wrapper's link: its state as the bridge reports it now, applied as a pushed state is.</summary>
        internal void readState(IBBDevice device)
        {
            var state = getState<JToken>(device);
            if (state != null) device.updateState(state);
        }
    }
}
