/*
 * Registers an intercom entry's user-management model with its owner: enum and class type
 * definitions, then retry and user-list properties, then the addUser, removeUser and updateUser
 * actions, whose onExecuted handlers are attached here. The users property and the action
 * parameters and returns refer to the type definitions by name. Users added through addUser are
 * kept in a private dictionary keyed by a generated id. Each one is also written into the owner's
 * users property list at the position given by the dictionary count. removeUser and updateUser
 * only log and report None. onConsole and onException must be assigned before establishProperties
 * and establishActions run: those methods combine the current delegate values into the users list
 * and the addUser action, and later assignments do not reach them.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Definitions = SOLNOTEC.SDK.SOLNOTECDefinitions;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel.Data;
using ConsoleColor = Crestron.SimplSharp.ConsoleColor;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// A base Driver SDK class for an Intercom Entry device
    /// </summary>
    public class CPLLCSDKDeviceEntry : ICPLLCDevice
    {
        #region Events
        /// <summary>
        /// Event triggers when a debug message is sent
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Event triggers when an exception occurs
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Event triggers when the state changes
        /// </summary>
        public Action<bool> onStateChanged;
        /// <summary>
        /// Event triggers when the moving state changes
        /// </summary>
        public Action<bool> onMoving;
        #endregion

        #region Variables
        /// <summary>
        /// SOLNOTEC base device data
        /// </summary>
        private SOLNOTECEntryDevice _device;
        /// <summary>
        /// SOLNOTEC base class owner
        /// </summary>
        private ICPLLCOwner _owner;
        private readonly object addUserLock = new object();
        /// <summary>
        /// Holds the users created by the addUser handler, keyed by the generated id string. Its
        /// Count after each add decides the index at which the same user is written into the
        /// owner's users property list. Nothing in the shown code removes entries, so the count
        /// only grows.
        /// </summary>
        private Dictionary<string, SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser> _users = new Dictionary<string, SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser>();
        private SOLNOTECEntryDevice _addUser_device;
        #endregion

        #region Constructor
        /// <summary>
        /// SOLNOTEC SDK constructor Intercom Entry device
        /// </summary>
        /// <param name="owner">SOLNOTEC base class owner</param>
        /// <param name="device">SOLNOTEC base device</param>
        public CPLLCSDKDeviceEntry(ICPLLCOwner owner, SOLNOTECEntryDevice device)
        {
            // The constructor only stores references. No type, property or action exists in the
            // owner's dictionaries until the establish methods below run.
            _owner = owner;
            _device = device;
        }
        #endregion

        #region ICPLLCDevice Interface Members
        /// <summary>
        /// Required SOLNOTEC link method
        /// </summary>
        public void Link()
        {
            // Link only logs the device name. It registers nothing and wires no handlers.
            onConsole?.Invoke(Prompts.LinkStart + _device.Name + Prompts.LinkComplete);
        }
        /// <summary>
        /// Required SOLNOTEC license state changed
        /// </summary>
        /// <param name="state">License State</param>
        public void licenseStateChanged(bool state) { }
        /// <summary>
        /// Required SOLNOTEC dispose
        /// </summary>
        public void Dispose(){}
        /// <summary>
        /// Required SOLNOTEC establish attributes
        /// </summary>
        /// <param name="func">Define configuration values</param>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func){}
        /// <summary>
        /// Required SOLNOTEC retrieve attributes
        /// </summary>
        public void RetrieveAttributes() { }
        /// <summary>
        /// Required SOLNOTEC establish type definitions
        /// </summary>
        public void establishTypeDefinitions()
        {
            // A failure at any step stops every later definition from being registered. The
            // exception goes to onException and is not rethrown, so the following establish
            // methods can still run against a partial set of definitions.
            try
            {
                onConsole?.Invoke(Prompts.LinkStart + _device.Name + Prompts.establishTypeDefinitions);
                // Each enum type is built in three steps: store a new definition under its name,
                // add the enum's values, then Create. Assigning through the indexer replaces any
                // earlier definition stored under the same name, so calling this method twice
                // rebuilds every entry.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumDayOfWeek] = new SOLNOTECTypeDefinition<string>(_owner, SOLNOTECDefinitions.TYPE_enumDayOfWeek);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumDayOfWeek].AddEnumAvailableValues<SOLNOTEC.SDK.SOLNOTECDefinitions.DayOfWeek>();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumDayOfWeek].Create();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryError] = new SOLNOTECTypeDefinition<string>(_owner, SOLNOTECDefinitions.TYPE_enumEntryError);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryError].AddEnumAvailableValues<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryError>();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryError].Create();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryState] = new SOLNOTECTypeDefinition<string>(_owner, SOLNOTECDefinitions.TYPE_enumEntryState);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryState].AddEnumAvailableValues<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryState>();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryState].Create();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryUserManagementAccessType] = new SOLNOTECTypeDefinition<string>(_owner, SOLNOTECDefinitions.TYPE_enumEntryUserManagementAccessType);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryUserManagementAccessType].AddEnumAvailableValues<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementAccessType>();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryUserManagementAccessType].Create();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryUserManagementErrorCode] = new SOLNOTECTypeDefinition<string>(_owner, SOLNOTECDefinitions.TYPE_enumEntryUserManagementErrorCode);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryUserManagementErrorCode].AddEnumAvailableValues<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementErrorCode>();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_enumEntryUserManagementErrorCode].Create();
                // The schedule class must be created before the method class, which uses it as a
                // property type below.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule] = new SOLNOTECTypeDefinition<object>(_owner, SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule);
                // The days-of-week property is a collection whose element type is named by the
                // day-of-week enum definition, so that enum must be created before this line.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule].AddProperty<ICollection<SOLNOTEC.SDK.SOLNOTECDefinitions.DayOfWeek>>(SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule_daysOfWeek, SOLNOTECDefinitions.TYPE_enumDayOfWeek);
                // Begin and end dates are stored as 64-bit integers, and so are the time period's
                // start and end below.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule].AddProperty<Int64>(SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule_beginDateUtcTimestamp);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule].AddProperty<Int64>(SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule_endDateUtcTimestamp);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule].Create();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod] = new SOLNOTECTypeDefinition<object>(_owner, SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod].AddProperty<Int64>(SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod_start);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod].AddProperty<Int64>(SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod_end);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod].Create();
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod] = new SOLNOTECTypeDefinition<object>(_owner, SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod);
                // These AddProperty calls pass no generic type, only the name of an existing
                // definition. The access-type enum, schedule class and time-period class are all
                // created above before the method class uses them.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod].AddProperty(SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod_entry, SOLNOTECDefinitions.TYPE_enumEntryUserManagementAccessType);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod].AddProperty(SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod_schedule, SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod].AddProperty(SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod_timePeriod, SOLNOTECDefinitions.TYPE_classEntryUserManagementTimePeriod);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod].Create();
                // The user class refers to the method class, so it must come after it.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementUser] = new SOLNOTECTypeDefinition<object>(_owner, SOLNOTECDefinitions.TYPE_classEntryUserManagementUser);
                // A user is an id string, a name string, an enabled flag and a method object. The
                // pin set in the addUser handler is not among these type properties.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementUser].AddProperty<string>(SOLNOTECDefinitions.TYPE_classEntryUserManagementUser_id);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementUser].AddProperty<string>(SOLNOTECDefinitions.TYPE_classEntryUserManagementUser_name);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementUser].AddProperty<bool>(SOLNOTECDefinitions.TYPE_classEntryUserManagementUser_enabled);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementUser].AddProperty(SOLNOTECDefinitions.TYPE_classEntryUserManagementUser_method, SOLNOTECDefinitions.TYPE_classEntryUserManagementMethod);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementUser].Create();
                // The add-user result pairs an id string with an error-code enum value. This is
                // the type the addUser action declares as its return.
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult] = new SOLNOTECTypeDefinition<object>(_owner, SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult].AddProperty<string>(SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult_id);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult].AddProperty(SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult_errorCode, SOLNOTECDefinitions.TYPE_enumEntryUserManagementErrorCode);
                _owner.TypeDefinitions[SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult].Create();
            }
            catch (Exception e)
            {
                // The message reuses the prefix and stage text of the start log. It shows that
                // type-definition setup failed, but not which definition failed.
                onException?.Invoke(Prompts.LinkStart + _device.Name + Prompts.establishTypeDefinitions, e);
            }
        }
        /// <summary>
        /// Required SOLNOTEC establish properties
        /// </summary>
        public void establishProperties()
        {
            // Unlike the other establish methods, nothing here is wrapped in try/catch. A failure,
            // such as a cast of an entry stored with another type, propagates to the caller.
            onConsole?.Invoke(Prompts.LinkStart + _device.Name + Prompts.establishProperties);
            // The retry count property holds a DriverEntityValueRange built from the values 1, 6
            // and 1.
            this._owner.Properties[SOLNOTECDefinitions.PROPERTY_retryCount] = new SOLNOTECProperty<DriverEntityValueRange>(this._owner, SOLNOTECDefinitions.PROPERTY_retryCount);
            ((SOLNOTECProperty<DriverEntityValueRange>)this._owner.Properties[SOLNOTECDefinitions.PROPERTY_retryCount]).Value = new DriverEntityValueRange(new double?(1), new double?(6), new double?(1));
            // The delay between retries is a long property whose initial value is 10.
            this._owner.Properties[SOLNOTECDefinitions.PROPERTY_delayBetweenRetries] = new SOLNOTECProperty<long>(this._owner, SOLNOTECDefinitions.PROPERTY_delayBetweenRetries);
            ((SOLNOTECProperty<long>)this._owner.Properties[SOLNOTECDefinitions.PROPERTY_delayBetweenRetries]).Value = 10L;
            // The users list names the user class definition registered in
            // establishTypeDefinitions, and its elements use the matching user type.
            this._owner.Properties[SOLNOTECDefinitions.PROPERTY_users] = new SOLNOTECPropertyList<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser>(this._owner, SOLNOTECDefinitions.PROPERTY_users, SOLNOTECDefinitions.TYPE_classEntryUserManagementUser);
            ((SOLNOTECPropertyList<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser>)this._owner.Properties[SOLNOTECDefinitions.PROPERTY_users]).onConsole += onConsole;
            ((SOLNOTECPropertyList<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser>)this._owner.Properties[SOLNOTECDefinitions.PROPERTY_users]).onException += onException;
        }
        /// <summary>
        /// Required SOLNOTEC establish actions
        /// </summary>
        public void establishActions()
        {
            // This prompt is formatted with three arguments: the bold escape sequence, the device
            // name and the owner's string form.
            onConsole?.Invoke(string.Format(Prompts.establishActions, CrComLib.ANSI_ESC_SEQ.BOLD_, _device.Name, this._owner));
            // Only addUser receives this class's console and exception delegates. The removeUser
            // and updateUser actions below are created without them.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser] = new SOLNOTECAction(this._owner, SOLNOTECDefinitions.ACTION_addUser);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].onConsole += this.onConsole;
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].onException += this.onException;
            // Every parameter is added before Create below; the onExecuted handler is
            // attached only after Create.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].AddParameter<string>(SOLNOTECDefinitions.ACTION_addUser_parameter_name, null, null, null, true, false, null, null);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].AddParameter<string>(SOLNOTECDefinitions.ACTION_addUser_parameter_pin, SOLNOTECDefinitions.PROPERTY_retryCount, null, null, false, false, null, null);
            // The schedule parameter is typed as a schedule and passes the schedule class as its
            // type name.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].AddParameter<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementSchedule>(SOLNOTECDefinitions.ACTION_addUser_parameter_schedule, null, null, null, true, true, null, SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].AddParameter<bool>(SOLNOTECDefinitions.ACTION_addUser_parameter_enabled, null, null, null, true, false, null, null);
            // addUser declares the add-user result class as its return. The handler later fills
            // that return with a matching result object.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].AddReturn<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementAddUserResult>(SOLNOTECDefinitions.TYPE_classEntryUserManagementAddUserResult);
            // The onExecuted handler is attached after Create. A call that arrives before that has
            // no handler here.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].Create(false, false);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(this.handleActionExecutedAddUser);
            // removeUser takes a single id string and declares the error-code enum as its return.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_removeUser] = new SOLNOTECAction(this._owner, SOLNOTECDefinitions.ACTION_removeUser);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_removeUser].AddParameter<string>(SOLNOTECDefinitions.ACTION_removeUser_parameter_id, null, null, null, false, false, null, null);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_removeUser].AddReturn<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementErrorCode>(SOLNOTECDefinitions.TYPE_enumEntryUserManagementErrorCode);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_removeUser].Create(false, false);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_removeUser].onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(this.handleActionExecutedRemoveUser);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser] = new SOLNOTECAction(this._owner, SOLNOTECDefinitions.ACTION_updateUser);
            // For updateUser, every parameter after the id passes true as its second boolean flag.
            // Among the addUser parameters, only schedule does.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].AddParameter<string>(SOLNOTECDefinitions.ACTION_updateUser_parameter_id, null, null, null, false, false, null, null);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].AddParameter<string>(SOLNOTECDefinitions.ACTION_updateUser_parameter_name, null, null, null, true, true, null, null);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].AddParameter<string>(SOLNOTECDefinitions.ACTION_updateUser_parameter_pin, SOLNOTECDefinitions.PROPERTY_retryCount, null, null, false, true, null, null);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].AddParameter<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementSchedule>(SOLNOTECDefinitions.ACTION_updateUser_parameter_schedule, null, null, null, true, true, null, SOLNOTECDefinitions.TYPE_classEntryUserManagementSchedule);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].AddParameter<bool>(SOLNOTECDefinitions.ACTION_updateUser_parameter_enabled, null, null, null, true, true, null, null);
            // The update-user action returns an error-code enum value.
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].AddReturn<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementErrorCode>(SOLNOTECDefinitions.TYPE_enumEntryUserManagementErrorCode);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].Create(false, false);
            this._owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(this.handleActionExecutedUpdateUser);
        }
        /// <summary>
        /// Required SOLNOTEC establish events
        /// </summary>
        public void establishEvents()
        {
            // No events are registered for the entry. This method only logs.
            onConsole?.Invoke(string.Format(Prompts.establishEvents, CrComLib.ANSI_ESC_SEQ.BOLD_, _device.Name, this._owner));
        }
        /// <summary>
        /// Required SOLNOTEC handle initialize
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(Prompts.LinkStart + _device.Name + Prompts.handleInitialization);
                // Polling is started by the owner. If it throws, the exception is reported through
                // onException and not rethrown.
                this._owner.startPolling();
            }
            catch (Exception e)
            {
                onException?.Invoke(Prompts.LinkStart + _device.Name + Prompts.handleInitialization, e);
            }
        }
        /// <summary>
        /// Required SOLNOTEC update
        /// </summary>
        public void Update()
        {
            // Update only prints state: the owner's license flag and the device's on, moving and
            // available flags. It changes nothing.
            onConsole?.Invoke(string.Format(Prompts.UpdateComplete, CrComLib.ANSI_ESC_SEQ.BOLD_, _device.Name, _device.Name, this._owner.isLicensed, _device.isOn, _device.isMoving, _device.isAvailable));
        }
        #endregion

        #region Methods
        /// <summary>
        /// SOLNOTEC base class action handler for the action AddUser
        /// </summary>
        /// <param name="id">Action id</param>
        /// <param name="parameters">Action parameters</param>
        private void handleActionExecutedAddUser(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            
            // Any failure before the end skips setting the return value, so the caller gets no
            // add-user result (the one of an earlier call is cleared first).
            try
            {
                onConsole?.Invoke(Prompts.LinkStart + _device.Name + Prompts.handleActionExecutedAddUser);
                this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].returnedValue = null;
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug1);
                string userId;
                // Name, pin and enabled are read through SOLNOTECAction helpers. If a helper
                // throws, the outer catch runs and no user is stored.
                string _name = SOLNOTECAction.getString(parameters, SOLNOTECDefinitions.ACTION_addUser_parameter_name);
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug2);
                string _pin = SOLNOTECAction.getString(parameters, SOLNOTECDefinitions.ACTION_addUser_parameter_pin);
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug3);
                bool _enabled = SOLNOTECAction.getBool(parameters, SOLNOTECDefinitions.ACTION_addUser_parameter_enabled);
                // This flag only records whether a schedule was supplied and is printed. getType
                // below is called either way.
                var schedule = parameters.ContainsKey(SOLNOTECDefinitions.ACTION_addUser_parameter_schedule);
                CrestronConsole.PrintLine(string.Format(Prompts.handleActionExecutedAddUser_debug4, schedule));
                SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementSchedule _schedule = SOLNOTECAction.getType<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementSchedule>(parameters, SOLNOTECDefinitions.ACTION_addUser_parameter_schedule);
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug5);
                // Each add generates a fresh GUID as the id, so the dictionary key cannot collide
                // and the Add below does not throw for duplicates.
                userId = Guid.NewGuid().ToString();
                // The pin is only masked as four asterisks, or empty when absent; the pin value
                // itself is never printed.
                CrestronConsole.PrintLine(string.Format(Prompts.handleActionExecutedAddUser_debug6, SOLNOTECDefinitions.ACTION_addUser, _name, string.IsNullOrEmpty(_pin) ? string.Empty : "****", _enabled, userId));
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug7);
                // The user is built from id, name, enabled flag and schedule. The pin is assigned
                // afterwards as a separate property.
                SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser user = new SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser(userId, _name, _enabled, _schedule);
                user.Pin = _pin;
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug8);
                _users.Add(userId, user);
                // After the add, Count minus one is the zero-based position of the new user. For
                // example, with two users already stored, Count becomes 3 and the new user is
                // written at index 2 of the property list.
                int index = _users.Count - 1;
                // A failure to update the property list is only printed. The user stays in _users,
                // and the handler still sets a result with error code None.
                try
                {
                    CrestronConsole.PrintLine(string.Format(Prompts.handleActionExecutedAddUser_debug9, _users.Count));
                    ((SOLNOTECPropertyList<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser>)this._owner.Properties[SOLNOTECDefinitions.PROPERTY_users]).Add<SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementUser>(index, user);
                    CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug10);
                }
                catch (Exception e)
                {
                    // The exception message is printed between two copies of the same prompt.
                    CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug11 + e.Message + Prompts.handleActionExecutedAddUser_debug11);
                }
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug12);
                // The result carries the generated id and None. It is the only place this handler
                // sets a non-null return.
                this._owner.Actions[SOLNOTECDefinitions.ACTION_addUser].returnedValue = new SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementAddUserResult(userId, SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementErrorCode.None);
                CrestronConsole.PrintLine(Prompts.handleActionExecutedAddUser_debug13);
            }
            catch (Exception e)
            {
                // If the outer catch runs, returnedValue stays null from the reset at the start of
                // the handler.
                onException?.Invoke(Prompts.handleActionExecutedAddUser_debug14, e);
            }
        }
        /// <summary>
        /// SOLNOTEC base class action handler for the action RemoveUser
        /// </summary>
        /// <param name="id">Action id</param>
        /// <param name="parameters">Action parameters</param>
        private void handleActionExecutedRemoveUser(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole?.Invoke(Prompts.LinkStart + _device.Name + Prompts.handleActionExecutedRemoveUser);
            // The id is read, but neither _users nor the users property is changed. Every call
            // reports None.
            string _id = SOLNOTECAction.getString(parameters, SOLNOTECDefinitions.ACTION_removeUser_parameter_id);
            _owner.Actions[SOLNOTECDefinitions.ACTION_removeUser].returnedValue = SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementErrorCode.None;
        }
        /// <summary>
        /// SOLNOTEC base class action handler for the action UpdateUser
        /// </summary>
        /// <param name="id">Action id</param>
        /// <param name="parameters">Action parameters</param>
        private void handleActionExecutedUpdateUser(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            // Sets updateUser's return value, and no user data is
            // changed.
            onConsole?.Invoke(Prompts.LinkStart + _device.Name + Prompts.handleActionExecutedUpdateUser);
            _owner.Actions[SOLNOTECDefinitions.ACTION_updateUser].returnedValue = SOLNOTEC.SDK.SOLNOTECDefinitions.EntryUserManagementErrorCode.None;
        }
        #endregion
    }
}
