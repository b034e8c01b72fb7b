/*
 * Wraps one command on a driver entity: it collects parameter definitions and an optional return
 * type, builds the command definition, and registers it under its Name on the owner's entity.
 * AddParameter and AddReturn must run before Create, because Create reads the parameter list and
 * return type only once. When the command runs, AutoCommand passes the call to onExecuted and then
 * answers with returnedValue or a plain completion. The static helpers build and register an
 * action in the owner's Actions in one call, remove it again, and read typed values out of the
 * argument dictionary.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.SimplSharpPro;                       				// For Basic SIMPL#Pro classes

using Crestron.DeviceSupport.Events;
using Crestron.DeviceSupport.Enumerations;
using Crestron.DeviceSupport.Parameters;
using Crestron.DeviceSupport.Resources;
using Crestron.DeviceSupport.Responses;
using Crestron.DeviceSupport.Common;
using Crestron.DeviceSupport.Types;
using Crestron.DeviceSupport.Device;
using Crestron.DeviceSupport.Instance;
using Crestron.DeviceSupport.Templates;
using Crestron.DeviceSupport.Exceptions;
using Crestron.DeviceSupport.Protocol;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECAction
    {

        /// <summary>
        /// Optional callbacks that stay null until the caller assigns them; every call site uses ?.
        /// so a missing handler is skipped.
        /// </summary>
        public Action<string> onConsole = null;
        public Action<string, Exception> onException = null;
        /// <summary>
        /// Receives the command path and the argument values on every execution, before any return
        /// value is built.
        /// </summary>
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted = null;

        public string Name { get; set; }
        public string Friendly { get; set; }

        /// <summary>
        /// Copied from Owner.Entity once in the constructor, so a later change to the owner's
        /// Entity is not seen here.
        /// </summary>
        internal ReflectedAttributeDriverEntity Entity { get; set; }
        internal ICPLLCOwner Owner { get; set; }
        internal DelegateCommandInstance Command { get; set; }
        /// <summary>
        /// Kept as an ordered list so the parameter names reach the command instance in the order
        /// they were added; Create turns it into a dictionary.
        /// </summary>
        public List<KeyValuePair<string, DriverEntityParameterDefinition>> _parameters { get; set; }


        /// <summary>
        /// Leaves Owner, Entity and _parameters null, which is why AddParameter recreates the list
        /// when it is missing.
        /// </summary>
        public SOLNOTECAction() { }
        public SOLNOTECAction(ICPLLCOwner owner, string name, string friendly = null)
        {
            Owner = owner;
            Name = name;

            Friendly = friendly;
            Entity = Owner.Entity;

            _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();
        }
        public override string ToString() { return @"Command: " + Name + @" "; }


        #region "Parameter"
        /// <summary>
        /// Same as AddParameter with only a type reference; T still decides the element type
        /// through the enum marker check.
        /// </summary>
        public void AddEnumParameter<T>(string name, string typeRef)
        {
            AddParameter<T>(name, null, null, null, false, false, null, typeRef);
        }
        public void AddParameter<T>(string name, string rangeProperty = null, string relativeRange = null, string availableValues = null, bool optFeat = false, bool optParam = false, string units = null, string typeRef = null)
        {
            onConsole?.Invoke(@"[SOLNOTECAction] -> ." + Name + @".AddEnumParameter()");

            if (_parameters == null) { _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>(); }

            DriverEntityLocalizedString friendlyName = new DriverEntityLocalizedString();

            PropertyTypes propType = PropertyTypes.Unknown;
            string valueType = string.Empty;

            string typeName = typeof(T).Name;
            bool isEnum = false;

            // A type name containing "__Enum" marks an enumeration, e.g. "Int32__Enum" becomes
            // "Int32" with isEnum set.
            if (typeName.Contains(@"__Enum"))
            {
                isEnum = true;
                typeName = typeName.Replace(@"__Enum", string.Empty);
            }

            try
            {
                // Looks up the CLR type name as a PropertyTypes member; a name with no matching
                // member throws and falls back to Unknown, and valueType then stays empty in the
                // log line.
                propType = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeName);     // Determine Enum value of Type
                valueType = typeof(T).Name;
            }
            catch (Exception)
            {
                propType = PropertyTypes.Unknown;
            }

            DriverEntityValueType primType = default(DriverEntityValueType);
            DriverEntityValueType elementType = default(DriverEntityValueType);

            // Types not listed here, including Unknown, leave primType at its default value.
            switch (propType)
            {
                case PropertyTypes.String: primType = DriverEntityValueType.String; break;
                case PropertyTypes.Double: primType = DriverEntityValueType.ContinuousNumeric; break;
                case PropertyTypes.Int16: primType = DriverEntityValueType.DiscreteNumeric; break;
                case PropertyTypes.Int32: primType = DriverEntityValueType.DiscreteNumeric; break;
                case PropertyTypes.Int64: primType = DriverEntityValueType.DiscreteNumeric; break;
                case PropertyTypes.Boolean: primType = DriverEntityValueType.Boolean; break;

                case PropertyTypes.DriverEntityValueRange: primType = DriverEntityValueType.Range; break;
            }

            // For enums the mapped type becomes the element type, e.g. "Int32__Enum" gives element
            // DiscreteNumeric inside an Enumerated primary type.
            if (isEnum) {
                elementType = primType;
                primType = DriverEntityValueType.Enumerated;
            }

            DriverEntityTypeDefinition type = new DriverEntityTypeDefinition(primType, elementType, null, null, units);
            DriverEntityParameterDefinition param = new DriverEntityParameterDefinition(friendlyName, typeRef, type, rangeProperty, relativeRange, null, availableValues, optFeat, optParam);
            // Names are not checked for duplicates here; a repeated name makes ToDictionary in
            // Create throw ArgumentException.
            _parameters.Add(new KeyValuePair<string, DriverEntityParameterDefinition>(name, param));

            onConsole?.Invoke(@"[SOLNOTECAction] -> ." + Name + @".AddEnumParameter( " + valueType + @" )");
        }
        #endregion



        #region "Return"
        private bool hasReturn = false;
        private bool hasReturn_get() { return hasReturn; }
        private void hasReturn_set(bool value) { hasReturn = value; }

        /// <summary>
        /// Read by AutoCommand after onExecuted returns, so a handler that sets it synchronously
        /// has that value sent back.
        /// </summary>
        public object returnedValue { get; set; }
        /// <summary>
        /// Type reference string passed to the command definition, while _returnType below selects
        /// how returnedValue is converted.
        /// </summary>
        private string returnType = null;
        private string returnType_get() { return returnType; }
        private void returnType_set(string value) { returnType = value; }

        private PropertyTypes _returnType = PropertyTypes.Unknown;
        private PropertyTypes _returnType_get() { return _returnType; }
        private void _returnType_set(PropertyTypes value) { _returnType = value; }

        /// <summary>
        /// Only stores the return settings; it has effect only if called before Create builds the
        /// definition.
        /// </summary>
        public void AddReturn<T>(string returnType)
        {
            onConsole?.Invoke(@"[SOLNOTECAction] -> ." + Name + @".AddReturn()");


            this.hasReturn_set(true);

            this.returnType_set(returnType);
            this._returnType_set(SOLNOTECGetType.getPropertyType<T>());
        }
        #endregion

        public void Create(bool prog = true, bool translate = false)
        {
            onConsole?.Invoke("[SOLNOTECAction] -> ." + Name + ".Create()");

            // With translate set, Name is passed as the second argument of the localized string;
            // otherwise that argument is null.
            DriverEntityLocalizedString friendlyName = new DriverEntityLocalizedString(Friendly, translate ? Name : null);
            // An empty parameter list is passed as null rather than as an empty dictionary.
            DriverEntityCommandDefinition commandDef = new DriverEntityCommandDefinition((_parameters.Count == 0 ? null : (_parameters?.ToDictionary(a => a.Key, a => a.Value))), null, returnType_get(), friendlyName);                               // creates the command definition using any parameters, and the type of value returned.
            DriverEntityCommandMetadata metaDef = new DriverEntityCommandMetadata(prog, false);                                                     // determines if the command shows up in ADP, should never show up in a device(Like SIMPL)
            // AutoCommand becomes the handler the command instance calls; the parameter keys are
            // passed in insertion order.
            Command = new DelegateCommandInstance(Name, commandDef, metaDef, AutoCommand, _parameters?.Select(a => a.Key));                         // adds command

            // A null Entity skips registration, so Command is built but never reachable through
            // the entity.
            Entity?.AddCommand(Owner, Name, Command);

            onConsole?.Invoke("[SOLNOTECAction] -> ." + Name + ".Created()");
        }

        /** REMOVE **/
        public void Remove()
        {
            // Removes the command from the entity only; the owner's Actions entry is left in
            // place.
            Entity.RemoveCommand(Name);
        }


        /** INTERNAL COMMAND **/
        internal void AutoCommand(string path, object args, IDictionary<string, DriverEntityValue> val, EntityTypeLookup lookup, Action<DriverEntityCommandResult> result)
        {
            // Any exception from the callbacks or the value conversion is caught below, so it
            // never reaches the command caller.
            try
            {
                onConsole?.Invoke(string.Format("[SOLNOTECAction] -> {0}.AutoCommand() -> Has Return: {1}", Name, hasReturn_get()));
                // Runs before the return check so the handler can prepare returnedValue for this
                // same call.
                onExecuted?.Invoke(path, val);

                if (hasReturn_get())                                                                                // check if to return a value
                {
                    onConsole?.Invoke(string.Format("[SOLNOTECAction] -> {0}.AutoCommand() -> Return: {1}", Name, returnedValue));

                    // Converts returnedValue using the PropertyTypes that AddReturn took from its
                    // type argument.
                    DriverEntityValue ret = SOLNOTECGetType.getDriverEntityValue<object>(Owner, this._returnType_get(), returnedValue, string.Empty, false);

                    if (result != null)
                    {
                        result(new DriverEntityCommandResult(false, ret));                                          // return the value
                    }
                }
                else
                {
                    onConsole?.Invoke("[SOLNOTECAction] -> ." + Name + ".AutoCommand() -> Complete");
                    if (result != null) { result(DriverEntityCommandResult.Completed); }
                }
            }
            catch (Exception ex)
            {
                // When an exception occurs, result is never invoked, so the caller gets neither a
                // value nor Completed.
                onException?.Invoke(@"[SOLNOTECAction] -> ." + Name + @".AutoCommand()", ex);
            }
        }
        #region STATICS

        /// <summary>
        /// A missing key gives default(T), e.g. 0 for long or null for string.
        /// </summary>
        public static T getType<T>(IDictionary<string, DriverEntityValue> args, string key)
        {
            if (!args.ContainsKey(key)) { return default(T); }
            return args[key].GetValue<T>();
        }
        /// <summary>
        /// These three index the dictionary directly, so a missing key throws KeyNotFoundException.
        /// </summary>
        public static long getLong(IDictionary<string, DriverEntityValue> args, string key) { return args[key].GetValue<long>(); }
        public static double getDouble(IDictionary<string, DriverEntityValue> args, string key) { return args[key].GetValue<double>(); }
        public static bool getBool(IDictionary<string, DriverEntityValue> args, string key) { return args[key].GetValue<bool>(); }


        /// <summary>
        /// The nullable variants return null for a missing key instead of throwing.
        /// </summary>
        public static long? getLongNull(IDictionary<string, DriverEntityValue> args, string key) { return args.ContainsKey(key) ? (long?)args[key].GetValue<long>() : null; }
        public static string getString(IDictionary<string, DriverEntityValue> args, string key) { return args.ContainsKey(key) ? args[key].GetValue<string>() : null; }
        public static double? getDoubleNull(IDictionary<string, DriverEntityValue> args, string key) { return args.ContainsKey(key) ? (double?)args[key].GetValue<double>() : null; }
        public static bool? getBoolNull(IDictionary<string, DriverEntityValue> args, string key) { return args.ContainsKey(key) ? (bool?)args[key].GetValue<bool>() : null; }

        /// <summary>
        /// Null becomes the text "&lt;null&gt;", and any other value is formatted with the "## ##0"
        /// pattern.
        /// </summary>
        public static string getLongDisplay(long? value) { return value == null ? @"<null>" : string.Format(@"{0:## ##0}", value); }
        public static string getDoubleDisplay(double? value) { return value == null ? @"<null>" : string.Format(@"{0:## ##0.#}", value); }
        /// <summary>
        /// A bool is not formattable, so the pattern has no effect and a non-null value prints as
        /// True or False.
        /// </summary>
        public static string getBoolDisplay(bool? value) { return value == null ? @"<null>" : string.Format(@"{0:## ##0}", value); }

        /// <summary>
        /// Makes a programmable action with a friendly name, while UI below makes one with no
        /// friendly name that is not programmable.
        /// </summary>
        public static SOLNOTECAction SQ(ICPLLCOwner owner, string name, string friendly)
        {
            return newAction(owner, name, friendly, true);
        }
        public static SOLNOTECAction UI(ICPLLCOwner owner, string name)
        {
            return newAction(owner, name, null, false);
        }

        public static SOLNOTECAction newAction(ICPLLCOwner owner, string name, string friendly = null, bool prog = false)
        {
            // Assigning through the indexer replaces any action already stored under the same
            // name.
            owner.Actions[name] = new SOLNOTECAction(owner, name, friendly);
            owner.Actions[name].Create(prog, false);
            return owner.Actions[name];
        }
        public static SOLNOTECAction set<T>(ICPLLCOwner owner, string name)
        {
            owner.Actions[name] = new SOLNOTECAction(owner, name);
            // The single parameter is always named "param", and the action is created as not
            // programmable.
            owner.Actions[name].AddParameter<T>("param");
            owner.Actions[name].Create(false, false);
            return owner.Actions[name];
        }
        public static SOLNOTECAction get<T>(ICPLLCOwner owner, string name, string friendlyName, string param, string units = null, string range = null, string availableValues = null)
        {
            owner.Actions[name] = new SOLNOTECAction(owner, name, friendlyName);                                   // creates command
            owner.Actions[name].AddParameter<T>(param, range, null, availableValues, false, false, units);      // adds paramater to command
            owner.Actions[name].Create(true, false);                                                             // creates the command on the driver
            return owner.Actions[name];                                                                         // returns the command
        }
        public static void Remove(ICPLLCOwner owner, string name)
        {
            // Unknown names are ignored, and for known ones the command is removed from the entity
            // before the dictionary entry.
            if (!owner.Actions.ContainsKey(name)) { return; }                                                   // if the command doesnt exist, return
            owner.Entity.RemoveCommand(name);                                                                   // remove command
            owner.Actions.Remove(name);                                                                         // remove command
        }
        #endregion
    }
}
