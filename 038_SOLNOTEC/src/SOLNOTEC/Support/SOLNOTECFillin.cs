/*
 * Loads a JSON list of key/value fill-ins for an assembly and looks values up by key. If the file
 * is missing, unreadable or holds null, the list stays empty and every lookup returns the caller's
 * fallback.
 */
using System;
using System.IO;
using Crestron.SimplSharp;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    public class FillIns
    {
        private List<FillInEntry> _values { get; set; } = new List<FillInEntry> { };
        public FillIns(Assembly sender, String paired = "")
        {
            try
            {
                // FullName starts with the simple name before the first comma, so for an assembly
                // named Name with paired "X" the file is the SOLNOTEC directory plus
                // Name-X.fillins.
                var assembly = sender.FullName.Split(',')[0];
                var fillInFile = $"{SOLNOTECFile.getSOLNOTECDirectory}{assembly}{(String.IsNullOrEmpty(paired) ? "" : $"-{paired}")}.fillins";

                var fillInFI = new FileInfo(fillInFile);
                if (!fillInFI.Exists) return;

                var jsonString = File.ReadAllText(fillInFile);
                _values = JsonConvert.DeserializeObject<List<FillInEntry>>(jsonString) ?? new List<FillInEntry>();
            }
            catch (Exception e) { ErrorLog.Exception($"SOLNOTEC Fillins", e); }
        }
        public String getParameter(String key, String useInstead = "")
        {
            // When keys are duplicated, Find returns the first matching entry.
            var r = _values.Find(x => x.key == key);
            if (r != null) return r.value;
            return useInstead;
        }
    }
    public class FillInEntry
    {
        public String key { get; set; }
        public String value { get; set; }
    }
}
