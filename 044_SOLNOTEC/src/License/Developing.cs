/*
 * Loads an optional JSON array of key/value debug entries from a fixed path and answers lookups by
 * key, with a fallback value supplied by the caller. The constructor sets isDeveloping from
 * whether the file exists, and fills debugFlags only when the file has text. Both getParameter
 * overloads return the first entry whose key matches, either as text or converted with
 * Convert.ToInt32.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.License
{
    public class Developing
    {
        public Developing()
        {
            var path = "\\HTML\\app\\debug\\index.html";
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
            isDeveloping = fileInfo.Exists;

            if (!fileInfo.Exists) return;

            string text = System.IO.File.ReadAllText(path);

            if (text.Length == 0) return;

            debugFlags = JsonConvert.DeserializeObject<List<DebugEntry>>(text);
        }

        public bool isDeveloping { get; set; } = false;

        private List<DebugEntry> debugFlags { get; set; } = new List<DebugEntry>();



        public string getParameter(string key, string useInstead = "")
        {
            if (debugFlags == null) return useInstead;

            DebugEntry entry = debugFlags.Find(z => z.key == key);

            return entry != null ? entry.value : useInstead;
        }


        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry entry = debugFlags.Find(z => z.key == key);

            return entry != null ? Convert.ToInt32(entry.value) : useInstead;
        }
    }
}
