/*
 * Holds one entry from a bridge's list of devices or groups: its identity, type, the action names
 * it supports and, for a group, its member IDs. It also tests whether an action is supported and
 * builds the entry's request path.
 */
using Crestron.SimplSharp;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    // Generic Bond entry returned within a device list of available devices on a Bridge.
    public class BondBridgeEntry
    {
        private string _id;

        public BondBridgeEntry() { }

        public string ID { get { return _id; } set { _id = value; } }

        private string _name;
        public string Name { get { return _name; } set { _name = value; } }

        private BondBridgeDeviceTypes _type;
        public BondBridgeDeviceTypes Type { get { return _type; } set { _type = value; } }

        private string _subType;
        public string SubType { get { return _subType; } set { _subType = value; } }

        private List<string> _actions = new List<string>();
        public List<string> Actions { get { return _actions; } set { _actions = value; } }

        private bool _isGroup = false;
        public bool isGroup { get { return _isGroup; } set { _isGroup = value; } }

        private List<string> _members = new List<string>();
        public List<string> Members { get { return _members; } set { _members = value; } }

        /// <summary>
        /// False when Actions has been set to null. Otherwise the match is an exact, case-sensitive
        /// string compare against the listed action names.
        /// </summary>
        public bool has(string action) { return Actions != null && Actions.Contains(action); }
        /// <summary>
        /// Joins the bridge prefix, then the group or device segment chosen by isGroup, then a
        /// slash and the ID. Each segment text comes from ToStringExtension.
        /// </summary>
        public string Path { get { return (ObjectType.bridge.ToStringExtension()) + (isGroup ? ObjectType.group : ObjectType.device).ToStringExtension() + '/' + ID; } }
        /// <summary>
        /// Non-groups keep a trailing colon: ID 7, Name Porch, Type fan gives 7:Porch:fan:.
        /// </summary>
        public override string ToString() { return string.Format(@"{0}:{1}:{2}:{3}", ID, Name, Type, isGroup ? @"[GROUP]" : string.Empty); }
    }
}
