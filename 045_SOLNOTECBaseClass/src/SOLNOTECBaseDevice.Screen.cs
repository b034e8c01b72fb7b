namespace SOLNOTEC.BaseClass
{
    /// <summary>What 032's paired tiles set on their devices beside 036's members.</summary>
    public partial class SOLNOTECBaseDevice
    {
        /// <summary>Whether the device's tile opens a page of its own.</summary>
        public bool hasScreen { get; set; }
    }
}
