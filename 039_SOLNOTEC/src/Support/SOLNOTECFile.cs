/*
 * Holds the driver's data and log directory paths, and creates the data directory, plus its parent
 * if needed, when it is absent.
 */
using System.IO;

namespace SOLNOTEC.Support {
    public class SOLNOTECFile {
        /// <summary>
        /// Both paths end in a slash, so file names can be appended directly, and the logs path is
        /// never created here.
        /// </summary>
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = @"/user/Data/ThirdParty/SOLNOTEC/logs/";

        public static void checkDirectory() {
            DirectoryInfo directory = new DirectoryInfo(getSOLNOTECDirectory);
            if (directory.Exists) return;

            DirectoryInfo parentDirectory = directory.Parent;
            if (!parentDirectory.Exists) {
                parentDirectory.Create();
            }
            if (!directory.Exists) {
                directory.Create();
            }
        }
    }
}
