/*
 * FillIns loads key/value pairs from a JSON file in the SOLNOTEC directory named after the given
 * assembly, and getParameter answers lookups against them. When the file is missing or reading or
 * parsing fails, the list stays empty, so every lookup returns its fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Crestron.SimplSharp;
using System.Reflection;

using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
    public class FillIns
    {
        private List<FillInEntry> fillIn = new List<FillInEntry>();

        public FillIns(Assembly sender, string paired = "")
        {
            try
            {
                string[] array = sender.FullName.Split(',');
                // For assembly Foo with paired "A" this gives
                // /user/Data/ThirdParty/SOLNOTEC/Foo_A.json.
                string directory = SOLNOTECFile.getSOLNOTECDirectory + array[0] + (string.IsNullOrEmpty(paired) ? string.Empty : "_" + paired) + ".json";
                FileInfo info = new FileInfo(directory);
                if (!info.Exists) return;

                String fillText = File.ReadAllText(directory);
                // A JSON null, or an empty file, leaves the list empty.
                fillIn = JsonConvert.DeserializeObject<List<FillInEntry>>(fillText) ?? new List<FillInEntry>();
            }
            catch (Exception e) { ErrorLog.Exception($"_ctor_FillIs", e); }
        }

        public string getParameter(string key, string useInstead = "")
        {
            // Keys match exactly and case-sensitively, and the first matching entry wins when a
            // key appears more than once.
            FillInEntry result = fillIn.Find((_) => { return _.key == key; });
            if (result != null)
                return result.value;
            return useInstead;
        }
    }
}
