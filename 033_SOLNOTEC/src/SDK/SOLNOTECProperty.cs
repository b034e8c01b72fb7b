/*
 * Exposes a typed value as a named property of a reflected driver entity and tells the entity when
 * it changes. The constructor maps the generic type to a PropertyTypes member by its type name.
 * From that member and the optional range, available-values and units arguments it builds a
 * property definition and metadata, then registers a delegate-backed property on the entity.
 * Afterwards the Value setter stores the value and notifies the entity, and the entity's reads
 * pass through the same conversion, so notifications and reads report the same converted value.
 */
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System.Collections.Generic;
using Definitions = Crestron.DeviceDrivers.EntityModel.Library.Definitions;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Member names must match CLR type names exactly, since config picks a member by parsing
    /// typeof(T).Name; List stands for any type whose name starts with "List".
    /// </summary>
    public enum PropertyTypes { Unknown, String, Double, Int64, Int32, Int16, Boolean, DriverEntityValueRange,
             DriverEntityValueRelativeRange,
             LightTunableTuningMode,
             List
        }

    /// <summary>
    /// T should be one of the types named in PropertyTypes; any other type registers with value
    /// type 0 and reports the default entity value.
    /// </summary>
    public class SOLNOTECProperty<T> : ICPLLCProperty<T>, ICPLLCProperty
    {
        /// <summary>
        /// range and avail name other properties of the entity whose current values seed the
        /// definition; prog, ui and refresh are passed to the property metadata in that order.
        /// </summary>
        public SOLNOTECProperty(ReflectedAttributeDriverEntity entity, string name, string range = null, string avail = null, string units = null, string typeref = null, bool prog = false, bool ui = true, bool refresh = false)
        {
            Name = name;
            this.entity = entity;
            config(prog, ui, refresh, range, avail, units);
        }

        public string Name { get; set; }
        private ReflectedAttributeDriverEntity entity;
        private DelegatePropertyInstance data;
        private SOLNOTECProperty<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange> _range;
        private PropertyTypes type;
        private T _value;

        /// <summary>
        /// Shows the mapped type rather than the property name, e.g. "Int32 = 5".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} = {1}", type, _value);
        }

        public Action<string> onConsole;
        public Func<object, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> Converter;

        private void config(bool prog, bool ui, bool refresh, string range, string avail, string units)
        {
            try
            {
                // Generic list names carry an arity suffix, e.g. List<T> reports "List`1", which
                // Enum.Parse could not match, so a prefix test comes first.
                if (typeof(T).Name.StartsWith("List"))
                {
                    type = PropertyTypes.List;
                }
                else
                {
                    // Example: T = int has Name "Int32", which parses to PropertyTypes.Int32; T =
                    // float has Name "Single", which Enum.Parse rejects, so the catch sets
                    // Unknown.
                    type = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
                }
            }
            catch (Exception e)
            {
                type = PropertyTypes.Unknown;
            }

            // Zero remains the value type for Unknown and LightTunableTuningMode, and remains the
            // sub type for every type except List.
            Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType valueType = 0;
            Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType subType = 0;
            string tuning = null;

            Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange valueRange = null;
            IEnumerable<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue> availableValues = null;

            switch (type)
            {
                case PropertyTypes.String:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.String;
                    break;
                case PropertyTypes.Double:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.Double;
                    break;
                // All integer widths are published as Int64; getValueAsDriverEntityValue widens
                // them to long to match.
                case PropertyTypes.Int16:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.Int64;
                    break;
                case PropertyTypes.Int32:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.Int64;
                    break;
                case PropertyTypes.Int64:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.Int64;
                    break;
                case PropertyTypes.Boolean:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.Boolean;
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.ValueRange;
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.ValueRelativeRange;
                    break;
                case PropertyTypes.LightTunableTuningMode:
                    // The tuning mode is described by its type name while the value type stays
                    // zero.
                    tuning = "Crestron.DeviceDrivers.EntityModel.Library.Definitions+LightTunableTuningMode";
                    break;
                // Lists are published as collections whose elements are available values.
                case PropertyTypes.List:
                    valueType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.Collection;
                    subType = Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueType.AvailableValue;
                    break;
            }

            Crestron.DeviceDrivers.EntityModel.Data.DriverEntityLocalizedString description = default(Crestron.DeviceDrivers.EntityModel.Data.DriverEntityLocalizedString);

            // The range is read only when the named property already exists in the entity's state;
            // otherwise valueRange stays null, though the name is still passed to Create.
            if (!string.IsNullOrEmpty(range) && this.entity.GetState().PropertyValues.ContainsKey(range))
            {
                valueRange = entity.GetState().PropertyValues[range].GetValueAs<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange>();
            }

            if (!string.IsNullOrEmpty(avail) && this.entity.GetState().PropertyValues.ContainsKey(avail))
            {
                availableValues = entity.GetState().PropertyValues[avail].GetValueAsList<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue>();
            }

            Crestron.DeviceDrivers.EntityModel.Data.DriverEntityPropertyDefinition definition =
                Crestron.DeviceDrivers.EntityModel.Data.DriverEntityPropertyDefinition.Create(valueType, subType, tuning, description, valueRange, units, availableValues, range, null, avail);

            Crestron.DeviceDrivers.EntityModel.Data.DriverEntityPropertyMetadata meta =
                new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityPropertyMetadata(prog, ui, refresh);

            // getValue runs on each read, so the entity gets _value as it stands at that moment.
            data = new DelegatePropertyInstance(definition, meta, getValue);
            entity.AddProperty(this.entity, Name, data);
            if (onConsole != null)
            {
                onConsole("Create Property: " + Name);
            }
        }

        public T Value
        {
            get
            {
                return _value;
            }

            set
            {
                // The field is set before notifying so the converted value sent carries the new
                // value.
                _value = value;
                entity.NotifyPropertyChanged(Name, getValueAsDriverEntityValue());
                if (onConsole != null)
                {
                    onConsole(string.Format("Create Property: {0} = {1}", Name, getValueAsDriverEntityValue()));
                }
            }
        }

        private Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue? getValue(object state, Crestron.DeviceDrivers.SDK.EntityModel.EntityTypeLookup lookup)
        {
            return getValueAsDriverEntityValue();
        }

        /// <summary>
        /// Converts _value according to the type chosen in config; Unknown matches no case and
        /// returns the default entity value.
        /// </summary>
        private Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue getValueAsDriverEntityValue()
        {
            Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue result = default(Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue);
            switch (type)
            {
                case PropertyTypes.String:
                    result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue(Convert.ToString(this._value));
                    break;
                case PropertyTypes.Double:
                    result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue(Convert.ToDouble(this._value));
                    break;
                case PropertyTypes.Int16:
                    // Example: an Int16 value of 300 is sent as the long 300.
                    result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue((long)Convert.ToInt16(this._value));
                    break;
                case PropertyTypes.Int32:
                    result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue((long)Convert.ToInt32(this._value));
                    break;
                case PropertyTypes.Int64:
                    result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue(Convert.ToInt64(this._value));
                    break;
                case PropertyTypes.Boolean:
                    result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue(Convert.ToBoolean(this._value));
                    break;
                case PropertyTypes.LightTunableTuningMode:
                    {
                        // The enum is sent as the text of its member name.
                        Definitions.LightTunableTuningMode val = (Definitions.LightTunableTuningMode)Convert.ChangeType(this._value, typeof(Definitions.LightTunableTuningMode));
                        result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue(val.ToString());
                    }
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    {
                        Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange val = (Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange)Convert.ChangeType(this._value, typeof(Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange));
                        result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue(val);
                    }
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    {
                        // Cast through object because the compiler cannot convert an open T to the
                        // range type directly.
                        Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRelativeRange val = (Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRelativeRange)(object)this._value;
                        result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue(val);
                    }
                    break;
                case PropertyTypes.List:
                    {
                        // Same cast through object; _value must already be a sequence of available
                        // values or the cast throws.
                        result = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue((IEnumerable<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue>)(object)this._value);
                    }
                    break;
            }
            return result;
        }
    }
}
