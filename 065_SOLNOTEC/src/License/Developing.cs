/*
 * Loads optional key/value overrides from a JSON flag file in the shared data directory. When the
 * file is absent the list stays empty and isDeveloping is false. A lookup of a missing key returns
 * the caller's fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SOLNOTEC.License
{
    public class Developing
    {
        public bool isDeveloping
        {
            get { return _values.Count > 0; }
        }

        private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        public Developing()
        {
            string filePath = SOLNOTEC.Support.SOLNOTECFile.getSOLNOTECDirectory + "SOLNOTEC.Development.flag";
            var fi = new FileInfo(filePath);
            if (!fi.Exists) return;

            var json = File.ReadAllText(filePath);
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(json);
        }

        public string getParameter(string key, string useInstead = "")
        {
            var value = _values.Find(x => x.key == key);
            return value == null ? useInstead : value.value;
        }

        /// <summary>
        /// The stored text is parsed with Convert.ToInt32, so "30" gives 30, and a non-numeric
        /// value throws FormatException to the caller.
        /// </summary>
        public int getParameter(string key, int useInstead = 0)
        {
            var value = _values.Find(x => x.key == key);
            return value == null ? useInstead : Convert.ToInt32(value.value);
        }
    }

    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
