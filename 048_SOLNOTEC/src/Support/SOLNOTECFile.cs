#region Using Directives

using System.IO;

#endregion

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        #region Variable Argument Storage

        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = @"/user/Data/ThirdParty/SOLNOTEC/logs/";

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Check System to Ensure Directory and logs directory exist
        /// </summary>
        public static void checkDirectory()
        {
            var di = new DirectoryInfo(getSOLNOTECDirectory);
            // If the main directory and the logs subfolder already exist, there is nothing to create.
            if (di.Exists && Directory.Exists(getSOLNOTECLogger))
            {
                return;
            }

            var sub = new DirectoryInfo(getSOLNOTECLogger);
            // Creating the logs path also creates its parent, so the main directory exists after
            // this line.
            if (!sub.Exists) sub.Create();
            if (!di.Exists) di.Create();
        }

        #endregion
    }
}
