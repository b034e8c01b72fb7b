using Crestron.SimplSharp;
using System.IO;


namespace SOLNOTEC.Support
{
	public class SOLNOTECFile
	{
		public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
		const string getTPDirectory = @"/user/Data/ThirdParty/";

        /// <summary>
        /// Creates the ThirdParty folder first, then the SOLNOTEC folder inside it; returns at once
        /// when the SOLNOTEC folder already exists.
        /// </summary>
        public static void checkDirectory()
        {
            DirectoryInfo di = new DirectoryInfo(getSOLNOTECDirectory);

            if (di.Exists) return;

            DirectoryInfo parent = new DirectoryInfo(getTPDirectory);
            if (!parent.Exists) parent.Create();
            if (!di.Exists) di.Create();
        }
    }

}
