/*
 * Plain data types shaped like the JSON of the hebcal calendar and zmanim responses, which HebCal
 * deserializes through getJSON; the lowercase property names match the JSON keys. HebCal reads the
 * items and times from these, and addItems builds its own HebCalItem objects for zmanim.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Device
{
    public class HebCalLocation
    {
        public string title { get; set; }
        public string city { get; set; }
        public string tzid { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
    public class HebCalTriennial
    {
        public string _1 { get; set; }
        public string _2 { get; set; }
        public string _3 { get; set; }
        public string _4 { get; set; }
        public string _5 { get; set; }
        public string _6 { get; set; }
        public string _7 { get; set; }
        public string maftir { get; set; }
    }
    public class HebCalLeyning
    {
        public string _1 { get; set; }
        public string _2 { get; set; }
        public string _3 { get; set; }
        public string _4 { get; set; }
        public string _5 { get; set; }
        public string _6 { get; set; }
        public string _7 { get; set; }
        public string haftarah { get; set; }
        public string maftir { get; set; }
        public string torah { get; set; }
        public HebCalTriennial triennial { get; set; }
    }
    /// <summary>
    /// One calendar item. HebCal selects items by category and subcat and parses date with
    /// Convert.ToDateTime. memo decides whether a candle or havdalah item counts as Shabbat or
    /// holiday.
    /// </summary>
    public class HebCalItem //for hebcal
    {
        public string title { get; set; }
        /// <summary>
        /// Kept as text: Calendar is sorted by it as a string, and each use parses it again.
        /// </summary>
        public string date { get; set; }
        public string category { get; set; }
        public string subcat { get; set; }
        public string title_orig { get; set; }
        /// <summary>
        /// Shown instead of title when onDisplayHebrew is on.
        /// </summary>
        public string hebrew { get; set; }
        public string link { get; set; }
        public string memo { get; set; }
        public HebCalLeyning leyning { get; set; }
        /// <summary>
        /// Nullable; items built by addItems set it to false.
        /// </summary>
        public bool? yomtov { get; set; }
    }
    /// <summary>
    /// Of these, HebCal reads only items, which establishEntries and addThirdMonth concatenate
    /// across months.
    /// </summary>
    public class HebCalJSON
    {
        public string title { get; set; }
        public DateTime date { get; set; }
        public HebCalLocation location { get; set; }
        public List<HebCalItem> items { get; set; }
    }
    public class HalachicJSONDate
    {
        public string start { get; set; }
        public string end { get; set; }
    }

    public class HalachicJSONLocation
    {
        public string title { get; set; }
        public string city { get; set; }
        public string tzid { get; set; }
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string cc { get; set; }
        public string country { get; set; }
        public string admin1 { get; set; }
        public string geo { get; set; }
        public string zip { get; set; }
        public string state { get; set; }
        public string stateName { get; set; }
    }

    /// <summary>
    /// Each dictionary's values are time strings read by addItems, which ignores the keys. Seven of
    /// them are always read; the other fourteen are read only when onDisplayHTP is on.
    /// </summary>
    public class HalachicJSONTimes
    {
        public Dictionary<string, string> chatzotNight { get; set; }
        public Dictionary<string, string> alotHaShachar { get; set; }
        public Dictionary<string, string> misheyakir { get; set; }
        public Dictionary<string, string> misheyakirMachmir { get; set; }
        public Dictionary<string, string> dawn { get; set; }
        public Dictionary<string, string> sunrise { get; set; }
        public Dictionary<string, string> sofZmanShma { get; set; }
        public Dictionary<string, string> sofZmanShmaMGA { get; set; }
        public Dictionary<string, string> sofZmanTfilla { get; set; }
        public Dictionary<string, string> sofZmanTfillaMGA { get; set; }
        public Dictionary<string, string> chatzot { get; set; }
        public Dictionary<string, string> minchaGedola { get; set; }
        public Dictionary<string, string> minchaKetana { get; set; }
        public Dictionary<string, string> plagHaMincha { get; set; }
        public Dictionary<string, string> sunset { get; set; }
        public Dictionary<string, string> dusk { get; set; }
        public Dictionary<string, string> tzeit7083deg { get; set; }
        public Dictionary<string, string> tzeit85deg { get; set; }
        public Dictionary<string, string> tzeit42min { get; set; }
        public Dictionary<string, string> tzeit50min { get; set; }
        public Dictionary<string, string> tzeit72min { get; set; }
    }

    /// <summary>
    /// Only times is read, and retrieveHalachicTimes reads it only when the status is OK.
    /// </summary>
    public class HalachicJSON
    {
        public HalachicJSONDate date { get; set; }
        public HalachicJSONLocation location { get; set; }
        public HalachicJSONTimes times { get; set; }
    }
}
