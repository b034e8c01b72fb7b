namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The lookup Platform.cs, the motor extension and SOLNOTECBroadcast read their strings
    /// through. The table itself is not in the repo; it decodes nothing and hands back the key as
    /// text, so the classes compile (README: the jobs that need these values).
    /// </summary>
    public static class HardCodedStrings
    {
        public static string Get(int key)
        {
            return key.ToString();
        }
    }
}
