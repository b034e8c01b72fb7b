namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The configuration item that carries the licence key (CPLLCIO.addLM adds it under this id).
    /// </summary>
    public static class CPL_License
    {
        public const string Key = "licenseKey";
    }
}
