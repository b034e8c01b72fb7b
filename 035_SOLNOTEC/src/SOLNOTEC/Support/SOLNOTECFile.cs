/*
 * Holds fixed path constants for the SOLNOTEC data and log folders. It also creates a directory,
 * and that directory's parent, when they are missing.
 */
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

        public static void checkDirectory()
        {
            // The parent is created before the child, and both checks happen only when the child
            // is missing.
            DirectoryInfo directory = new DirectoryInfo(Strings.message0);
            if (!directory.Exists)
            {
                DirectoryInfo parentDirectory = new DirectoryInfo(Strings.message4);
                if (!parentDirectory.Exists) parentDirectory.Create();
                if (!directory.Exists) directory.Create();
            }
        }

    }
}
