/*
 * Reads an optional development flag file: its presence alone sets isDeveloping, and a non-empty
 * file is parsed as a JSON array of key/value pairs that the getParameter overloads look up.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SOLNOTEC.License
{
    public class Developing
    {
        public bool isDeveloping { get; set; } = false;
        List<DebugEntry> _values { get; set; } = new List<DebugEntry>();
        public Developing()
        {
            string path = "/user/Data/ThirdParty/SOLNOTEC/SOLNOTEC.Development.flag";
            FileInfo f = new FileInfo(path);
            isDeveloping = f.Exists;
            if (!f.Exists) return;
            string raw = System.IO.File.ReadAllText(path);
            if (raw.Length == 0) return;
            _values = JsonConvert.DeserializeObject<List<DebugEntry>>(raw);
        }
        /// <summary>
        /// Returns the value of the first entry whose key matches, or useInstead when none matches
        /// or the file held no list.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
        {
            if (_values == null) return useInstead;
            DebugEntry d = _values.Find(x => x.key == key);
            if (d != null) return d.value;
            return useInstead;
        }
        /// <summary>
        /// Convert.ToInt32 turns a null value into 0 and throws FormatException on non-numeric
        /// text.
        /// </summary>
        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry d = _values.Find(x => x.key == key);
            if (d != null) return Convert.ToInt32(d.value);
            return useInstead;
        }
    }

    /// <summary>
    /// Carries the socket into SOLNOTECSsdp's receive callbacks.
    /// </summary>
    public class UdpState
    {
        public System.Net.Sockets.UdpClient u;
        public System.Net.IPEndPoint e;
    }
    public class DebugEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
