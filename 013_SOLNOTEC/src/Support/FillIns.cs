/*
 * Reads optional per-assembly key/value fill-ins from a JSON file in the shared data directory and
 * returns them by key, with a fallback when the key is missing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    public class FillIns
    {
        private List<FillInEntry> _values { get; set; } = new List<FillInEntry>();

        public FillIns(System.Reflection.Assembly sender, string paired = "")
        {
            try
            {
                string[] nameParts = sender.FullName.Split(',');
                string name = nameParts[0];

                // The file name is the assembly's simple name plus an optional "-paired" suffix.
                // For example, an assembly named Foo with paired "A" reads Foo-A.fillins in that
                // directory.
                string path = SOLNOTECFile.getSOLNOTECDirectory + name + (string.IsNullOrEmpty (paired) ? "" : "-" + paired) + ".fillins";

                FileInfo fi = new FileInfo(path);
                if (!fi.Exists) return;

                string json = File.ReadAllText(path);

                // A JSON "null" leaves an empty list. Any error is logged and also leaves the list
                // empty.
                _values = JsonConvert.DeserializeObject<List<FillInEntry>>(json) ?? new List<FillInEntry>();
            }
            catch (Exception e)
            {
                Crestron.SimplSharp.ErrorLog.Exception("SOLNOTEC Fillins", e);
            }
        }

        public string getParameter(string key, string useInstead = "")
        {
            FillInEntry fie = _values.Find(x => x.key == key);
            return fie == null ? useInstead : fie.value;
        }
    }

    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
