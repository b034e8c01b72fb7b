/*
 * Publishes an entry (door access) user-management device to the Crestron driver entity model by
 * filling the owner's TypeDefinitions, Properties and Actions dictionaries. Properties and action
 * parameters refer by name to the types that establishTypeDefinitions registers. For example, the
 * users list names the user type and addUser's schedule parameter names the schedule type. The
 * addUser handler reads its parameters and builds a user under a new GUID. It stores the user in a
 * private dictionary, appends it to the owner's users list property and sets the action's returned
 * value.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Extensions;
using Crestron.DeviceDrivers.EntityModel.Services;
using static SOLNOTEC.SDK.Device.Definitions;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK.EntityModel.Interfaces;
using Crestron.SimplSharpPro;
using System.Net.Http.Headers;
using SimplSharpHelperInterface;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceEntry : ICPLLCDevice
    {
        /// <summary>
        /// Prefix for every console and exception message, written as Device[name] together with
        /// the linked device's name.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceEntry";

        /// <summary>
        /// The device whose Name appears in log text; Update also reads its availability and
        /// movement flags.
        /// </summary>
        internal SOLNOTECEntryDevice _device { get; set; }
        /// <summary>
        /// Receives every type definition, property and action this class creates and supplies
        /// polling and licence state.
        /// </summary>
        internal ICPLLCOwner _owner { get; set; }
        private SOLNOTECEntryDevice _cpEntryDevice { get; set; }

        /// <summary>
        /// Type name of one user record, used both for the user type definition and as the element
        /// type of the users list property.
        /// </summary>
        private const string ctEntryUserManagement = "entryUserManagement:User";

        /// <summary>
        /// Keys of the properties placed in the owner's Properties dictionary by
        /// establishProperties.
        /// </summary>
        private const string cpEntryMaxUsers = "entryUserManagement:maxNumberOfUsers";
        private const string cpEntryAccessTypes = "entryUserManagement:supportedScheduleAccessTypes";
        private const string cpEntryPinRange = "entryUserManagement:pinRange";
        private const string cpEntryUsers = "entryUserManagement:users";

        /// <summary>
        /// Keys of the actions placed in the owner's Actions dictionary by establishActions.
        /// </summary>
        private const string ccEntryAddUser = "entryUserManagement:addUser";
        private const string ccEntryRemoveUser = "entryUserManagement:removeUser";
        private const string ccEntryModifyUser = "entryUserManagement:modifyUser";

        private object _userLock = new object();
        /// <summary>
        /// Holds users added through addUser, keyed by their GUID string, alongside the owner's
        /// users list property.
        /// </summary>
        private Dictionary<string, EntryUserManagementUser> _users { get; set; } = new Dictionary<string, EntryUserManagementUser>();

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onStateChanged;
        public Action<bool> onMoving;

        public CPLLCSDKDeviceEntry(ICPLLCOwner owner, SOLNOTECEntryDevice device)
        {
            _owner = owner;
            _device = device;
        }

        public void Link()
        {
            if (onConsole != null)
            {
                onConsole($"{Device}[{_device.Name}] Link ");
            }
        }

        public void licenseStateChanged(bool state)
        {
        }

        public void Dispose()
        {
        }

        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
        }

        public void RetrieveAttributes()
        {
        }

        /// <summary>
        /// Keys of the type definitions registered in the owner's TypeDefinitions dictionary.
        /// </summary>
        private const string ctEntryError = "entry:Error";
        private const string ctEntryState = "entry:State";
        private const string ctEntyUserManagement = "ntryUserManagement:User";
        private const string ctEntryAccessType = "entryUserManagement:AccessType";
        private const string ctEntryAddUserResult = "entryUserManagement:AddUserResult";
        private const string ctEntryErrorCode = "entryUserManagement:ErrorCode";
        private const string ctEntryUserSchedule = "entryUserManagement:Schedule";
        private const string ctEntryWeeklyAccessTime = "entryUserManagement:WeeklyAccessTime";
        private const string ctEntryTimerInterval = "entryUserManagement:TimeInterval";
        private const string ctCrestronDayOfWeek = "crestron:DayOfWeek";

        /// <summary>
        /// Property names used inside the composite types defined in establishTypeDefinitions.
        /// </summary>
        private const string cpAccessType = "accessType";
        private const string cpWeeklySchedule = "weeklyAccessSchedule";
        private const string cpTimerInterval = "timeInterval";
        private const string cpUserId = "userId";
        private const string cpName = "name";
        private const string cpEnabled = "enabled";
        private const string cpAccessSchedule = "accessSchedule";
        private const string cpErrorCode = "errorCode";
        private const string cpActiveDays = "activeDays";
        private const string cpTimerStartTime = "startTimeInMinutes";
        private const string cpTImerStopTime = "stopTimeInMinutes";
        private const string cpStartTime = "startTime";
        private const string cpStopTime = "stopTime";

        /// <summary>
        /// Parameter names for actions; of these, only cPin and cSched are used below.
        /// </summary>
        private const string cEnable = "enabled";
        private const string cDelay = "delay";
        private const string cSeconds = "Seconds";
        private const string cLimit = "limit";
        private const string cLevel = "level";
        private const string cName = "name";
        private const string cPin = "pin";
        private const string cUserId = "userId";
        private const string cSched = "schedule";

        /// <summary>
        /// Types are registered in dependency order, because a composite type names other types
        /// that must already exist: DayOfWeek comes before the weekly access time, access type,
        /// weekly time and interval come before the schedule, the schedule comes before the user,
        /// and the error code comes before the add-user result. Each type is constructed, filled
        /// and then created. An exception stops the sequence, so every later type stays
        /// unregistered, and the error goes to onException.
        /// </summary>
        public void establishTypeDefinitions()
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole($"{Device}[{_device.Name}] establishTypeDefinitions");
                }
                // The three enum-backed string types below, and this one, take their allowed
                // values from the members of the named enum.
                _owner.TypeDefinitions[ctCrestronDayOfWeek] = new SOLNOTECTypeDefinition<string>(_owner, ctCrestronDayOfWeek);
                _owner.TypeDefinitions[ctCrestronDayOfWeek].AddEnumAvailableValues<Definitions.DayOfWeek>();
                _owner.TypeDefinitions[ctCrestronDayOfWeek].Create();

                _owner.TypeDefinitions[ctEntryError] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryError);
                _owner.TypeDefinitions[ctEntryError].AddEnumAvailableValues<EntryError>();
                _owner.TypeDefinitions[ctEntryError].Create();


                _owner.TypeDefinitions[ctEntryState] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryState);
                _owner.TypeDefinitions[ctEntryState].AddEnumAvailableValues<EntryState>();
                _owner.TypeDefinitions[ctEntryState].Create();

                _owner.TypeDefinitions[ctEntryAccessType] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryAccessType);
                _owner.TypeDefinitions[ctEntryAccessType].AddEnumAvailableValues<EntryUserManagementAccessType>();
                _owner.TypeDefinitions[ctEntryAccessType].Create();

                _owner.TypeDefinitions[ctEntryErrorCode] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryErrorCode);
                _owner.TypeDefinitions[ctEntryErrorCode].AddEnumAvailableValues<EntryUserManagementErrorCode>();
                _owner.TypeDefinitions[ctEntryErrorCode].Create();

                // Weekly access window: a collection of day names typed by the DayOfWeek
                // definition above, plus two long start and stop values.
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryWeeklyAccessTime);
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].AddProperty<ICollection<Definitions.DayOfWeek>>(cpActiveDays, ctCrestronDayOfWeek, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].AddProperty<long>(cpTimerStartTime, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].AddProperty<long>(cpTImerStopTime, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].Create();


                // Interval type with plain long start and stop values and no day list.
                _owner.TypeDefinitions[ctEntryTimerInterval] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryTimerInterval);
                _owner.TypeDefinitions[ctEntryTimerInterval].AddProperty<long>(cpStartTime, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryTimerInterval].AddProperty<long>(cpStopTime, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryTimerInterval].Create();

                // Schedule combining an access type, a weekly window and an interval, each
                // referring to a type created above.
                _owner.TypeDefinitions[ctEntryUserSchedule] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryUserSchedule);
                _owner.TypeDefinitions[ctEntryUserSchedule].AddProperty(cpAccessType, ctEntryAccessType);
                _owner.TypeDefinitions[ctEntryUserSchedule].AddProperty(cpWeeklySchedule, ctEntryWeeklyAccessTime);
                _owner.TypeDefinitions[ctEntryUserSchedule].AddProperty(cpTimerInterval, ctEntryTimerInterval);
                _owner.TypeDefinitions[ctEntryUserSchedule].Create();


                // User record with id, name and enabled flag plus a nested schedule; the users
                // list property and the user type share this name.
                _owner.TypeDefinitions[ctEntryUserManagement] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryUserManagement);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty<string>(cpUserId, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty<string>(cpName, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty<bool>(cpEnabled, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty(cpAccessSchedule, ctEntryUserSchedule);
                _owner.TypeDefinitions[ctEntryUserManagement].Create();


                // Result type returned by addUser: the new user's id and an error code.
                _owner.TypeDefinitions[ctEntryAddUserResult] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryAddUserResult);
                _owner.TypeDefinitions[ctEntryAddUserResult].AddProperty<string>(cpUserId, null, null, null, null, null, null);
                _owner.TypeDefinitions[ctEntryAddUserResult].AddProperty(cpErrorCode, ctEntryErrorCode);
                _owner.TypeDefinitions[ctEntryAddUserResult].Create();


            }
            catch (Exception e)
            {
                if (onException != null)
                {
                    onException($"{Device}[{_device.Name}] establishTypeDefinitions", e);
                }
            }
        }

        /// <summary>
        /// Unlike the other establish methods this one has no try, so an exception here propagates
        /// to the caller.
        /// </summary>
        public void establishProperties()
        {
            if (onConsole != null)
            {
                onConsole($"{Device}[{_device.Name}] establishProperties");
            }

            // The pin range is a DriverEntityValueRange built from 1, 6 and 1. The pin parameters
            // of addUser and modifyUser name this property as their range.
            _owner.Properties[cpEntryPinRange] = new SOLNOTECProperty<DriverEntityValueRange>(_owner, cpEntryPinRange, null, null, null, null, false, false, false, null);
            ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[cpEntryPinRange]).Value = new DriverEntityValueRange((double)1, (double)6,  (double)1);

            _owner.Properties[cpEntryMaxUsers] = new SOLNOTECProperty<long>(_owner, cpEntryMaxUsers, null, null, null, null, false, false, false, null);
            ((SOLNOTECProperty<long>)_owner.Properties[cpEntryMaxUsers]).Value = 10;

             // Users list whose elements use the user type; addUser appends to it. The += lines
             // copy the delegates current at this moment, so a handler attached to this class
             // afterwards will not reach the list.
             _owner.Properties[cpEntryUsers] = new SOLNOTECPropertyList<EntryUserManagementUser>(_owner, cpEntryUsers, ctEntryUserManagement);
            ((SOLNOTECPropertyList<EntryUserManagementUser>)_owner.Properties[cpEntryUsers]).onConsole += onConsole;
            ((SOLNOTECPropertyList<EntryUserManagementUser>)_owner.Properties[cpEntryUsers]).onException += onException;
        }


        /// <summary>
        /// Each action is constructed, given parameters and a return type, and created before its
        /// onExecuted handler is attached. Only addUser subscribes this class's logging delegates;
        /// the other two handlers call onConsole directly at run time.
        /// </summary>
        public void establishActions()
        {
            if (onConsole != null)
            {
                onConsole($"{Device}[{_device.Name}] establishActions  {_owner}");
            }
            _owner.Actions[ccEntryAddUser] = new SOLNOTECAction(_owner, ccEntryAddUser, null);
            _owner.Actions[ccEntryAddUser].onConsole += onConsole;
            _owner.Actions[ccEntryAddUser].onException += onException;
            _owner.Actions[ccEntryAddUser].AddParameter<string>(cpName, null, null, null, true, false, null, null);
            // The pin parameter points at the pin range property by name, so establishProperties
            // has to have registered it.
            _owner.Actions[ccEntryAddUser].AddParameter<string>(cPin, cpEntryPinRange, null, null, false, false, null, null);
            _owner.Actions[ccEntryAddUser].AddParameter<EntryUserManagementSchedule>(cSched, null, null, null, true, true, null, ctEntryUserSchedule);
            _owner.Actions[ccEntryAddUser].AddParameter<bool>(cpEnabled, null, null, null, true, false, null, null);
            _owner.Actions[ccEntryAddUser].AddReturn<EntryUserManagementAddUserResult>(ctEntryAddUserResult);
            _owner.Actions[ccEntryAddUser].Create(false, false);
            // Every step runs under one try so any failure is reported via onException and
            // returnedValue, cleared first, is left unset for that call.
            _owner.Actions[ccEntryAddUser].onExecuted += (string  a, IDictionary<string, DriverEntityValue> v) => {
                try
                {
                    onConsole?.Invoke($"{Device}[{_device.Name}] entryUserManagement:addUser");
                    _owner.Actions[ccEntryAddUser].returnedValue = null;
                    CrestronConsole.PrintLine($"&&&BB&&&");
                    // The &&&..&&& console lines are trace markers that show how far the handler
                    // got before any failure.
                    string name = SOLNOTECAction.getString(v, cpName);
                    CrestronConsole.PrintLine($"&&&CC&&&");
                    string pin = SOLNOTECAction.getString(v, cPin);
                    CrestronConsole.PrintLine($"&&&DD&&&");
                    bool enabled = SOLNOTECAction.getBool(v, cpEnabled);
                    // has only feeds the trace line below; the schedule is read whether or not the
                    // key is present.
                    bool has = v.ContainsKey(cSched);
                    CrestronConsole.PrintLine($"&&&EE&&& {has}");
                    EntryUserManagementSchedule schedule = SOLNOTECAction.getType<EntryUserManagementSchedule>(v, cSched);
                    CrestronConsole.PrintLine($"&&&FF&&&");
                    // A new GUID becomes both the user id returned to the caller and the
                    // dictionary key, so a new key cannot collide with an earlier one in practice.
                    var strGuid = System.Guid.NewGuid().ToString();
                    // The pin is printed as **** in this trace line, while name, enabled and id
                    // appear in clear.
                    CrestronConsole.PrintLine($"&&&& {ccEntryAddUser}{name}:****:{enabled}:{strGuid}");
                    CrestronConsole.PrintLine($"&&&GG&&&");
                    var user = new EntryUserManagementUser(strGuid, name, enabled, schedule);
                    user.Pin = pin;
                    CrestronConsole.PrintLine($"&&&HH&&&");
                    _users.Add(strGuid, user);
                    // Position at the end of the list as the dictionary grows: with two users
                    // already stored, the third gets index 2.
                    int index = _users.Count - 1;
                    // A failure to add to the list property is only printed here. The user stays
                    // in _users, and the result below still reports the new id with error code
                    // None.
                    try
                    {
                        CrestronConsole.PrintLine($"&&&II&&& {_users.Count}");
                        ((SOLNOTECPropertyList<EntryUserManagementUser>)_owner.Properties[cpEntryUsers]).Add(index, user);
                        CrestronConsole.PrintLine($"&&&JJ&&&");
                    }
                    catch (Exception ee)
                    {
                        CrestronConsole.PrintLine($"&&&{ee.Message}&&&");
                    }
                    CrestronConsole.PrintLine($"&&&KK&&&");
                    _owner.Actions[ccEntryAddUser].returnedValue = new EntryUserManagementAddUserResult(strGuid, EntryUserManagementErrorCode.None);
                    CrestronConsole.PrintLine($"&&&LL&&&");

                }
                catch (Exception e)
                {
                    onException?.Invoke($"{Device}[{_device.Name}] {ccEntryAddUser}", e);
                }
            };

            // removeUser takes a userId and returns an error code typed by the error code
            // definition.
            _owner.Actions[ccEntryRemoveUser] = new SOLNOTECAction(_owner, ccEntryRemoveUser, null);
            _owner.Actions[ccEntryRemoveUser].AddParameter<string>(cpUserId, null, null, null, false, false, null, null);
            _owner.Actions[ccEntryRemoveUser].AddReturn<EntryUserManagementErrorCode>(ctEntryErrorCode);
            _owner.Actions[ccEntryRemoveUser].Create(false, false);
            _owner.Actions[ccEntryRemoveUser].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) => {
                onConsole?.Invoke($"{Device}[{_device.Name}] entryUserManagement:removeUser");
                string userId = SOLNOTECAction.getString(v, cpUserId);
                _owner.Actions[ccEntryRemoveUser].returnedValue = EntryUserManagementErrorCode.None;
            };

            // modifyUser takes the id plus optional-looking name, pin, schedule and enabled
            // parameters; the pin again uses the pin range property.
            _owner.Actions[ccEntryModifyUser] = new SOLNOTECAction(_owner, ccEntryModifyUser, null);
            _owner.Actions[ccEntryModifyUser].AddParameter<string>(cpUserId, null, null, null, false, false, null, null);
            _owner.Actions[ccEntryModifyUser].AddParameter<string>(cpName, null, null, null, true, true, null, null);
            _owner.Actions[ccEntryModifyUser].AddParameter<string>(cPin, cpEntryPinRange, null, null, false, true, null, null);
            _owner.Actions[ccEntryModifyUser].AddParameter<EntryUserManagementSchedule>(cSched, null, null, null, true, true, null, ctEntryUserSchedule);
            _owner.Actions[ccEntryModifyUser].AddParameter<bool>(cpEnabled, null, null, null, true, true, null, null);
            _owner.Actions[ccEntryModifyUser].AddReturn<EntryUserManagementErrorCode>(ctEntryErrorCode);
            _owner.Actions[ccEntryModifyUser].Create(false, false);
            _owner.Actions[ccEntryModifyUser].onExecuted += (string a, IDictionary<string, DriverEntityValue> v) => {
                onConsole?.Invoke($"{Device}[{_device.Name}] entryUserManagement:modifyUser");
                _owner.Actions[ccEntryModifyUser].returnedValue = EntryUserManagementErrorCode.None;
            };
        }

        public void establishEvents()
        {
            if (onConsole != null)
            {
                onConsole($"{Device}[{_device.Name}] establishEvents  {_owner}");

            }
        }

        /// <summary>
        /// Starts the owner's polling loop; any exception is reported and not rethrown.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                if (onConsole != null)
                {
                    onConsole($"{Device}[{_device.Name}] handleInitialization");
                }

                _owner.startPolling();
            }
            catch (Exception e)
            {
                if (onException != null)
                {
                    onException($"{Device}[{_device.Name}] handleInitialization", e);
                }
            }
        }

        /// <summary>
        /// Logs the device's name, licence, on, moving and availability state on each update.
        /// </summary>
        public void Update()
        {
            if (onConsole != null)
            {
                onConsole($"{Device}[{_device.Name}] Update C:[{_device.Name}]  L:[{_owner.isLicensed}] isON:[{_device.isOn}:{_device.isMoving}] isAv:[{_device.isAvailable}]");
            }
            _ = _owner.isLicensed;
        }
    }
}
