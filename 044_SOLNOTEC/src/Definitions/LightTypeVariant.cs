namespace Definitions
{
    using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

    /// <summary>
    /// The possible values for the `lightType` property.
    /// </summary>
    [EntityDataTypeAttribute(Id = "lightType:Variant")]
    public enum LightTypeVariant
    {
        /// <summary>
        /// The `load` classification is for light fixtures power by the load outputs of a Processor.
        /// </summary>
        Load,

        /// <summary>
        /// The `fixture` classification is for a device that returns states yet does not have EntityModel representation.
        /// </summary>
        Fixture
    }
}
