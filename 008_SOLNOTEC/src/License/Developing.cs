/*
 * Loads an optional JSON list of key/value pairs from a fixed flag file at construction and
 * answers lookups with fallbacks supplied by the caller. isDeveloping is true only when the file
 * held at least one entry.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace SOLNOTEC.License
{
    public class Developing
    {
        public bool isDeveloping { get { return _values.Count > 0; } }

        List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        public Developing()
        {
            string filePath = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            FileInfo fileInfo = new FileInfo(filePath);
            // Without the file the list stays empty, so every lookup returns its fallback.
            if (!fileInfo.Exists) return;

            string json = File.ReadAllText(filePath);
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(json);
        }

        public string getParameter(string key, string useInstead = "")
        {
            DebugEntry de = _values.Find(x => x.key == key);
            return (de == null) ? useInstead : de.value;
        }
        /// <summary>
        /// The stored text goes through Convert.ToInt32, so a non-numeric value throws
        /// FormatException instead of returning the fallback.
        /// </summary>
        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry de = _values.Find(x => x.key == key);
            return (de == null) ? useInstead : System.Convert.ToInt32(de.value);
        }
    }
    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
