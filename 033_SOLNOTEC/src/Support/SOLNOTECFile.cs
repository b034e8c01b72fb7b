using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = @"/user/Data/ThirdParty/SOLNOTEC/logs/";

        /// <summary>
        /// Creates the data folder and its logs subfolder when either does not yet exist.
        /// </summary>
        public static void checkDirectory()
        {
            var _dirSOLNOTEC = new DirectoryInfo(getSOLNOTECDirectory);
            if (_dirSOLNOTEC.Exists && Directory.Exists(getSOLNOTECLogger)) return;
            var _dirLogger = new DirectoryInfo(getSOLNOTECLogger);
            // Creating the logs folder also creates its parent, so the next line usually finds the
            // data folder already there.
            if (!_dirLogger.Exists) _dirLogger.Create();
            if (!_dirSOLNOTEC.Exists) _dirSOLNOTEC.Create();
        }
    }
}
