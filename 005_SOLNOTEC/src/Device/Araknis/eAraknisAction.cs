namespace SOLNOTEC.Device.Araknis
{
    /// <summary>
    /// What a port command does to the port's PoE.
    /// </summary>
    public enum eAraknisAction
    {
        on,
        off,
        cycle
    }
}
