/*
 * Reads optional developer flags from a JSON file once, in the constructor, and answers key
 * lookups from them. isDeveloping is true exactly when the file exists, and a non-empty file is
 * parsed into a list of key/value entries. getParameter returns the first entry whose key matches,
 * or otherwise the caller's fallback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace SOLNOTEC.License {
    public class DebugEntry {
        string _key;

        public string key {
            get { return _key; }
            set { _key = value; }
        }
        string _value;

        public string value {
            get { return _value; }
            set { _value = value; }
        }
    }
    public class Developing {
        #region Fields
        List<DebugEntry> _debugEntries = new List<DebugEntry>();

        List<DebugEntry> debugEntries() {
            return _debugEntries;
        }
        void debugEntries(List<DebugEntry> b) {
            _debugEntries = b;
        }
        #endregion
        #region Properties

        bool _isDeveloping = false;

        public bool isDeveloping {
            get { return _isDeveloping; }
            set { _isDeveloping = value; }
        }
        #endregion

        public Developing() {
            // This relative path is resolved against the process's current working directory.
            string fileName = @"SOLNOTEC\devFlags.json";
            FileInfo fi = new FileInfo(fileName);
            isDeveloping = fi.Exists;
            if (!fi.Exists) { return; }
            string fileText = File.ReadAllText(fileName);
            // An existing but empty file leaves the initial empty list in place, so lookups return
            // their fallbacks.
            if (fileText.Length == 0) { return; }
            debugEntries(Newtonsoft.Json.JsonConvert.DeserializeObject<List<DebugEntry>>(fileText));
        }


        public string getParameter(string key, string useInstead = @"") {
            if (debugEntries() == null) { return useInstead; }
            // Find returns the first match, so with duplicate keys the earliest entry wins, and
            // the key comparison is exact and case-sensitive.
            DebugEntry d = debugEntries().Find(x => x.key == key);
            if (d != null) return d.value; return useInstead;
        }
        public int getParameter(string key, int useInstead = 0) {
            DebugEntry d = debugEntries().Find(x => x.key == key);
            // Convert.ToInt32 turns "42" into 42 and a null value into 0, and text that is not an
            // integer raises FormatException.
            if (d != null) return Convert.ToInt32(d.value);
            return useInstead;
        }

    }
}
