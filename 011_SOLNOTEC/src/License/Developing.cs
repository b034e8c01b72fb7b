/*
 * Loads optional key/value overrides from a JSON development flag file at a fixed path. When the
 * file is absent the list stays empty, isDeveloping is false and every lookup returns its fallback
 * value.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using System.IO;
using Newtonsoft.Json;

namespace SOLNOTEC.License
{
    public class Developing
    {
        /// <summary>
        /// True whenever the flag file supplied at least one entry.
        /// </summary>
        public bool isDeveloping { get { return _values.Count > 0; } }

        private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        public Developing()
        {
            string path = @"/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            FileInfo fileFlag = new FileInfo(path);
            if (!fileFlag.Exists) return;

            string json = File.ReadAllText(path);
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(json);
        }

        public string getParameter(string key, string useInstead = "")
        {
            var entry = _values.Find(x => x.key == key);
            return (entry == null) ? useInstead : entry.value;
        }

        /// <summary>
        /// A missing key returns useInstead. A present value goes through Convert.ToInt32, so "30"
        /// gives 30 and a non-numeric value throws FormatException.
        /// </summary>
        public int getParameter(string key, int useInstead = 0)
        {
            var entry = _values.Find(x => x.key == key);
            return (entry == null) ? useInstead : Convert.ToInt32(entry.value);
        }

    }

    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
