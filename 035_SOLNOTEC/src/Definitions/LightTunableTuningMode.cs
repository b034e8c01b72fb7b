/*
 * Gives the two tuning modes of a tunable light, Color and White.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

// ReSharper disable once CheckNamespace
namespace Definitions
{
    [EntityDataType(Id = "lightTunable:TuningMode")]
    public enum LightTunableTuningMode
    {
        Color = 0,
        White = 1
    }
}
