/*
 * Makes sure the ThirdParty/SOLNOTEC data directory exists, creating the ThirdParty parent first
 * when needed. The logs path constant names a subfolder that checkDirectory does not create.
 */
using System.IO;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = @"/user/Data/ThirdParty/SOLNOTEC/logs/";

        public static void checkDirectory()
        {
            DirectoryInfo solnotecDirectory = new DirectoryInfo(@"/user/Data/ThirdParty/SOLNOTEC/");
            // If the SOLNOTEC directory already exists, the method returns before touching its
            // parent.
            if (solnotecDirectory.Exists)
            {
                // platform and base dirs exist
                return;
            }
            DirectoryInfo tpDirectory = new DirectoryInfo(@"/user/Data/ThirdParty");
            if (!tpDirectory.Exists)
            {
                tpDirectory.Create();
            }
            // Exists holds the value read at the first check, so this stays true and the directory
            // is created after its parent.
            if (!solnotecDirectory.Exists)
            {
                solnotecDirectory.Create();
            }
        }
    }
}
