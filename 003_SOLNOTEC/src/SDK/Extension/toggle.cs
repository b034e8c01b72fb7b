namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Used expose setting json data for OCS status feedback (on, off, transition)
    /// </summary>
    public class toggle
    {
        /// <summary>
        /// state is on or off, units is a transition amount, and feedback marks values reported by
        /// the device.
        /// </summary>
        private bool _state;
        private long _units;
        private bool _feedback;

        public bool state { get => _state; set => _state = value; }
        public long units { get => _units; set => _units = value; }
        public bool feedback { get => _feedback; set => _feedback = value; }
    }
}
