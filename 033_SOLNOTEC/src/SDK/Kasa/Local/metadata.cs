namespace SOLNOTEC.SDK.Kasa.Local
{
    /// <summary>
    /// The Kasa platform's id, its start and licence texts, and the key of the property that shows the licence.
    /// </summary>
    public static class metadata
    {
        public const string PlatformID = "$root";
        public const string platformStarted = "Kasa platform started (testing: {0})";
        public const string platformInit = "Kasa platform initialising";
        public const string licenseStatus = "Kasa licence: {0}";
        public const string License = "the Kasa platform is not licensed";
        public const string isLicensed = SOLNOTEC.SDK.Platform.SOLNOTECCode.PROP_SERVICE_STATUS_OK;
    }
}
