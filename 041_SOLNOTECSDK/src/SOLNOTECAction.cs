/*
 * Wraps one named command on a ReflectedAttributeDriverEntity. AddParameter collects typed
 * parameter definitions, and Create builds the command definition from them and registers a
 * DelegateCommandInstance whose execute delegate is Execute. Execute hands the arguments to
 * onExecuted and then reports completion. Parameters must be added before Create, because the
 * definition is built from the list as it stands at that moment. The static helpers construct,
 * create and store actions in a caller-owned dictionary keyed by name, with overloads that take
 * the entity and dictionary from an owner. The get helpers read typed values out of the argument
 * dictionary an execution delivers.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECAction
    {
        /// <summary>
        /// Optional log sink; every use in this class is null-conditional, so leaving it unset just
        /// silences logging.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public string Name { get; set; }
        public string Friendly { get; set; }

        /// <summary>
        /// Receives the command id and argument dictionary each time the registered command runs;
        /// Execute invokes it synchronously, so it must be assigned before the command is executed.
        /// </summary>
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;

        private ReflectedAttributeDriverEntity _entity { get; set; }
        private DelegateCommandInstance _command { get; set; }

        /// <summary>
        /// Ordered name/definition pairs; names must be unique, because Create turns this list into
        /// a dictionary.
        /// </summary>
        public List<KeyValuePair<string, DriverEntityParameterDefinition>> _parameters { get; set; }

        public override string ToString()
        {
            return "SOLNOTECAction " + Name + " ";
        }

        public SOLNOTECAction(
            ReflectedAttributeDriverEntity entity,
            string name,
            string friendly = null
            )
        {
            Name = name;
            Friendly = friendly;
            _entity = entity;
            _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();
        }

        public void AddParameter<T>(
            string name,
            string rangeProperty = null,
            string relativeRange = null,
            string availableValues = null,
            bool optFeat = false,
            bool optParam = false,
            string units = null)
        {
            // Re-creates the list if the public setter was used to null it, so Add below cannot
            // hit a null list.
            if (_parameters == null)
            {
                _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();
            }

            string key = name;
            DriverEntityLocalizedString title = new DriverEntityLocalizedString();
            PropertyTypes objType = PropertyTypes.Unknown;
            string propType = "";

            // The CLR type name drives the mapping: T=int gives "Int32", and T=long[] gives
            // "Int64[]", which is detected as an array and stripped to "Int64".
            string typeName = typeof(T).Name;
            bool isArray = false;
            if (typeName.Contains("[]"))
            {
                isArray = true;
                typeName = typeName.Replace("[]", "");
            }
            try
            {
                // Enum.Parse is case-sensitive and throws for names that are not PropertyTypes
                // members; the catch turns that into Unknown, which leaves the value type Void.
                // propType keeps the unstripped name, so an array logs as e.g. "Int64[]".
                objType = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeName);
                propType = typeof(T).Name;
            }
            catch (Exception) { objType = PropertyTypes.Unknown; }

            DriverEntityValueType driverEntityValueType = DriverEntityValueType.Void;
            DriverEntityValueType driverEntityArrayValueType = DriverEntityValueType.Void;
            string driverEntityValueTypeRef = null;

            // Unmatched values keep Void; CommandFunction also keeps Void but carries a type
            // reference instead.
            switch (objType)
            {
                case PropertyTypes.String: driverEntityValueType = DriverEntityValueType.String; break;
                case PropertyTypes.Double: driverEntityValueType = DriverEntityValueType.Float; break;
                case PropertyTypes.Int16: driverEntityValueType = DriverEntityValueType.Integer; break;
                case PropertyTypes.Int32: driverEntityValueType = DriverEntityValueType.Integer; break;
                case PropertyTypes.Int64: driverEntityValueType = DriverEntityValueType.Integer; break;
                case PropertyTypes.Boolean: driverEntityValueType = DriverEntityValueType.Boolean; break;
                case PropertyTypes.DriverEntityValueRange: driverEntityValueType = DriverEntityValueType.Range; break;
                case PropertyTypes.CommandFunction: driverEntityValueTypeRef = "crestron:CommandFunction"; break;
            }

            // Arrays become a List whose element type is the scalar mapping, so long[] gives a
            // List of Integer.
            if (isArray)
            {
                driverEntityArrayValueType = driverEntityValueType;
                driverEntityValueType = DriverEntityValueType.List;
            }

            DriverEntityTypeDefinition propertyValue = new DriverEntityTypeDefinition(
                driverEntityValueType,
                driverEntityArrayValueType,
                driverEntityValueTypeRef,
                null,
                units,
                null,
                null);

            DriverEntityParameterDefinition propertyDefinitionValue = new DriverEntityParameterDefinition(
                title, null, propertyValue, rangeProperty, relativeRange, null,
                availableValues, optFeat, optParam, null);

            _parameters.Add(new KeyValuePair<string, DriverEntityParameterDefinition>(key, propertyDefinitionValue));
            onConsole?.Invoke("SOLNOTECAction Parameter " + Name + ":" + propType);
        }

        /// <summary>
        /// prog goes into the command metadata, and translate makes Name the translation key for
        /// the Friendly title. The command is registered immediately, so parameters added
        /// afterwards are not part of it.
        /// </summary>
        public void Create(bool prog = true, bool translate = false)
        {
            string translationKey = null;
            if (translate)
                translationKey = Name;
            DriverEntityLocalizedString title = new DriverEntityLocalizedString(Friendly, translationKey);

            // ToDictionary throws ArgumentException if two parameters share a name; a null list
            // yields a null parameter map and a null key list.
            var commandParameters = _parameters?.ToDictionary(x => x.Key, x => x.Value);
            DriverEntityCommandDefinition action = new DriverEntityCommandDefinition(commandParameters, null, null, title);
            DriverEntityCommandMetadata metadata = new DriverEntityCommandMetadata(prog, false);

            _command = new DelegateCommandInstance(Name, action, metadata,
                new DelegateCommandInstance.ExecuteMethod(Execute), _parameters?.Select(x => x.Key));

            _entity.AddCommand(_entity, Name, _command);
            onConsole?.Invoke("Created Action " + Name);
        }

        public void Remove()
        {
            _entity.RemoveCommand(Name);
        }

        /// <summary>
        /// Called by the command instance. onExecuted runs first, and Completed is reported only
        /// after it returns, so an exception from the handler propagates without the result
        /// callback being invoked.
        /// </summary>
        private void Execute(
            string commandId,
            object instance,
            IDictionary<string, DriverEntityValue> args,
            EntityTypeLookup typeLookup,
            Action<DriverEntityCommandResult> resultCallback)
        {
            onConsole?.Invoke("SOLNOTECAction " + Name + " Executed");
            
            onExecuted?.Invoke(commandId, args);
            resultCallback?.Invoke(DriverEntityCommandResult.Completed);
        }

        public static long getLong(IDictionary<string, DriverEntityValue> args, string key)
        {
            // Uses the indexer directly, so an absent key is not handled here; the Null variants
            // below check ContainsKey and return null instead.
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

        public static long? getLongNull(IDictionary<string, DriverEntityValue> args, string key)
        {
            return args.ContainsKey(key) ? args[key].GetValue<long>() : default(long?);
        }

        public static string getString(IDictionary<string, DriverEntityValue> args, string key)
        {
            return args.ContainsKey(key) ? args[key].GetValue<string>() : null;
        }

        public static double? getDoubleNull(IDictionary<string, DriverEntityValue> args, string key)
        {
            return args.ContainsKey(key) ? args[key].GetValue<double>() : default(double?);
        }

        public static bool? getBoolNull(IDictionary<string, DriverEntityValue> args, string key)
        {
            return args.ContainsKey(key) ? args[key].GetValue<bool>() : default(bool?);
        }

        public static string getLongDisplay(long? value)
        {
            // Null prints as "NULL"; otherwise default formatting, so 42 gives "42".
            return !value.HasValue ? "NULL" : string.Format("{0}", value);
        }

        public static string getDoubleDisplay(double? value)
        {
            // F3 fixes three decimals, so 1.5 becomes "1.500" (decimal separator per the current
            // culture).
            return !value.HasValue ? "NULL" : string.Format("{0:F3}", value);
        }

        public static string getBoolDisplay(bool? value)
        {
            return !value.HasValue ? "NULL" : string.Format("{0}", value);
        }

        // quick listener extensions
        public static SOLNOTECAction SQ(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name, string friendly)
        {
            // SQ creates a parameterless action with a friendly title and prog true; UI creates
            // one with no title and prog false.
            return newAction(entity, actions, name, friendly, true);
        }
        
        // quick listener extensions
        public static SOLNOTECAction UI(ReflectedAttributeDriverEntity entity, Dictionary<string, SOLNOTECAction> actions, string name)
        {
            return newAction(entity, actions, name, null, false);
        }
        
        // quick listener extensions
        public static SOLNOTECAction newAction(ReflectedAttributeDriverEntity entity, 
            Dictionary<string, SOLNOTECAction> actions, 
            string name, 
            string friendly = null, 
            bool prog = false)
        {
            // Indexer assignment replaces any entry already stored under the same name.
            actions[name] = new SOLNOTECAction(entity, name, friendly);
            actions[name].Create(prog);
            return actions[name];
        }

        // quick set action extension
        public static SOLNOTECAction set<T>(ReflectedAttributeDriverEntity entity, 
            Dictionary<string, SOLNOTECAction> actions, string name)
        {
            actions[name] = new SOLNOTECAction(entity, name, null);
            // Adds a single parameter named by ValueKey and typed by T, then registers the command
            // with prog false.
            actions[name].AddParameter<T>(ValueKey);
            actions[name].Create(false);
            return actions[name];
        }

        // quick get action extension
        public static SOLNOTECAction get<T>(ReflectedAttributeDriverEntity entity,
            Dictionary<string, SOLNOTECAction> actions, 
            string name, string friendlyName, string param, string units, string range = null, string availableValues = null)
        {
            actions[name] = new SOLNOTECAction(entity, name, friendlyName);
            actions[name].AddParameter<T>(param, range, null, availableValues, false, false, units);
            // Default Create, so prog is true; param names the parameter, and units, range and
            // available values go into its definition.
            actions[name].Create();
            return actions[name];
        }

        // the same quick extensions on an owner: its entity and its actions
        public static SOLNOTECAction SQ(ICPLLCOwner owner, string name, string friendly) => SQ(owner.Entity, owner.Actions, name, friendly);

        public static SOLNOTECAction UI(ICPLLCOwner owner, string name) => UI(owner.Entity, owner.Actions, name);

        public static SOLNOTECAction newAction(ICPLLCOwner owner, string name, string friendly = null, bool prog = false) => newAction(owner.Entity, owner.Actions, name, friendly, prog);

        public static SOLNOTECAction set<T>(ICPLLCOwner owner, string name) => set<T>(owner.Entity, owner.Actions, name);

        public static SOLNOTECAction get<T>(ICPLLCOwner owner, string name, string friendlyName, string param, string units = null, string range = null, string availableValues = null)
            => get<T>(owner.Entity, owner.Actions, name, friendlyName, param, units, range, availableValues);

        public static void Remove(ICPLLCOwner owner, string name) => Remove(owner.Entity, owner.Actions, name);

        // quick remove extension
        public static void Remove(ReflectedAttributeDriverEntity entity,
            Dictionary<string, SOLNOTECAction> actions, string name)
        {
            // Only names present in the dictionary are removed from the entity; unknown names
            // return silently.
            if (!actions.ContainsKey(name)) { return; }
            entity.RemoveCommand(name);
            actions.Remove(name);
        }
    }
}
