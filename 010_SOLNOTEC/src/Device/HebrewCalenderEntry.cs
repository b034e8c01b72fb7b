using System;
using System.Collections.Generic;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// What an entry stands for: the day's info (at 00:01) or a candle lighting or havdalah time.
    /// Shabbat is spelt both ways in the code; each spelling is the same value.
    /// </summary>
    public enum eEntryType
    {
        info,
        sabbathcandle,
        sabbathhavdalah,
        holidaycandle,
        holidayhavdalah,
        pesachcandle,
        sukkotcandle,
        sukkothavdalah,
        shabbatcandle = sabbathcandle,
        shabbathavdalah = sabbathhavdalah
    }

    /// <summary>
    /// One calendar entry: a day's info with its messages and dates, or a timed candle/havdalah
    /// entry with the holiday it belongs to.
    /// </summary>
    public class HebrewCalenderEntry
    {
        public DateTime Occurs { get; set; }
        public eEntryType Type { get; set; }
        public List<string> Messages { get; set; } = new List<string>();
        public string HebDate { get; set; }
        public string Hebrew { get; set; }
        public string Holiday { get; set; }

        public override string ToString()
        {
            return $"{Occurs:s} {Type} {HebDate} {Holiday} [{string.Join(", ", Messages)}]";
        }
    }
}
