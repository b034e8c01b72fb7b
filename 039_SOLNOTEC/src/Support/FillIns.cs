/*
 * Reads key-value pairs from an optional JSON file under /user/Data/ThirdParty/SOLNOTEC/, named
 * after the calling assembly, and serves them by key with a fallback. A missing file or any error
 * leaves the list empty, so getParameter then returns useInstead.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace SOLNOTEC.Support {
    public class FillInEntry {
        public string key { get; set; }
        public string value { get; set; }
    }
    public class FillIns {
        private List<FillInEntry> _entries = new List<FillInEntry>();
        public FillIns(Assembly sender, string paired = "") {
            try {
                string[] parts = sender.FullName.Split(',');
                // The assembly's simple name is the text before the first comma. For example,
                // assembly Foo with paired "A" gives /user/Data/ThirdParty/SOLNOTEC/Foo_A.able,
                // and with no paired it gives Foo.able.
                var filename = $@"/user/Data/ThirdParty/SOLNOTEC/{parts[0]}{(string.IsNullOrEmpty(paired) ? string.Empty : $"_{paired}")}.able";
                var fileinfo = new FileInfo(filename);
                if (!fileinfo.Exists) return;
                var file = File.ReadAllText(filename);
                // A file containing JSON null, or nothing, leaves the list empty.
                this._entries = JsonConvert.DeserializeObject<List<FillInEntry>>(file) ?? new List<FillInEntry>();
            }
            catch (Exception ex) {
                ErrorLog.Exception(@"FillIns Constructor Exception ~ Is your file located within? /user/Data/ThirdParty/SOLNOTEC/", ex);
            }
        }
        public string getParameter(string key, string useInstead = "") {
            // Find returns the first match, so with duplicate keys the earliest entry wins, and
            // the == comparison is case-sensitive.
            FillInEntry entry = this._entries.Find(e => e.key == key);
            return entry != null ? entry.value : useInstead;
        }
    }
}
