/*
 * Wraps one named command on a ReflectedAttributeDriverEntity. Parameters are collected with
 * AddParameter<T>, then Create builds a command definition and DelegateCommandInstance and
 * registers it on the entity under Name. When the command runs, Execute passes the instance id and
 * argument dictionary to onExecuted and reports completion. Static factories build, register and
 * store an action in a caller-supplied dictionary keyed by name, replacing any earlier entry, and
 * static helpers read typed values from the argument dictionary and format nullable values for
 * display. AddParameter must be called before Create, because Create copies the parameter list at
 * that moment.
 */
namespace SOLNOTEC.SDK
{
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Linq;
using System.Collections.Generic;
using SOLNOTEC.SDK.Models;

	public class SOLNOTECAction
	{
		/// <summary>
		/// Optional log sink; every call uses ?. so leaving it null just drops the messages. The
		/// static factories call Create before returning, so a handler assigned afterwards never
		/// sees Create's "added" message.
		/// </summary>
		public Action<string> onConsole;
		public Action<string, Exception> onException;
        /// <summary>
        /// Read at execution time rather than at Create, so it can be assigned after the command is
        /// registered; it receives the instance id and the raw argument dictionary.
        /// </summary>
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;

		public string Name { get; set; }
		public string Friendly { get; set; }
        private ReflectedAttributeDriverEntity _entity { get; set; }
		private DelegateCommandInstance _action { get; set; }
        
        /// <summary>
        /// Insertion order matters: Create passes the keys as the command's parameter order and
        /// also turns the list into a dictionary, so two parameters with the same name make Create
        /// throw.
        /// </summary>
        public List<KeyValuePair<string, DriverEntityParameterDefinition>> _parameters { get; set; }

        public SOLNOTECAction(ReflectedAttributeDriverEntity entity, string name, string friendly = null)
		{
			Name = name;
            Friendly = friendly;

			_entity = entity;
            _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();
        }

		public override string ToString()
		{
			return "SOLNOTECAction: " + Name;
		}

        /// <summary>
        /// Derives the entity value type from T's .NET type name: the name is parsed as a
        /// PropertyTypes member and then mapped to a DriverEntityValueType. For example, T = long[]
        /// gives the name "Int64[]", list becomes true, netName becomes "Int64", type becomes Int,
        /// and finally type is List with valueType Int.
        /// </summary>
        public void AddParameter<T>(string name, string rangeProperty = null, string relativeRange = null, string availableValues = null, bool optFeat = false, bool optParam = false, string units = null)
        {
            if(_parameters == null)
            {
                _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();
            }

            // The same name is both the dictionary key and the parameter-order entry in Create.
            // Labels stay default, so the parameter carries no localized label of its own.
            var friendlyName = name;

            //defaults
            DriverEntityLocalizedString labels = default(DriverEntityLocalizedString);
            PropertyTypes propType = PropertyTypes.Unknown;
            string realName = string.Empty;

            //everything is a string already
            var netName = typeof(T).Name;            
            bool list = false;
            // Arrays are recognised only by the "[]" suffix in the type name; the element name is
            // then parsed on its own.
            if(netName.Contains("[]"))
            {
                list = true;
                netName = netName.Replace("[]", string.Empty);
            }

            // Enum.Parse throws when no member matches, for example for a custom class name. The
            // catch turns this into Unknown and leaves realName empty, so the log line at the end
            // shows no type.
            try
            {
                propType = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), netName);
                realName = typeof(T).Name;
            }
            catch (Exception)
            {
                propType = PropertyTypes.Unknown;
            }

            // When no switch case matches, as for Unknown, both values keep the enum's default.
            // CommandFunction leaves type at that default and only sets the return signature.
            DriverEntityValueType type = new DriverEntityValueType();
            DriverEntityValueType valueType = new DriverEntityValueType();
            string returnSig = null;

