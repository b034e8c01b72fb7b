using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        const string getTPDirectory = @"/user/Data/ThirdParty/";


        public static void checkDirectory()
        {
            DirectoryInfo cc = new DirectoryInfo(getSOLNOTECDirectory);
            if (cc.Exists) return;

            DirectoryInfo tp = new DirectoryInfo(getTPDirectory);
            if (!tp.Exists) tp.Create();

            if (!cc.Exists) cc.Create();
        }
    }
}
