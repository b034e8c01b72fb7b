using System.IO;

namespace SOLNOTEC.Support {
  /// <summary>
  /// Holds the fixed data and log paths under /user/Data/ThirdParty.
  /// </summary>
  public class SOLNOTECFile {
    public const string getSOLNOTECDirectory = "/user/Data/ThirdParty/SOLNOTEC/";
    public const string getSOLNOTECLogger = "/user/Data/ThirdParty/SOLNOTEC/logs/";

    /// <summary>
    /// The parent folder is created first so that the SOLNOTEC folder can be created beneath it.
    /// </summary>
    public static void checkDirectory() {
      DirectoryInfo dir = new DirectoryInfo(getSOLNOTECDirectory);
      if (dir.Exists)
        return;

      // need to check the user/Data/ThirdParty
      DirectoryInfo dirThird = new DirectoryInfo("/user/Data/ThirdParty");
      if (!dirThird.Exists)
        dirThird.Create();

      // create the SOLNOTEC now
      if (!dir.Exists)
        dir.Create();
    }
    public SOLNOTECFile() { }
  }
}
