namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Where a device stands or moves, as 003's device wrappers report it. Its callers spell the members three ways
    /// (Open/Closed for fans and fireplaces, open/closed for switches, opened/closed/stopped for shades), so each
    /// spelling is here.
    /// </summary>
    public enum SOLNOTECMoveState
    {
        Open,
        Closed,
        open,
        closed,
        opened,
        stopped
    }

    public partial class SOLNOTECBaseDevice
    {
        /// <summary>Where the device stands or moves, as its last report or command left it.</summary>
        public SOLNOTECMoveState state { get; set; }

        /// <summary>The device has read its capabilities and first state.</summary>
        public bool isInitialized { get; set; }
    }

    public partial class SOLNOTECLightDevice
    {
        /// <summary>The device's units of intensity, hue and saturation against the 0.0 - 1.0 range (Isdk, Hsdk, Ssdk).</summary>
        public SOLNOTECScale IScale { get; set; } = new SOLNOTECScale();
        public SOLNOTECScale HScale { get; set; } = new SOLNOTECScale();
        public SOLNOTECScale SScale { get; set; } = new SOLNOTECScale();

        /// <summary>The colour temperature range (kelvin) the light takes.</summary>
        public SOLNOTECRange cct { get; set; } = new SOLNOTECRange();
    }
}
