/*
 * Loads key/value pairs from an optional JSON file named after an assembly and answers lookups by
 * key with a fallback. The constructor builds the path from a fixed prefix, the assembly's simple
 * name and an optional suffix. A missing file leaves the list empty, and a read or parse failure
 * is logged and also leaves it empty, so every lookup then returns its fallback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SOLNOTEC.Support
{
    public class FillInEntry
    {
        public FillInEntry()
        {

            return;
        }
        public string  key      { get; set; }
        public string  value    { get; set; }
    }
    public class FillIns
    {
        List<FillInEntry> fIns { get; set;  } = new List<FillInEntry>();
        public FillIns(System.Reflection.Assembly sender, string paired = "")
        {
            try
            {
                // Keeps the text before the first comma of the full name; "MyDriver,
                // Culture=neutral" gives "MyDriver".
                string name        = sender.FullName.Split(',')[0];
                // With paired "Fan" the path ends in name + "-Fan.json"; with an empty paired it
                // ends in name + ".json".
                string dllPath     = SOLNOTEC.Crypto.gP("ÚÖÒÁÖÝ") + name + (string.IsNullOrEmpty(paired) ? string.Empty : "-" + paired) + ".json";
                System.IO.FileInfo jsonFile = new System.IO.FileInfo(dllPath);
                if (!jsonFile.Exists)
                {
                    return;
                }

                string jSons   = System.IO.File.ReadAllText(dllPath);
                // A JSON null becomes an empty list, so the Find call in getParameter never runs
                // on null.
                fIns           = JsonConvert.DeserializeObject<List<FillInEntry>>(jSons) ?? new List<FillInEntry>();
                return;
            }
            catch (Exception ex)
            {
                Crestron.SimplSharp.ErrorLog.Exception("FillIns", ex);
                return;
            }
        }
        public string getParameter(string key, string useInstead = "")
        {
            // Returns the value of the first matching entry, so later duplicates of a key are
            // ignored. A missing key returns useInstead, which defaults to empty.
            FillInEntry entry = fIns.Find(x => x.key == key);

            if (entry != null)
            {
                return entry.value;
            }

            return useInstead;
        }
    }
}
