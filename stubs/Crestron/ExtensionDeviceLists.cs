// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.ExtensionDevice): list properties of an extension. A class
// definition names an object's properties; a list holds objects of that class. On Commit the host reads a list as its
// objects, each a dictionary of its property values.
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public partial class PropertyDefinition
    {
        public ClassDefinition ObjectType { get; }

        public PropertyDefinition(string key, string label, DevicePropertyType type, ClassDefinition objectType)
            : this(key, label, type)
        {
            ObjectType = objectType;
        }
    }

    public class ClassDefinition
    {
        public string Name { get; }
        public List<PropertyDefinition> Properties { get; } = new List<PropertyDefinition>();
        public ClassDefinition(string name) { Name = name; }
        public void AddProperty(PropertyDefinition definition) { Properties.Add(definition); }
    }

    public class ObjectValue
    {
        readonly Dictionary<string, IPropertyValue> _values = new Dictionary<string, IPropertyValue>();

        public ObjectValue(ClassDefinition definition)
        {
            foreach (var p in definition.Properties)
                _values[p.Key] = (IPropertyValue)System.Activator.CreateInstance(typeof(PropertyValue<>).MakeGenericType(valueType(p.Type)), p);
        }

        static System.Type valueType(DevicePropertyType type)
        {
            switch (type)
            {
                case DevicePropertyType.Bool: case DevicePropertyType.Boolean: case DevicePropertyType.BOOLEAN: return typeof(bool);
                case DevicePropertyType.Int: case DevicePropertyType.Int32: case DevicePropertyType.Integer: return typeof(int);
                default: return typeof(string);
            }
        }

        public PropertyValue<T> GetValue<T>(string key) { return (PropertyValue<T>)_values[key]; }

        /// <summary>Host side: the object's property values.</summary>
        public IDictionary<string, object> Values => _values.ToDictionary(v => v.Key, v => v.Value.ObjectValue);
    }

    public class ObjectList : IPropertyValue
    {
        readonly List<ObjectValue> _objects = new List<ObjectValue>();
        public PropertyDefinition Definition { get; }
        public string Key => Definition.Key;
        public ObjectList(PropertyDefinition definition) { Definition = definition; }

        public void Clear() { lock (_objects) _objects.Clear(); }
        public void AddObject(ObjectValue value) { lock (_objects) _objects.Add(value); }

        public object ObjectValue { get { lock (_objects) return new Objects(_objects.Select(o => o.Values)); } }
        object IPropertyValue.Value { get { return ObjectValue; } set { } }
    }

    /// <summary>A list's objects as the host reads them; as text, one object a line.</summary>
    public class Objects : List<IDictionary<string, object>>
    {
        public Objects(IEnumerable<IDictionary<string, object>> objects) : base(objects) { }
        public override string ToString()
        {
            return string.Concat(this.Select(o => "\n  " + string.Join(", ", o.Select(v => v.Key + "=" + v.Value))));
        }
    }

    public abstract partial class AExtensionDevice
    {
        protected ClassDefinition CreateClassDefinition(string name) { return new ClassDefinition(name); }

        protected ObjectValue CreateObject(ClassDefinition definition) { return new ObjectValue(definition); }

        protected ObjectList CreateList(PropertyDefinition definition)
        {
            var list = new ObjectList(definition);
            _created.RemoveAll(p => p.Key == definition.Key);
            _created.Add(list);
            return list;
        }
    }
}
