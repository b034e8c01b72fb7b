/*
 * Reads per-assembly fill-in values from a JSON file in the shared data directory, named after the
 * assembly and optionally suffixed with "-" and a pairing name. A missing or empty file leaves the
 * list empty, and a read error is logged, so getParameter then returns its fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    public class FillIns
    {
        private List<FillInEntry> _values { get; set; } = new List<FillInEntry>();

        public FillIns(Assembly sender, string paired = "")
        {
            try
            {
                var nameParts = sender.FullName.Split(',');
                var assemblyName = nameParts[0];
                // For example, assembly "Drv" with paired "A" reads Drv-A.fillins; with no pairing
                // it reads Drv.fillins.
                string filePath = SOLNOTECFile.getSOLNOTECDirectory + assemblyName + (string.IsNullOrEmpty(paired) ? "" : "-" + paired) + ".fillins";
                var fi = new FileInfo(filePath);
                if (!fi.Exists) return;

                var json = File.ReadAllText(filePath);
                _values = JsonConvert.DeserializeObject<List<FillInEntry>>(json) ?? new List<FillInEntry>();
            }
            catch (Exception e)
            {
                ErrorLog.Exception("SOLNOTEC Fillins", e);
            }
        }

        public string getParameter(string key, string useInstead = "")
        {
            var value = _values.Find(x => x.key == key);
            return value == null ? useInstead : value.value;
        }
    }

    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
