namespace SOLNOTEC.Device.Pharos
{
    /// <summary>
    /// A fixture, group, scene, timeline or trigger as SOLNOTECPharos addresses it: its number, and
    /// for overrides its target, colour, intensity and fade.
    /// </summary>
    public interface IPharosDevice
    {
        int Number { get; set; }
        string Target { get; set; }
        short H { get; set; }
        short S { get; set; }
        short I { get; set; }
        long TT { get; set; }
    }
}
