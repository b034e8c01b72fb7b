/*
 * Reads an optional flag file at a fixed path. If the file exists, isDeveloping is set; if it also
 * has content, that content is parsed as a JSON array of key/value entries. The getParameter
 * overloads return the value of the entry whose key matches exactly, or the caller's fallback when
 * no entry matches.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SOLNOTEC.License
{
    public class Developing
    {
        public bool isDeveloping { get; set; }

        private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

        public Developing()
        {
            string filename = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            FileInfo file = new FileInfo(filename);
            isDeveloping = file.Exists;

            if (!file.Exists) return;

            string debugFile = File.ReadAllText(filename);
            // An empty file leaves isDeveloping true and the entry list empty, so every lookup
            // returns its fallback.
            if (debugFile.Length == 0) return;

            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(debugFile);
        }

        public string getParameter(string key, string useInstead = "")
        {

            if (_values == null) return useInstead;
            DebugEntry i = _values.Find(x => x.key == key);
            return i != null ? i.value : useInstead;
        }

        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry i = _values.Find(x => x.key == key);
            if (i != null)
            {
                // The stored string is parsed as a number, e.g. "25" returns 25; text that is not
                // a number throws.
                return Convert.ToInt32(i.value);
            }
            else
                return useInstead;
        }

    }
    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
