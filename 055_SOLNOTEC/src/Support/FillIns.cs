using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
	public class FillIns
	{
        List<FillInEntry> _values { get; set; } = new List<FillInEntry>();

        /// <summary>
        /// Reads "&lt;assembly name&gt;[-paired].fillins" from the SOLNOTEC folder. A missing file
        /// or any read or parse error leaves the list empty, so every lookup returns its default.
        /// </summary>
        public FillIns(Assembly sender, string paired = "")
        {
            try
			{
				// An assembly FullName is "Name, Version=..., Culture=..., PublicKeyToken=...", so
				// the text before the first comma is the simple name.
				var split = sender.FullName.Split(new char[] { ',' });
				var name = split[0];
				var filename = SOLNOTECFile.getSOLNOTECDirectory + name + (string.IsNullOrEmpty(paired) ? "" : "-" + paired) + ".fillins";
				FileInfo fi = new FileInfo(filename);
				if (!fi.Exists) return;
				string json = File.ReadAllText(filename);
				// A file holding the JSON literal null, or nothing, leaves the list empty.
				_values = JsonConvert.DeserializeObject<List<FillInEntry>>(json) ?? new List<FillInEntry>();
			}
			catch (Exception ex)
			{
				ErrorLog.Exception("SOLNOTEC Fillins", ex);
			}
		}

        /// <summary>
        /// Returns the first entry whose key matches exactly, comparing case-sensitively, or
        /// useInstead when no entry matches.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
        {
            FillInEntry fin = _values.Find(x => x.key == key);
            if (fin == null) return useInstead;

            return fin.value;
        }
    }

	public class FillInEntry
	{
		public string key { get; set; }
		public string value { get; set; }
	}
}
