using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    /// <summary>A device (or group) behind the bridge, as the bridge client drives it.</summary>
    public interface IBBDevice
    {
        string ID { get; }
        BondBridgeEntry Device { get; }
        SOLNOTECBondBridge Owner { get; }
        bool Link();
        void updateState(JToken state);
    }

    /// <summary>A device with light features, each spun off as its own light device.</summary>
    public interface IBBLights
    {
        List<BondBridgeFeatureLight> Lights { get; }
    }
}
