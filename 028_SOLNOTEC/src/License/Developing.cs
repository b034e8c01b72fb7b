/*
 * Loads optional developer settings from a JSON file as a list of DebugEntry records and looks
 * values up by their description. The file's presence alone turns on isDeveloping, even when the
 * file is empty. If the file is missing or empty, the list stays empty and every lookup returns
 * the given fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SOLNOTEC.License
{
    public class Developing
    {
        private bool devetopingmode;

        public Developing()
        {
            String fileName = "\\User\\settings.json";
            FileInfo info = new FileInfo(fileName);
            if (info.Exists == true)
            {
                isDeveloping = true;
            }
            else
            {
                return;
            }

            var jsonSTR = File.ReadAllText(fileName);
            if (jsonSTR.Length == 0)
                return;
            // A file that holds only a JSON null makes this list null, which the string lookup
            // guards against.
            debugSettings = JsonConvert.DeserializeObject<List<DebugEntry>>(jsonSTR);         
        }

        private List<DebugEntry> myDebugSettings = new List<DebugEntry>();
        private List<DebugEntry> debugSettings { get { return myDebugSettings; } set { myDebugSettings = value; } }
        public bool isDeveloping { get { return devetopingmode; } set { devetopingmode = value; } }

        public string getParameter(string key, string useInstead = "")
        {
            if (debugSettings == null)
                return useInstead;
            // The first entry whose description exactly matches the key wins; later duplicates are
            // ignored.
            DebugEntry result = (debugSettings.Find(delegate (DebugEntry bk) { return bk.description == key; }));
            return result != null ? result.value : useInstead;
        }

        public int getParameter(string key, int useInstead = 0)
        {
            DebugEntry result = (debugSettings.Find(delegate (DebugEntry bk) { return bk.description == key; }));
            // Convert.ToInt32 throws FormatException when the stored value is not a number.
            return result != null ? Convert.ToInt32(result.value) : useInstead;
        }
    }
}
