/*
 * Holds the fixed data directory path used by the flag and fill-in readers, and creates that
 * directory and its parent when they do not exist yet.
 */
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        const string getTPDirectory = "/user/Data/ThirdParty/";

        public static void checkDirectory()
        {
            var di = new DirectoryInfo(SOLNOTECFile.getSOLNOTECDirectory);
            if (di.Exists) return;

            var dip = new DirectoryInfo(getTPDirectory);
            if (!dip.Exists) dip.Create();
            if (!di.Exists) di.Create();
        }
    }
}
