namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The licence state each paired extension shows (property "isLicensed"), which
    /// onLicenseExpired/onIsLicensed set.
    /// </summary>
    public partial class CPLLCSDKPlatformExtension
    {
        protected const string strIsLicensed = "isLicensed";

        /// <summary>
        /// The configuration builder of the extension's own step (the base's nd), as the motor
        /// extension names it.
        /// </summary>
        protected CPLLCIO _config { get { return nd; } }

        void establishLicenseProperty()
        {
            Properties[strIsLicensed] = new SOLNOTECProperty<bool>(this, strIsLicensed) { Value = isLicensed };
        }
    }
}
