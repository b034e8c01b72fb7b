namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The licence state each paired extension shows (property "isLicensed"), which
    /// onLicenseExpired/onIsLicensed set, and the names 028's tiles give the base's state.
    /// </summary>
    public partial class CPLLCSDKPlatformExtension
    {
        protected const string strIsLicensed = "isLicensed";

        /// <summary>The platform the extension is paired on (the base's _owner), as 028's tiles name it.</summary>
        protected CPLLCSDKPlatform owner { get { return _owner; } set { _owner = value; } }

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
