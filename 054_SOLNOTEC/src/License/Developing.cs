/*
 * Reads optional developer settings once, when constructed, from a flag file. The file's existence
 * alone sets isDeveloping, and non-empty text is parsed by Newtonsoft.Json as a list of DebugEntry
 * key/value pairs. The getParameter overloads look keys up in that list and return the caller's
 * fallback when there is no list or no match.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;

namespace SOLNOTEC.License
    {
    public class Developing
        {
        private bool _isDeveloping;

        public bool isDeveloping
            {
            get
                {
                return _isDeveloping;
                }

            set
                {
                _isDeveloping = value;
                }
            }

        /// <summary>
        /// Starts empty so lookups work without a file. Deserialising the text can replace it with
        /// null (for the literal text null), and both getParameter overloads check for that.
        /// </summary>
        private List<DebugEntry> _list = new List<DebugEntry>();

        public Developing()
            {
            string filePath = @"\\NVRAM\debug.flag";
            FileInfo flagInfo = new FileInfo(filePath);
            isDeveloping = flagInfo.Exists;
            if (!flagInfo.Exists)
                return;
            string json = File.ReadAllText(filePath);
            if (json.Length == 0)
                return;
            JsonLoad(JsonConvert.DeserializeObject<List<DebugEntry>>(json));
            }

        private List<DebugEntry> JsonLoad()
            {
            return _list;
            }

        private void JsonLoad(List<DebugEntry> value)
            {
            _list = value;
            }

        /// <summary>
        /// Exact, case-sensitive key match; the first matching entry wins and any later duplicates
        /// are ignored.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
            {
            if (JsonLoad() == null)
                return useInstead;
            DebugEntry e = JsonLoad().Find(y => y.key == key);
            if (e != null)
                return e.value;
            return useInstead;
            }

        /// <summary>
        /// Converts the stored text with Convert.ToInt32, so "5" returns 5. Non-numeric text throws
        /// FormatException instead of returning the fallback.
        /// </summary>
        public int getParameter(string key, int useInstead = 0)
            {
            if (JsonLoad() == null)
                return useInstead;
            DebugEntry e = JsonLoad().Find(y => y.key == key);
            if (e != null)
                return Convert.ToInt32(e.value);
            return useInstead;
            }
        }
    }
