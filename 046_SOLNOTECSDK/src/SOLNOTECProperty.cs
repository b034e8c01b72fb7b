/*
 * Wraps one typed value as a property of a ReflectedAttributeDriverEntity. The constructor maps T
 * to a PropertyTypes member and then to the driver's value type, builds a property definition that
 * can pick up a value range and available values from other properties already on the entity, and
 * registers a delegate-backed property under Name. The driver reads the value through
 * EntityAccessFunc, which converts the stored value into a DriverEntityValue; setting Value stores
 * it and notifies the driver using the same conversion. Remove unregisters the property by name.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Definitions = SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// T should be a type named in PropertyTypes or a List&lt;...&gt;; any other T becomes
    /// PropertyTypes.Unknown and is exposed as a default DriverEntityValue.
    /// </summary>
    public class SOLNOTECProperty<T> : ICPLLCProperty<T>
    {
        public Action<string> onConsole;
        public Func<object, DriverEntityValue> Converter;

        private String _name;
        private ReflectedAttributeDriverEntity _driver;
        private PropertyTypes _type;
        private DelegatePropertyInstance _delegate;
        private SOLNOTECProperty<DriverEntityValueRange> _property;
        private T _value;

        /// <summary>
        /// range and avail name other properties on the same entity whose current values supply
        /// this property's value range and available values; prog, ui and refresh become the
        /// metadata flags.
        /// </summary>
        public SOLNOTECProperty(ReflectedAttributeDriverEntity entity, String name, String range = null, String avail = null, 
            String units = null, String typeref = null, Boolean prog = false, Boolean ui = true, Boolean refresh = false)
        {
            Name = name;

            Driver = entity;

            SetUp(prog, ui, refresh, range, avail, units);


        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private ReflectedAttributeDriverEntity Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }

        private DelegatePropertyInstance Delegate
        {
            get { return _delegate; }
            set { _delegate = value; }
        }

        private SOLNOTECProperty<DriverEntityValueRange> RangeProperty
        {
            get { return _property; }
            set { _property = value; }
        }

        private PropertyTypes PropertyType
        {
            get { return _type; }
            set { _type = value; }
        }

        private T Data
        {
            get { return _value; }
            set { _value = value; }
        }

        public override String ToString()
        {
            return String.Format("SOLNOTECProperty::PropertyType={0}, Value={1}", PropertyType, Data);
        }

        private void SetUp(Boolean reset, Boolean ui, Boolean refresh, String range, String avail, String units)
        {
            // Generic list types have CLR names like List`1, so any List<X> is matched by prefix
            // rather than by enum name.
            if (typeof(T).Name.StartsWith("List`"))
            {
                PropertyType = PropertyTypes.List;
            }
            else
            {
                try
                {
                    // Other types are matched by their simple CLR name, for example Int32 to
                    // PropertyTypes.Int32. A name the enum lacks, such as Single for float, makes
                    // Enum.Parse throw, which selects Unknown.
                    PropertyType = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
                }
                catch (Exception)
                {
                    PropertyType = PropertyTypes.Unknown;
                }
            }
            DriverEntityValueType primaryValueType = DriverEntityValueType.Invalid;
            DriverEntityValueType listItemValueType = DriverEntityValueType.Invalid;
            string tuningMode = null;
            DriverEntityValueRange valueRange = null;
            IEnumerable<DriverEntityAvailableValue> valuesCollection = null;
            // All three integer widths map to Integer. LightTunableTuningMode leaves the primary
            // type Invalid and passes the enum's type name as tuningMode instead. Unknown leaves
            // both value types Invalid.
            switch (PropertyType)
            {
                case PropertyTypes.String:
                    primaryValueType = DriverEntityValueType.String;
                    break;
                case PropertyTypes.Double:
                    primaryValueType = DriverEntityValueType.Number;
                    break;
                case PropertyTypes.Int16:
                    primaryValueType = DriverEntityValueType.Integer;
                    break;
                case PropertyTypes.Int32:
                    primaryValueType = DriverEntityValueType.Integer;
                    break;
                case PropertyTypes.Int64:
                    primaryValueType = DriverEntityValueType.Integer;
                    break;
                case PropertyTypes.Boolean:
                    primaryValueType = DriverEntityValueType.Boolean;
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    primaryValueType = DriverEntityValueType.NumericalRangeWithValue;
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    primaryValueType = DriverEntityValueType.PositionalRangeWithValue;
                    break;
                case PropertyTypes.LightTunableTuningMode:
                    tuningMode = typeof(Definitions.LightTunableTuningMode).Name;
                    break;
                case PropertyTypes.List:
                    primaryValueType = DriverEntityValueType.List;
                    listItemValueType = DriverEntityValueType.AvailableValue;
                    break;
                default:
                    break;
            }


            var title = new DriverEntityLocalizedString();
            // A range or available-values source is used only if that property already exists on
            // the entity when this one is constructed, so the source must be created first;
            // otherwise null is passed.
            if (!string.IsNullOrEmpty(range) && Driver.GetState().PropertyValues.ContainsKey(range))
                valueRange = Driver.GetState().PropertyValues[range].GetValueAs<DriverEntityValueRange>();

            if (!string.IsNullOrEmpty(avail) && Driver.GetState().PropertyValues.ContainsKey(avail))
                valuesCollection = Driver.GetState().PropertyValues[avail].GetValueAsList<DriverEntityAvailableValue>();

            var metaEntity = DriverEntityPropertyDefinition.Create(primaryValueType, listItemValueType, tuningMode, title, valueRange, units, valuesCollection, range, (string)null, avail);

            // The first metadata flag is the constructor's prog argument, renamed reset inside
            // SetUp.
            var metaData = new DriverEntityPropertyMetadata(reset, ui, refresh);

            // The driver pulls the value through EntityAccessFunc on demand, so its reads reflect
            // the latest stored value.
            Delegate = new DelegatePropertyInstance(metaEntity, metaData, new Func<object, EntityTypeLookup, DriverEntityValue?>(EntityAccessFunc));
            Driver.AddProperty(Driver, Name, Delegate);

            if (onConsole != null)
            {
                onConsole("SOLNOTEC SDK Properties Attached = " + Name);
            }

        }

        /// <summary>
        /// The setter has no equality check, so assigning the same value again still sends a change
        /// notification to the driver.
        /// </summary>
        public T Value
        {
            get
            {
                return Data;
            }
            set
            {
                Data = value;
                Driver.NotifyPropertyChanged(Name, AuxEntityAccessFunc());

                if (onConsole != null)
                {
                    onConsole(String.Format(" SOLNOTEC SDK Property {0} <= Value Updated {1}", Name, AuxEntityAccessFunc()));
                }
              
            }
        }

        /// <summary>
        /// Matches the delegate signature that DelegatePropertyInstance expects; both arguments are
        /// ignored.
        /// </summary>
        private DriverEntityValue? EntityAccessFunc(object _, EntityTypeLookup __)
        {
            return AuxEntityAccessFunc();
        }

        /// <summary>
        /// Converts the stored value according to PropertyType. Every integer width is widened to
        /// long, so an Int16 of 5 becomes the long 5. A null string becomes an empty string,
        /// because the generic value goes through Convert.ToString(object). The tuning-mode enum is
        /// sent as its member name, range, relative-range and list values are cast straight
        /// through, and Unknown returns a default DriverEntityValue.
        /// </summary>
        private DriverEntityValue AuxEntityAccessFunc()
        {
            DriverEntityValue value = new DriverEntityValue();
            switch (PropertyType)
            {
                case PropertyTypes.String: // string
                    value = new DriverEntityValue(Convert.ToString(Value));
                    break;
                case PropertyTypes.Double: // double {  Note : floats must be converted to a double }
                    value = new DriverEntityValue(Convert.ToDouble(Value));
                    break;
                case PropertyTypes.Int16: // Int16 (All Numbers must be converted to a Int64 )
                    value = new DriverEntityValue((long)Convert.ToInt16(Value));
                    break;
                case PropertyTypes.Int32: // Int32 (All Numbers must be converted to a Int64 )
                    value = new DriverEntityValue((long)Convert.ToInt32(Value));
                    break;
                case PropertyTypes.Int64: // Int64 (All Numbers must be converted to a Int64 )
                    value = new DriverEntityValue(Convert.ToInt64(Value));
                    break;
                case PropertyTypes.Boolean: // bool
                    value = new DriverEntityValue(Convert.ToBoolean(Value));
                    break;
                case PropertyTypes.LightTunableTuningMode:
                    value = new DriverEntityValue(((Definitions.LightTunableTuningMode)Convert.ChangeType(Value, typeof(Definitions.LightTunableTuningMode))).ToString());  // Enums need to be handled in this fashion, DriverEntityValue doesn't have a constructor for this
                    break;
                case PropertyTypes.DriverEntityValueRange: // Double Range
                    var valueRange = (DriverEntityValueRange)Convert.ChangeType(Value, typeof(DriverEntityValueRange));
                    value = new DriverEntityValue(valueRange);
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange: // Relative Range
                    value = new DriverEntityValue((DriverEntityValueRelativeRange)(object)Value);
                    break;
                case PropertyTypes.List: // List
                    value = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)(object)Value);
                    break;
                default:
                    break;
            }
            return value;
        }

        /// <summary>
        /// Unregisters the property from the entity under the same Name used when SetUp added it.
        /// </summary>
        public void Remove()
        {
            Driver.RemoveProperty(Name);
        }
    }
}
