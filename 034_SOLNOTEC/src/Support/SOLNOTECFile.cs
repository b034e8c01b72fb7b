/*
 * Holds the vendor data and log directory paths, and creates the data directory if it is missing.
 */
using System.IO;

namespace SOLNOTEC.Support
{
    public class  SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";


        public static void checkDirectory()
        {
            var solnotecDirectoryInfo = new DirectoryInfo(getSOLNOTECDirectory);
            if(solnotecDirectoryInfo.Exists) return;

            // The ThirdParty parent is created before the vendor folder below it.
            var userDataThirdPartyDirectory = new DirectoryInfo("/user/Data/ThirdParty/");
            if (!userDataThirdPartyDirectory.Exists) userDataThirdPartyDirectory.Create();
            if(!solnotecDirectoryInfo.Exists) solnotecDirectoryInfo.Create();

        }
    }
}
