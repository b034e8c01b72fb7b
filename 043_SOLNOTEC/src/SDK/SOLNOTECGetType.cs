using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// This class is to be used for all of the interractions with the entity model in order to get relevant info
    /// </summary>
    public static class SOLNOTECGetType
    {
        /// <summary>
        /// This function determines the property type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static PropertyTypes getPropertyType<T>()
        {
            Type tType = typeof(T);
            try
            {
                //Notice any cross over wih new Types place it within the PropertyTypes in SOLNOTECCollection.cs
                return (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
            }
            catch (Exception)
            {
                //Special cases
                if (tType.IsEnum)
                {
                    return PropertyTypes.Enum;
                }
                else if (determineIEnumerable<T>())
                {
                    // This compares only the short element name. Any collection whose element type
                    // is named DriverEntityAvailableValue becomes an available-value list, and
                    // every other collection, including ones where the name is null, becomes
                    // Objects.
                    return getCollectionType<T>() == "DriverEntityAvailableValue" ? PropertyTypes.DriverEntityAvailableValue : PropertyTypes.Objects;
                }
                return PropertyTypes.Object;
            }
        }

        /// <summary>
        /// This function will determine if the value passed through is iEnumerable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static bool determineIEnumerable<T>()
        {
            // The substring test accepts both the non-generic IEnumerable and any IEnumerable<X>,
            // so dictionaries and other collections count too.
            return typeof(T).GetInterfaces().Any(
            b => b.Name.Contains("IEnumerable"));
        }

        /// <summary>
        /// This function gathers the collection name.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static string getCollectionType<T>()
        {
            // Get the type of the value.
            var type = typeof(T);

            // If value is an array, get element type.
            if (type.IsArray)
                return type.GetElementType()?.Name;

            // If value is a generic type (List, IEnumerable, ICollection, etc).
            if (type.IsGenericType)
            {
                // Get generic type.
                var genericType = type.GetGenericTypeDefinition();

                // Only these three generic definitions are recognised. For IList<X>, HashSet<X>
                // and similar types the method returns null.
                if (genericType == typeof(ICollection<>)
                    || genericType == typeof(IEnumerable<>)
                    || genericType == typeof(List<>)
                    )
                    return type.GetGenericArguments()[0]?.Name;
            }
            return null;
        }

        /// <summary>
        /// This fucntion is to convert the incoming T value to the desired outcome
        /// </summary>
        /// <param name="value">T value</param>
        /// <param name="pt">Predefined Property Type</param>
        /// <returns></returns>
        public static DriverEntityValue getDriverEntityValue<T>(ICPLLCOwner owner, PropertyTypes pt, T value, string name = "", bool isTesting = false)
        {
            if (isTesting)
            {
                CrestronConsole.PrintLine($"[DriverEntityValue] [{name}] Property Type determined: {pt}");
            }
            // Any failure caught below, and any pt with no case here, leaves this default as the
            // result.
            DriverEntityValue driverEntityValue = default(DriverEntityValue);
            try
            {
                IEnumerable<object> driverEntityValues = null;
                switch (pt)
                {
                    case PropertyTypes.String:
                        driverEntityValue = new DriverEntityValue(Convert.ToString(value));
                        break;
                    case PropertyTypes.Double:
                        driverEntityValue = new DriverEntityValue(Convert.ToDouble(value));
                        break;
                    case PropertyTypes.Int16:
                        // The 16 and 32 bit values are widened to long, the integer form passed to
                        // the constructor for Int64. A value outside the Int16 range makes Convert
                        // throw, and the catch below handles it.
                        driverEntityValue = new DriverEntityValue((long)Convert.ToInt16(value));
                        break;
                    case PropertyTypes.Int32:
                        driverEntityValue = new DriverEntityValue((long)Convert.ToInt32(value));
                        break;
                    case PropertyTypes.Int64:
                        driverEntityValue = new DriverEntityValue(Convert.ToInt64(value));
                        break;
                    case PropertyTypes.Boolean:
                        driverEntityValue = new DriverEntityValue(Convert.ToBoolean(value));
                        break;
                    case PropertyTypes.Enum:
                        // The enum is stored as text, its member name, rather than as a number.
                        driverEntityValue = new DriverEntityValue(((T)Convert.ChangeType(value, typeof(T))).ToString());
                        break;
                    case PropertyTypes.DriverEntityValueRange:
                        var range = (DriverEntityValueRange)Convert.ChangeType(value, typeof(DriverEntityValueRange));
                        driverEntityValue = new DriverEntityValue(range);
                        break;
                    case PropertyTypes.DriverEntityValueRelativeRange:
                        driverEntityValue = new DriverEntityValue((DriverEntityValueRelativeRange)(object)value);
                        break;
                    case PropertyTypes.DriverEntityAvailableValue:
                       // The cast goes through object because a generic T cannot be cast straight
                       // to a concrete interface type. It throws if value is not that sequence.
                       driverEntityValue = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)(object)value);
                        break;
                    case PropertyTypes.Object:
                        driverEntityValue = owner.Base.getDriverEntityObject(value);
                        break;
                    case PropertyTypes.Objects:
                        // A null collection yields the default value instead of an empty list, and
                        // the owner is not called.
                        if (value == null)
                        {
                            if (isTesting)
                            {
                                CrestronConsole.PrintLine($"[DriverEntityValue] Value is null, Type: {typeof(T).Name}.");
                            }
                            driverEntityValue = default(DriverEntityValue);
                        }
                        else
                        {
                            if (isTesting)
                            {
                                CrestronConsole.PrintLine($"[DriverEntityValue] Converting value to IEnumerable, Type: {typeof(T).Name}");
                            }

                            // T here is the collection type itself, so the elements are taken as they
                            // are rather than cast back to T.
                            driverEntityValues = convertToIEnumerable<object>(value);

                            if (isTesting)
                            {
                                CrestronConsole.PrintLine($"[DriverEntityValue] Converting IEnumerable, result {driverEntityValues}.");
                            }

                            driverEntityValue = owner.Base.getDriverEntityObjects(driverEntityValues);

                        }

                        if (isTesting)
                        {
                            CrestronConsole.PrintLine($"[DriverEntityValue] Completeing Conversion.");
                        }

                        break;
                    case PropertyTypes.Entries:
                        // T here is the dictionary type itself, so its pairs are taken with their
                        // values as they are rather than as values of T.
                        var entries = (IDictionary)(object)value;
                        IEnumerable<KeyValuePair<string, object>> entryValues = entries.Keys.Cast<string>().Select(k => new KeyValuePair<string, object>(k, entries[k]));
                        driverEntityValue = owner.Base.getDriverEntity(entryValues);
                        break;
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged whether or not testing is on. They are never rethrown, so
                // callers only see the default value.
                CrestronConsole.PrintLine($"[{nameof(getDriverEntityValue)}] Issue: {exc.Message}");
            }
            if (isTesting)
            {
                CrestronConsole.PrintLine($"[{nameof(getDriverEntityValue)}] [{name}] Output: {driverEntityValue}");
            }
            return driverEntityValue;
        }


        /// <summary>
        /// This function is to convert the incoming T value type to the desired outcome
        /// </summary>
        /// <param name="pt">Predefined Property Type</param>
        /// <returns></returns>
        public static DriverEntityValueType getDriverEntityValueType<T>(ICPLLCOwner owner, PropertyTypes pt)
        {
            // A pt with no case here, such as Entries, returns Unknown.
            DriverEntityValueType driverEntityValueType = DriverEntityValueType.Unknown;
            switch (pt)
            {
                case PropertyTypes.String:
                    driverEntityValueType = DriverEntityValueType.String;
                    break;
                case PropertyTypes.Double:
                    driverEntityValueType = DriverEntityValueType.Number;
                    break;
                // Int16 and Int32 share the integer type because their values are widened to long
                // when converted.
                case PropertyTypes.Int16:
                case PropertyTypes.Int32:
                    driverEntityValueType = DriverEntityValueType.Integers;
                    break;
                case PropertyTypes.Int64:
                    driverEntityValueType = DriverEntityValueType.Integers;
                    break;
                case PropertyTypes.Boolean:
                    driverEntityValueType = DriverEntityValueType.Boolean;
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    driverEntityValueType = DriverEntityValueType.NumericRange;
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    driverEntityValueType = DriverEntityValueType.RelativeNumericRange;
                    break;
                case PropertyTypes.DriverEntityAvailableValue:
                    driverEntityValueType = DriverEntityValueType.AvailableValues;
                    break;
                // Enums and single objects both report a current available value, and Objects
                // reports the list form, matching how getDriverEntityValue builds them.
                case PropertyTypes.Enum:
                    driverEntityValueType = DriverEntityValueType.CurrentAvailableValue;
                    break;
                case PropertyTypes.Object:
                    driverEntityValueType = DriverEntityValueType.CurrentAvailableValue;
                    break;
                case PropertyTypes.Objects:
                    driverEntityValueType = DriverEntityValueType.AvailableValues;
                    break;

            }
            return driverEntityValueType;
        }
        /// <summary>
        /// Simplify converting any value to an IEnumerable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <returns></returns>
        public static IEnumerable<T> convertToIEnumerable<T>(T input)
        {
            // A null input gives an empty sequence rather than null, so callers can always
            // enumerate the result.
            if (input == null)
            {
                return Enumerable.Empty<T>();
            }
            // Each element of a collection is cast to T, and Cast throws when an element is not a
            // T.
            if (input is IEnumerable enumerable)
            {
                return enumerable.Cast<T>();
            }

            // A single non-enumerable value is wrapped as a one-element sequence.
            return Enumerable.Repeat(input, 1);
        }


    }

}
