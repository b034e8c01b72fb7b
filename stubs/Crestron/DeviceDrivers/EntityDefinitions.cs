// Stand-in for Crestron's DeviceDrivers SDK: the ids of the standard entity properties and commands (outlet limits,
// light levels, colour, switching, colour temperature) as 033's older platform layer names them, the commands the
// entity base registers (StandardCommands), and registering a helper object's [EntityProperty] members with an entity.
// Each id is the member's name.
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public static class PropertyDefinitions
    {
        public const string HighLimit = "HighLimit";
        public const string LowLimit = "LowLimit";
        public const string Online = "Online";
        public const string Temperature = "Temperature";
        public const string TuningMode = "TuningMode";
        public const string HighestPriorityColorControlAxis = "HighestPriorityColorControlAxis";
    }

    public static class ActionDefinitions
    {
        public const string SetTemperature = "SetTemperature";
        public const string BrightenTemperature = "BrightenTemperature";
    }

    public static class LightProperties
    {
        public const string Hue = "Hue";
        public const string Saturation = "Saturation";
    }

    public static class LightDimmableProperties
    {
        public const string Level = "Level";
    }

    public static class LightSwitchedProperties
    {
        public const string IsOn = "IsOn";
    }

    public static class LightTunableProperties
    {
        public const string TuningMode = PropertyDefinitions.TuningMode;
    }

    public static class LightColor
    {
        public const string SetHue = "SetHue";
        public const string SetSaturation = "SetSaturation";
    }

    public static class LightDimmable
    {
        public const string SetPowerPercent = "SetPowerPercent";
        public const string FadeToOff = "FadeToOff";
        public const string FadeToOn = "FadeToOn";
    }

    public static class LightSwitched
    {
        public const string TurnOn = "TurnOn";
        public const string TurnOff = "TurnOff";
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    /// <summary>The ids of the commands through which the host sends a batch of commands or one property's new value.</summary>
    public static class StandardCommands
    {
        public const string DoCommands = "DoCommands";
        public const string SetPropertyValue = "SetPropertyValue";
    }

    public abstract partial class BaseDriverEntity
    {
        /// <summary>Adds the [EntityProperty] members of a helper object as properties of this entity, read from that object.</summary>
        public void RegisterObjectWithAttributes(object instance)
        {
            foreach (var p in instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var a = p.GetCustomAttribute<EntityPropertyAttribute>();
                if (a != null) AddProperty(instance, a.Id ?? p.Name, new DelegatePropertyInstance(null, new DriverEntityPropertyMetadata(false, true, false),
                    (o, l) => new DeclaredPropertyInstance(p).GetValue(instance, l)));
            }
        }
    }
}
