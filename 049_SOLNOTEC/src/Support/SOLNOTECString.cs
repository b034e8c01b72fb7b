using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECString
    {
        /// <summary>
        /// Returns null instead of throwing when the text is null or is not a valid time span.
        /// </summary>
        public static TimeSpan? toDateTime(string input)
        {
            try
            {
                return TimeSpan.Parse(input);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Converts escaped strings  \xHH to a string
        /// </summary>
        public static string toString(string input)
        {
            StringBuilder response = new StringBuilder();
            // Splitting on the backslash removes every backslash from the result, including ones
            // that are not part of an escape.
            foreach (string _piece in input.Split('\\'))
            {
                // A piece "x" plus two hex characters is decoded; what follows them, as the "z" of
                // "x41z", is copied as it stands.
                if (_piece.Length >= 3 && _piece[0] == 'x')
                {
                    try
                    {
                        byte c = Convert.ToByte(_piece.Substring(1, 2), 16);
                        response.Append((char)c);
                        response.Append(_piece.Substring(3));
                    }
                    catch (Exception)
                    {
                        // One bad escape makes the whole result null, not a partial string.
                        return null;
                    }
                }
                else
                {
                    response.Append(_piece);
                }
            }
            return response.ToString();
        }

        public static List<int> toEvents(string input)
        {
            try
            {
                List<int> response = new List<int>();
                // A leading '?' is stripped first. Empty entries, such as in "1,,2", are skipped.
                foreach (string _each in input.TrimStart('?').Split(','))
                {
                    if (!string.IsNullOrEmpty(_each))
                    {
                        string[] _pieces = _each.Split('-');
                        try
                        {
                            // The bounds are parsed as Int16, so any entry outside that range or
                            // not numeric is dropped silently. For example, "3-5" adds 3, 4 and 5,
                            // while "5-3" adds nothing.
                            short _start = Convert.ToInt16(_pieces[0]);
                            short _end = _pieces.Length > 1 ? Convert.ToInt16(_pieces[1]) : _start;
                            for (int i = _start; i < _end + 1; i++)
                            {
                                response.Add(i);
                            }
                        }
                        catch (Exception) { }
                    }
                }
                return response;
            }
            catch (Exception)
            {
            }
            // This is reached only when input is null.
            return null;
        }
    }  
}
