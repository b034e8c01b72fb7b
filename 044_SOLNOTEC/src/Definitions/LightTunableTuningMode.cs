namespace Definitions
{
    using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

    /// <summary>
    /// Tuning Mode light property is a user selectable choice that determines whether the light receives target values for Hue and Saturation (Color Tuning Mode) or the Temperature (White Mode). Setting to 'Color Mode' will enable Hue, Saturation and Level while setting to 'White' Mode will enable Temperature and Level.
    /// </summary>
    [EntityDataTypeAttribute(Id = "lightTunable:TuningMode")]
    public enum LightTunableTuningMode
    {
        /// <summary>
        /// Set the light to Color Tuning Mode, accepting Color and Level attributes.
        /// </summary>
        Color,

        /// <summary>
        /// Set the light to White Mode, accepting Temperature and Level attributes.
        /// </summary>
        White
    }
}
