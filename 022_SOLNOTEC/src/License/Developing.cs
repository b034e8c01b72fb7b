/*
 * Loads optional developer overrides from a JSON list of key/value pairs in a fixed flag file. If
 * the file is absent the list stays empty, isDeveloping is false, and every lookup returns the
 * caller's fallback.
 */
using System;
using System.Collections.Generic;

using System.IO;
using Newtonsoft.Json;

namespace SOLNOTEC.License
{
	public class Developing
	{
		public bool isDeveloping { get { return (_values.Count > 0); } }
		private List<DebugEntry> _values { get; set; } = new List<DebugEntry>();

		public Developing()
		{
			var flagPath = @"/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";

			FileInfo flag = new FileInfo(flagPath);
			if (!flag.Exists) return;

			string FileData = File.ReadAllText(flagPath);
			_values = JsonConvert.DeserializeObject<List<DebugEntry>>(FileData);
		}
		public string getParameter(string key, string useInstead = "")
		{
			// Find returns the first match, so a duplicate key later in the file is never seen.
			var p = _values.Find(x => (x.key == key));
			if (p == null) return useInstead;
			return p.value;
		}
		public int getParameter(string key, int useInstead = 0)
		{
			var p = _values.Find(x => (x.key == key));
			if (p == null) return useInstead;
			// Non-numeric text makes Convert.ToInt32 throw a FormatException, which reaches the
			// caller.
			return Convert.ToInt32(p.value);
		}
	}
	public class DebugEntry
	{
		public string key { get; set; }
		public string value { get; set; }
	}
}
