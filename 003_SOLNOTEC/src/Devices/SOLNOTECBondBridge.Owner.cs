using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// What a device wrapper asks of the bridge when it links, beside setAction and getProperties: its state.
    /// </summary>
    public partial class SOLNOTECBondBridge
    {
        /// <summary>A wrapper's link: its state as the bridge reports it now, applied as a pushed state is.</summary>
        internal void readState(IBBDevice device)
        {
            var state = getState<JToken>(device);
            if (state != null) device.updateState(state);
        }
    }
}
