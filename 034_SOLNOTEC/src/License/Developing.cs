/*
 * Loads optional debug settings from files/progdebug.json and answers key lookups from them.
 * Whether the file exists sets isDeveloping. An empty file leaves the entry list empty, and both
 * getParameter overloads fall back to their default when a key is absent.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace SOLNOTEC.License {
    public class Developing {
        private List<DebugEntry> _devFlags = new List<DebugEntry>();
        private bool _isDeveloping;

        public Developing() {
            string progDebugFile = Path.Combine("files", "progdebug.json");
            FileInfo debugFileInfo = new FileInfo(progDebugFile);
            // isDeveloping becomes true whenever the file exists, even if the file is empty or
            // holds no entries.
            isDeveloping = debugFileInfo.Exists;

            if(!debugFileInfo.Exists) {
                return;
            }
            string fileData = File.ReadAllText(progDebugFile);
            if(fileData.Length == 0) {
                return;
            }
            // A JSON array of entries with key and value replaces the empty list here. The literal
            // JSON null yields a null list, which the string overload checks for.
            devFlags = JsonConvert.DeserializeObject<List<DebugEntry>>(fileData);
        }

        private List<DebugEntry> devFlags {
            get { return _devFlags; }
            set { _devFlags = value; }
        }

        public bool isDeveloping {
            get { return _isDeveloping; }
            set { _isDeveloping = value; }
        }

        public string getParameter(string key, string useInstead = "") {
            if(devFlags == null) {
                return useInstead;
            }
            // Find returns the first entry whose key matches exactly, case included, so later
            // entries with the same key are ignored.
            DebugEntry entry = devFlags.Find(x => x.key == key);
            if(entry != null) {
                return entry.value;
            }
            return useInstead;
        }

        public int getParameter(string key, int useInstead = 0) {
            DebugEntry entry = devFlags.Find(x => x.key == key);
            if(entry != null) {
                // The stored string is converted with Convert.ToInt32, so a non-numeric value
                // throws instead of falling back to useInstead.
                return System.Convert.ToInt32(entry.value);
            }
            return useInstead;
        }
    }
}
