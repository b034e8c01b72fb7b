// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.ExtensionDevice): object properties and lists of objects on a
// tile (a class definition, objects made from it, a list property holding them). A list commits, like any property,
// as its objects' values for the host to read.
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
        public ClassDefinition ObjectType { get; }
        public PropertyDefinition(string key, string label, DevicePropertyType type, ClassDefinition objectType)
            : this(key, label, type)
        {
            ObjectType = objectType;
        }
    }

    /// <summary>One object of a class definition: a typed value for each of its properties.</summary>
    public class ObjectValue
    {
        readonly Dictionary<string, IPropertyValue> _values = new Dictionary<string, IPropertyValue>();

        public ObjectValue(ClassDefinition definition)
        {
            foreach (var p in definition.Properties)
                _values[p.Key] = p.Type == DevicePropertyType.Int ? new PropertyValue<int>(p)
                    : p.Type == DevicePropertyType.Boolean ? (IPropertyValue)new PropertyValue<bool>(p) : new PropertyValue<string>(p);
        }

        public PropertyValue<T> GetValue<T>(string key) { return (PropertyValue<T>)_values[key]; }

        public override string ToString() { return "{" + string.Join(", ", _values.Values.Select(v => v.Key + "=" + v.ObjectValue)) + "}"; }
    }

    /// <summary>A list property; its committed value is the text of each object it holds.</summary>
    public class ObjectList : IPropertyValue
    {
        readonly List<ObjectValue> _objects = new List<ObjectValue>();

        public PropertyDefinition Definition { get; }
        public string Key => Definition.Key;
        public ObjectList(PropertyDefinition definition) { Definition = definition; }

        public void AddObject(ObjectValue value) { lock (_objects) _objects.Add(value); }
        public void Clear() { lock (_objects) _objects.Clear(); }

        public object ObjectValue { get { lock (_objects) return string.Join(" ", _objects); } }
        object IPropertyValue.Value { get { return ObjectValue; } set { } }
    }

    public abstract partial class AExtensionDevice
    {
        protected ClassDefinition CreateClassDefinition(string className) { return new ClassDefinition(className); }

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
