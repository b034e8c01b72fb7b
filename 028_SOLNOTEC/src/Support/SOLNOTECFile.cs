/*
 * Holds the driver's data and log directory paths and creates both directories when either is
 * missing.
 */
using System.IO;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// File tasks.
    /// </summary>
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";

        /// <summary>
        /// Constructor.
        /// </summary>
        public SOLNOTECFile()
        { }

        /// <summary>
        /// Check if directory exists, then create if not.
        /// </summary>
        public static void checkDirectory()
        {
            var solnotecDir = new DirectoryInfo(getSOLNOTECDirectory);
            // Returns early only when both directories already exist.
            if (solnotecDir.Exists && Directory.Exists(getSOLNOTECLogger)) return;

            var loggerDir = new DirectoryInfo(getSOLNOTECLogger);
            if (!loggerDir.Exists)
            {
                // Creating the logs directory also creates its parent. solnotecDir.Exists keeps
                // the value cached earlier, so the next Create may run on a directory that already
                // exists, where it does nothing.
                loggerDir.Create();
            }

            if (!solnotecDir.Exists)
            {
                solnotecDir.Create();
            }
        }
    }
}
