/*
 * Keeps typed values under string keys; the non-generic base class lets one dictionary hold values
 * of different types. Reading or writing with a type other than the one used in Add throws
 * InvalidCastException. The handle methods print a message and ignore unknown keys instead of
 * throwing.
 */
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extensions.Helper
{
    public class AttributeValue
    {

    }

    public class AttributeValue<T> : AttributeValue
    {
        public T Value { get; set; }
    }

    public class AttributeValues
    {
        readonly Dictionary<string, AttributeValue> _values = new Dictionary<string, AttributeValue>();

        public T Value<T>(string key)
        {
            // A missing key throws KeyNotFoundException.
            return ((AttributeValue<T>)_values[key]).Value;
        }

        public void Add<T>(string key, T value)
        {
            // Dictionary.Add throws ArgumentException for a duplicate key, so each key can be
            // added once only.
            _values.Add(key, new AttributeValue<T>());
            ((AttributeValue<T>)_values[key]).Value = value;
        }

        public void handleBoolAttribute(string key, bool value)
        {
            if (!_values.ContainsKey(key))
            {
                CrestronConsole.PrintLine("ATTRIBUTE BOOL[" + key +"] Does Not Exist");
                return;
            }

            ((AttributeValue<bool>)_values[key]).Value = value;
        }

        public void handleStringAttribute(string key, string value)
        {
            if (!_values.ContainsKey(key))
            {
                CrestronConsole.PrintLine("ATTRIBUTE STRING[" + key + "] Does Not Exist");
                return;
            }

            ((AttributeValue<string>)_values[key]).Value = value;
        }

        public void handleUShortAttribute(string key, ushort value)
        {
            if (!_values.ContainsKey(key))
            {
                CrestronConsole.PrintLine("ATTRIBUTE USHORT[" + key + "] Does Not Exist");
                return;
            }

            ((AttributeValue<ushort>)_values[key]).Value = value;
        }
    }
}
