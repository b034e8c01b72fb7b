/*
 * Tells whether a light entry is a Load or a Fixture.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

// ReSharper disable once CheckNamespace
namespace Definitions
{
    [EntityDataType(Id = "lightType:Variant")]
    public enum LightTypeVariant
    {
        Load = 0,
        Fixture = 1,
    }
}
