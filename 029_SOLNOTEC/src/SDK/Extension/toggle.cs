namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Simple settings holder with no behaviour.
    /// </summary>
    public class toggle
    {
        public bool state { get; set; }
        public long units { get; set; }
        public bool feedback { get; set; }
    }
}
