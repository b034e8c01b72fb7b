// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.ExtensionDevice): list properties of an extension device, whose
// rows are objects of a class definition (CreateClassDefinition, CreateList, CreateObject). On Commit the host gets each
// list as its rows, each row a dictionary of the row's property values.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public class ClassDefinition
    {
        public string ClassName { get; }
        public List<PropertyDefinition> Properties { get; } = new List<PropertyDefinition>();
        public ClassDefinition(string className) { ClassName = className; }
        public void AddProperty(PropertyDefinition definition) { Properties.Add(definition); }
    }

    public partial class PropertyDefinition
    {
        public ClassDefinition ObjectClass { get; }
        public PropertyDefinition(string key, string label, DevicePropertyType type, ClassDefinition objectClass) : this(key, label, type)
        {
            ObjectClass = objectClass;
        }
    }

    /// <summary>One row of a list: a value for each property of its class.</summary>
    public class ObjectValue
    {
        readonly Dictionary<string, IPropertyValue> _values = new Dictionary<string, IPropertyValue>();
        public ClassDefinition Definition { get; }
        public ObjectValue(ClassDefinition definition) { Definition = definition; }

        public PropertyValue<T> GetValue<T>(string key)
        {
            IPropertyValue value;
            if (!_values.TryGetValue(key, out value) || !(value is PropertyValue<T>))
            {
                var definition = Definition.Properties.FirstOrDefault(p => p.Key == key);
                if (definition == null) throw new KeyNotFoundException(key + " is no property of " + Definition.ClassName);
                _values[key] = value = new PropertyValue<T>(definition);
            }
            return (PropertyValue<T>)value;
        }

        internal Dictionary<string, object> Row() { return _values.ToDictionary(v => v.Key, v => v.Value.ObjectValue); }
    }

    /// <summary>A list as the host reads it after Commit: its rows in order.</summary>
    public class ObjectRows : List<Dictionary<string, object>>
    {
        public override string ToString()
        {
            return "[" + string.Join("; ", this.Select(r => string.Join(", ", r.Select(v => v.Key + "=" + v.Value)))) + "]";
        }
    }

    public class ObjectList : IPropertyValue
    {
        readonly List<ObjectValue> _objects = new List<ObjectValue>();
        public PropertyDefinition Definition { get; }
        public string Key => Definition.Key;
        public ObjectList(PropertyDefinition definition) { Definition = definition; }

        public void AddObject(ObjectValue value) { lock (_objects) _objects.Add(value); }
        public void Clear() { lock (_objects) _objects.Clear(); }

        public object ObjectValue
        {
            get
            {
                var rows = new ObjectRows();
                lock (_objects) rows.AddRange(_objects.Select(o => o.Row()));
                return rows;
            }
        }
        object IPropertyValue.Value { get { return ObjectValue; } set { throw new NotSupportedException("A list takes rows through AddObject"); } }
    }

    public abstract partial class AExtensionDevice
    {
        protected ClassDefinition CreateClassDefinition(string className) { return new ClassDefinition(className); }

        protected ObjectList CreateList(PropertyDefinition definition)
        {
            var list = new ObjectList(definition);
            _created.RemoveAll(p => p.Key == definition.Key);
            _created.Add(list);
            return list;
        }

        protected ObjectValue CreateObject(ClassDefinition definition) { return new ObjectValue(definition); }
    }
}
