// Stand-in for Crestron's SDK (Crestron.SimplSharp.CrestronIO): file access on the local file system.
namespace Crestron.SimplSharp.CrestronIO
{
    public class FileInfo
    {
        readonly System.IO.FileInfo _info;
        public FileInfo(string path) { _info = new System.IO.FileInfo(path); }
        public bool Exists => _info.Exists;
    }
}
