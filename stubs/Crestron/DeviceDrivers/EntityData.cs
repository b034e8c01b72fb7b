// Stand-in for Crestron's DeviceDrivers SDK (Crestron.DeviceDrivers.EntityModel.Data): the values an entity's
// properties, command parameters and configuration items carry, and the definitions and metadata that describe them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public enum DriverEntityValueType { Void, String, Number, Float, Integer, Boolean, Range, RelativeRange, List, CommonList, StringVector, Object }

    /// <summary>One value: text, number, boolean, range or list.</summary>
    public struct DriverEntityValue
    {
        readonly object _value;

        public DriverEntityValue(string value) { _value = value; ValueType = DriverEntityValueType.String; }
        public DriverEntityValue(long value) { _value = value; ValueType = DriverEntityValueType.Integer; }
        public DriverEntityValue(double value) { _value = value; ValueType = DriverEntityValueType.Number; }
        public DriverEntityValue(bool value) { _value = value; ValueType = DriverEntityValueType.Boolean; }
        public DriverEntityValue(DriverEntityValueRange value) { _value = value; ValueType = DriverEntityValueType.Range; }
        public DriverEntityValue(IEnumerable<DriverEntityAvailableValue> value) { _value = value?.ToList(); ValueType = DriverEntityValueType.List; }

        public DriverEntityValueType ValueType { get; }

        /// <summary>The value converted to T (text to number or boolean and back, a number to another width).</summary>
        public T GetValue<T>()
        {
            if (_value == null || _value is T) return (T)_value;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target == typeof(string)) return (T)(object)ToString();
            if (target == typeof(bool) && _value is string) return (T)(object)bool.Parse((string)_value);
            if (target.IsEnum) return (T)Enum.Parse(target, _value.ToString(), true);
            return (T)Convert.ChangeType(_value, target, CultureInfo.InvariantCulture);
        }

        public T GetValueAs<T>() where T : class => _value as T;

        public IEnumerable<T> GetValueAsList<T>() => (_value as System.Collections.IEnumerable)?.Cast<T>();

        public override string ToString()
        {
            if (_value is System.Collections.IEnumerable && !(_value is string))
                return "[" + string.Join(", ", ((System.Collections.IEnumerable)_value).Cast<object>()) + "]";
            return Convert.ToString(_value, CultureInfo.InvariantCulture) ?? "";
        }
    }

    public class DriverEntityValueRange
    {
        public DriverEntityValueRange(long minimum, long maximum, long stepSize) : this((double)minimum, maximum, stepSize) { }
        public DriverEntityValueRange(double minimum, double maximum, double stepSize) { Minimum = minimum; Maximum = maximum; StepSize = stepSize; }
        public double Minimum { get; }
        public double Maximum { get; }
        public double StepSize { get; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}..{1} step {2}", Minimum, Maximum, StepSize);
    }

    public class DriverEntityValueRelativeRange : DriverEntityValueRange
    {
        public DriverEntityValueRelativeRange(double minimum, double maximum, double stepSize) : base(minimum, maximum, stepSize) { }
    }

    public class DriverEntityLocalizedString
    {
        public DriverEntityLocalizedString() { }
        public DriverEntityLocalizedString(string text, string key) { Text = text; Key = key; }
        public string Text { get; }
        public string Key { get; }
        public override string ToString() => Text ?? Key ?? "";
    }

    public class DriverEntityAvailableValue
    {
        public DriverEntityAvailableValue(string value, DriverEntityLocalizedString title, bool isDefault) { Value = value; Title = title; IsDefault = isDefault; }
        public string Value { get; }
        public DriverEntityLocalizedString Title { get; }
        public bool IsDefault { get; }
        public override string ToString() => Value + "=" + Title;
    }

    /// <summary>The type of a property or parameter: a value type (with the element type of a list), or a named type.</summary>
    public class DriverEntityTypeDefinition
    {
        public DriverEntityTypeDefinition(DriverEntityValueType valueType, DriverEntityValueType elementType, string typeReference,
            DriverEntityValueRange range, string units, IEnumerable<DriverEntityAvailableValue> availableValues, string description)
        {
            ValueType = valueType; ElementType = elementType; TypeReference = typeReference; Range = range; Units = units;
        }
        public DriverEntityValueType ValueType { get; }
        public DriverEntityValueType ElementType { get; }
        public string TypeReference { get; }
        public DriverEntityValueRange Range { get; }
        public string Units { get; }
        public override string ToString() => TypeReference ?? (ValueType == DriverEntityValueType.List ? ElementType + "[]" : ValueType.ToString());
    }

    public class DriverEntityParameterDefinition
    {
        public DriverEntityParameterDefinition(DriverEntityLocalizedString title, DriverEntityLocalizedString description, DriverEntityTypeDefinition type,
            string valueRangeName, string relativeRangeName, string units, string availableValuesName, bool isOptionalFeature, bool isOptional, object defaultValue)
        {
            Title = title; Type = type; ValueRangeName = valueRangeName; AvailableValuesName = availableValuesName; IsOptional = isOptional;
        }
        public DriverEntityLocalizedString Title { get; }
        public DriverEntityTypeDefinition Type { get; }
        public string ValueRangeName { get; }
        public string AvailableValuesName { get; }
        public bool IsOptional { get; }
    }

    public class DriverEntityCommandDefinition
    {
        public DriverEntityCommandDefinition(IDictionary<string, DriverEntityParameterDefinition> parameters, DriverEntityTypeDefinition result,
            DriverEntityLocalizedString description, DriverEntityLocalizedString title)
        {
            Parameters = parameters ?? new Dictionary<string, DriverEntityParameterDefinition>(); Title = title;
        }
        public IDictionary<string, DriverEntityParameterDefinition> Parameters { get; }
        public DriverEntityLocalizedString Title { get; }
    }

    public class DriverEntityCommandMetadata
    {
        public DriverEntityCommandMetadata(bool isProgrammable, bool isHidden) { IsProgrammable = isProgrammable; IsHidden = isHidden; }
        public bool IsProgrammable { get; }
        public bool IsHidden { get; }
    }

    public class DriverEntityCommandResult
    {
        public static readonly DriverEntityCommandResult Completed = new DriverEntityCommandResult("Completed");
        public static readonly DriverEntityCommandResult Failed = new DriverEntityCommandResult("Failed");
        DriverEntityCommandResult(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class DriverEntityEventDefinition
    {
        public DriverEntityEventDefinition(IDictionary<string, DriverEntityParameterDefinition> parameters, DriverEntityLocalizedString title) { Title = title; }
        public DriverEntityLocalizedString Title { get; }
    }

    public class DriverEntityEventMetadata
    {
        public DriverEntityEventMetadata(bool isProgrammable, IList<string> tags) { IsProgrammable = isProgrammable; }
        public bool IsProgrammable { get; }
    }

    public class DriverEntityPropertyDefinition
    {
        public DriverEntityTypeDefinition Type { get; private set; }
        public DriverEntityLocalizedString Title { get; private set; }
        public string ValueRangeName { get; private set; }
        public string AvailableValuesName { get; private set; }

        public static DriverEntityPropertyDefinition Create(DriverEntityValueType valueType, DriverEntityValueType elementType, string typeReference,
            DriverEntityLocalizedString title, DriverEntityValueRange range, string units, IEnumerable<DriverEntityAvailableValue> availableValues = null,
            string valueRangeName = null, string availableValuesName = null)
        {
            return new DriverEntityPropertyDefinition
            {
                Type = new DriverEntityTypeDefinition(valueType, elementType, typeReference, range, units, availableValues, null),
                Title = title, ValueRangeName = valueRangeName, AvailableValuesName = availableValuesName
            };
        }
    }

    public class DriverEntityPropertyMetadata
    {
        public DriverEntityPropertyMetadata(bool isProgrammable, bool isUserInterface, bool refresh) { IsProgrammable = isProgrammable; IsUserInterface = isUserInterface; }
        public bool IsProgrammable { get; }
        public bool IsUserInterface { get; }
    }

    /// <summary>Looks up the entity data types a driver declares; the stand-in's drivers look up none.</summary>
    public class EntityTypeLookup { }
}
