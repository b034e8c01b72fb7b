/*
 * Defines the three command modes, Pulse, High and Low, as an entity data type.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

// ReSharper disable once CheckNamespace
namespace Definitions
{
    [EntityDataType(Id = "crestron:CommandFunction")]
    public enum CommandFunction
    {
        Pulse = 0,
        High = 1,
        Low = 2
    }
}
