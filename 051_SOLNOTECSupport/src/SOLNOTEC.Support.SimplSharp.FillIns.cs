/*
 * Loads key/value pairs from a JSON file named after the calling assembly and returns them by key,
 * with a fallback value. The constructor reads the file once; if the file is missing or cannot be
 * read, the list stays empty and getParameter returns its fallback.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronDataStore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SOLNOTEC.Support {
  public class FillInEntry {
    public string key { get; set; }
    public string value { get; set; }
  }

  public class FillIns {
    #region List entries
    List<FillInEntry> entries = new List<FillInEntry>();
    #endregion

    public FillIns(Assembly sender, string paired = "") {
      try {
        var assembly = sender.FullName.Split(',')[0];
        // For an assembly named Demo and a paired value of "Room1", the path ends in
        // Demo.Room1.FillIn.json; with no paired value it ends in Demo.FillIn.json.
        var fillInPath = SOLNOTECFile.getSOLNOTECDirectory + assembly + (String.IsNullOrEmpty(paired) ? string.Empty : "." + paired) + ".FillIn.json";
        var filePath = new FileInfo(fillInPath);
        if (filePath.Exists) {
          var file = File.ReadAllText(fillInPath);
          this.entries = JsonConvert.DeserializeObject<List<FillInEntry>>(file) ?? new List<FillInEntry>();
        }
      } catch (Exception ex) {
        ErrorLog.Exception("SOLNOTEC.FillIns Exception", ex);
      }
    }

    public string getParameter(string key, string useInstead = "") {
      // Keys are compared exactly, and when a key appears twice the first match wins.
      var selected = entries.Find(x => x.key == key);
      if (selected != null) {
        return selected.value;
      }
      return useInstead;
    }
  }
}
