/*
 * Pairs a name with a list of entity strings. ToString reads entities.Count, so it throws
 * NullReferenceException until entities is assigned.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HADevice
    {
        string _name;
        public string name
        { get { return _name; } set { _name = value; } }

        List<string> _entities;
        public List<string> entities
        { get { return _entities; } set { _entities = value; } }

        public override string ToString()
        {
            return $"HADevice(name[{name}] entities[{entities.Count}])";
        }
    }
}
