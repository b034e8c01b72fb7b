namespace SOLNOTEC.Device.Araknis
{
    /// <summary>
    /// A pending power cycle: the port switched off, and the seconds until it is switched on again.
    /// </summary>
    public class Cycle
    {
        public Port Outlet { get; set; }
        public int Seconds { get; set; }

        public Cycle(Port outlet, int seconds)
        {
            Outlet = outlet;
            Seconds = seconds;
        }
    }
}
