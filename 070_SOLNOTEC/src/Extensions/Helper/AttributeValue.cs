/*
 * Keeps named, typed values in one dictionary. Add wraps a value in an AttributeValue<T> under its
 * key. Value<T> reads it back by casting to that same wrapper. The three handle methods overwrite
 * an existing bool, string or ushort entry; for an unknown key they log to the console and change
 * nothing.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Extensions.Helper
{
    public class AttributeValue
    {
    }

    public delegate void AttributeChanged<T>(string key, T value);

    public class AttributeValue<T> : AttributeValue
    {
        public T Value { get; set; }
    }

    public class AttributeValues
    {
        private readonly Dictionary<string, AttributeValue>
            _values = new Dictionary<string, AttributeValue>();

        public T Value<T>(string key)
        {
            // Throws if the key is absent, or if T is not the type the key was added with, because
            // the cast is to the exact wrapper type.
            return ((AttributeValue<T>)_values[key]).Value;
        }

        public void Add<T>(string key, T value)
        {
            // Dictionary.Add throws on a duplicate key, so each key can be added only once.
            _values.Add(key, new AttributeValue<T>());
            ((AttributeValue<T>)_values[key]).Value = value;
        }

        public void handleBoolAttribute(string key, bool value)
        {
            if (!_values.ContainsKey(key))
            {
                global::Crestron.SimplSharp.CrestronConsole.PrintLine("ATTRIBUTE BOOL[" + key + "] Does Not Exist");
                return;
            }

            ((AttributeValue<bool>)_values[key]).Value = value;
        }

        public void handleStringAttribute(string key, string value)
        {
            if (!_values.ContainsKey(key))
            {
                global::Crestron.SimplSharp.CrestronConsole.PrintLine("ATTRIBUTE STRING[" + key + "] Does Not Exist");
                return;
            }

            ((AttributeValue<string>)_values[key]).Value = value;
        }

        public void handleUShortAttribute(string key, ushort value)
        {
            if (!_values.ContainsKey(key))
            {
                global::Crestron.SimplSharp.CrestronConsole.PrintLine("ATTRIBUTE USHORT[" + key + "] Does Not Exist");
                return;
            }

            ((AttributeValue<ushort>)_values[key]).Value = value;
        }
    }
}
