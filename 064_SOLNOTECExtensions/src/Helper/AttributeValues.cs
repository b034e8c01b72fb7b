/*
 * Keeps named values of mixed types in one dictionary, each wrapped in an AttributeValue<T>. Add
 * registers a key with its type, Value reads it back, and the handle methods overwrite an existing
 * key or print a console note when the key is missing.
 */
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace SOLNOTEC.Extensions.Helper
{
    public class AttributeValues
    {
        private readonly Dictionary<string, AttributeValue> _values = new Dictionary<string, AttributeValue>();

        /// <summary>
        /// Throws for an unknown key, and the cast throws if the key was added with a different T.
        /// </summary>
        public T Value<T>(string key) { return ((AttributeValue<T>) _values[key]).Value; }
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each key can be added only once.
        /// </summary>
        public void Add<T>(string key,T value) { _values.Add(key,new AttributeValue<T>()); ((AttributeValue<T>) _values[key]).Value = value; }
        public void handleBoolAttribute(string key,bool value)
        {
            // The cast below still throws if the key was added with a type other than bool; the
            // string and ushort handlers keep the same rule.
            if (!_values.ContainsKey(key)) CrestronConsole.PrintLine("ATTRIBUTE BOOL[" + key + "] Does Not Exist");
            else
            {
                ((AttributeValue<bool>) _values[key]).Value = value ;
            }
        }
        public void handleStringAttribute(string key, string value)
        {
            if (!_values.ContainsKey(key)) CrestronConsole.PrintLine("ATTRIBUTE STRING[" + key + "] Does Not Exist");
            else
            {
                ((AttributeValue<string>) _values[key]).Value = value ;
            }
        }
        public void handleUShortAttribute(string key, ushort value)
        {
            if (!_values.ContainsKey(key)) CrestronConsole.PrintLine("ATTRIBUTE USHORT[" + key + "] Does Not Exist");
            else
            {
                ((AttributeValue<ushort>) _values[key]).Value = value ;
            }
        }
    }
}
