/*
 * Loads optional developer key/value overrides from a fixed flag file as a JSON list. When the
 * file is absent, the list stays empty and isDeveloping is false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SOLNOTEC.License
{
    public class Developing
    {
        private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();
        public bool isDeveloping { get { return _values.Count > 0; } }

        public Developing()
        {
            string path = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";

            FileInfo fi = new FileInfo(path);
            if (!fi.Exists) return;

            string json = File.ReadAllText(path);

            _values = JsonConvert.DeserializeObject<List<DebugEntry>> (json);
        }

        public string getParameter(string key, string useInstead = "")
        {
            // Find returns the first entry with a matching key, so later duplicates are ignored. A
            // missing key yields useInstead, and the int overload runs the stored text through
            // Convert.ToInt32.
            DebugEntry de = _values.Find(x => x.key == key);
            return de == null ? useInstead : de.value;
        }

        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry de = _values.Find(x => x.key == key);
            return de == null ? useInstead : Convert.ToInt32(de.value) ;
        }
    }

    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
