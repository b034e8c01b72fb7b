/*
 * Maps a generic type T to a PropertyTypes category and converts values of T into
 * DriverEntityValue instances. getPropertyType first tries the type's own name as an enum member,
 * and falls back to reflection only when that parse throws. getDriverEntityValue switches on that
 * category and hands single objects, object lists and dictionaries to the owner's Base helpers.
 * getDriverEntityValueType gives the matching value-type tag. No state is shared; each call works
 * only from T and its arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;

namespace SOLNOTEC.SDK
{
   public static class SOLNOTECGetType
    {
        public static PropertyTypes getPropertyType<T>()
        {
            PropertyTypes pt = PropertyTypes.Unknown;
            Type TType = typeof(T);
            try
            {
                // Succeeds when T's simple name equals a PropertyTypes member. For example, string
                // has the Name String and maps to PropertyTypes.String, while int has the Name
                // Int32.
                return (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
            }
            catch (Exception ) 
            {
                // Fallback order: enums first, then any non-enumerable type is Object. An
                // enumerable is Objects unless its element type is named
                // DriverEntityAvailableValue, so List<DriverEntityAvailableValue> gives
                // DriverEntityAvailableValue and List<int> gives Objects.
                if (TType.IsEnum)
                    return PropertyTypes.Enum;
                if (!determineIEnumerable<T>( ))
                    return PropertyTypes.Object;
                else
                {
                    if (getCollectionType<T>() == "DriverEntityAvailableValue" )
                        return PropertyTypes.DriverEntityAvailableValue;
                }
                return PropertyTypes.Objects;
            }
        }
        public static bool determineIEnumerable<T>()
        {
            // Matches on the interface name substring, so both IEnumerable and IEnumerable<T>
            // count.
            return typeof(T).GetInterfaces().Any(i => i.Name.Contains("IEnumerable"));
        }
         /// <summary>
         /// Returns the element type name for arrays and for ICollection&lt;&gt;,
         /// IEnumerable&lt;&gt; and List&lt;&gt;, and null for anything else. For example,
         /// List&lt;DriverEntityAvailableValue&gt; gives DriverEntityAvailableValue, while
         /// Dictionary&lt;string,int&gt; gives null.
         /// </summary>
         public static string getCollectionType<T>()
        {
            Type TType = typeof(T);
			if( TType.IsArray)
				return TType.GetElementType()?.Name;
			if( TType.IsGenericType)
			{
				Type gType = TType.GetGenericTypeDefinition();
				if (gType == typeof(ICollection<>) || gType == typeof(IEnumerable<>) || gType == typeof(List<>))
					return TType.GetGenericArguments()[0]?.Name;
			}
			return null;
        }
        public static DriverEntityValue getDriverEntityValue<T>( ICPLLCOwner owner, PropertyTypes pt, T value, string name = "", bool isTesting = false )
        {
            if(isTesting)
                CrestronConsole.PrintLine($"getDriverEntityValue [{name}] {pt}" );

			// Starts as an empty value. It is returned unchanged for any category without a case
			// and when a conversion throws, since the catch only prints the message.
			DriverEntityValue dev = new DriverEntityValue();
            try
            {
                switch (pt)
                {
                    case PropertyTypes.String:
                        dev = new DriverEntityValue(Convert.ToString(value));
                        break;
                    case PropertyTypes.Double:
                        dev = new DriverEntityValue(Convert.ToDouble(value));
                        break;
                    case PropertyTypes.Int16:
                        dev = new DriverEntityValue(Convert.ToInt16(value));
                        break;
                    case PropertyTypes.Int32:
                        dev = new DriverEntityValue(Convert.ToInt32(value));
                        break;
                    case PropertyTypes.Int64:
                        dev = new DriverEntityValue(Convert.ToInt64(value));
                        break;
                    case PropertyTypes.Boolean:
                        dev = new DriverEntityValue(Convert.ToBoolean(value));
                        break;
                    case PropertyTypes.Enum:
                        // Enum values are sent as their member-name string.
                        T t = (T)Convert.ChangeType(value, typeof(T));
                        dev = new DriverEntityValue(t.ToString());
                        break;
                    case PropertyTypes.DriverEntityValueRange:
                        DriverEntityValueRange dvr = (DriverEntityValueRange)Convert.ChangeType(value, typeof(DriverEntityValueRange));
                        dev = new DriverEntityValue(dvr);
                        break;
                    case PropertyTypes.DriverEntityValueRelativeRange:
                        DriverEntityValueRelativeRange dvrr = (DriverEntityValueRelativeRange)(object)value;
                        dev = new DriverEntityValue(dvrr);
                        break;
                    case PropertyTypes.DriverEntityAvailableValue:
                        dev = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)(object)value);
                        break;
                    case PropertyTypes.Object:
                        dev = owner.Base.getDriverEntityObject(value);
                        break;
                    case PropertyTypes.Objects:
						// A null collection becomes an empty DriverEntityValue instead of being
						// passed to the owner helper.
						if( value == null)
						{
							if(isTesting)
								CrestronConsole.PrintLine($"&&&000&&&& {typeof(T).Name} null" );
							dev = new DriverEntityValue();
						}	
						else
						{
							if(isTesting)
								CrestronConsole.PrintLine($"&&&000&&&& {typeof(T).Name}" );
							// T here is the collection type itself, so the elements are taken as they
							// are rather than cast back to T.
							IEnumerable<object> o = convertToIEnumerable<object>(value);
							if(isTesting)
								CrestronConsole.PrintLine($"&&&001&&&& {o}" );
							dev = owner.Base.getDriverEntityObjects<object>(o );
						}
						if(isTesting)
							CrestronConsole.PrintLine($"&&&002&&&&" );
                        break;
                    case PropertyTypes.Entries:
                        // T here is the dictionary type itself, so its pairs are taken with their
                        // values as they are rather than as values of T.
                        var entries = (IDictionary)(object)value;
                        // Keys are cast to string, so a dictionary with non-string keys throws
                        // here and reaches the catch, leaving dev empty.
                        dev = owner.Base.getDriverEntity<object>( entries.Keys.Cast<string>().Select(k => new KeyValuePair<string, object>(k, entries[k])) );
                        break;
                }
            }
            catch (Exception e) {
                 CrestronConsole.PrintLine("**************getDriverEntityValue "+ e.Message);
           }

			if(isTesting)
				CrestronConsole.PrintLine($"&&&getDriverEntityValue [{name}] {dev}" );

			return dev;
        }
        /// <summary>
        /// All integer widths share Integer, Double maps to Decimal, enums and single objects map
        /// to Object, and available values and object lists map to List. Any category without a
        /// case keeps None.
        /// </summary>
        public static DriverEntityValueType getDriverEntityValueType< T>( ICPLLCOwner owner, PropertyTypes pt)
        {
            DriverEntityValueType dev = DriverEntityValueType.None;
            switch (pt)
            {
                case PropertyTypes.String:
                    dev = DriverEntityValueType.String;
                    break;
                case PropertyTypes.Double:
                    dev = DriverEntityValueType.Decimal;
                    break;
                case PropertyTypes.Int16:
                    dev = DriverEntityValueType.Integer;
                    break;
                case PropertyTypes.Int32:
                    dev = DriverEntityValueType.Integer;
                    break;
                case PropertyTypes.Int64:
                    dev = DriverEntityValueType.Integer;
                    break;
                case PropertyTypes.Boolean:
                    dev = DriverEntityValueType.Boolean;
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    dev = DriverEntityValueType.ValueRange;
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    dev = DriverEntityValueType.ValueRelativeRange;
                    break;
                case PropertyTypes.DriverEntityAvailableValue:
                    dev = DriverEntityValueType.List;
                    break;
                case PropertyTypes.Enum:
                   dev = DriverEntityValueType.Object;
                    break;
                case PropertyTypes.Object:
                    dev = DriverEntityValueType.Object;
                    break;
                case PropertyTypes.Objects:
                    dev = DriverEntityValueType.List;
                    break;
            }
            return dev;
        }
        /// <summary>
        /// Turns input into a sequence: null gives an empty one, an enumerable yields its own
        /// elements cast to T, and anything else becomes a one-element sequence. For example, a
        /// string is itself IEnumerable, so with T as object it yields its characters boxed.
        /// </summary>
        public static IEnumerable<T> convertToIEnumerable<T>(T input)
        {
            if (input == null)
            {
                return Enumerable.Empty<T>();
            }

            if (input is IEnumerable enumerable)
            {
                return enumerable.Cast<T>();
            }

            return Enumerable.Repeat(input, 1);
        }

 	}
}
