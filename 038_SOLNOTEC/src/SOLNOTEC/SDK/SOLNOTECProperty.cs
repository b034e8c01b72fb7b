/*
 * Publishes one typed value as a property of a ReflectedAttributeDriverEntity. The constructor
 * maps T to a PropertyTypes member and builds a property definition. Any range or available values
 * come from other properties already in the entity's state. The definition is registered under
 * Name with getValue as its read delegate. Setting Value stores the value and notifies the entity
 * with a DriverEntityValue converted by the same type mapping. Remove unregisters the property by
 * name.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SimplSharpNewtonsoft;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECProperty<T> : ICPLLCProperty<T>
    {
        /// <summary>
        /// Optional log sink; when it is null, the Value setter writes no message.
        /// </summary>
        public Action<string> onConsole;
        public Func<Object, DriverEntityValue> Converter;

        public string Name { get; set; }

        private ReflectedAttributeDriverEntity _entity { get; set; }
        private DelegatePropertyInstance _property { get; set; }
        private SOLNOTECProperty<DriverEntityValueRange> _range { get; set; }
        private PropertyTypes _type { get; set; }

        /// <summary>
        /// Raw value as last assigned; the entity only ever sees it through getValue.
        /// </summary>
        private T _value { get; set; }

        public override string ToString()
        {
            return String.Format("{0}:[{1}]", _type, _value);
        }

        /// <summary>
        /// range and avail name existing entity properties whose current values supply the range
        /// and the available values. typeref is the enum type reference, units is passed to the
        /// definition, and prog, ui and refresh become the property metadata.
        /// </summary>
        public SOLNOTECProperty(ReflectedAttributeDriverEntity entity, string name, string range = null, string avail = null, string units = null, string typeref = null, bool prog = false,  bool ui = true, bool refresh = false)
        {
            Name = name;
            _entity = entity;

            createProperty(prog, ui, refresh, range, avail, units, typeref);
        }

        private void createProperty(bool prog, bool ui, bool refresh, string range = null, string avail = null, string units = null, string typeref = null)
        {
            try
            {
                // An IEnumerable<> argument has the runtime name IEnumerable`1 and becomes List.
                // Any other T is matched by its simple name, so Int32 maps to PropertyTypes.Int32.
                // A name with no matching member, such as List`1 for List<T>, makes Enum.Parse
                // throw, and the catch sets Unknown.
                if (typeof(T).Name.StartsWith("IEnumerable"))
                {
                    _type = PropertyTypes.List;
                }
                else
                {

                    _type = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
                }
            }
            catch(Exception)
            {
                _type = PropertyTypes.Unknown;
            }

            DriverEntityValueType valueType = DriverEntityValueType.None;
            DriverEntityValueType valueTypeRef = DriverEntityValueType.None;
            string enumTypeRef = typeref;
            DriverEntityValueRange valueRange = null;
            IEnumerable<DriverEntityAvailableValue> availableValues = null;

            // Int16, Int32 and Int64 all map to the Int64 entity type, and a list becomes
            // Enumeration with AvailableValues as its reference type. A type without a case here,
            // such as Unknown or EntryState, keeps None.
            switch (_type)
            {
                case PropertyTypes.String:
                    valueType = DriverEntityValueType.String;
                    break;
                case PropertyTypes.Double:
                    valueType = DriverEntityValueType.Double;
                    break;
                case PropertyTypes.Int16:
                    valueType = DriverEntityValueType.Int64;
                    break;
                case PropertyTypes.Int32:
                    valueType = DriverEntityValueType.Int64;
                    break;
                case PropertyTypes.Int64:
                    valueType = DriverEntityValueType.Int64;
                    break;
                case PropertyTypes.Boolean:
                    valueType = DriverEntityValueType.Boolean;
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    valueType = DriverEntityValueType.Range;
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    valueType = DriverEntityValueType.RelativeRange;
                    break;
                case PropertyTypes.List:
                    valueType = DriverEntityValueType.Enumeration;
                    valueTypeRef = DriverEntityValueType.AvailableValues;
                    break;

            }

            DriverEntityLocalizedString unitsLabel = new DriverEntityLocalizedString();

            // A range or avail name that is empty or not yet in the entity's state is ignored, and
            // the definition then has no range or no available values. The state is read once,
            // here at construction.
            if (!String.IsNullOrEmpty(range))
            {
                if (_entity.GetState().PropertyValues.ContainsKey(range))
                {
                    valueRange = _entity.GetState().PropertyValues[range].GetValueAs<DriverEntityValueRange>();
                }
            }

            if (!String.IsNullOrEmpty(avail))
            {
                if (_entity.GetState().PropertyValues.ContainsKey(avail))
                {
                    availableValues = _entity.GetState().PropertyValues[avail].GetValueAsList<DriverEntityAvailableValue>();
                }
            }

            // The range and avail names are passed to the definition together with the values
            // looked up from them.
            DriverEntityPropertyDefinition driverEntityProperty = DriverEntityPropertyDefinition.Create(valueType, valueTypeRef, enumTypeRef, unitsLabel, valueRange, units, availableValues, range, null, avail);
            DriverEntityPropertyMetadata property = new DriverEntityPropertyMetadata(prog, ui, refresh);
            // The read delegate is getValue(object, EntityTypeLookup), so each read converts the
            // current _value anew.
            _property = new DelegatePropertyInstance(driverEntityProperty, property, getValue);

            _entity.AddProperty(_entity, Name, _property);

            if (onConsole != null)
                onConsole?.Invoke("SOLNOTECProperty Property " + Name);
        }

        public T Value
        {
            get 
            { 
                return _value; 
            }

            // Every assignment notifies the entity, even if the value is unchanged, with a fresh
            // conversion of the new value.
            set 
            {
                _value = value;

                this._entity.NotifyPropertyChanged(Name, getValue());
                if (onConsole != null)
                    onConsole($"SOLNOTECProperty {Name}:{getValue()}");
            }
        }

        /// <summary>
        /// Adapter with the delegate's signature; both arguments are ignored.
        /// </summary>
        private DriverEntityValue? getValue(object o, EntityTypeLookup l) 
            { return getValue();}
        /// <summary>
        /// Converts _value by _type: numbers go through Convert, with Int16 and Int32 widened to
        /// long, and ranges and lists pass through as their entity types. Any other type returns
        /// default(DriverEntityValue). For the Convert cases a null value gives 0, false or an
        /// empty string.
        /// </summary>
        private DriverEntityValue getValue()
            {
                DriverEntityValue value = default(DriverEntityValue);

                PropertyTypes it = _type;
                switch (it)
                {
                    case PropertyTypes.String:
                        value = new DriverEntityValue(Convert.ToString(_value));
                        break;
                    case PropertyTypes.Double:
                        value = new DriverEntityValue(Convert.ToDouble(_value));
                        break;
                    case PropertyTypes.Int16:
                        value = new DriverEntityValue((long)Convert.ToInt16(_value));
                        break;
                    case PropertyTypes.Int32:
                        value = new DriverEntityValue((long)Convert.ToInt32(_value));
                        break;
                    case PropertyTypes.Int64:
                        value = new DriverEntityValue(Convert.ToInt64(_value));
                        break;
                    case PropertyTypes.Boolean:
                        value = new DriverEntityValue(Convert.ToBoolean(_value));
                        break;
                    case PropertyTypes.LightTunableTuningMode:
                    case PropertyTypes.EntryState:
                    case PropertyTypes.EntryError:
                        // The value is passed through ChangeType to its own type T and sent as its
                        // ToString text.
                        value = new DriverEntityValue(((T)Convert.ChangeType(_value, typeof(T))).ToString());
                        break;
                    case PropertyTypes.DriverEntityValueRange:
                        {
                            DriverEntityValueRange range = (DriverEntityValueRange)Convert.ChangeType(_value, typeof(DriverEntityValueRange));
                            value = new DriverEntityValue(range);
                            break;
                        }
                    case PropertyTypes.DriverEntityValueRelativeRange:
                        // The cast through object throws InvalidCastException unless _value really
                        // is a DriverEntityValueRelativeRange.
                        value = new DriverEntityValue((DriverEntityValueRelativeRange)(object)_value);
                        break;
                    case PropertyTypes.List:
                    // The cast requires _value to be an IEnumerable<DriverEntityAvailableValue>,
                    // which matches the List mapping chosen in createProperty.
                    value = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)(Object)_value);
                        break;
                    default:
                        break;
                }
                return value;
            }
        
        /// <summary>
        /// Removes the property registered under Name from the entity; _value is left as it is.
        /// </summary>
        public void Remove()
        {
            _entity.RemoveProperty(Name);
        }
    }
}
