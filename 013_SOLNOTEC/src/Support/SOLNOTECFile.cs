using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
        private const string getTPDirectory = "/user/Data/ThirdParty/";

        public static void checkDirectory()
        {
            DirectoryInfo di1 = new DirectoryInfo(getSOLNOTECDirectory);
            if (di1.Exists) return;

            DirectoryInfo di2 = new DirectoryInfo(getTPDirectory);
            if (!di2.Exists) di2.Create();

            if (!di1.Exists) di1.Create();
        }
    }
}
