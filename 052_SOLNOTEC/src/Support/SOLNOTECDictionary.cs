namespace SOLNOTEC.Support
{
    /// <summary>The configuration step ids of the TCP listener extension.</summary>
    public static class SOLNOTECDictionary
    {
        public const string setup = "setup";
        public const string configuration = "configuration";
        public const string API = "API";
    }
}
