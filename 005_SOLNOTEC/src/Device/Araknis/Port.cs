namespace SOLNOTEC.Device.Araknis
{
    /// <summary>
    /// One switch port as the device reads it: its 1-based number, its description, its PoE state.
    /// </summary>
    public class Port
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public bool Powered { get; set; }
        /// <summary>Set while a switch command for this port runs.</summary>
        public bool Changed { get; set; }
        /// <summary>Shown on the tile; a filter hides the ports it leaves out.</summary>
        public bool Display { get; set; } = true;

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", Number, Name, Powered ? "on" : "off");
        }
    }
}
