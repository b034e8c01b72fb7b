// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.ExtensionDevice): one choice of a list property, as the tile
// offers it.
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public interface IPropertyAvailableValue
    {
        object ObjectValue { get; }
        string Label { get; }
    }
}

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public class PropertyAvailableValue<T> : IPropertyAvailableValue
    {
        public T Value { get; }
        public DevicePropertyType Type { get; }
        public string Label { get; }
        public string Description { get; }
        public object ObjectValue => Value;

        public PropertyAvailableValue(T value, DevicePropertyType type, string label, string description)
        {
            Value = value;
            Type = type;
            Label = label;
            Description = description;
        }
    }
}
