/*
 * Plain data classes that Newtonsoft.Json fills from, or writes to, the bridge's JSON by matching
 * property names, so each property name is the JSON key it carries. Each property is a get/set
 * pair over a private field with no other logic. In the shown bridge code, JSONBondBridgeDevice
 * receives the name, type code and action list from a device lookup and also types the reply to
 * action requests. JSONBondBridgeError types the reply to the push-setup request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeArgument
    {
        private object _argument;
        public object argument { get => _argument; set => _argument = value; }
    }
    /// <summary>
    /// The argument is typed object so it can hold any JSON value, whether number, string or
    /// object; hidden stays false when its key is absent.
    /// </summary>
    public class JSONBondBridgeCommand
    {
        private string _name;
        public string name { get => _name; set => _name = value; }
        private string _action;
        public string action { get => _action; set => _action = value; }
        private object _argument;
        public object argument { get => _argument; set => _argument = value; }
        private string _button_type;
        public string button_type { get => _button_type; set => _button_type = value; }
        private string _category_name;
        public string category_name { get => _category_name; set => _category_name = value; }
        private string _feedback;
        public string feedback { get => _feedback; set => _feedback = value; }
        private string _icon;
        public string icon { get => _icon; set => _icon = value; }
        private bool _hidden;
        public bool hidden { get => _hidden; set => _hidden = value; }
    }
    public class JSONBondBridgeActionCommands
    {
        private string _value;

        /// <summary>
        /// A property named _ binds to a JSON key that is literally an underscore.
        /// </summary>
        public string _ { get => _value; set => _value = value; }
    }
    public class JSONBondBridgeActionState
    {
        string _value;
        public string _ { get => _value; set => _value = value; }
    }
    public class JSONBondBridgeActionProperties
    {
        string _value;
        public string _ { get => _value; set => _value = value; }
    }
    public class JSONBondBridgeActionSkeds
    {
        string _value;
        public string _ { get => _value; set => _value = value; }
    }
    /// <summary>
    /// Combines the device fields with nested commands, state, properties and skeds objects, each
    /// of which holds only the underscore key.
    /// </summary>
    public class JSONBondBridgeActions
    {
        string _name;
        public string name { get => _name; set => _name = value; }
        string _type;
        public string type { get => _type; set => _type = value; }
        string _location;
        public string location { get => _location; set => _location = value; }
        List<string> _actions;
        public List<string> actions { get => _actions; set => _actions = value; }
        string _value;
        public string _ { get => _value; set => _value = value; }

        JSONBondBridgeActionCommands _commands;
        public JSONBondBridgeActionCommands commands { get => _commands; set => _commands = value; }
        JSONBondBridgeActionState _state;
        public JSONBondBridgeActionState state { get => _state; set => _state = value; }
        JSONBondBridgeActionProperties _properties;
        public JSONBondBridgeActionProperties properties { get => _properties; set => _properties = value; }
        JSONBondBridgeActionSkeds _skeds;
        public JSONBondBridgeActionSkeds skeds { get => _skeds; set => _skeds = value; }
    }

    /// <summary>
    /// type holds a short code that the bridge class maps to a device kind; actions is null when
    /// its key is missing.
    /// </summary>
    public class JSONBondBridgeDevice
    {
        string _name;
        public string name { get => _name; set => _name = value; }
        string _type;
        public string type { get => _type; set => _type = value; }
        string _location;
        public string location { get => _location; set => _location = value; }
        List<string> _actions;
        public List<string> actions { get => _actions; set => _actions = value; }

    }

    public class JSONBondBridgeError
    {
        string _errorId;
        /// <summary>
        /// The property names keep their leading underscore so they bind to keys spelled with one.
        /// </summary>
        public string _error_id { get => _errorId; set => _errorId = value; }

        string _errorMsg;
        public string _error_msg { get => _errorMsg; set => _errorMsg = value; }
    }
}
