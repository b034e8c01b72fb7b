using System;
using System.Linq;

namespace SOLNOTEC.Support
{
        /// <summary>
        /// Byte/string conversion that maps each byte to the char of the same value and back, so no
        /// encoding is applied.
        /// </summary>
        public static class Copy
        {
                /// <summary>
                /// Each byte becomes the char with the same code, 0 to 255, so bytes survive a
                /// round trip through StringToBytes.
                /// </summary>
                public static string BytesToString(byte[] data) { return new string(data.Select(b => (char)b).ToArray()); }
                /// <summary>
                /// Chars above 255 are truncated to their low byte by the cast, so only strings
                /// built by BytesToString round-trip exactly.
                /// </summary>
                public static byte[] StringToBytes(string data) { return data.ToCharArray().Select(c => (byte)c).ToArray(); }
        }

        /// <summary>
        /// Formats bytes as rows of hex for console logging.
        /// </summary>
        public static class Dump
        {
                public static string Hex(string lead, string data) { return Hex(lead, Support.Copy.StringToBytes(data)); }
                /// <summary>
                /// Emits rows of 20 bytes; only the first row is prefixed with lead. Example: 45
                /// bytes gives three rows of 20, 20 and 5 values.
                /// </summary>
                public static string Hex(string lead, byte[] data)
                {
                        // pastFirstRow is false only for the first row and is set true after it,
                        // which suppresses lead on later rows.
                        var pastFirstRow = false;
                        var result = string.Empty;
                        for (int i = 0; i < data.Length; i += 20)
                        {
                                var temp = pastFirstRow ? string.Empty : lead; 
                                for (int j = i; j < data.Length && j < i + 20; j++) temp += string.Format("{0:X2} ", data[j]);
                                result += temp + "\n\r";
                                pastFirstRow = true;
                        }
                        // Drops the trailing row separator; empty data yields an empty string.
                        return result.TrimEnd('\n', '\r');
                }
        }
}
