/*
 * Loads optional key/value text overrides for an assembly from a JSON file named after the
 * assembly. A missing file, JSON that fails to parse or a JSON null leaves the list empty, so
 * getParameter returns its fallback.
 */
using Crestron.SimplSharp;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Support
{
    public class FillIns
    {
        private List<FillInEntry> _values { get; set; } = new List<FillInEntry>();
        
        public FillIns(Assembly sender, string paired = "")
        {
            try
            {
                string[] className = sender.FullName.Split(',');
                string assembly = className[0];

                // Assembly "Name" with paired "B" reads Name-B.fillins; with paired empty it reads
                // Name.fillins, both in the shared data directory.
                string path = $@"/user/Data/ThirdParty/SOLNOTEC/{assembly}{(String.IsNullOrEmpty(paired) ? "" : $"-{paired}")}.fillins";

                FileInfo fileFlag = new FileInfo(path);
                if (!fileFlag.Exists) return;

                string json = File.ReadAllText(path);
                _values = JsonConvert.DeserializeObject<List<FillInEntry>>(json) ?? new List<FillInEntry>();
            }
            catch (Exception e)
            {
                ErrorLog.Exception("SOLNOTEC Fillins", e);
            }
        }

        public string getParameter(string key, string useInstead = "")
        {
            var entry = _values.Find(x => x.key == key);
            return (entry == null) ? useInstead : entry.value;
        }
    }

    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
