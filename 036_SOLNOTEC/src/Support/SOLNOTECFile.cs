/*
 * Makes sure the data directory exists, creating its parent first when that is missing.
 */
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = getSOLNOTECDirectory + "logs/";

        private const string getTPDirectory = "/user/Data/ThirdParty/";

        public static void checkDirectory()
        {
            var solnotec = new DirectoryInfo(getSOLNOTECDirectory);
            // Returns early when the directory already exists, so the common case costs one check.
            if (solnotec.Exists) return;

            var tp = new DirectoryInfo(getTPDirectory);
            if (!tp.Exists) tp.Create();
            if (!solnotec.Exists) solnotec.Create();
        }
    }
}
