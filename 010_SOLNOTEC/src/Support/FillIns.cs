/*
 * Loads key/value settings for a calling assembly from a JSON list in the SOLNOTEC data directory,
 * and answers lookups by key with a caller-supplied fallback when a key is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
                // FullName has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so
                // the first comma-separated part is the simple name; with name "Room" and paired
                // "B" the path ends in "Room-B.fillins".
                var assemblyInfo = sender.FullName.Split(',');
                var assemblyName = assemblyInfo[0];
                var filepath = SOLNOTECFile.getSOLNOTECDirectory + assemblyName + (string.IsNullOrEmpty(paired) ? "" : $"-{paired}") + ".fillins";
                var file = new FileInfo(filepath);
                // A missing file leaves the list empty, so every lookup returns its fallback.
                if (!file.Exists) return;
                var fillins = File.ReadAllText(filepath);
                _values = JsonConvert.DeserializeObject<List<FillInEntry>>(fillins) ?? new List<FillInEntry>();
            }
            catch (Exception ex)
            {
				Crestron.SimplSharp.ErrorLog.Exception("SOLNOTEC Fillins", ex);
            }
        }

        public string getParameter(string key, string useInstead = "")
        {
            // Find returns the first match, so with duplicate keys the earliest entry wins.
            var filled = _values.Find((x) => x.key == key);
            return filled == null ? useInstead : filled.value;
        }
    }

    public class FillInEntry
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
