/*
 * Static parsing helpers for configured and received text: a TimeSpan parser, an expander for \xHH
 * escapes and a parser that turns a list of numbers and ranges into event numbers. A parse failure
 * gives null, or for toEvents skips the bad item, instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace SOLNOTEC.Support
{
    public static class SOLNOTECString
    {
        public static TimeSpan? toDateTime(string input)
        {
            try
            {
                // Example: "01:30:00" gives 1 h 30 min; text that TimeSpan.Parse rejects, or null,
                // gives null.
                return TimeSpan.Parse(input);
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        public static string toString(string input)
        {
            var output = new System.Text.StringBuilder();

            // Example: "A\x0DB" splits into "A" and "x0DB" and yields A, the character 0x0D, then
            // B, with the backslashes themselves dropped; a segment such as "xZZ" makes the whole
            // result null.
            var checkSpecial = input.Split('\\');
            foreach (var element in checkSpecial)
            {
                if (element.Length >= 3 && element[0] == 'x')
                {
                    try
                    {
                        Byte convertedByte = System.Convert.ToByte(element.Substring(1, 2), 16);

                        output.Append((char)convertedByte);
                        output.Append(element.Substring(3));
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                    continue;
                }
                output.Append(element);
            }
            return output.ToString();
        }

        public static List<int> toEvents(string input)
        {
            var output = new List<int>();

            try
            {
                // Leading '?' characters are removed before the list is split.
                var cleanUp = input.TrimStart('?');

                var checkSpecial = cleanUp.Split(',');
                foreach (var element in checkSpecial)
                {
                    if (string.IsNullOrEmpty(element))
                    {
                        continue;
                    }
                    // Example: "?3,5-7" gives 3, 5, 6, 7 and "1,1" gives 1 twice. A bad item such
                    // as "a" or "5-" is skipped, and a reversed range such as "7-5" adds nothing.
                    var result = element.Split('-');

                    try
                    {
                        var s = System.Convert.ToInt16(result[0]);

                        var t = result.Length > 1 ? System.Convert.ToInt16(result[1]) : s;

                        for (int i = s; i <= t; i++)
                        {
                            output.Add(i);
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }

                return output;
            }
            catch (Exception ex)
            {

            }

            return null;
        }
    }
}
