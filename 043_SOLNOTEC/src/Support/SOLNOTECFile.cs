using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = @"/user/Data/ThirdParty/SOLNOTEC/logs/";

        public SOLNOTECFile()
        {
        }

        /// <summary>
        /// The ThirdParty parent is created first, then the SOLNOTEC folder. The logs subfolder is
        /// not created here.
        /// </summary>
        public static void checkDirectory()
        {
            //check for existence of SOLNOTECDirectory
            DirectoryInfo dir = new DirectoryInfo(getSOLNOTECDirectory);
            if (dir.Exists) return;

            DirectoryInfo third = new DirectoryInfo(@"/user/Data/ThirdParty/");
            if (!third.Exists) third.Create();

            if(!dir.Exists) dir.Create();
        }
    }
}
