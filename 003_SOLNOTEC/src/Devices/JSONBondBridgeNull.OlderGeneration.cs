/*
 * Empty class with no members, so an instance carries no data.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeNull
    {
		public JSONBondBridgeNull() { }
	}
}
