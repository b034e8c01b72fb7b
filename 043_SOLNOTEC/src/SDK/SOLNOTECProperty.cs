/*
 * Wraps one driver entity property whose value has type T. Link, called by the parameterised
 * constructor or directly, records the owner and its entity and maps T to a DriverEntityValueType
 * through SOLNOTECGetType. It then builds a property definition and registers a
 * DelegatePropertyInstance on the entity under Name. The current value is held in the
 * default-value field. Setting Value stores it, converts it with
 * SOLNOTECGetType.getDriverEntityValue and sends a change notification, and getValue runs the same
 * conversion whenever the framework reads the property. The parameterised constructor calls Link
 * at once, so to receive Link's console and exception messages, use the empty constructor, assign
 * the callbacks, and then call Link.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Property
    /// </summary>
    /// <typeparam name="T">Type of the property</typeparam>
    public class SOLNOTECProperty<T> : ICPLLCProperty<T>, ICPLLCProperty
    {
        /// <summary>
        /// Optional logging sink; whether it is set when Link runs also decides _needsProperty.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Receives the context text and the exception that Link or the Value setter caught, so
        /// those failures are reported here instead of being thrown.
        /// </summary>
        public Action<string, Exception> onException;


        #region PublicVariables

        public string Name { get; set; }

        #endregion


        #region PrivateVariables

        /// <summary>
        /// Passed as the last argument to getDriverEntityValue; Link sets it to true only when
        /// onConsole was already assigned.
        /// </summary>
        bool _needsProperty;
        ICPLLCOwner _owner;
        ReflectedAttributeDriverEntity _entity;
        DelegatePropertyInstance _propertyInstance;
        SOLNOTECProperty<DriverEntityValueRange> _range;
        IEnumerable<T> _value;
        PropertyTypes _type;
        /// <summary>
        /// Holds the property's current value: Value's getter returns it, and both the setter and
        /// getValue convert it.
        /// </summary>
        T _defaultValue;
        string _typeRef;
        string _itemRef;

        #endregion


        #region PrivateFields

        #region NeedsProperty
        internal bool _NeedsProperty()
        {
            return this._needsProperty;
        }
        internal void _NeedsProperty(bool val)
        {
            this._needsProperty = val;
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


        #region PropertyInstance
        internal DelegatePropertyInstance _PropertyInstance()
        {
            return this._propertyInstance;
        }
        internal void _PropertyInstance(DelegatePropertyInstance val)
        {
            this._propertyInstance = val;
        }
        #endregion


        #region Range
        internal SOLNOTECProperty<DriverEntityValueRange> _Range()
        {
            return this._range;
        }
        internal void _Range(SOLNOTECProperty<DriverEntityValueRange> val)
        {
            this._range = val;
        }
        #endregion


        #region Value
        private IEnumerable<T> _Value()
        {
            return this._value;
        }
        private void _Value(IEnumerable<T> val)
        {
            this._value = val;
        }
        #endregion


        #region Type
        internal PropertyTypes _Type()
        {
            return this._type;
        }
        internal void _Type(PropertyTypes val)
        {
            this._type = val;
        }
        #endregion


        #region DefaultValue
        internal T _DefaultValue()
        {
            return this._defaultValue;
        }
        internal void _DefaultValue(T val)
        {
            this._defaultValue = val;
        }
        #endregion


        #region TypeRef
        internal string _TypeRef()
        {
            return this._typeRef;
        }
        internal void _TypeRef(string val)
        {
            this._typeRef = val;
        }
        #endregion


        #region ItemRef
        internal string _ItemRef()
        {
            return this._itemRef;
        }
        internal void _ItemRef(string val)
        {
            this._itemRef = val;
        }
        #endregion

        #endregion


        #region PublicMethods

        public override string ToString()
        {
            // Shows the mapped property type and the current value, for example "Int32: 5".
            return $"{_Type()}: {_DefaultValue()}";
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Empty Property Constructor
        /// </summary>
        public SOLNOTECProperty() { }


        /// <summary>
        /// Property Constructor
        /// </summary>
        /// <param name="owner">Owner of the property</param>
        /// <param name="name">Name of the property</param>
        public SOLNOTECProperty(ICPLLCOwner owner, string name, string range = null, string avail = null, string units = null, string typeref = null, bool prog = false, bool ui = true, bool refresh = false, string itemTypeRef = null)
        {
            Link(owner, name, range, avail, units, typeref, prog, ui, refresh, itemTypeRef);
        }

        #endregion


        public void Link(ICPLLCOwner owner, string name, string range = null, string avail = null, string units = null, string typeref = null, bool prog = false, bool ui = true, bool refresh = false, string itemTypeRef = null)
        {
            Link_(owner, name, range, avail, units, typeref, prog, ui, refresh, itemTypeRef);
        }

        /// <summary>
        /// Performs the whole linking sequence: store owner, name and type references, map T to an
        /// entity value type, look up range and available values, build the definition, and
        /// register it on the entity.
        /// </summary>
        private void Link_(ICPLLCOwner owner, string name, string range = null, string avail = null, string units = null, string typeref = null, bool prog = false, bool ui = true, bool refresh = false, string itemTypeRef = null)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECProperty::{name} Link");
                _owner = owner;
                Name = name;

                // Without an owner there is no entity, so the property is still built but never
                // added to an entity.
                if (_owner != null)
                    _entity = _owner.Entity;

                _typeRef = typeref;
                _itemRef = itemTypeRef;

                _needsProperty = onConsole != null;

                // The mapped PropertyTypes value decides both the entity value type chosen below
                // and how values are converted later.
                _type = SOLNOTECGetType.getPropertyType<T>();
                onConsole?.Invoke($"SOLNOTECProperty {name} Type: {_type}");

                // Kinds that match no case in the switch keep these defaults, and the item type
                // stays default for every kind except DriverEntityAvailableValue.
                var driverEntityValueType = default(DriverEntityValueType);
                var itemDriverEntityValueType = default(DriverEntityValueType);

                switch (_type)
                {
                    case PropertyTypes.String: driverEntityValueType = DriverEntityValueType.String; break;
                    case PropertyTypes.Double: driverEntityValueType = DriverEntityValueType.Double; break;
                    case PropertyTypes.Int16: driverEntityValueType = DriverEntityValueType.Integer; break;
                    case PropertyTypes.Int32: driverEntityValueType = DriverEntityValueType.Integer; break;
                    case PropertyTypes.Int64: driverEntityValueType = DriverEntityValueType.Integer; break;
                    case PropertyTypes.Boolean: driverEntityValueType = DriverEntityValueType.Boolean; break;
                    case PropertyTypes.DriverEntityValueRange: driverEntityValueType = DriverEntityValueType.Range; break;
                    case PropertyTypes.DriverEntityValueRelativeRange: driverEntityValueType = DriverEntityValueType.RelativeRange; break;
                    // Available values are declared as a List whose items are AvailableValue
                    // entries.
                    case PropertyTypes.DriverEntityAvailableValue: driverEntityValueType = DriverEntityValueType.List; itemDriverEntityValueType = DriverEntityValueType.AvailableValue; break;
                    case PropertyTypes.Enum: driverEntityValueType = DriverEntityValueType.Object; break;
                    case PropertyTypes.Object: driverEntityValueType = DriverEntityValueType.Object; break;
                    // A collection of objects is declared as a List, and its item type keeps the
                    // default.
                    case PropertyTypes.Objects: driverEntityValueType = DriverEntityValueType.List; break;
                }

                var driverEntityValueRange = default(DriverEntityValueRange);
                var availList = default(ICollection<DriverEntityAvailableValue>);

                // The range and avail arguments are names of other properties on the same entity;
                // their current values are read from the entity state, and the range or list stays
                // null if the name is absent.
                if (_entity != null)
                {
                    if (!string.IsNullOrEmpty(range))
                    {
                        if (_entity.GetState().PropertyValues.ContainsKey(range))
                        {
                            var value = _entity.GetState().PropertyValues[range];
                            driverEntityValueRange = value.GetValueAs<DriverEntityValueRange>();
                        }
                    }

                    if (!string.IsNullOrEmpty(avail))
                    {
                        if (_entity.GetState().PropertyValues.ContainsKey(avail))
                        {
                            var value = _entity.GetState().PropertyValues[avail];
                            availList = value.GetValueAsList<DriverEntityAvailableValue>();
                        }
                    }
                }

                // When typeref is given, the definition points to that named type and no inline
                // type definition is built.
                var typeDef = typeref == null ? new DriverEntityTypeDefinition(driverEntityValueType, itemDriverEntityValueType, itemTypeRef, driverEntityValueRange, units, availList, null) : null;
                var propertyDefinition = new DriverEntityPropertyDefinition(new DriverEntityLocalizedString(), typeref, typeDef, range, null, units, avail);
                // Metadata is created only if at least one flag is true; ui defaults to true, so
                // null results only when prog, ui and refresh are all false.
                var driverPropertyMetadata = prog || ui || refresh ? new DriverEntityPropertyMetadata(prog, ui, refresh) : null;

                // getValue is given as the read delegate, so each read by the framework converts
                // the value that is current at that moment.
                _propertyInstance = new DelegatePropertyInstance(propertyDefinition, driverPropertyMetadata, getValue);
                if (_entity != null)
                    _entity.AddProperty(_entity, Name, _propertyInstance);
            }
            catch(Exception e) { onException?.Invoke($"SOLNOTECProperty::{name} Link", e); }
        }


        #region Property

        /// <summary>
        /// Value of the property
        /// </summary>
        public T Value
        {
            // Returns the stored value without going through the entity.
            get { return _DefaultValue(); }
            set
            {
                try
                {
                    onConsole?.Invoke($"SOLNOTECProperty::{Name} = {value}");
                    // The value is stored before it is converted, so getValue returns the same new
                    // value.
                    _DefaultValue(value);

                    var driverEntityValue = SOLNOTECGetType.getDriverEntityValue(_Owner(), _Type(), _DefaultValue(), Name, _NeedsProperty());

                    onConsole?.Invoke($"SOLNOTECProperty::{Name} = {driverEntityValue}");
                    // With no entity, the value is still stored, but no change notification is
                    // sent.
                    if (_Entity() != null)
                        _Entity().NotifyPropertyChanged(Name, driverEntityValue);
                }
                catch (Exception e)
                {
                    onException?.Invoke($"SOLNOTECProperty::{Name} Link", e);
                }
            }
        }

        #endregion


        #region DriverProperty

          
        /// <summary>
        /// Driver Delegate Property Return
        /// </summary>
        /// <param name="o"></param>
        /// <param name="l"></param>
        /// <returns></returns>
        protected DriverEntityValue? getValue(object o, EntityTypeLookup l)
        {
            onConsole?.Invoke($"SOLNOTECProperty::getValue {0} l::{l}");
            onConsole?.Invoke($"SOLNOTECProperty::_typeRef::{_TypeRef()}, {_ItemRef()}");
            // Uses the same conversion as the Value setter, so what a read returns matches what
            // was last notified.
            return SOLNOTECGetType.getDriverEntityValue(_Owner(), _Type(), _DefaultValue(), Name, _NeedsProperty());
        }

        #endregion

        /// <summary>
        /// Unregisters the property by Name; it does nothing if no entity was linked.
        /// </summary>
        public void Remove()
        {
            if (_Entity() != null)
                _Entity().RemoveProperty(Name);
        }
    }
}