            switch (propType)
            {
                case PropertyTypes.String:
                    type = DriverEntityValueType.AsciiString;
                    break;
                case PropertyTypes.Double:
                    type = DriverEntityValueType.Double;
                    break;
                case PropertyTypes.Int16:
                    type = DriverEntityValueType.Int;
                    break;
                case PropertyTypes.Int32:
                    type = DriverEntityValueType.Int;
                    break;
                case PropertyTypes.Int64:
                    type = DriverEntityValueType.Int;
                    break;
                case PropertyTypes.Boolean:
                    type = DriverEntityValueType.Boolean;
                    break;
                case PropertyTypes.DriverEntityValueRange:
                    type = DriverEntityValueType.EntityRange;
                    break;
                case PropertyTypes.CommandFunction:
                    returnSig = "Command Relay";
                    break;
            }

            // For arrays the element type moves into valueType and the outer type becomes List;
            // otherwise valueType keeps its default.
            if(list)
            {
                valueType = type;
                type = DriverEntityValueType.List;
            }

            var definition = new DriverEntityTypeDefinition(type, valueType, returnSig, null, units, null, null);
            var param = new DriverEntityParameterDefinition(labels, null, definition, rangeProperty, relativeRange, null, availableValues, optFeat, optParam, null);
            
            _parameters.Add(new KeyValuePair<string, DriverEntityParameterDefinition>(friendlyName, param));

