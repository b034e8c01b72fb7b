/*
 * Builds a custom named type for the owner's entity. Callers collect property definitions with
 * AddProperty and enumeration choices with AddAvailableValues or AddEnumAvailableValues. Create
 * then combines them into a DriverEntityTypeDefinition and registers it with AddTypeReference
 * under Name, and Remove unregisters it. The type's own T sets the base value kind through
 * SOLNOTECGetType. Create reads both lists, and only the owner-taking constructor initialises the
 * available-values list, so that constructor must be used.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECTypeDefinition<T> : ICPLLCTypeDefinition
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;


        #region PublicVariables
        
        public string Name { get; set; }

        #endregion


        #region PrivateVariables

        ReflectedAttributeDriverEntity _entity;
        ICPLLCOwner _owner;
        DelegateCommandInstance _commandInstance;
        List<KeyValuePair<string, DriverEntityPropertyDefinition>> _propertyList;
        List<DriverEntityAvailableValue> _availableValueList;

        #endregion


        #region Constructors
        
        public SOLNOTECTypeDefinition() { }

        /// <summary>
        /// Reads owner.Entity directly, so owner must be non-null; both collecting lists start
        /// empty.
        /// </summary>
        public SOLNOTECTypeDefinition(ICPLLCOwner owner, string name)
        {
            _Owner(owner);
            Name = name;
            _Entity(_Owner().Entity);

            _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            _availableValues = new List<DriverEntityAvailableValue>();
        }

        #endregion


        #region PrivateFields

        #region Entity
        internal ReflectedAttributeDriverEntity _Entity()
        {
            return this._entity;
        }
        internal void _Entity(ReflectedAttributeDriverEntity val)
        {
            this._entity = val;
        }
        #endregion


        #region Owner
        internal ICPLLCOwner _Owner()
        {
            return this._owner;
        }
        internal void _Owner(ICPLLCOwner val)
        {
            this._owner = val;
        }
        #endregion


        #region CommandInstance
        internal DelegateCommandInstance _CommandInstance()
        {
            return this._commandInstance;
        }
        internal void _CommandInstance(DelegateCommandInstance val)
        {
            this._commandInstance = val;
        }
        #endregion


        #region Properties
        /// <summary>
        /// Exposes the collected pairs of property name and definition, which become the properties
        /// dictionary in Create.
        /// </summary>
        public List<KeyValuePair<string, DriverEntityPropertyDefinition>> _properties
        {
            get { return _propertyList; }
            set { _propertyList = value; }
        }
        #endregion


        #region AvailableValues
        public List<DriverEntityAvailableValue> _availableValues
        {
            get { return _availableValueList; }
            set { _availableValueList = value; }
        }
        #endregion

        #endregion


        #region PublicMethods

        public override string ToString()
        {
            return $"CPLLDTypeDef::{Name}";
        }


        #region AvailableValues
        /// <summary>
        /// Uses the enum's member names, in declaration order, as the available values.
        /// </summary>
        public void AddEnumAvailableValues<T1>()
        {
            onConsole?.Invoke($"SOLNOTECTypeDefinition {Name} AddEnumAvailableValues");
            AddAvailableValues(Enum.GetNames(typeof(T1)).ToList());
        }

        public void AddAvailableValues(List<string> availableValues)
        {
            onConsole?.Invoke($"SOLNOTECTypeDefinition {Name} AddAvailableValues");
            foreach (var value in availableValues)
            {
                // The key is the name with its first character lowercased and the label keeps the
                // original, so "Heating" gives key "heating" and label "Heating"; an empty string
                // would throw on value[0].
                var lowercase = char.ToLower(value[0]) + value.Substring(1);
                var localizedValue = new DriverEntityLocalizedString(value, null);

                var driverEntityAvailableValue = new DriverEntityAvailableValue(lowercase, localizedValue, false);
                _availableValues.Add(driverEntityAvailableValue);
            }
        }
        #endregion


        #region Property
        /// <summary>
        /// Adds a property that refers only to another named type by typeRef, with no inline type
        /// definition.
        /// </summary>
        public void AddProperty(string name, string typeRef)
        {
            onConsole?.Invoke($"SOLNOTECTypeDefinition::{Name} AddProperty typeRef::{typeRef}");
            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }
            var propertyDefinition = new DriverEntityPropertyDefinition(new DriverEntityLocalizedString(), typeRef, null, null, null, null, null);
            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, propertyDefinition));
        }

        /// <summary>
        /// Adds a property whose kind comes from T1; the itemTypeRef argument is not used in the
        /// definition built here.
        /// </summary>
        public void AddProperty<T1>(string name, string typeRef = null, string itemTypeRef = null, string rangeProperty = null, string relativeRange = null, string availableValues = null, string units = null)
        {
            onConsole?.Invoke($"SOLNOTECTypeDefinition::{Name} AddProperty");
            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }

            var type = SOLNOTECGetType.getPropertyType<T1>();
            // The kind found for T1 is passed together with this type's own T to
            // getDriverEntityValueType.
            var driverEntityValueType = SOLNOTECGetType.getDriverEntityValueType<T>(_Owner(), type);
            var itemDriverEntityValueType = default(DriverEntityValueType);

            var typeDef = new DriverEntityTypeDefinition(driverEntityValueType, itemDriverEntityValueType, null, null, units, null, null);
            var propertyDefinition = new DriverEntityPropertyDefinition(new DriverEntityLocalizedString(), typeRef, typeDef, rangeProperty, relativeRange, units, availableValues);

            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, propertyDefinition));
            onConsole?.Invoke($"SOLNOTECTypeDefinition::{Name} AddProperty driverEntityValueType::{name}");
        }
        #endregion


        #region Create

        /// <summary>
        /// Builds a Custom Defined Type
        /// </summary>
        public void Create()
        {
            onConsole?.Invoke($"SOLNOTECTypeDefinition::{Name} Create");

            // Empty lists become null, so the definition leaves them out; two properties with the
            // same name make ToDictionary throw.
            Dictionary<string, DriverEntityPropertyDefinition> properties = _properties.Count == 0 ? null : _properties?.ToDictionary(x => x.Key, x => x.Value);

            List<DriverEntityAvailableValue> availableValues = _availableValues.Count == 0 ? null : _availableValues?.ToList();

            var type = SOLNOTECGetType.getPropertyType<T>();
            var driverEntityValueType = SOLNOTECGetType.getDriverEntityValueType<T>(_Owner(), type);
            var itemDriverEntityValueType = default(DriverEntityValueType);

            // The item type stays default, and the type has no item reference, range or units,
            // only available values and properties.
            var driverEntityTypeDefinition = new DriverEntityTypeDefinition(driverEntityValueType, itemDriverEntityValueType, null, null, null, availableValues, properties);
            var driverEntityTypeInstance = new CPLLCSDKEntityTypeInstance(driverEntityTypeDefinition);

            // Registers the built type on the entity under Name, which is the name other
            // properties use as their typeRef.
            _Entity().AddTypeReference(Name, driverEntityTypeInstance);
            onConsole?.Invoke($"SOLNOTECTypeDefinition::{Name} Custom Property Created");
        }

        #endregion

        #endregion


        public void Remove()
        {
            // Unregisters the type by Name; it needs the entity that the constructor set.
            _Entity().RemoveTypeReference(Name);
        }
    }
}
