/*
 * Describes one named group as a set of string lists: member device identifiers plus the types,
 * locations and actions they share, stored as given with no check that the lists agree with one
 * another.
 */
using System; using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeGroup
    {
        private string _name;
        /// <summary>
        /// Null rather than empty when the key is absent, so guard before enumerating.
        /// </summary>
        private List<String> _devices;
        private List<String> _types;
        private List<String> _locations;
        private List<String> _actions;

        public JSONBondBridgeGroup() {}

        public string name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public List<String> devices
        {
            get { return this._devices; }
            set { this._devices = value; }
        }

        public List<String> types 
        {
            get { return this._types; }
            set { this._types = value; }
        }

        public List<String> locations
        {
            get { return this._locations; }
            set { this._locations = value; }
        }

        public List<String> actions
        {
            get { return this._actions; }
            set { this._actions = value; }
        }
    }
}
