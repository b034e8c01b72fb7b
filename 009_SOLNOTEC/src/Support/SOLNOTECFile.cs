/*
 * Names the fixed data folder used by the support classes and creates it when needed.
 * checkDirectory returns at once if the SOLNOTEC folder exists; otherwise it creates the
 * ThirdParty parent first, then the SOLNOTEC folder.
 */
using System.Collections.Concurrent;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        const string getTPDirectory = @"/user/Data/ThirdParty/";
        public static void checkDirectory()
        {
            var SOLNOTECDirectoryInfo = new DirectoryInfo(getSOLNOTECDirectory);
            if( SOLNOTECDirectoryInfo.Exists ) return;
            var TPDirectoryInfo = new DirectoryInfo(getTPDirectory);
            if(!TPDirectoryInfo.Exists) TPDirectoryInfo.Create();
            if (!SOLNOTECDirectoryInfo.Exists) SOLNOTECDirectoryInfo.Create();
        }

    }
}
