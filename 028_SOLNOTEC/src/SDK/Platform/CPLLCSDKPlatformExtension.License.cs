namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The name 028's motor extension gives the paired-device base's configuration builder.
    /// </summary>
    public partial class CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// The configuration builder of the extension's own step (the base's nd), as the motor
        /// extension names it.
        /// </summary>
        protected CPLLCIO _config { get { return nd; } }
    }
}
