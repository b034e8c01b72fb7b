/*
 * Stores typed values under string keys behind a non-generic base class, so one dictionary can
 * hold bool, string and ushort entries. Add registers a key once, and the handle methods overwrite
 * an existing entry or print a console message when the key was never added.
 */
using System.Collections.Generic;
using Crestron.SimplSharp;                        

namespace SOLNOTEC.Extensions.Helper {
    public class AttributeValue {
    }

    public class AttributeValue<T> : AttributeValue {
        public T Value { get; set; }
    }

    public class AttributeValues {
        private readonly Dictionary<string, AttributeValue> _values =
         new Dictionary<string, AttributeValue>();
        /// <summary>
        /// Throws if the key is missing, or an InvalidCastException if T differs from the added
        /// type; for example, a key added as (ushort)600 must be read as Value&lt;ushort&gt;.
        /// </summary>
        public T Value<T>(string key) => ((AttributeValue<T>)_values[key]).Value;
        public void Add<T>(string key, T value) {
            // Dictionary.Add throws on a duplicate key, so each key can be added only once.
            _values.Add(key, new AttributeValue<T>());
            ((AttributeValue<T>)_values[key]).Value = value;
        }

        public void handleBoolAttribute(string key, bool value) {
            if (!_values.ContainsKey(key))
                CrestronConsole.PrintLine("ATTRIBUTE BOOL[" + key + "] Does Not Exist");
            else {
                var wrap = ((AttributeValue<bool>)_values[key]);
                wrap.Value = value;
            }
        }
        public void handleStringAttribute(string key, string value) {
            if (!_values.ContainsKey(key))
                CrestronConsole.PrintLine("ATTRIBUTE STRING[" + key + "] Does Not Exist");
            else {
                var wrap = ((AttributeValue<string>)_values[key]);
                wrap.Value = value;
            }
        }
        public void handleUShortAttribute(string key, ushort value) {
            if (!_values.ContainsKey(key))
                CrestronConsole.PrintLine("ATTRIBUTE USHORT[" + key + "] Does Not Exist");
            else {
                var wrap = ((AttributeValue<ushort>)_values[key]);
                wrap.Value = value;
            }
        }
    }

}
