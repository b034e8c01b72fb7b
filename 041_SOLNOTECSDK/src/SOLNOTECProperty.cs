/*
 * Wraps one typed property on a driver entity. The constructor works out a PropertyTypes value
 * from T's type name and builds a property definition from it. It can read a value range or a list
 * of available values from entity state stored under the names given, and then registers an
 * instance whose getter calls back into this object. Setting Value stores the value and notifies
 * the entity, and the entity then reads it through getValue, which converts it according to _type.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECProperty<T> : ICPLLCProperty<T>, ICPLLCProperty
    {
        /// <summary>
        /// Worked out once in createProperty from the name of T, and used by both the definition
        /// and getValue.
        /// </summary>
        private PropertyTypes _type { get; set; }
        public string Name { get; set; }
        private ReflectedAttributeDriverEntity _entity { get; set; }
        private DelegatePropertyInstance _property { get; set; }
        private SOLNOTECProperty<DriverEntityValueRange> _range { get; set; }

        public Action<string> onConsole = null;
        public Func<object, DriverEntityValue> Converter = null;

        private T _value { get; set; } = default(T);
        /// <summary>
        /// Shows the kind and the stored value, for example "Boolean:[True]".
        /// </summary>
        public override string ToString() => $"{_type}:[{_value}]";
        /// <summary>
        /// prog, ui and refresh become the property metadata. range and avail are names of other
        /// entity properties, not literal values.
        /// </summary>
        public SOLNOTECProperty(ReflectedAttributeDriverEntity entity, String name, String range = null, String avail = null, String units = null, String typeref = null, bool prog = false, bool ui = true, bool refresh = false)
        {
            Name = name;
            _entity = entity;
            createProperty(prog, ui, refresh, range, avail, units, typeref);
        }
        private void createProperty(bool prog, bool ui, bool refresh, string range = null, String avail = null, string units = null, String typeref = null)
        {
            try
            {
                // A generic interface such as IEnumerable<DriverEntityAvailableValue> has the type
                // name "IEnumerable`1", so it maps to List. Other names are parsed directly; bool
                // is "Boolean", for example. A nullable type is named "Nullable`1", which cannot
                // parse, so it falls to Unknown.
                if (typeof(T).Name.StartsWith("IEnumerable"))
                    _type = PropertyTypes.List;
                else _type = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
            }
            catch (Exception)
            { 
                _type = PropertyTypes.Unknown;
            }
            
            
            // Kinds with no case below, including the enum kinds and Unknown, keep the default
            // value type.
            DriverEntityValueType t = default(DriverEntityValueType);
            DriverEntityValueType at = default(DriverEntityValueType);

            switch (_type)
            {
                case PropertyTypes.String: t = DriverEntityValueType.String; break;
                case PropertyTypes.Double: t = DriverEntityValueType.Number; break;
                case PropertyTypes.Int16: t = DriverEntityValueType.Integer; break;
                case PropertyTypes.Int32: t = DriverEntityValueType.Integer; break;
                case PropertyTypes.Int64: t = DriverEntityValueType.Integer; break;
                case PropertyTypes.Boolean: t = DriverEntityValueType.Boolean; break;
                case PropertyTypes.DriverEntityValueRange: t = DriverEntityValueType.Range; break;
                case PropertyTypes.DriverEntityValueRelativeRange: t = DriverEntityValueType.RelativeRange; break;
                case PropertyTypes.List: t = DriverEntityValueType.CommonList; at = DriverEntityValueType.StringVector; break;
            }
            DriverEntityLocalizedString l = new DriverEntityLocalizedString();
            DriverEntityValueRange r = null;
            // The range is read only if the named property is already in the entity's state when
            // this property is built. The name is still passed to the definition as
            // valueRangeName.
            if (String.IsNullOrEmpty(range) == false && _entity.GetState().PropertyValues.ContainsKey(range))
            {
                r = _entity.GetState().PropertyValues[range].GetValueAs<DriverEntityValueRange>();
            }

            IEnumerable<DriverEntityAvailableValue> av = null;
            if (String.IsNullOrEmpty(avail) == false && _entity.GetState().PropertyValues.ContainsKey(avail))
            {
                av = _entity.GetState().PropertyValues[avail].GetValueAsList<DriverEntityAvailableValue>();
            }

            DriverEntityPropertyDefinition d = DriverEntityPropertyDefinition.Create(t, at, typeref, l, r, units, availableValues: av, valueRangeName: range, availableValuesName: avail);
            DriverEntityPropertyMetadata m = new DriverEntityPropertyMetadata(prog, ui, refresh);
            // The instance holds getValue as its getter, so the entity reads the current _value
            // each time rather than a copy made here.
            _property = new DelegatePropertyInstance(d, m, getValue);
            _entity.AddProperty(_entity, Name, _property);
            onConsole?.Invoke($"SOLNOTECProperty Property {Name}");
        }
        public T Value
        {
            get { return _value; }
            // Every assignment notifies the entity, even when the new value equals the old one.
            set
            {
                _value = value;
                _entity.NotifyPropertyChanged(Name, getValue());
                onConsole?.Invoke($"SOLNOTECProperty {Name}:{getValue()}");
            }
        }
        object ICPLLCProperty.Value
        {
            get { return Value; }
            // A value that is already T is cast directly. Anything else goes through
            // Convert.ChangeType, so an int 1 given to a bool property is stored as true.
            set { Value = value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T)); }
        }
        /// <summary>
        /// Matches the delegate signature the property instance expects and ignores both arguments.
        /// </summary>
        private DriverEntityValue? getValue(object o, EntityTypeLookup l) => getValue();
        private DriverEntityValue getValue()
        {
            DriverEntityValue v = default(DriverEntityValue);
            switch (_type)
            {
                case PropertyTypes.String: v = new DriverEntityValue(Convert.ToString(_value)); break;
                case PropertyTypes.Double: v = new DriverEntityValue(Convert.ToDouble(_value)); break;
                // Short and int values are widened to long, because integer entity values are
                // built from long.
                case PropertyTypes.Int16: v = new DriverEntityValue((long)Convert.ToInt16(_value)); break;
                case PropertyTypes.Int32: v = new DriverEntityValue((long)Convert.ToInt32(_value)); break;
                case PropertyTypes.Int64: v = new DriverEntityValue(Convert.ToInt64(_value)); break;
                case PropertyTypes.Boolean: v = new DriverEntityValue(Convert.ToBoolean(_value)); break;
                case PropertyTypes.LightTunableTuningMode:
                case PropertyTypes.EntryState:
                case PropertyTypes.EntryError:
                    // Enum kinds are sent as their member name, so EntryState.Closing becomes
                    // "Closing".
                    v = new DriverEntityValue(((T)Convert.ChangeType(_value, typeof(T))).ToString());
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    v = new DriverEntityValue((DriverEntityValueRange)Convert.ChangeType(_value, typeof(DriverEntityValueRange)));
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    v = new DriverEntityValue((DriverEntityValueRelativeRange)(object)_value);
                    break;
                case PropertyTypes.List:
                    v = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)(object)_value);
                    break;
            }
            // A kind with no case, such as Unknown, returns default(DriverEntityValue).
            return v;
        }

        public void Remove() => _entity.RemoveProperty(Name);
    }
}
