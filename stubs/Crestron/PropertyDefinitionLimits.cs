// Stand-in for Crestron's SDK (PropertyDefinition): a slider property's limits and step under the names 060 reads them
// by (MinValue, MaxValue, StepSize); the same values as Minimum, Maximum and Step.
namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public partial class PropertyDefinition
    {
        public object MinValue => Minimum;
        public object MaxValue => Maximum;
        public object StepSize => Step;
    }
}
