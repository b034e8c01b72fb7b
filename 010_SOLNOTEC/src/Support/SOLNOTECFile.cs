/*
 * Ensures the SOLNOTEC data folder exists, creating the ThirdParty parent first and then the
 * folder itself when either is missing.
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
            var solnotecDirectory = new DirectoryInfo(getSOLNOTECDirectory);
            // An existing folder means nothing to create.
            if(solnotecDirectory.Exists) return;
 
            var tpDirectory = new DirectoryInfo(getTPDirectory);
            if (!tpDirectory.Exists) 
                tpDirectory.Create();

            if (!solnotecDirectory.Exists)
                solnotecDirectory.Create();
        }
    }
}
