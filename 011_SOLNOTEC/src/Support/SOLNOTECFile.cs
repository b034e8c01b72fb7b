/*
 * Holds the shared data directory path and creates that directory on demand, creating the
 * third-party parent directory first when it is missing.
 */
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        const string getTPDirectory = @"/user/Data/ThirdParty/";


        public static void checkDirectory()
        {
            DirectoryInfo solnotecDirectory = new DirectoryInfo(getSOLNOTECDirectory);
            if (solnotecDirectory.Exists) return;

            DirectoryInfo tpDirectory = new DirectoryInfo(getTPDirectory);
            if (!tpDirectory.Exists) tpDirectory.Create();

            if (!solnotecDirectory.Exists) solnotecDirectory.Create();
        }
    }
}
