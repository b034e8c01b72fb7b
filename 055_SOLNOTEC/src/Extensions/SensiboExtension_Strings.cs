/*
 * Constants for the extension. ei, en and et go to the base constructor, and the c-prefixed
 * strings are help text for the user attributes registered in establishAttributes.
 */
namespace SOLNOTEC.Extensions
{
    public partial class SensiboExtension : SOLNOTECExtensionCloud
    {
        #region Strings For Program

        private const string en = "Sensibo";
        private const string ei = "sensibo";

        private const bool et = false;

        #endregion

        #region Strings For Extension

        #region User UI

        /// <summary>
        /// These texts promise that zero turns off polling and each temperature event. The zero
        /// checks in onUpdate and the sync property follow that promise.
        /// </summary>
        private const string cSeconds = "Number of seconds between each poll. Polling will be turned off if set to zero.  The lower the number to more resources the extension will consume.";
        private const string cMin = "Minimum temperature which if the current temperature goes below will trigger the Minimum event. Leave set to zero if you do not wish to trigger the minimum temperature event.";
        private const string cMax = "Maximum temperature which if the current temperature goes above will trigger the Maximum event. Leave set to zero if you do not wish to trigger the maximum temperature event.";

        /// <summary>
        /// cAPI and cDevice describe the two values that spinUp passes to Link. cCloud goes with
        /// the URL attribute, whose default is the device's current address.
        /// </summary>
        private const string cAPI = "The Sensibo API authorization key.  This is obtained from the Sensibo account webpage. Also described in the release notes";
        private const string cCloud = "The address of the Sensibo cloud.  Leave it as it is unless told otherwise.";
        private const string cDevice = "The Sensibo Device ID.  This is obtained from the Sensibo account webpage. Also described in the release notes";
        #endregion
        #endregion
    }
}
