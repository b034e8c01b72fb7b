/*
 * Holds the single value sent as the body of a bridge action that takes an argument.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeArgument
    {
        private object _argument;

        public JSONBondBridgeArgument()
        {
        }

        public object argument
        {
            get => _argument;
            set => _argument = value;
        }
    }
}
