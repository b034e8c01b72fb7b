using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SOLNOTEC.Device.HomeAssistant
{
    /// <summary>
    /// Helpers that read values from a hub state; state and its attributes must not be null.
    /// </summary>
    public static class HAExtract
    {
        /// <summary>
        /// returns a value from the attributes object or the startup value if the attributes object is null or the key does not exist
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="state"></param>
        /// <param name="key"></param>
        /// <param name="startup"></param>
        /// <returns></returns>
        public static T getAttribute<T>(CPLLCHAState state, string key, T startup)
        {
            T val = startup;
            if (state.attributes.ContainsKey(key))
            {
                object v = state.attributes[key];
                if (v != null)
                {
                    // Converts with the invariant culture so decimal points parse the same on
                    // every locale; a value that cannot be converted throws to the caller.
                    val = (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
                }
            }
            return val;
        }

        /// <summary>
        /// Extract Values from attributes
        /// </summary>
        /// <param name="state"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static List<double> getAttributeValues(CPLLCHAState state, string key)
        {
            List<double> val = new List<double>();

            if (state.attributes.ContainsKey(key))
            {
                // Round-trips the attribute through its JSON text; a missing key gives an empty
                // list, a null value throws.
                val = Newtonsoft.Json.JsonConvert.DeserializeObject <List<double>>(state.attributes[key].ToString());
            }
            return val;
        }

        /// <summary>
        /// Extract if has attribute defined
        /// </summary>
        /// <param name="state"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool hasAttribute(CPLLCHAState state, string key)
        {
            return state.attributes.ContainsKey(key);
        }

        public static HAStates getState(CPLLCHAState state)
        {
            HAStates hts = HAStates.unknown;

            try
            {
                // Matching is case-sensitive, so "On" would not match on; a null or unmatched
                // state yields unknown.
                hts = (HAStates)Enum.Parse(typeof(HAStates), state.state);
            }
            catch (Exception)
            {
                // do nothing (erroneous result set)
            }

            return hts;
        }
    }
}
