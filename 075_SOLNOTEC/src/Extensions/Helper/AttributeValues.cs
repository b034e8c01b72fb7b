/*
 * Stores driver user-attribute values by key, each wrapped in a typed AttributeValue so one
 * dictionary can hold string, bool and ushort values. Add creates an entry and Value reads it back
 * with the same type argument. The handle methods are the targets for Protocol's change events and
 * update only keys that Add already created.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.License;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extensions.Helper
{
    public class AttributeValues
    {
        private readonly Dictionary<string, AttributeValue> _values = new Dictionary<string, AttributeValue>();

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key and InvalidCastException if T differs
        /// from the type used in Add.
        /// </summary>
        public T Value<T>(string key) => ((AttributeValue<T>)_values[key]).Value;

        public void Add<T>(string key, T value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so each key can be added
            // only once.
            _values.Add(key, new AttributeValue<T>());
            ((AttributeValue<T>)_values[key]).Value = value;
        }

        public void handleBoolAttribute(string key, bool value)
        {
            // An unknown key is logged to the console and ignored rather than added.
            if (!_values.ContainsKey(key)) { CrestronConsole.PrintLine($"ATTRIBUTE BOOL[{key}] Does Not Exist"); return; }
            ((AttributeValue<Boolean>)_values[key]).Value = value;
        }

        public void handleStringAttribute(string key, string value)
        {
            if (!_values.ContainsKey(key)) { CrestronConsole.PrintLine($"ATTRIBUTE STRING[{key}] Does Not Exist"); return; }
            ((AttributeValue<String>)_values[key]).Value = value;
        }

        public void handleUShortAttribute(string key, ushort value)
        {
            if (!_values.ContainsKey(key)) { CrestronConsole.PrintLine($"ATTRIBUTE USHORT[{key}] Does Not Exist"); return; }
            ((AttributeValue<UInt16>)_values[key]).Value = value;
        }
    }
}
