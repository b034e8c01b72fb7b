/*
 * Lets a driver declare typed properties and type definitions on its owner's entity and push value
 * changes to it. SOLNOTECProperty<T> maps its generic type to an entity value type and builds a
 * property definition, either inline or by type reference, with optional range, available values,
 * units and metadata. It registers that definition on the entity with getValue as the read
 * delegate and notifies the entity whenever Value is set. SOLNOTECPropertyList<T> registers a
 * list-of-objects property and sends index-based updates instead of whole values.
 * SOLNOTECTypeDefinition<T> collects property definitions and available values, and Create
 * registers them as one named type that later properties can reference.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// A list-valued property whose items are objects of a registered type. Changes are sent to the
    /// entity as index-based insert, delete and replace updates rather than by setting Value.
    /// </summary>
    public class SOLNOTECPropertyList<T> : SOLNOTECProperty<T>
    {
        private IEnumerable<T> _value;
        /// <summary>
        /// Hides the base Value with a plain store of the list. Setting it sends no change
        /// notification; clients learn of changes only through Add, Remove and Modifu.
        /// </summary>
        public new IEnumerable<T> Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// The implicit base parameterless constructor runs first, so every base field starts at
        /// its default until the assignments below.
        /// </summary>
        public SOLNOTECPropertyList(ICPLLCOwner owner, string name, string? itemTypeRef = null)
        {
            try
            {
                // onConsole is a field, so an object initializer can only set it after this
                // constructor returns. This log line and the _isTesting check below therefore see
                // null when an instance is built with new.
                onConsole?.Invoke("SOLNOTECProperty[" + name + "] create");

                _owner = owner;
                Name = name;
                if (_owner != null) _entity = _owner.Entity;
                _itemTypeRef = itemTypeRef;
                _isTesting = onConsole != null;

                // _type is stored for ToString and for the base value conversion, but this
                // constructor does not use it to choose the value type, which is always List.
                _type = SOLNOTECGetType.getPropertyType<T>();
                onConsole?.Invoke(string.Format("SOLNOTECProperty[{0}] create {1}", name, _type));

                DriverEntityValueType driverEntityValueType = DriverEntityValueType.List;
                DriverEntityValueType itemDriverEntityValueType = DriverEntityValueType.Object;

                string? itemTypeReference = itemTypeRef;
                // The outer type is List and the inner type is Object. Only itemTypeReference
                // names the item layout, so that type definition must already be registered on the
                // entity.
                var driverEntityTypeDefinition = new DriverEntityTypeDefinition(driverEntityValueType, itemDriverEntityValueType, itemTypeReference, null, null, null, null);
                // No metadata is passed here, unlike create in the base class, and getValue is the
                // base delegate that the entity calls to read the property.
                var propertyInstance = new DelegatePropertyInstance(new DriverEntityPropertyDefinition(default(DriverEntityLocalizedString), null, driverEntityTypeDefinition, null, null, null, null), null, getValue);
                _property = propertyInstance;
                // With a null owner the property is built but not registered on any entity.
                _entity?.AddProperty(_entity, Name, propertyInstance);

            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECProperty[" + name + "] create", ex);
            }
        }

        /// <summary>
        /// Tells the entity that an item was inserted at index. The value is converted to an entity
        /// object through the owner's Base before it is sent. Only the notification is sent; the
        /// stored Value is not changed.
        /// </summary>
        public void Add<T1>(int index, T1 value)
        {
            _owner.Entity.NotifyPropertyChanged(Name, DriverEntityValueUpdate.Create(new DriverEntityValueUpdate[]
            {
                DriverEntityValueUpdate.CreateListInsertion(index,_owner.Base.getDriverEntityObject(value))
            }));
        }

        /// <summary>
        /// Sends a deletion of the item at index. This goes through _owner.Entity directly, so a
        /// property made without an owner throws here.
        /// </summary>
        public void Remove(int index)
        {
            _owner.Entity.NotifyPropertyChanged(Name, DriverEntityValueUpdate.Create(new DriverEntityValueUpdate[]
            {
                DriverEntityValueUpdate.CreateDeletion(index)
            }));
        }

        /// <summary>
        /// Sends a replacement of the item at index with the converted value, as a single update
        /// wrapped in a batch like Add and Remove.
        /// </summary>
        public void Modifu<T1>(int index, T1 value)
        {

            _owner.Entity.NotifyPropertyChanged(Name, DriverEntityValueUpdate.Create(new DriverEntityValueUpdate[]
            {
                DriverEntityValueUpdate.Create(index, _owner.Base.getDriverEntityObject(value))
            }));
        }

    }


    /// <summary>
    /// A single-valued entity property. It is built either by the full constructor or by the
    /// parameterless constructor followed by Link. After it is registered, setting Value pushes the
    /// converted value to the entity, and the entity reads the current value through getValue.
    /// </summary>
    public class SOLNOTECProperty<T> : ICPLLCProperty<T>, ICPLLCProperty
    {
        /// <summary>
        /// Optional diagnostics hooks. Assign them before Link if the creation steps should be
        /// logged or reported.
        /// </summary>
        public Action<string>? onConsole;
        public Action<string, Exception>? onException;
        public string Name { get; set; }

        /// <summary>
        /// Set to true when a console handler is present at creation, and passed on to every value
        /// conversion.
        /// </summary>
        internal bool _isTesting { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        internal ReflectedAttributeDriverEntity _entity { get; set; }

        internal DelegatePropertyInstance _property { get; set; }
        internal SOLNOTECProperty<DriverEntityValueRange>? _range { get; set; }

        private IEnumerable<T> _list { get; set; }
        internal PropertyTypes _type { get; set; }
        /// <summary>
        /// The last value assigned. It starts as default(T) until Value is first set.
        /// </summary>
        internal T _value { get; set; } = default(T);
        internal string? _typeRef { get; set; }
        internal string? _itemTypeRef { get; set; }




        /// <summary>
        /// Produces text such as "Int32:[5]" from the detected kind and the current value.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:[{1}]", _type, _value);
        }

        /// <summary>
        /// Leaves every field unset, so Link must be called before the property is registered or
        /// used.
        /// </summary>
        public SOLNOTECProperty()
        {
        }


        /// <summary>
        /// Link a property to a device and expose it to the interface
        /// </summary>
        public void Link(ICPLLCOwner owner, string name, string? range=null, string? avail= null, string? units = null, string? typeref = null, 
            bool prog = false, bool ui = true, bool refresh = false, string? itemTypeRef = null){
            // Because the instance already exists here, onConsole and onException assigned
            // beforehand are active during creation, unlike with the full constructor.
            create(owner,name,range,avail,units,typeref,prog,ui,refresh,itemTypeRef);
        }

        /// <summary>
        /// Create a property and expose it to the interface
        /// </summary>
        public SOLNOTECProperty(ICPLLCOwner owner, string name, string? range = null, string? avail = null, string? units = null, string? typeref = null, 
            bool prog = false, bool ui = true, bool refresh = false, string? itemTypeRef = null)
        {
            create(owner, name, range, avail, units, typeref, prog, ui, refresh, itemTypeRef);
        }

        /// <summary>
        /// Builds and registers the property definition. Any exception is passed to onException
        /// instead of being thrown, and in that case the property may be left unregistered.
        /// </summary>
        private void create(ICPLLCOwner owner, string name, string? range = null, string? avail = null, string? units = null, string? typeref = null,
            bool prog = false, bool ui = true, bool refresh = false, string? itemTypeRef = null)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECProperty["+name + "] create");

                _owner = owner;
                Name = name;
                if (_owner != null) _entity = _owner.Entity;
                _typeRef= typeref;
                _itemTypeRef = itemTypeRef;
                _isTesting = onConsole != null;

                _type = SOLNOTECGetType.getPropertyType<T>();
                onConsole?.Invoke(string.Format("SOLNOTECProperty[{0}] create {1}", name, _type));

                DriverEntityValueType driverEntityValueType = DriverEntityValueType.Null;
                DriverEntityValueType itemDriverEntityValueType = DriverEntityValueType.Null;
                string typereferance = typeref; // Reference to a Type Defintion.
                string? itemTypeReference = itemTypeRef;
                DriverEntityValueRange? driverEntityValueRange = null;
                ICollection<DriverEntityAvailableValue>? _availableValues = null;
                    
                
                // Maps the detected kind to an entity value type. All three integer widths become
                // Integer, and Enum becomes Object. A kind not listed leaves the type as Null.
                switch (_type)
                {
                    case PropertyTypes.String:
                        driverEntityValueType = DriverEntityValueType.String;
                        break;

                    case PropertyTypes.Double:
                        driverEntityValueType = DriverEntityValueType.Double;
                        break;

                    case PropertyTypes.Int16:
                        driverEntityValueType = DriverEntityValueType.Integer;
                        break;

                    case PropertyTypes.Int32:
                        driverEntityValueType = DriverEntityValueType.Integer;
                        break;

                    case PropertyTypes.Int64:
                        driverEntityValueType = DriverEntityValueType.Integer;
                    break;

                    case PropertyTypes.Boolean:
                        driverEntityValueType = DriverEntityValueType.Boolean;
                    break;


                    case PropertyTypes.DriverEntityValueRange:
                        driverEntityValueType = DriverEntityValueType.Range;           
                    break;
                    case PropertyTypes.DriverEntityValueRelativeRange:
                        driverEntityValueType = DriverEntityValueType.RelativeRange;
                    break;

                    // Available-value properties are lists whose items are AvailableValue.
                    case PropertyTypes.DriverEntityAvailableValue:
                        driverEntityValueType = DriverEntityValueType.List;
                        itemDriverEntityValueType = DriverEntityValueType.AvailableValue;
                        break;

                    case PropertyTypes.Enum:
                        driverEntityValueType = DriverEntityValueType.Object;
                        break;

                    case PropertyTypes.Object:
                        driverEntityValueType = DriverEntityValueType.Object;
                        break;

                    case PropertyTypes.Objects:
                        driverEntityValueType = DriverEntityValueType.List;
                        break;
                }

                // range and avail are names of other properties on the same entity. Their current
                // values are copied into the definition, so those properties must be registered
                // and hold values before this one is created.
                if (_entity != null)
                {
                    if((! string.IsNullOrEmpty(range)) && ((BaseDriverEntity)_entity).GetState().PropertyValues.ContainsKey(range))
                        driverEntityValueRange = ((BaseDriverEntity)_entity).GetState().PropertyValues[range].GetValueAs<DriverEntityValueRange>();

                    if ((!string.IsNullOrEmpty(avail)) && ((BaseDriverEntity)_entity).GetState().PropertyValues.ContainsKey(avail))
                        _availableValues = ((BaseDriverEntity)_entity).GetState().PropertyValues[avail].GetValueAsList<DriverEntityAvailableValue>();

                }

                // When typeref is given, no inline type definition is built, and the property
                // definition only names the referenced type. For example, typeref "volume" yields
                // a definition that points to the "volume" type and carries a null inline type.
                var driverEntityTypeDefinition = (typereferance == null) ? new DriverEntityTypeDefinition(driverEntityValueType, itemDriverEntityValueType, itemTypeReference, driverEntityValueRange, units, _availableValues, null) : null;

                var driverEntityPropertyDefinition = new DriverEntityPropertyDefinition(default(DriverEntityLocalizedString), typereferance, driverEntityTypeDefinition, range, null, units, avail);
                // Metadata is omitted only when prog, ui and refresh are all false. Because ui
                // defaults to true, calls that keep the defaults always get metadata.
                var driverEntityPropertyMetadata = (prog || ui || refresh) ? new DriverEntityPropertyMetadata(prog, ui, refresh) : null;

                // getValue is handed over as a delegate, so the entity pulls the value at read
                // time instead of holding a copy.
                _property = new DelegatePropertyInstance(driverEntityPropertyDefinition, driverEntityPropertyMetadata, getValue);

                // With a null owner the property is built but never added, and later Value sets
                // only update _value.
                _entity?.AddProperty(_entity, Name, _property);

            }
            catch (Exception ex)
            {
                onException?.Invoke("SOLNOTECProperty[" + name + "] create", ex);
            }
        }


        /// <summary>
        /// The getter returns the stored value with no conversion.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            { 
                try
                {
                    onConsole?.Invoke(string.Format("Value {0}:[{1}]",Name,value));
                    _value = value;
                    // The value is stored before conversion. If conversion or notification throws,
                    // _value already holds the new value even though the entity was not told.
                    var driverEntityValue = SOLNOTECGetType.getDriverEntityValue<T>(_owner, _type, _value, Name, _isTesting);
                    onConsole?.Invoke(string.Format("Value {0}:[{1}]", Name, driverEntityValue));
                    _entity?.NotifyPropertyChanged(Name, driverEntityValue);
                }
                catch (Exception ex)
                {
                    // Failures are reported through onException, and the setter itself does not
                    // throw.
                    onException?.Invoke("SOLNOTECProperty["+Name+"] create", ex);
                }
            }
        }

        /// <summary>
        /// Entity read callback. It ignores its arguments apart from logging and converts the
        /// current _value each time it is called.
        /// </summary>
        protected DriverEntityValue? getValue(object o, EntityTypeLookup l)
        {
            onConsole?.Invoke(string.Format("$SOLNOTECProperty[{{name}}] getValue [{0}]:[{1}]",0,l));
            onConsole?.Invoke("$SOLNOTECProperty[{name}] getValue [" + _typeRef + "]:[" + _itemTypeRef + "]");
            return SOLNOTECGetType.getDriverEntityValue<T>(_owner, _type, _value, Name, _isTesting);
        }



        /// <summary>
        /// Removes the property from the entity by name. The object keeps its state and can be
        /// linked again.
        /// </summary>
        public void Remove()
        {
            _entity?.RemoveProperty(Name);
        }


    }




    /// <summary>
    /// This is a construct for TypeDefintions.
    /// Types get used by entities to define objects.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SOLNOTECTypeDefinition<T> : ICPLLCTypeDefinition
    {
        public Action<string>? onConsole;
        public Action<string, Exception>? onException;
        public Action<string, IDictionary<string, DriverEntityValue>>? onExecuted;

        public string Name { get; set; }


        internal ReflectedAttributeDriverEntity _entity { get; set; }
        internal ICPLLCOwner _owner { get; set; }
        internal DelegateCommandInstance? _command { get; set; }


        /// <summary>
        /// Ordered list of member name and definition pairs. Duplicate names are kept here but make
        /// ToDictionary throw in Create.
        /// </summary>
        public List<KeyValuePair<string, DriverEntityPropertyDefinition>> _properties { get; set; }
        public List<DriverEntityAvailableValue> _availableValues { get; set; }


        public override string ToString()
        {
            return "SOLNOTECTypeDefinition " + Name + " ";
        }

        public SOLNOTECTypeDefinition()
        {
        }

        /// <summary>
        /// Only this constructor creates both lists. After the parameterless constructor,
        /// AddAvailableValues and Create have no lists to use.
        /// </summary>
        public SOLNOTECTypeDefinition(ICPLLCOwner owner, string name)
        {
            _owner = owner;
            Name = name;
            _entity = _owner.Entity;
            _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            _availableValues = new List<DriverEntityAvailableValue>();
        }



        /// <summary>
        /// Auto-Add available FOR ENUMS ONLY
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        public void AddEnumAvailableValues<T1>()
        {
            onConsole?.Invoke("SOLNOTECTypeDefinition["+Name+"] AddEnumAvailableValues");

            // Uses enum member names in the order Enum.GetNames returns them, so every member
            // becomes one available value.
            List<string> avail = Enum.GetNames(typeof(T1)).ToList();
            AddAvailableValues(avail);

        }

        /// <summary>
        /// Add available values to the AvailableValue array.
        /// Array is used by AddProperty to add to the Property Definition.
        /// </summary>
        /// <param name="availableValues"></param>
        public void AddAvailableValues(List<string> availableValues)
        {
            onConsole?.Invoke("SOLNOTECTypeDefinition[" + Name + "] AddAvailableValues");

            foreach (string a in availableValues)
            {
                // The value id is the name with its first letter lower-cased, and the original
                // name stays as the display label. For example, "PowerOn" becomes id "powerOn"
                // with label "PowerOn". An empty entry throws here, and the exception is not
                // caught.
                var t = char.ToLower(a[0]).ToString() + a.Substring(1);

                DriverEntityLocalizedString driverEntityLocalizedString = new DriverEntityLocalizedString(a, null);
                DriverEntityAvailableValue driverEntityAvailableValue = new DriverEntityAvailableValue(t, driverEntityLocalizedString, false);

                _availableValues.Add(driverEntityAvailableValue);
            }
        }


        /// <summary>
        /// Add Property by typeName
        /// </summary>
        /// <param name="name"></param>
        /// <param name="typeRef"></param>
        public void AddProperty(string name, string typeRef)
        {
            onConsole?.Invoke("SOLNOTECTypeDefinition[" + Name + "] AddProperty "+ typeRef);

            // Creates the list lazily because the parameterless constructor leaves it null.
            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }

            // Member defined only by a type reference, with no inline type, so the referenced type
            // must already be registered.
            DriverEntityPropertyDefinition driverEntityPropertyDefinition = new DriverEntityPropertyDefinition(default(DriverEntityLocalizedString), typeRef, null, null, null, null, null);
            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, driverEntityPropertyDefinition));

        }

        /// <summary>
        /// Add a Property to a DriverEnityPropertyDefinition lIST in TypeDefinition
        /// typeRef have top match valuetypes.
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="name"></param>
        /// <param name="typeRef"></param>
        /// <param name="itemTypeRef"></param>
        /// <param name="rangeProperty"></param>
        /// <param name="relativeRange">Relative range property name.</param>
        /// <param name="availableValues">Available values property name.</param>
        /// <param name="units"></param>
        public void AddProperty<T1>(string name, string? typeRef = null, string? itemTypeRef = null, string? rangeProperty = null, 
            string? relativeRange = null,string? availableValues = null, string? units = null)
        {
            onConsole?.Invoke("SOLNOTECTypeDefinition["+Name+"] AddProperty");

            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }

            // The member's value type is derived from T1's detected kind, and its item type is
            // always Null. The range, relative range and available-values arguments are property
            // names stored in the definition as given.
            PropertyTypes propertytype = SOLNOTECGetType.getPropertyType<T1>();

            DriverEntityValueType driverEntityValueType = SOLNOTECGetType.getDriverEntityValueType<T>(_owner, propertytype);
            DriverEntityValueType itemDriverEntityValueType = DriverEntityValueType.Null;

  
  

            DriverEntityTypeDefinition driverEntityTypeDefinition = new DriverEntityTypeDefinition(driverEntityValueType, itemDriverEntityValueType, null, null, units, null, null);
            DriverEntityPropertyDefinition driverEntityPropertyDefinition = new DriverEntityPropertyDefinition(default(DriverEntityLocalizedString), typeRef, driverEntityTypeDefinition, rangeProperty, relativeRange, units, availableValues);
            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, driverEntityPropertyDefinition));
            onConsole?.Invoke("SOLNOTECTypeDefinition[" + Name + "] AddProperty added "+name);


        }




        /// <summary>
        /// Create Driver Entity TypeDefinition
        /// Comands need the Type to exists first.
        /// </summary>
        public void Create()
        {
            onConsole?.Invoke("SOLNOTECTypeDefinition[" + Name + "] Create" );
            // Empty collections are passed as null so that the type definition carries no empty
            // property map or value list.
            Dictionary<string, DriverEntityPropertyDefinition>? driverEntityPropertyDefinition = (_properties.Count == 0) ? null : _properties?.ToDictionary(x => x.Key, x => x.Value);
            List<DriverEntityAvailableValue>? driverEntityAvailableValue = (_availableValues.Count == 0) ? null : _availableValues?.ToList();

            PropertyTypes propertytype = SOLNOTECGetType.getPropertyType<T>();
            DriverEntityValueType datatype = SOLNOTECGetType.getDriverEntityValueType<T>(_owner, propertytype);
            DriverEntityValueType itemDriverEntityValueType = DriverEntityValueType.Null;

            var typeInstance = new CPLLCSDKEntityTypeInstance(new DriverEntityTypeDefinition(datatype, itemDriverEntityValueType, null, null, null, driverEntityAvailableValue, driverEntityPropertyDefinition));
            // Registers the type under Name. Properties created with typeref or itemTypeRef equal
            // to Name resolve against this entry.
            _entity.AddTypeReference(Name, typeInstance);
            onConsole?.Invoke("SOLNOTECTypeDefinition[" + Name + "] Created");
        }


        /// <summary>
        /// Unregisters the type by name. The collected lists are kept, so Create can register the
        /// type again.
        /// </summary>
        public void Remove()
        {
            _entity.RemoveTypeReference(Name);
        }
    }





}
