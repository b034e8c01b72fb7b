namespace SOLNOTEC.Device.YeeLightPro
    {
    /// <summary>
    /// A device on the gateway, made from a browsed node and kept up to date from its notices; Key
    /// matches it with a node's key.
    /// </summary>
    public interface IYLPro
        {
        string Key { get; }
        string Name { get; }
        void initializeDevice(YLPNode node);
        void updateDevice(YLPNode node);
        }
    }
