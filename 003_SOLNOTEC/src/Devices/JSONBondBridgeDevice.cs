/*
 * Describes one device record: its naming and classification strings plus the list of action names
 * it accepts, held as plain properties so JSON keys map straight onto them.
 */
using System; using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeDevice
    {
        private string _name;
        private string _type;
        private string _subtype;
        private string _template;
        private string _location;
        /// <summary>
        /// Stays null, not empty, when the action list is absent, so check for null before
        /// iterating; duplicate entries are kept as given.
        /// </summary>
        private List<String> _actions;

        public JSONBondBridgeDevice() {}

        public string name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        public string subtype
        {
            get { return this._subtype; }
            set { this._subtype = value; }
        }

        public string template
        {
            get { return this._template; }
            set { this._template = value; }
        }

        public string location
        {
            get { return this._location; }
            set { this._location = value; }
        }

        public List<String> actions
        {
            get { return this._actions; }
            set { this._actions = value; }
        }
    }
}
