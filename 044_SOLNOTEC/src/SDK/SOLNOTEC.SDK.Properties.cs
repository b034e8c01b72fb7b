/*
 * Wraps one typed driver-entity property. The constructor derives a PropertyTypes tag from the
 * name of T, builds a definition and metadata, and registers a DelegatePropertyInstance on the
 * entity under Name. The value is held in Tvalue. Setting Value stores it and pushes the converted
 * value to the entity, which reads values back through the CalculateValue delegate. Both
 * directions go through CalculateValue, so the tag decides the outgoing value type either way.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{    
    public class SOLNOTECProperty<T> : ICPLLCProperty<T>, ICPLLCProperty
    {
        #region Action 
        public Action<String> onConsole;
        #endregion

        #region Func
        public Func<Object, DriverEntityValue> Converter;
        #endregion

        /// <summary>
        /// Name and Entity are assigned before buildProperty because registration uses both.
        /// </summary>
        public SOLNOTECProperty(ReflectedAttributeDriverEntity entity, String name, String range = null, String avail = null, String units = null, String typeref = null, Boolean prog = false, Boolean ui = true, Boolean refresh = false)
        {
            Name = name;
            Entity = entity;
            buildProperty(prog, ui, refresh, range, avail, units, typeref);
        }

        #region Property 
        public String Name { get; set; }
        private ReflectedAttributeDriverEntity Entity { get; set; }
        private DelegatePropertyInstance Instance { get; set; }
        SOLNOTECProperty<DriverEntityValueRange> ValueRange { get; set; }
        private PropertyTypes PropertyType { get; set; }
        private T Tvalue { get; set; }
        #endregion

        #region Methods
        public override string ToString()
        {
            return string.Format("{0} {1}",
                PropertyType,
                Tvalue);
        }
      
        private void buildProperty(Boolean prog, Boolean ui, Boolean refresh, String range, string avail, String units, string typeref)
        {
            #region identity property type 
            try
            {                                   
                // Detection uses the CLR type name: String maps to String and Boolean to Boolean.
                // Any generic List has the name "List`1" and takes the List branch. A name with no
                // matching PropertyTypes member makes Enum.Parse throw and ends as Unknown.
                if (typeof(T).Name.StartsWith("List"))
                {
                    PropertyType = PropertyTypes.List;
                }
                else
                {
                    PropertyType = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
                }                                       
            }
            catch (Exception)
            {
                PropertyType = PropertyTypes.Unknown;
            }
            #endregion
            #region define property component
            var valueType = new DriverEntityValueType();
            var valueList = new DriverEntityValueType();
            DriverEntityValue currentValue;
            var localized = new DriverEntityLocalizedString();
            var units_ = units;
            DriverEntityValueRange valueRange = null;
            IEnumerable<DriverEntityAvailableValue> valueAvail = null;
            // Tags not listed here, such as the enum tags and Unknown, keep the
            // default-constructed value type. Int16 and Int32 are declared as Int64 even though
            // CalculateValue converts to the exact width.
            switch (PropertyType)
            {
                case PropertyTypes.String:
                    valueType = DriverEntityValueType.String;break;
                case PropertyTypes.Double:	
                    valueType = DriverEntityValueType.Double;break;					
                case PropertyTypes.Int16:
                case PropertyTypes.Int32:
                case PropertyTypes.Int64:
                    valueType = DriverEntityValueType.Int64;break;
                case PropertyTypes.Boolean:
                    valueType = DriverEntityValueType.Boolean; break;
                case PropertyTypes.DriverEntityValueRange:
                    valueType = DriverEntityValueType.Range;break;		
                case PropertyTypes.DriverEntityValueRelativeRange:
                    valueType = DriverEntityValueType.RelativeRange; break;
                case PropertyTypes.List:
                    valueType = DriverEntityValueType.List;
                    valueList = (DriverEntityValueType)12;                    
                    break;
            }
            #endregion
            #region Setup Range
            // range and avail name other properties of the same entity. Their current values go
            // into the definition only if those properties already exist when this one is built;
            // otherwise the definition gets null. The names are still passed to Create either way.
            if (!String.IsNullOrEmpty(range))
            {
                if (Entity.GetState().PropertyValues.ContainsKey(range))
                {
                    currentValue = Entity.GetState().PropertyValues[range];
                    valueRange = currentValue.GetValueAs<DriverEntityValueRange>();                   
                }
            }
            #endregion
            #region Setup Avail
            if (!String.IsNullOrEmpty(avail))
            {
                if (Entity.GetState().PropertyValues.ContainsKey(avail))
                {
                    currentValue = Entity.GetState().PropertyValues[avail];
                    valueAvail = currentValue.GetValueAsList<DriverEntityAvailableValue>();                    
                }
            }
            #endregion
            var definition = DriverEntityPropertyDefinition.Create(valueType, valueList, typeref, localized, valueRange, units_, valueAvail, range, null, avail);
            var metadata = new DriverEntityPropertyMetadata(prog, ui, refresh);
            // The entity pulls values through the CalculateValue overload, so an entity read and a
            // Value-change notification produce the same DriverEntityValue.
            Instance = new DelegatePropertyInstance(definition, metadata, CalculateValue);
            Entity.AddProperty(Entity, Name, Instance);
            if (onConsole != null)
            {
                onConsole("SOLNOTEC NPL_SDK_MODULES MY SDK AddProperty : " + Name);
            }

        }
        #endregion

        #region Interface
        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged, and the
        /// getter returns the stored T as it is.
        /// </summary>
        public T Value
        {
            get
            {
                return Tvalue;
            }
            set
            {
                Tvalue = value;
                Entity.NotifyPropertyChanged(Name, CalculateValue());
                if (onConsole != null)
                {
                    onConsole(string.Format("Set Value for {0} {1} ", Name, CalculateValue()));
                }
            }
        }
        private DriverEntityValue? CalculateValue(object o, EntityTypeLookup l)
        {
            return CalculateValue();
        }
        
        /// <summary>
        /// Unknown and unlisted tags return a default DriverEntityValue. Enum tags are sent as the
        /// member name, so EntryState.Closing becomes the string "Closing".
        /// </summary>
        private DriverEntityValue CalculateValue()
        {
            var data = new DriverEntityValue();
            switch (PropertyType)
            {
                case PropertyTypes.String:
                    data = new DriverEntityValue(Convert.ToString(Tvalue)); break;
                case PropertyTypes.Double:
                    data = new DriverEntityValue(Convert.ToDouble(Tvalue)); break;
                case PropertyTypes.Int16:
                    data = new DriverEntityValue(Convert.ToInt16(Tvalue)); break;
                case PropertyTypes.Int32:
                    data = new DriverEntityValue(Convert.ToInt32(Tvalue)); break;
                case PropertyTypes.Int64:
                    data = new DriverEntityValue(Convert.ToInt64(Tvalue)); break;
                case PropertyTypes.Boolean:
                    data = new DriverEntityValue(Convert.ToBoolean(Tvalue)); break;
                case PropertyTypes.LightTunableTuningMode:
                case PropertyTypes.EntryState: 
                    data = new DriverEntityValue(((T)Convert.ChangeType(Tvalue, typeof(T))).ToString()); break; 
                case PropertyTypes.EntryError: 
                    data = new DriverEntityValue(((T)Convert.ChangeType(Tvalue, typeof(T))).ToString()); break; 
                case PropertyTypes.DriverEntityValueRange:
                    var v_range = (DriverEntityValueRange)Convert.ChangeType(Tvalue, typeof(DriverEntityValueRange));
                    data = new DriverEntityValue(v_range);
                    break;
                case PropertyTypes.DriverEntityValueRelativeRange:
                    data = new DriverEntityValue((DriverEntityValueRelativeRange)(object)Tvalue); break;
                // A List property must hold DriverEntityAvailableValue items, or this cast throws.
                case PropertyTypes.List:
                    data = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)(Object)Tvalue); break;
            }
            return data;
            
        }
        
        /// <summary>
        /// Removes the registration by Name. The object keeps its value, but the entity no longer
        /// reads it.
        /// </summary>
        public void Remove()
        {
            Entity.RemoveProperty(Name);
        }
        #endregion
    }
}
