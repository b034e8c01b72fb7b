/*
 * Has no properties, so under default Newtonsoft.Json settings, filling it from any JSON object
 * discards every key.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeNull
    {
        public JSONBondBridgeNull() {}
    }
}
