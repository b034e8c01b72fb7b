/*
 * Loads a JSON array of key/value entries and returns values by key. The file sits in the SOLNOTEC
 * directory and is named after the assembly's simple name, plus an optional paired suffix. If the
 * file is missing or cannot be read, the list stays empty and every lookup returns its fallback.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SOLNOTEC.Support
{
    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
    public class FillIns
    {
        private List<FillInEntry> fillInEntrys = new List<FillInEntry>();
        
        public FillIns(Assembly sender, string paired = "")
        {
            try
            {
                // An assembly full name is comma-separated, and its first element is the simple
                // name used in the file name.
                var versions = sender.FullName.Split(',');
                var filename = SOLNOTECFile.getSOLNOTECDirectory + versions[0] + (string.IsNullOrEmpty(paired) ? string.Empty : Strings.driverCode5 + paired) + Strings.init0;

                var solnotecLogFile = new FileInfo(filename);
                if (!solnotecLogFile.Exists) return;

                var structured = File.ReadAllText(filename);
                // The JSON literal null, or an empty file, leaves the list empty.
                fillInEntrys = JsonConvert.DeserializeObject<List<FillInEntry>>(structured) ?? new List<FillInEntry>();
            }
            catch (Exception e)
            {
                ErrorLog.Exception(Strings.message23, e);
            }
        }

        /// <summary>
        /// The first entry whose key matches exactly wins; otherwise useInstead is returned.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
        {
            var found = fillInEntrys.Find(fie => fie.key == key);
            if (found != null)
                return found.value;

            return useInstead;
        }
    }
}
