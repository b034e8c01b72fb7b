/*
 * Loads optional developer overrides from a JSON flag file holding a list of key/value objects,
 * and answers lookups by key with a fallback given by the caller; without the file, every lookup
 * returns its fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SOLNOTEC.License
{
    public class Developing
    {
        private List<DebugEntry> _values { get; set;  } = new List<DebugEntry>();
        /// <summary>
        /// True only when the file existed and held at least one entry.
        /// </summary>
        public bool isDeveloping => _values.Count > 0;

        public Developing()
        {
            string path = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";

            FileInfo fi = new FileInfo(path);
            if (!fi.Exists)
                return;

            string json = File.ReadAllText(path);
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(json);
        }

        /// <summary>
        /// Find returns the first entry with the key, so later duplicates are ignored; a missing
        /// key returns useInstead.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
        {
            DebugEntry d = _values.Find(x => x.key == key);
            return d == null ? useInstead : d.value;
        }

        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry d = _values.Find(x => x.key == key);
            // Convert.ToInt32 turns a null value into 0 and throws FormatException for non-numeric
            // text such as "abc".
            return d == null ? useInstead : Convert.ToInt32(d.value);
        }
    }

    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }

        public DebugEntry()
        {

        }
    }
}
