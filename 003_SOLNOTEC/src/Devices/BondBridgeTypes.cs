namespace SOLNOTEC.Devices
{
    /// <summary>The kinds of device a bridge reports (SOLNOTECBondBridge.parseType).</summary>
    public enum BondBridgeDeviceTypes
    {
        device,
        fan,
        fireplace,
        shades,
        light,
        bidet,
        smartSwitch,
        heater
    }

    /// <summary>The light features of a fan or fireplace, each its own light device.</summary>
    public enum BondBridgeLightFeature
    {
        light,
        upLight,
        downLight
    }

    /// <summary>What a REST path addresses; ToStringExtension gives the path segment.</summary>
    public enum ObjectType
    {
        bridge,
        group,
        device
    }

    public static class ObjectTypeExtensions
    {
        /// <summary>bridge is the path's root (the client's base address, /v2/), group and device the collection before
        /// the ID; the paths stay relative to that base (devices/{id}).</summary>
        public static string ToStringExtension(this ObjectType type)
        {
            switch (type)
            {
                case ObjectType.group: return "groups";
                case ObjectType.device: return "devices";
                default: return string.Empty;
            }
        }
    }
}
