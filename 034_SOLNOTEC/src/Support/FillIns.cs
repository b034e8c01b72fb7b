using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Crestron.SimplSharp;
using Newtonsoft.Json;
namespace SOLNOTEC.Support
{
    public class FillInEntry
    {
        private string _key;
        private string _value;

        public string key { get => _key; set => _key = value; }
        public string value { get => _value; set => _value = value; }
    }

    /// <summary>
    /// Provides the services to work with fillins.
    /// </summary>
    public class FillIns
    { 
      private List<FillInEntry> _myFillIns = new List<FillInEntry>();
                
        public FillIns(
            System.Reflection.Assembly sender, //allows us to use this.getAssemblyName for every new Fillins declaration
            string paired = "")
        {
            try
            {
                // The simple assembly name is the part of the full name before the first comma.
                string assemblyName = sender.FullName.Split(',')[0];

                // With paired empty the file is SOLNOTEC/{name}.json, otherwise
                // SOLNOTEC/{name}_{paired}.json, a path relative to the working directory.
                string FillInFile = $@"SOLNOTEC/{assemblyName}{(string.IsNullOrEmpty(paired) ? string.Empty : $"_{paired}")}.json";

                // A missing file leaves the list empty, so every lookup returns its default.
                if (!new FileInfo(FillInFile).Exists) return;

                string json = File.ReadAllText(FillInFile);

                // Literal JSON null, or an empty file, leaves the list empty.
                myFillIns = JsonConvert.DeserializeObject<List<FillInEntry>>(json) ?? new List<FillInEntry>();
            }
            catch(Exception ex)
            {

                ErrorLog.Exception("[FillIns] Load parameters from file: ", ex);
            }
        }


        private List<FillInEntry> myFillIns { get => _myFillIns; set => _myFillIns = value; }

        /// <summary>
        /// Keys match case-insensitively, and the first match wins on duplicates. A missing key
        /// returns useInstead, which defaults to an empty string.
        /// </summary>
        public string getParameter(string key, string useInstead = "")
        {
            var i = myFillIns.Find(x => x.key.ToLower() == key.ToLower());

            if(i != null)
                return i.value;
            else
                return useInstead;
        }

    }
}
