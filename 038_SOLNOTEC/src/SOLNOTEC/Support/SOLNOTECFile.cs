using System.IO;
using Crestron.SimplSharp;

namespace SOLNOTEC.Support
{
	public class SOLNOTECFile
	{
		public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
		public const string getSOLNOTECLogger = getSOLNOTECDirectory + "logs/";
        private const string getTPDirectory = "/user/Data/ThirdParty/";

		/// <summary>
		/// Makes sure the ThirdParty directory and then the SOLNOTEC directory exist, creating the
		/// parent first.
		/// </summary>
		public static void checkDirectory()
		{
			DirectoryInfo solnotecDirectory = new DirectoryInfo(getSOLNOTECDirectory);
			if (solnotecDirectory.Exists == true) return;

			DirectoryInfo tpDirectory = new DirectoryInfo(getTPDirectory);
			if (tpDirectory.Exists == false) tpDirectory.Create();

			if (solnotecDirectory.Exists == false) solnotecDirectory.Create();
		}
	}
}
