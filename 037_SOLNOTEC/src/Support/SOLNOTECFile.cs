using System.IO;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = @"/user/Data/ThirdParty/SOLNOTEC/logs/";

        /// <summary>
        /// Makes sure the data folder exists, creating the parent first in case neither exists.
        /// </summary>
        public static void checkDirectory()
        {
            DirectoryInfo di1 = new DirectoryInfo(@"/user/Data/ThirdParty/SOLNOTEC/");
            // Nothing to do when the folder already exists.
            if (di1.Exists)
            {
                // platform and base dirs exist
                return;
            }
            DirectoryInfo di2 = new DirectoryInfo(@"/user/Data/ThirdParty");
            if (!di2.Exists)
            {
                // The parent is created first, so the last level can be made on its own.
                di2.Create();
            }
            if (!di1.Exists)
            {
                di1.Create();
            }
        }
    }
}
