/*
 * Holds one entity record received over the web socket: an id, a Device string, config entry,
 * unique id, platform and two name fields, with a ToString for log lines.
 */
using SOLNOTEC.BaseClass;
using System.Linq;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HADBEntity
    {
        // from web-socket
        string _ID;
        public string ID
        { get { return _ID; } set { _ID = value; } }

        /// <summary>
        /// Device is a plain string, not an HADBDevice object, so it names a device only as text.
        /// </summary>
        string _device;
        public string Device
        { get { return _device; } set { _device = value; } }

        string _configEntry;
        public string ConfigEntry
        { get { return _configEntry; } set { _configEntry = value; } }

        string _uniqueID;
        public string UniqueID
        { get { return _uniqueID; } set { _uniqueID = value; } }

        string _platform;
        public string Platform
        { get { return _platform; } set { _platform = value; } }

        string _name;
        public string Name
        { get { return _name; } set { _name = value; } }

        string _nameOriginal;
        public string NameOriginal
        { get { return _nameOriginal; } set { _nameOriginal = value; } }

        public override string ToString()
        {
            // A null field prints as nothing between its brackets, since string concatenation
            // treats null as empty.
            return "HADBEntity(ID[" + ID + "] Name[" + Name + "] Device[" + Device + "])";
        }
    }
}