            onConsole?.Invoke("SOLNOTECAction._parameters added " + Name + " with type " + realName);
        }

        /// <summary>
        /// prog flags the command as a programming command. translate = false passes null as the
        /// second label argument, and true passes Name.
        /// </summary>
        public void Create(bool prog = true, bool translate = false)
        {
            //public DriverEntityCommandDefinition(IDictionary<string, DriverEntityParameterDefinition> parameters, DriverEntityTypeDefinition returnValue, string commandId = null, DriverEntityLocalizedString labels = null)
            var labels = new DriverEntityLocalizedString(Friendly, translate == false ? null : Name);
            // ToDictionary throws ArgumentException on a duplicate parameter name. The keys of the
            // same list, in order, become the parameter order passed below.
            var commandRef = new DriverEntityCommandDefinition(this._parameters?.ToDictionary((a) => a.Key, (a) => a.Value), null, null, labels);
            //public DriverEntityCommandMetadata(bool programmingCommand = false, bool familyAction = false)
            var metadata = new DriverEntityCommandMetadata(prog, false);
            //public DelegateCommandInstance(string instanceId, DriverEntityCommandDefinition definition, DriverEntityCommandMetadata metadata, ExecuteMethod method, IEnumerable<string> parameterOrder)
            this._action = new DelegateCommandInstance(Name, commandRef, metadata, Execute, this._parameters?.Select((a) => a.Key));
            
            //public void AddCommand(object sender, string commandId, CommandInstance command)
            _entity.AddCommand(_entity, Name, _action);

            onConsole?.Invoke("SOLNOTECAction.added() " + Name);
        }
        
        /// <summary>
        /// Unregisters from the entity by Name only; any dictionary holding this action still keeps
        /// it. The static Remove does both.
        /// </summary>
        public void Remove()
		{
            //public void RemoveCommand(string commandId)
            _entity.RemoveCommand(Name);
        }

        /// <summary>
        /// Ignores target and typeLookup. Completed is reported only after onExecuted returns; if
        /// the handler throws, the exception escapes before the callback is reached.
        /// </summary>
        private void Execute(string instanceId, object target, IDictionary<string, DriverEntityValue> arguments, EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> resultCallback)
        {
            onConsole?.Invoke("SOLNOTEC.Action() " + Name + " called");

            onExecuted?.Invoke(instanceId, arguments);

            if (resultCallback != null)
                resultCallback(DriverEntityCommandResult.Completed);
        }

        /// <summary>
        /// These non-null getters use the indexer, so a missing key throws KeyNotFoundException;
        /// use the ...Null variants for optional parameters.
        /// </summary>
        public static long getLong(IDictionary<string, DriverEntityValue> args, string key)
		{
            return args[key].GetValue<long>();
		}

        public static double getDouble(IDictionary<string, DriverEntityValue> args, string key)
        {
            return args[key].GetValue<double>();
        }

        public static bool getBool(IDictionary<string, DriverEntityValue> args, string key)
        {
            return args[key].GetValue<bool>();
        }

        /// <summary>
        /// Returns null when the argument was not supplied, so an absent optional value is
        /// distinguishable from 0.
        /// </summary>
        public static long? getLongNull(IDictionary<string, DriverEntityValue> args, string key)
        {
            if(args.ContainsKey(key))
            {
                return args[key].GetValue<long>();
            }
            return null;
        }

        /// <summary>
        /// Unlike getLong, a missing key yields null rather than an exception.
        /// </summary>
        public static string getString(IDictionary<string, DriverEntityValue> args, string key)
        {
            if (!args.ContainsKey(key))
                return null;

            return args[key].GetValue<string>();
        }

        public static double? getDoubleNull(IDictionary<string, DriverEntityValue> args, string key)
        {
            if (args.ContainsKey(key))
            {
                return args[key].GetValue<double>();
            }
            return null;
        }

        public static bool? getBoolNull(IDictionary<string, DriverEntityValue> args, string key)
        {
            if (args.ContainsKey(key))
            {
                return args[key].GetValue<bool>();
            }
            return null;
        }

        /// <summary>
        /// Gives the text "null" for a missing value and default formatting otherwise, e.g. 5
        /// becomes "5".
        /// </summary>
        public static string getLongDisplay(long? value)
        {
            if (value == null)
                return "null";

            return string.Format("{0}", value);
        }

        public static string getDoubleDisplay(double? value)
        {
            if (value == null)
                return "null";

            return string.Format("{0}", value);
        }

        public static string getBoolDisplay(bool? value)
        {
            if (value == null)
                return "null";

            return string.Format("{0}", value);
        }

        /// <summary>
        /// A programming command with a friendly label and no parameters.
        /// </summary>
        public static SOLNOTECAction SQ(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name, string friendly)
        {
            return SOLNOTECAction.newAction(entity, actions, name, friendly, true);
        }

        /// <summary>
        /// A non-programming command with no friendly label and no parameters.
        /// </summary>
        public static SOLNOTECAction UI(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name)
        {
            return SOLNOTECAction.newAction(entity, actions, name, null, false);
        }

        /// <summary>
        /// Overwrites any dictionary entry of the same name and registers the command before
        /// returning.
        /// </summary>
        public static SOLNOTECAction newAction(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name, string friendly = null, bool prog = false)
        {
            actions[name] = new SOLNOTECAction(entity, name, friendly);
            actions[name].Create(prog, false);
            return actions[name];
        }

        /// <summary>
        /// Registers a non-programming command with a single parameter named "Value" of type T.
        /// </summary>
        public static SOLNOTECAction set<T>(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name)
        {
            actions[name] = new SOLNOTECAction(entity, name);
            actions[name].AddParameter<T>("Value");
            actions[name].Create(false, false);
            return actions[name];
        }

        /// <summary>
        /// Registers a programming command with one parameter of type T, carrying its units and an
        /// optional range property name.
        /// </summary>
        public static SOLNOTECAction get<T>(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name, string friendlyName, string param, string units, string range = null)
        {
            actions[name] = new SOLNOTECAction(entity, name, friendlyName);
            actions[name].AddParameter<T>(param, range, null, null, false, false, units);
            actions[name].Create(true, false);
            return actions[name];
        }

        /// <summary>
        /// Does nothing for names absent from the dictionary. Otherwise it unregisters from the
        /// entity passed in, not from the action's own entity.
        /// </summary>
        public static void Remove(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name)
        {
            if (!actions.ContainsKey(name))
                return;

            entity.RemoveCommand(name);
            actions.Remove(name);
        }
    }
}
