/*
 * Loads key/value pairs from a JSON file named after the calling assembly and returns values by
 * key. If the file is missing, the list stays empty, so every lookup falls back to the caller's
 * default. getParameter returns the first entry whose key matches exactly, case included.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SOLNOTEC.Support
{
    public class FillIns
    {
        private List<FillInEntry> _values { get; set; } = new List<FillInEntry>();

        public FillIns( Assembly sender, string paired = "" )
        {
            var nameParts = sender.FullName.Split(',');
            var process = nameParts[0];
            // Example: an assembly whose full name starts "Plant," with paired "A" gives
            // /user/Data/ThirdParty/SOLNOTEC/Plant-A.fillins; with no paired value it gives
            // Plant.fillins.
            var filename = SOLNOTECFile.getSOLNOTECDirectory + process + ( string.IsNullOrEmpty( paired ) ? "" : "-" + paired )+ ".fillins";
            var FileInfo = new FileInfo( filename );
            if(!FileInfo.Exists ) return;
            var contents = File.ReadAllText( filename );
            // A file holding "null", or nothing, leaves the list empty.
            _values = JsonConvert.DeserializeObject<List<FillInEntry>>( contents ) ?? new List<FillInEntry>();
        }

        public string getParameter( string key, string useInstead = "")
        {
            var val = _values.Find( x => x.key == key );
            // An entry that is present but whose value is null returns null, not useInstead.
            if (val == null) return useInstead;
            return val.value;
        }
    }

    public class FillInEntry
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
