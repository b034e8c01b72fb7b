/*
 * Describes one command entry as settable fields that a JSON deserializer can fill by matching
 * keys to these snake_case property names.
 */
using System;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeCommand
    {
        private string _name;
        private string _action;
        /// <summary>
        /// Declared as object so any JSON value fits. Newtonsoft.Json returns whole numbers as a
        /// boxed long, so an argument of 3 cast straight to int throws InvalidCastException, and
        /// objects or arrays arrive as JToken.
        /// </summary>
        private object _argument;
        private string _button_type;
        private string _category_name;
        private string _feedback;
        private string _icon;
        /// <summary>
        /// Not nullable, so a message without the hidden key leaves it false.
        /// </summary>
        private Boolean _hidden;

        public JSONBondBridgeCommand() {}

        public string name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string action
        {
            get { return this._action; }
            set { this._action = value; }
        }

        public object argument
        {
            get { return this._argument; }
            set { this._argument = value; }
        }

        public string button_type
        {
            get { return this._button_type; }
            set { this._button_type = value; }
        }

        public string category_name
        {
            get { return this._category_name; }
            set { this._category_name = value; }
        }

        public string feedback
        {
            get { return this._feedback; }
            set { this._feedback = value; }
        }

        public string icon
        {
            get { return this._icon; }
            set { this._icon = value; }
        }

        public bool hidden
        {
            get { return this._hidden; }
            set { this._hidden = value; }
        }
    }
}
