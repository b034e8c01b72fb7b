/*
 * Wraps one command on the owner's reflected driver entity. A SOLNOTECAction collects parameter
 * definitions and an optional return type. Create then builds the command definition and a
 * DelegateCommandInstance bound to Execute, and registers it on the entity, so AddParameter and
 * AddReturn must run before Create to appear in the definition. When the command is invoked,
 * Execute raises onExecuted with the arguments, then sends back returnedValue converted to a
 * driver value, or plain completion if no return was declared. Static helpers build actions, store
 * them in owner.Actions by name and remove them, and read typed arguments out of the argument
 * dictionary.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
    
    public class SOLNOTECAction
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// Receives the command id and the argument dictionary; it runs before returnedValue is
        /// read, so a handler sets the result by assigning returnedValue here.
        /// </summary>
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;

        public string Name { get; set; }
        public string Friendly { get; set; }

        /// <summary>
        /// Taken from owner.Entity in the constructor; Create and Remove use this reference.
        /// </summary>
        internal ReflectedAttributeDriverEntity _entity { get; set; }
        internal ICPLLCOwner _owner { get; set; }

        
        internal DelegateCommandInstance _command { get; set; }

        /// <summary>
        /// Kept in insertion order; Create turns it into the parameter map and passes the names, in
        /// this order, to the command instance.
        /// </summary>
        public List<KeyValuePair<string, DriverEntityParameterDefinition>> _parameters { get; set; }

        #region Constructors
        public override string ToString()
        {
            return "SOLNOTECAction " + Name + " ";
        }

        /// <summary>
        /// Leaves owner, entity and parameter list unset; AddParameter creates the list on first
        /// use.
        /// </summary>
        public SOLNOTECAction() { }

        public SOLNOTECAction(ICPLLCOwner owner, string name, string friendly = null)
        {

            _owner = owner;

            Name = name;
            Friendly = friendly;

            _entity = _owner.Entity;


            _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();

        }
        #endregion

        #region Parameters

        
        /// <summary>
        /// The parameter's kind is named by typeRef; range, available values, units and both option
        /// flags are left null or false.
        /// </summary>
        public void AddEnumParameter<T>(string name, string typeRef)
        {
            AddParameter<T>(name, null, null, null, false, false, null, typeRef);
        }

        /// <summary>
        /// Derives the driver value type from T's simple type name via PropertyTypes, wraps it in a
        /// collection type for arrays, and appends the resulting definition under name.
        /// </summary>
        public void AddParameter<T>(string name, string rangeProperty = null, string relativeRange = null, string availableValues = null, bool optFeat = false, bool optParam = false, string units = null, string typeRef = null)
        {
            this.onConsole?.Invoke("SOLNOTECAction[" + this.Name + "] AddParameter");

            if (this._parameters == null)
            {

                this._parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();

            }


            string paramterName = name;

            DriverEntityLocalizedString nameDispayName = new DriverEntityLocalizedString();
            PropertyTypes cplType = PropertyTypes.Unknown;
            
            string validatedTypeRef = "";

            // For T = int[] the name is "Int32[]", so the array flag is set and "Int32" is parsed;
            // a generic type such as List<int> is named "List`1", has no "[]" and stays a scalar.
            string t = typeof(T).Name;
            bool isArray = false;
            if (t.Contains("[]"))
            {
                isArray = true;
                t = t.Replace("[]", "");

            }

            try
            {
                // Enum.Parse throws for a name with no PropertyTypes member; that falls to
                // Unknown, and validatedTypeRef stays empty, which only affects the log line.
                cplType = (PropertyTypes)Enum.Parse(typeof(PropertyTypes), t);
                validatedTypeRef = typeof(T).Name;
            }
            catch (Exception)
            {
                cplType = PropertyTypes.Unknown;
            }


            // Types with no case below keep default(DriverEntityValueType), the enum's zero
            // member.
            DriverEntityValueType driverValueType = default(DriverEntityValueType);
            DriverEntityValueType driverValueTypeCollectionType = default(DriverEntityValueType);
            string typeReferenceName = typeRef;

            switch (cplType)
            {

                case PropertyTypes.String:

                    driverValueType = DriverEntityValueType.String;
                    break;
                case PropertyTypes.Double:

                    driverValueType = DriverEntityValueType.Number;
                    break;
                // All three integer widths map to Number64, while Double maps to Number.
                case PropertyTypes.Int16:

                    driverValueType = DriverEntityValueType.Number64;
                    break;
                case PropertyTypes.Int32:
                    driverValueType = DriverEntityValueType.Number64;
                    break;
                case PropertyTypes.Int64:
                    driverValueType = DriverEntityValueType.Number64;
                    break;
                case PropertyTypes.Boolean:

                    driverValueType = DriverEntityValueType.Boolean;
                    break;

                case PropertyTypes.DriverEntityValueRange:

                    driverValueType = DriverEntityValueType.NumberRange;
                    break;



            }




            // For long[]: Int64 gives Number64, which becomes the item type while the outer type
            // becomes Collection.
            if (isArray)
            {
                driverValueTypeCollectionType = driverValueType;
                driverValueType = DriverEntityValueType.Collection;
            }


            // Only the value type, item type and units are supplied; the other slots are null.
            DriverEntityTypeDefinition driverEntityTypeDefinition = new DriverEntityTypeDefinition(driverValueType, driverValueTypeCollectionType, null, null, units, null, null);


            // The display name is an empty localized string; typeRef, ranges, available values and
            // both option flags are passed through unchanged.
            DriverEntityParameterDefinition driverEntityParameterDefinition = new DriverEntityParameterDefinition(nameDispayName, typeReferenceName, driverEntityTypeDefinition, rangeProperty, relativeRange, null, availableValues, optFeat, optParam);



            // A repeated name is appended rather than replacing the earlier entry.
            this._parameters.Add(new KeyValuePair<string, DriverEntityParameterDefinition>(paramterName, driverEntityParameterDefinition));

            this.onConsole?.Invoke("SOLNOTECAction[" + this.Name + "] AddParamete added " + validatedTypeRef + "r");



        }


        /// <summary>
        /// Set only by AddReturn: _returnType goes into the definition in Create, and _returnDT
        /// picks the conversion in Execute.
        /// </summary>
        private bool _hasReturn { get; set; }
        private string _returnType { get; set; }
        private PropertyTypes _returnDT { get; set; }
        
        /// <summary>
        /// Never cleared between executions, so a handler that does not assign it sends the
        /// previous value again.
        /// </summary>
        public object returnedValue { get; set; }
        


        public void AddReturn<T>(string returnType)
        {
            this.onConsole?.Invoke("SOLNOTECAction[" + this.Name + "] AddReturn");
            this._hasReturn = true;
            this._returnType = returnType;
            // Records T's PropertyTypes through SOLNOTECGetType for use when Execute converts
            // returnedValue.
            this._returnDT = SOLNOTECGetType.getPropertyType<T>();
        }








        #endregion


        /// <summary>
        /// prog is the first metadata flag, and translate decides whether Name is passed as the
        /// localized string's second argument.
        /// </summary>
        public void Create(bool prog = true, bool translate = false)
        {
            this.onConsole?.Invoke("SOLNOTECAction[" + this.Name + "] Create");


            DriverEntityLocalizedString nameDisplayName = new DriverEntityLocalizedString(this.Friendly, translate ? this.Name : null);

            // An empty list yields a null parameter map; ToDictionary throws ArgumentException if
            // two parameters share a name.
            DriverEntityCommandDefinition driverEntityCommandDefinition = new DriverEntityCommandDefinition(this._parameters.Count == 0 ? null : this._parameters?.ToDictionary(x => x.Key, x => x.Value), null, _returnType, nameDisplayName);


            DriverEntityCommandMetadata driverEntityCommandMetadata = new DriverEntityCommandMetadata(prog, false);



            this._command = new DelegateCommandInstance(this.Name, driverEntityCommandDefinition, driverEntityCommandMetadata, this.Execute, this._parameters?.Select(x => x.Key));

            // Registration is skipped when no entity was captured, as after the parameterless
            // constructor.
            this._entity?.AddCommand(this._entity, this.Name, this._command);

            this.onConsole?.Invoke("SOLNOTECAction[" + this.Name + "] Created");


        }

        /// <summary>
        /// Removes the command from the entity only; owner.Actions still holds this action, unlike
        /// the static Remove.
        /// </summary>
        public void Remove()
        {
            this._entity.RemoveCommand(this.Name);
        }



        /// <summary>
        /// Any exception from the handler or the conversion goes to onException, and resultCallback
        /// is then not invoked.
        /// </summary>
        internal void Execute(string commandId, object instance, IDictionary<string, DriverEntityValue> args, EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> resultCallback)
        {
            try
            {
                this.onConsole?.Invoke(string.Format("SOLNOTECAction[{0}] Executed {1}", Name, this._hasReturn));

                this.onExecuted?.Invoke(commandId, args);


                if (this._hasReturn)
                {
                    this.onConsole?.Invoke(string.Format("SOLNOTECAction[{0}] After Executed returnedValue:[{1}]", Name, returnedValue));

                    var resultValue = SOLNOTECGetType.getDriverEntityValue(this._owner, this._returnDT, returnedValue);

                    // The converted value is returned with false as the result's first argument.
                    resultCallback?.Invoke(new DriverEntityCommandResult(false, resultValue));

                }
                else
                {
                    this.onConsole?.Invoke("SOLNOTECAction[" + this.Name + "]After Executed No Return Value");
                    resultCallback?.Invoke(DriverEntityCommandResult.Completed);
                }


            }
            catch (Exception e)
            {
                this.onException?.Invoke("SOLNOTECAction[" + this.Name + "] Executed", e);
            }












        }




        #region Args
        /// <summary>
        /// A missing key yields default(T), such as 0 for long or null for string.
        /// </summary>
        public static T getType<T>(IDictionary<string, DriverEntityValue> args, string key)
        {


            if (!args.ContainsKey(key))
            {
                return default;
            }
            return args[key].GetValue<T>();
        }


        /// <summary>
        /// No key check here: a missing key reaches the indexer, which for a Dictionary throws
        /// KeyNotFoundException; getDouble and getBool behave the same.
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
        /// The nullable readers return null for a missing key, so an absent argument is told apart
        /// from 0 or false.
        /// </summary>
        public static long? getLongNull(IDictionary<string, DriverEntityValue> args, string key)
        {
            if (args.ContainsKey(key))
            {
                return args[key].GetValue<long>();
            }


            return null;
        }


        public static string getString(IDictionary<string, DriverEntityValue> args, string key)
        {
            if (!args.ContainsKey(key))
            {
                return null;
            }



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
        /// The display helpers return "NULL" for a missing value.
        /// </summary>
        public static string getLongDisplay(long? value)
        {
            if (value is null)
            {
                return "NULL";
            }

            return string.Format("{0}", value);
        }


        public static string getDoubleDisplay(double? value)
        {
            if (value is null)
            {
                return "NULL";
            }

            // F3 formats with three decimals in the current culture, so 2.5 becomes "2.500".
            return string.Format("{0:F3}", value);
        }


        public static string getBoolDisplay(bool? value)
        {
            if (value is null)
            {
                return "NULL";
            }

            return string.Format("{0}", value);
        }

        #endregion


        /// <summary>
        /// SQ registers with prog true and a friendly name; UI uses prog false and none.
        /// </summary>
        public static SOLNOTECAction SQ(ICPLLCOwner owner, string name, string friendly)
        {
            return newAction(owner, name, friendly, true);
        }
        public static SOLNOTECAction UI(ICPLLCOwner owner, string name)
        {
            return newAction(owner, name, null, false);
        }
        /// <summary>
        /// Any existing entry under the same name in owner.Actions is overwritten in the
        /// dictionary.
        /// </summary>
        public static SOLNOTECAction newAction(ICPLLCOwner owner, string name, string friendly = null, bool prog = false)
        {
            owner.Actions[name] = new SOLNOTECAction(owner, name, friendly);

            owner.Actions[name].Create(prog);

            return owner.Actions[name];

        }

        /// <summary>
        /// The single parameter is always named "value", and the command is created with prog
        /// false.
        /// </summary>
        public static SOLNOTECAction set<T>(ICPLLCOwner owner, string name)
        {

            owner.Actions[name] = new SOLNOTECAction(owner, name);

            owner.Actions[name].AddParameter<T>("value");

            owner.Actions[name].Create(false);
            return owner.Actions[name];
        }

        /// <summary>
        /// range is passed as the parameter's range property, and Create runs with its default prog
        /// true.
        /// </summary>
        public static SOLNOTECAction get<T>(ICPLLCOwner owner, string name, string friendlyName, string param,  string units=null, string range= null, string availableValues = null)
        {
            owner.Actions[name] = new SOLNOTECAction(owner, name, friendlyName);

            owner.Actions[name].AddParameter<T>(param, range, null, availableValues, false, false, units);

            owner.Actions[name].Create();

            return owner.Actions[name];
        }


        /// <summary>
        /// Does nothing for names not in owner.Actions; otherwise removes the command from the
        /// entity, then the dictionary entry.
        /// </summary>
        public static void Remove(ICPLLCOwner owner, string name)
        {
            if (!owner.Actions.ContainsKey(name))
            {
                return;
            }


            owner.Entity.RemoveCommand(name);

            owner.Actions.Remove(name);
        }
    }
}
