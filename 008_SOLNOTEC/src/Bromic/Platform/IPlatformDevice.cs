namespace SOLNOTEC.Bromic.Platform
{
    /// <summary>
    /// A device the platform keeps by number (BromicPlatform._extensions); the remotes are paired
    /// through the gateway protocol instead, so nothing is kept under it yet.
    /// </summary>
    public interface IPlatformDevice
    {
    }
}
