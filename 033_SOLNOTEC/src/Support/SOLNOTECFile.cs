using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = @"/user/Data/ThirdParty/SOLNOTEC/logs/";

        /// <summary>
        /// Creates the data folder and its logs subfolder when the data folder does not yet exist.
        /// </summary>
        public static void checkDirectory()
        {
            var _dirSOLNOTEC = new DirectoryInfo(getSOLNOTECDirectory);
            // If the data folder already exists, a missing logs folder is not created.
            if (_dirSOLNOTEC.Exists) return;
            var _dirLogger = new DirectoryInfo(getSOLNOTECLogger);
            // Creating the logs folder also creates its parent, so the next line usually finds the
            // data folder already there.
            if (!_dirLogger.Exists) _dirLogger.Create();
            if (!_dirSOLNOTEC.Exists) _dirSOLNOTEC.Create();
        }
    }
}
