/*
 * Deserialization target for a bidet's state JSON, holding only its integer power value.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeBidetState
    {
        int _power;
        public int power { get => _power; set => _power = value; }
    }
}
