using System.IO;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Represents the <see cref="SOLNOTECFile"/>
    /// </summary>
    public class SOLNOTECFile
    {
        /// <summary>
        /// Represents the <see cref="getSOLNOTECDirectory"/>
        /// </summary>
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";

        /// <summary>
        /// Represents the <see cref="getSOLNOTECLogger"/>
        /// </summary>
        public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";

        /// <summary>
        /// Check the Directory, and create if does not exist.
        /// </summary>
        public static void checkDirectory()
        {
            DirectoryInfo SOLNOTECDirInfo = new DirectoryInfo(getSOLNOTECDirectory);
            if (SOLNOTECDirInfo.Exists && Directory.Exists(getSOLNOTECLogger))

                return;

            DirectoryInfo logsDirInfo = new DirectoryInfo(getSOLNOTECLogger);
            if (!logsDirInfo.Exists)
            {
                // Creating the logs folder also creates the main directory, since it is its
                // parent.
                logsDirInfo.Create();
            }

            if (!SOLNOTECDirInfo.Exists)
            {
                SOLNOTECDirInfo.Create();
            }
        }
    }
}
