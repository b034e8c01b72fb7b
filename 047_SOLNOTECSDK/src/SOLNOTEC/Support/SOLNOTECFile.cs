/*
 * Makes sure the SOLNOTEC data folder exists on the controller, returning at once if it does, and
 * otherwise creating the ThirdParty parent before the folder itself.
 */
using Crestron.SimplSharp;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        /// <summary>
        /// Path of the logs subfolder; checkDirectory does not create it.
        /// </summary>
        public const string getSOLNOTECLogger = getSOLNOTECDirectory + "logs/";

        public SOLNOTECFile() { }

        public static void checkDirectory()
        {
            DirectoryInfo SOLNOTECPath = new DirectoryInfo(SOLNOTECFile.getSOLNOTECDirectory);

            if (SOLNOTECPath.Exists) return;

            DirectoryInfo ThirdParty = new DirectoryInfo("/User/Data/ThirdParty");

            // The parent folder is created first, before the SOLNOTEC folder itself.
            if (!ThirdParty.Exists) ThirdParty.Create();

            if (!SOLNOTECPath.Exists) SOLNOTECPath.Create();
        }
    }
}
