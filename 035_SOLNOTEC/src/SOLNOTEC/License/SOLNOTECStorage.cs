/*
 * Loads optional developer settings from debug.json in the VirtualControl Dev folder, stored as a
 * JSON array of key and value entries. Developing reads the file once in its constructor, and
 * getParameter returns the value of the first entry whose key matches exactly, or else the given
 * fallback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SOLNOTEC.License
{
	public class DebugEntry
	{
		private string _parameter;
		public string key
		{
			get { return _parameter; }
			set { _parameter = value; }
		}

		private string _value;
		public string value
		{
			get { return _value; }
			set { _value = value; }
		}
	}

	public class Developing
	{
		private bool _developing;
		public bool isDeveloping
		{
			get { return _developing; }
			set { _developing = value; }
		}

		private List<DebugEntry> _entries = new List<DebugEntry>();
		private List<DebugEntry> entries() { return _entries; }
		private void entries(List<DebugEntry> b) { _entries = b; }

		public Developing()
		{
			string debugPath = @"\VirtualControl\Dev\debug.json";

			FileInfo debugFile = new FileInfo(debugPath);
			this.isDeveloping = debugFile.Exists;

			if (!debugFile.Exists)
			{
				return;
			}

			string dev = File.ReadAllText(debugPath);
			
			// An empty file leaves the list empty, so every lookup returns its fallback.
			if (dev.Length == 0)
			{
				return;
			}

			this.entries(JsonConvert.DeserializeObject<List<DebugEntry>>(dev));
		}

		public string getParameter(string key, string useInstead = "")
		{
			if(entries() == null)
			{
				return useInstead;
			}

			DebugEntry found = entries().Find(d => d.key == key);
			
			if(found != null)
			{
				return found.value;
			}

			return useInstead;
		}

		public int getParameter(string key, int useInstead = 0)
		{
			DebugEntry found = entries().Find(d => d.key == key);

			if (found != null)
			{
				// Convert.ToInt32 returns 0 for a null value and throws for non-numeric text such
				// as "abc".
				return Convert.ToInt32(found.value);
			}

			return useInstead;
		}
	}
}
