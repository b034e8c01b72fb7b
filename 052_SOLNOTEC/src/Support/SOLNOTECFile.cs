/*
 * Holds the SOLNOTEC data and log directory paths and creates the data directory when it is
 * missing. SOLNOTECLogger writes files only when that data directory exists, so checkDirectory has
 * to run before the logger is made or reset for file logging to happen.
 */
using System.IO;
/******************************************************************************/
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
/******************************************************************************/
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
            var SOLNOTECRoot = new DirectoryInfo(getSOLNOTECDirectory);

            if (SOLNOTECRoot.Exists)
            {
                return;
            }

            // The parent is created first, then the data directory inside it.
            var DataRoot = new DirectoryInfo(@"/user/Data/ThirdParty/");

            if (!DataRoot.Exists)
            {
                DataRoot.Create();
            }

            if (!SOLNOTECRoot.Exists)
            {
                SOLNOTECRoot.Create();
            }

            return;
        }
    }
}
