/*
 * Helpers that parse configuration text into a time span, a string with \xHH escapes, or a list of
 * event numbers that may include ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOTEC.Support {
  public static class SOLNOTECString {
    public static TimeSpan? toDateTime(string input) {
      try {
        return TimeSpan.Parse(input);
      } catch (Exception) { }
      return null;
    }

    public static string toString(string input) {
      StringBuilder sb = new StringBuilder();
      // Splitting on the backslash drops every backslash: "AB\x0dC" gives the pieces "AB" and
      // "x0dC", which become "AB", the character with code 0x0d, and "C". Any piece of three or
      // more characters that starts with x is decoded, including the first piece, and one bad hex
      // pair makes the whole result null.
      var entire = input.Split('\\');

      foreach (string ele in entire) {
        if (ele.Length >= 3 && ele[0] == 'x') {
          try {
            byte _byte = Convert.ToByte(ele.Substring(1, 2), 16);
            sb.Append((char)_byte);
            sb.Append(ele.Substring(3));
          } catch (Exception) {
            return null;
          }
        } else {
          sb.Append(ele);
        }
      }
      return sb.ToString();
    }

    public static List<int> toEvents(string input) {
      try {
        List<int> events = new List<int>();
        // For "?1-3,5" the leading ? is trimmed and the result is 1, 2, 3, 5. An entry that does
        // not parse is skipped, and a range whose end is below its start adds nothing.
        string[] entries = input.TrimStart('?').Split(',');
        foreach (string entry in entries) {
          if (!string.IsNullOrEmpty(entry)) {
            string[] bounds = entry.Split('-');
            try {
              short a = Convert.ToInt16(bounds[0]);
              short b = (bounds.Length > 1) ? Convert.ToInt16(bounds[1]) : a;
              for (int c = a; c < b + 1; c++) events.Add(c);
            } catch (Exception) { }
          }
        }
        return events;
      } catch (Exception) { }
      return null;
    }
  }
}
