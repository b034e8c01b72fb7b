/*
 * Makes sure the fixed data folder and its logs subfolder both exist on disk.
 */
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";

        public SOLNOTECFile()
        { }

        /// <summary>
        /// Creates the base folder and its logs folder when either is missing.
        /// </summary>
        public static void checkDirectory()
        {
            DirectoryInfo baseDirectory = new DirectoryInfo(SOLNOTECFile.getSOLNOTECDirectory);
            if (baseDirectory.Exists == false || Directory.Exists(SOLNOTECFile.getSOLNOTECLogger) == false)
            {
                DirectoryInfo logDirectory = new DirectoryInfo(SOLNOTECFile.getSOLNOTECLogger);
                // Creating the logs folder also creates a missing base folder, since
                // DirectoryInfo.Create makes every missing parent.
                if (logDirectory.Exists == false)
                {
                    logDirectory.Create();
                }
                // This Exists value was read before the logs folder was made, so Create may run on
                // a folder that now exists, and in that case it does nothing.
                if (baseDirectory.Exists == false)
                {
                    baseDirectory.Create();
                }
            }
        }
    }
}
