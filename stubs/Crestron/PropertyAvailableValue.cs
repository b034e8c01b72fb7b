// Stand-in for Crestron's SDK (IPropertyAvailableValue, PropertyAvailableValue<T>): the choices a list property
// offers on the tile, each a value with its label and icon, kept on the property's definition.
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public interface IPropertyAvailableValue
    {
        object Value { get; }
        DevicePropertyType Type { get; }
        string Label { get; }
        string Icon { get; }
    }
}

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public class PropertyAvailableValue<T> : IPropertyAvailableValue
    {
        public T Value { get; }
        object IPropertyAvailableValue.Value => Value;
        public DevicePropertyType Type { get; }
        public string Label { get; }
        public string Icon { get; }

        public PropertyAvailableValue(T value, DevicePropertyType type, string label, string icon)
        {
            Value = value;
            Type = type;
            Label = label;
            Icon = icon;
        }
    }
}
