/*
 * Holds one device record received over the web socket: an id, a list of config entry strings,
 * manufacturer, model and two name fields, with a ToString for log lines.
 */
using SOLNOTEC.BaseClass;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HADBDevice
    {
        // from web-socket
        string _ID;
        public string ID
        { get { return _ID; } set { _ID = value; } }

        /// <summary>
        /// ConfigEntries stays null until assigned, because nothing in this class creates the list.
        /// </summary>
        List<string> _configEntries;
        public List<string> ConfigEntries
        { get { return _configEntries; } set { _configEntries = value; } }

        string _manufacturer;
        public string Manufacturer
        { get { return _manufacturer; } set { _manufacturer = value; } }

        string _model;
        public string Model
        { get { return _model; } set { _model = value; } }

        string _name;
        public string Name
        { get { return _name; } set { _name = value; } }

        string _nameInternal;
        public string NameInternal
        { get { return _nameInternal; } set { _nameInternal = value; } }

        public override string ToString()
        {
            // A null field prints as nothing between its brackets, since string concatenation
            // treats null as empty.
            return "HADBDevice(ID[" + ID + "] Name[" + Name + "])";
        }
    }
}
