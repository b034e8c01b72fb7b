namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// What 003's shorter copy of the tri-state device adds (its shades call these): a position and tilt in the 0.0 to
    /// 1.0 range with the scale to the device's units, the flags for them, the commands taking them, and the favourite
    /// preset. Each command does nothing here until a device overrides it.
    /// </summary>
    public partial class SOLNOTECTriStateDevice
    {
        public double position { get; set; }
        public SOLNOTECScale positionScale { get; set; } = new SOLNOTECScale();
        public bool hasPosition { get; set; }
        public bool hasTilt { get; set; }
        public bool hasFavorite { get; set; }
        public double tilt { get; set; }
        public SOLNOTECCoverCat Category { get; set; }

        /// <summary>Move to a position 0.0 - 1.0.</summary>
        public virtual void setPosition(double value) { }

        /// <summary>Tilt to a position 0.0 - 1.0.</summary>
        public virtual void setTiltPosition(double value) { }

        /// <summary>Move to the device's favourite (preset) position.</summary>
        public virtual void setFavorite() { }
    }
}
