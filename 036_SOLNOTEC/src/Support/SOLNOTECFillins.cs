/*
 * Loads key/value fill-ins from a JSON file named after the calling assembly, with an optional
 * paired suffix, and answers lookups with a fallback. A missing file or a failed read leaves the
 * list empty.
 */
using SOLNOTEC.SDK.Extension;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SOLNOTEC.Support
{
    public class FillIns
    {
        private List<FillInEntry> _values { get; set; } = new List<FillInEntry>();

        public FillIns(Assembly sender, string paired = "")
        {
            try
            {
                var name = sender.FullName.Split(',')[0];
                // For an assembly named Foo and paired "A", the path ends in
                // SOLNOTEC/Foo-A.fillins, and with no paired value it ends in Foo.fillins.
                var filePath = SOLNOTECFile.getSOLNOTECDirectory + name + (string.IsNullOrEmpty(paired) ? "" : "-" + paired) + ".fillins";
                var fileInfo = new FileInfo(filePath);

                if (!fileInfo.Exists) return;

                var fileContents = File.ReadAllText(filePath);

                // JSON of null deserializes to null, so it falls back to an empty list.
                _values = JsonConvert.DeserializeObject<List<FillInEntry>>(fileContents) ?? new List<FillInEntry>();
            }
            catch (Exception ex)
            {
                ErrorLog.Exception("SOLNOTEC Fillins", ex);
            }
        }

        public string getParameter(string key, string useInstead = "")
        {
            // The match is exact and case-sensitive, and the first of any duplicate keys wins.
            var entry = _values.Find(x => x.key == key);
            if (entry != null)
            {
                return entry.value;
            }
            return useInstead;
        }
    }

    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
