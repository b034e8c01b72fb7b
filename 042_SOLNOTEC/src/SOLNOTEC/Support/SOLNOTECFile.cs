/*
 * Names the SOLNOTEC data and log directories and ensures the data directory exists, creating its
 * /user/Data/ThirdParty/ parent first if that is missing.
 */
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";

        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";

        public static void checkDirectory()
        {
            // directory path
            DirectoryInfo cllcDI = new DirectoryInfo(getSOLNOTECDirectory);
            // Nothing is created when the directory is already there.
            if (cllcDI.Exists) return;

            // create directory, if does not exist
            DirectoryInfo thirdDI = new DirectoryInfo("/user/Data/ThirdParty/");
            if (!thirdDI.Exists) thirdDI.Create();

            if (!cllcDI.Exists) cllcDI.Create();
        }
    }
}
