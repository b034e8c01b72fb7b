namespace SOLNOTEC.Device.UbyBelratia
{
    /// <summary>
    /// The shower's modes; the names are the cloud's current_mode values (parsed ignoring case).
    /// </summary>
    public enum eModes
    {
        unknown,
        off,
        adjusting,
        paused,
        almost_ready,
        ready,
        offline
    }

    public enum eErrors
    {
        none,
        invalidToken,
        invalidLicense,
        invalidSerialNumber
    }
}
