/*
 * Lists error severity levels for the entity model, with Unknown at zero as the default value.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

// ReSharper disable once CheckNamespace
namespace Definitions
{
    [EntityDataType(Id = "errorIndicator:DeviceErrorCodeSeverity")]
    public enum DeviceErrorCodeSeverity
    {
        Unknown = 0,
        Error   = 1,
        Warning = 2,
        Info    = 3,
    }
}
