/*
 * Stores named values of different types in one dictionary by wrapping each in a generic
 * AttributeValue<T> that shares an empty base class. Add creates an entry, Value<T> reads it back
 * by casting, and the handle methods overwrite entries that already exist. Reading or writing with
 * a type other than the one used in Add fails the cast.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extensions.Helper
{
    public class AttributeValue { }
    public class AttributeValue<T> : AttributeValue
    {
        public T Value { get; set; }
    }
    public class AttributeValues
    {
        private readonly Dictionary<string, AttributeValue> _values = new Dictionary<string, AttributeValue>();

        /// <summary>
        /// Throws KeyNotFoundException for a key never added, and InvalidCastException if T differs
        /// from the type given to Add.
        /// </summary>
        public T Value<T>(string key)
        {
            return ((AttributeValue<T>)_values[key]).Value;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so each key can be added
        /// only once.
        /// </summary>
        public void Add<T>(string key, T value)
        {
            _values.Add(key, new AttributeValue<T>());
            ((AttributeValue<T>)_values[key]).Value = value;
        }

        /// <summary>
        /// Only updates keys that already exist and never creates one; an unknown key just prints a
        /// console line.
        /// </summary>
        public void handleBoolAttribute(string key, bool value)
        {
            if (!_values.ContainsKey(key))
                CrestronConsole.PrintLine("ATTRIBUTE BOOL[" + key + "] Does Not Exist");
            else
            {
                ((AttributeValue<bool>)_values[key]).Value = value;
            }
        }

        public void handleStringAttribute(string key, string value)
        {
            if (!_values.ContainsKey(key))
                CrestronConsole.PrintLine("ATTRIBUTE STRING[" + key + "] Does Not Exist");
            else
            {
                ((AttributeValue<string>)_values[key]).Value = value;
            }
        }

        public void handleUShortAttribute(string key, UInt16 value)
        {
            if (!_values.ContainsKey(key))
                CrestronConsole.PrintLine("ATTRIBUTE USHORT[" + key + "] Does Not Exist");
            else
            {
                ((AttributeValue<UInt16>)_values[key]).Value = value;
            }
        }
    }

}
