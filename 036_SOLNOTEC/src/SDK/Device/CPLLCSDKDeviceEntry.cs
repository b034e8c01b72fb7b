/*
 * Registers the user-management side of an entry device with the driver entity model, and writes
 * progress to the caller through the onConsole and onException callbacks. The establish methods
 * fill the owner's shared TypeDefinitions, Properties and Actions maps by string key. Later
 * entries refer to earlier ones by key: composite types name simpler types, the users property
 * names the user type, and action parameters name the pin-range property and the schedule type.
 * The addUser handler stores each new user in a private dictionary under a fresh GUID and appends
 * it to the owner's users list property. handleInitialization hands control to the owner's
 * polling.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronXml;
using Crestron.DeviceDrivers.SDK.EntityModel.Metadata;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp.Ssh;
using Crestron.SimplSharp.Ssh.Common;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronXmlLinq;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net;
using Crestron.SimpleSSL;
using System.Collections.Concurrent;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Bridges an entry device and its owner. It holds no registration state of its own apart from
    /// the user dictionary; everything it defines lives in the owner's maps.
    /// </summary>
    public class CPLLCSDKDeviceEntry : ICPLLCDevice
    {
        /// <summary>
        /// Log prefix used by the string.Format and interpolated messages in this class.
        /// </summary>
        private const string Device = "CPLLCSDKDeviceEntry";

        /// <summary>
        /// Provides the Name used in every log line, and the state flags printed by Update.
        /// </summary>
        internal SOLNOTEC.BaseClass.SOLNOTECEntryDevice _device { get; set; }
        /// <summary>
        /// Holds the TypeDefinitions, Properties and Actions maps that this class fills, and
        /// provides startPolling and isLicensed.
        /// </summary>
        internal ICPLLCOwner _owner { get; set; }
        private SOLNOTEC.BaseClass.SOLNOTECEntryDevice _cpEntryDevice { get; set; }

        private Object _userLock = new Object();
        /// <summary>
        /// Users added through addUser, keyed by their GUID string. Its Count also sets the index
        /// at which each new user is placed in the owner's users list property.
        /// </summary>
        private Dictionary<string, Definitions.EntryUserManagementUser> _users { get; set; } = new Dictionary<string, Definitions.EntryUserManagementUser>();

        /// <summary>
        /// Keys of the type definitions created in establishTypeDefinitions. Properties and action
        /// parameters use these strings to refer to their types.
        /// </summary>
        const string ctEntryError = "entry:Error";
        const string ctEntryState = "entry:State";

        const string ctEntryAccessType = "entryUserManagement:AccessType";
        const string ctEntryAddUserResult = "entryUserManagement:AddUserResult";
        const string ctEntryErrorCode = "entryUserManagement:ErrorCode";
        const string ctEntryUserSchedule = "entryUserManagement:Schedule";
        const string ctEntryWeeklyAccessTime = "entryUserManagement:WeeklyAccessTime";
        const string ctEntryTimerInterval = "entryUserManagement:TimeInterval";
        const string ctCrestronDayOfWeek = "crestron:DayOfWeek";

        const string ctEntryUserManagement = "entryUserManagement:User";
        const string ctEntyUserManagement = "ntryUserManagement:User";

        /// <summary>
        /// Keys under which establishProperties stores values in the owner's Properties map. The
        /// actions refer to the pin range by this key.
        /// </summary>
        const string cpEntryMaxUsers = "entryUserManagement:maxNumberOfUsers";
        const string cpEntryAccessTypes = "entryUserManagement:supportedScheduleAccessTypes";
        const string cpEntryPinRange = "entryUserManagement:pinRange";
        const string cpEntryUsers = "entryUserManagement:users";

        /// <summary>
        /// Keys under which establishActions registers the three user-management actions.
        /// </summary>
        const string ccEntryAddUser = "entryUserManagement:addUser";
        const string ccEntryRemoveUser = "entryUserManagement:removeUser";
        const string ccEntryModifyUser = "entryUserManagement:modifyUser";

        /// <summary>
        /// Member names of the composite schedule, weekly-time and interval types.
        /// </summary>
        const string cpAccessType = "accessType";
        const string cpWeeklySchedule = "weeklyAccessSchedule";
        const string cpTimerInterval = "timeInterval";

        const string cpUserId = "userId";
        const string cpName = "name";
        const string cpEnabled = "enabled";
        const string cpAccessSchedule = "accessSchedule";
        const string cpErrorCode = "errorCode";

        /// <summary>
        /// Members of the weekly access time and time interval types. The weekly members carry the
        /// minute unit in their names.
        /// </summary>
        const string cpActiveDays = "activeDays";
        const string cpTimerStartTime = "startTimeInMinutes";
        const string cpTImerStopTime = "stopTimeInMinutes";
        const string cpStartTime = "startTime";
        const string cpStopTime = "stopTime";

        /// <summary>
        /// Parameter names that the action handlers use to read values out of the incoming
        /// dictionary.
        /// </summary>
        const string cEnable = "enabled";
        const string cDelay = "delay";
        const string cSeconds = "Seconds";
        const string cLimit = "limit";
        const string cLevel = "level";

        const string cName = "name";
        const string cPin = "pin";
        const string cUserId = "userId";
        const string cSched = "schedule";

        //
        // Functions
        //
        public CPLLCSDKDeviceEntry(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECEntryDevice device)
        {
            // Only stores the references. Nothing is registered with the owner until the establish
            // methods run.
            _owner = owner;
            _device = device;
        }

        public void Link()
        {
            // Logs only. With no onConsole handler attached, the null-conditional call makes this
            // do nothing.
            this.onConsole?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] Link ");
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

        public void establishTypeDefinitions()
        {
            // Every definition is created inside one try. If one step throws, the exception goes
            // to onException and no definition after it in the method is created.
            try
            {
                this.onConsole?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] establishTypeDefinitions");

                // The day-of-week enum comes first because activeDays in the weekly access time
                // type names it by key.
                _owner.TypeDefinitions[ctCrestronDayOfWeek] = new SOLNOTECTypeDefinition<string>(_owner, ctCrestronDayOfWeek);
                _owner.TypeDefinitions[ctCrestronDayOfWeek].AddEnumAvailableValues<Definitions.DayOfWeek>();
                _owner.TypeDefinitions[ctCrestronDayOfWeek].Create();

                _owner.TypeDefinitions[ctEntryError] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryError);
                _owner.TypeDefinitions[ctEntryError].AddEnumAvailableValues<Definitions.EntryError>();
                _owner.TypeDefinitions[ctEntryError].Create();

                _owner.TypeDefinitions[ctEntryState] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryState);
                _owner.TypeDefinitions[ctEntryState].AddEnumAvailableValues<Definitions.EntryState>();
                _owner.TypeDefinitions[ctEntryState].Create();

                _owner.TypeDefinitions[ctEntryAccessType] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryAccessType);
                _owner.TypeDefinitions[ctEntryAccessType].AddEnumAvailableValues<Definitions.EntryUserManagementAccessType>();
                _owner.TypeDefinitions[ctEntryAccessType].Create();

                _owner.TypeDefinitions[ctEntryErrorCode] = new SOLNOTECTypeDefinition<string>(_owner, ctEntryErrorCode);
                _owner.TypeDefinitions[ctEntryErrorCode].AddEnumAvailableValues<Definitions.EntryUserManagementErrorCode>();
                _owner.TypeDefinitions[ctEntryErrorCode].Create();

                // Object-typed definitions are composites. Where AddProperty gets a second
                // argument, that argument is the key of another definition that gives the member's
                // type.
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryWeeklyAccessTime);
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].AddProperty<ICollection<Definitions.DayOfWeek>>(cpActiveDays, ctCrestronDayOfWeek);
                // Start and stop are stored as long values. Their names give them in minutes.
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].AddProperty<long>(cpTimerStartTime);
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].AddProperty<long>(cpTImerStopTime);
                _owner.TypeDefinitions[ctEntryWeeklyAccessTime].Create();

                _owner.TypeDefinitions[ctEntryTimerInterval] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryTimerInterval);
                _owner.TypeDefinitions[ctEntryTimerInterval].AddProperty<long>(cpStartTime);
                _owner.TypeDefinitions[ctEntryTimerInterval].AddProperty<long>(cpStopTime);
                _owner.TypeDefinitions[ctEntryTimerInterval].Create();

                // The schedule type is built after the access type, weekly time and interval types
                // that it names by key.
                _owner.TypeDefinitions[ctEntryUserSchedule] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryUserSchedule);
                _owner.TypeDefinitions[ctEntryUserSchedule].AddProperty(cpAccessType, ctEntryAccessType);
                _owner.TypeDefinitions[ctEntryUserSchedule].AddProperty(cpWeeklySchedule, ctEntryWeeklyAccessTime);
                _owner.TypeDefinitions[ctEntryUserSchedule].AddProperty(cpTimerInterval, ctEntryTimerInterval);
                _owner.TypeDefinitions[ctEntryUserSchedule].Create();

                // User record as the users property list exposes it. Its accessSchedule member
                // nests the schedule type.
                _owner.TypeDefinitions[ctEntryUserManagement] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryUserManagement);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty<string>(cpUserId);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty<string>(cpName);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty<bool>(cpEnabled);
                _owner.TypeDefinitions[ctEntryUserManagement].AddProperty(cpAccessSchedule, ctEntryUserSchedule);
                _owner.TypeDefinitions[ctEntryUserManagement].Create();

                // Result type returned by addUser: the new user's id paired with an error code.
                _owner.TypeDefinitions[ctEntryAddUserResult] = new SOLNOTECTypeDefinition<object>(_owner, ctEntryAddUserResult);
                _owner.TypeDefinitions[ctEntryAddUserResult].AddProperty<string>(cpUserId);
                _owner.TypeDefinitions[ctEntryAddUserResult].AddProperty(cpErrorCode, ctEntryErrorCode);
                _owner.TypeDefinitions[ctEntryAddUserResult].Create();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] establishTypeDefinitions", ex);
            }
        }

        public void establishProperties()
        {
            // Unlike establishTypeDefinitions, there is no try here, so any exception goes
            // straight to the caller.
            this.onConsole?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] establishProperties");

            // Sets the pin range from the constructor arguments 1, 6 and 1. The pin parameters of
            // addUser and modifyUser refer to it by key.
            _owner.Properties[cpEntryPinRange] = new SOLNOTECProperty<DriverEntityValueRange>(_owner, cpEntryPinRange);
            ((SOLNOTECProperty<DriverEntityValueRange>)_owner.Properties[cpEntryPinRange]).Value = new DriverEntityValueRange(1, 6, 1);

            // Advertises a maximum of ten users.
            _owner.Properties[cpEntryMaxUsers] = new SOLNOTECProperty<Int64>(_owner, cpEntryMaxUsers);
            ((SOLNOTECProperty<Int64>)_owner.Properties[cpEntryMaxUsers]).Value = 10;

            // The list takes the user type by key. Because += copies the delegate's current
            // invocation list, only handlers already attached to onConsole and onException at this
            // point reach the list. If both are null, nothing is chained.
            _owner.Properties[cpEntryUsers] = new SOLNOTECPropertyList<Definitions.EntryUserManagementUser>(_owner, cpEntryUsers, ctEntryUserManagement);
            ((SOLNOTECPropertyList<Definitions.EntryUserManagementUser>)_owner.Properties[cpEntryUsers]).onConsole += this.onConsole;
            ((SOLNOTECPropertyList<Definitions.EntryUserManagementUser>)_owner.Properties[cpEntryUsers]).onException += this.onException;
        }

        public void establishActions()
        {
            // Also prints the owner through its ToString.
            this.onConsole?.Invoke(string.Format("{0}[{1}] establishActions  {2}", Device, _device.Name, _owner));

            _owner.Actions[ccEntryAddUser] = new SOLNOTECAction(_owner, ccEntryAddUser);
            _owner.Actions[ccEntryAddUser].onConsole += this.onConsole;
            _owner.Actions[ccEntryAddUser].onException += this.onException;
            // name and enabled are required. pin is ranged by the pin-range property key set in
            // establishProperties.
            _owner.Actions[ccEntryAddUser].AddParameter<string>(cName, required: true);
            _owner.Actions[ccEntryAddUser].AddParameter<string>(cPin, range: cpEntryPinRange);
            // The trailing key gives the schedule parameter its composite type.
            _owner.Actions[ccEntryAddUser].AddParameter<Definitions.EntryUserManagementSchedule>(cSched, null, null, null, true, true, null, ctEntryUserSchedule);
            _owner.Actions[ccEntryAddUser].AddParameter<bool>(cEnable, required: true);
            // The return value is typed by the add-user result definition.
            _owner.Actions[ccEntryAddUser].AddReturn<Definitions.EntryUserManagementAddUserResult>(ctEntryAddUserResult);
            _owner.Actions[ccEntryAddUser].Create(false, false);
            // v maps parameter names to their values. All reads below go through SOLNOTECAction
            // helpers keyed by the c* constants.
            _owner.Actions[ccEntryAddUser].onExecuted += delegate (String a, IDictionary<String, DriverEntityValue> v)
            {
                try
                {
                    this.onConsole?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] entryUserManagement:addUser");
                    // Cleared first so that a result left by an earlier call is not reported for
                    // this one.
                    _owner.Actions[ccEntryAddUser].returnedValue = null;

                    // Each lettered marker shows one step in the console. The last marker printed
                    // shows how far the handler got before an exception.
                    CrestronConsole.PrintLine("&&&BB&&&");
                    string name = SOLNOTECAction.getString(v, cName);
                    CrestronConsole.PrintLine("&&&CC&&&");
                    string pin = SOLNOTECAction.getString(v, cPin);
                    CrestronConsole.PrintLine("&&&DD&&&");
                    bool enabled = SOLNOTECAction.getBool(v, cEnable);
                    // Whether a schedule was supplied is only printed. getType is called for the
                    // schedule either way.
                    var have_sched = v.ContainsKey(cSched);
                    CrestronConsole.PrintLine(String.Format("&&&EE&&& {0}", have_sched));
                    var schedule = SOLNOTECAction.getType<Definitions.EntryUserManagementSchedule>(v, cSched);
                    CrestronConsole.PrintLine("&&&FF&&&");
                    // A fresh GUID string becomes the user id, the dictionary key and the id in
                    // the result.
                    var id = Guid.NewGuid().ToString();
                    // The pin is written as "****" so it never reaches the console.
                    CrestronConsole.PrintLine(String.Format("&&&& {0}{1}:{2}:{3}:{4}", ccEntryAddUser, name, "****", enabled, id));

                    CrestronConsole.PrintLine("&&&GG&&&");
                    // The pin is set on the user after construction because the constructor takes
                    // only id, name, enabled and schedule.
                    Definitions.EntryUserManagementUser user = new Definitions.EntryUserManagementUser(id, name, enabled, schedule);
                    user.Pin = pin;
                    CrestronConsole.PrintLine("&&&HH&&&");
                    // Dictionary.Add throws on a duplicate key. Such a throw would reach the outer
                    // catch with returnedValue still null.
                    _users.Add(id, user);
                    // The position of the new user, assuming the list property grows in step with
                    // _users. For example, with two users already stored, Count becomes 3 and i is
                    // 2.
                    int i = _users.Count - 1;
                    // A failure adding to the list property is only printed. The user stays in
                    // _users and the success result below is still set.
                    try
                    {
                        CrestronConsole.PrintLine(String.Format("&&&II&&& {0}", _users.Count));
                        ((SOLNOTECPropertyList<Definitions.EntryUserManagementUser>)_owner.Properties[cpEntryUsers]).Add(i, user);
                        CrestronConsole.PrintLine("&&&JJ&&&");
                    } catch (System.Exception ex0)
                    {
                        CrestronConsole.PrintLine("&&&" + ex0.Message + "&&&");
                    }
                    CrestronConsole.PrintLine("&&&KK&&&");
                    // The result is set only once every earlier step has finished. Any exception
                    // before this point leaves returnedValue cleared.
                    _owner.Actions[ccEntryAddUser].returnedValue = new Definitions.EntryUserManagementAddUserResult(id, Definitions.EntryUserManagementErrorCode.None);
                    CrestronConsole.PrintLine("&&&LL&&&");
                }
                catch (Exception ex) { this.onException?.Invoke($"{Device}[{_device.Name}] {ccEntryAddUser}", ex); };
            }; // ccEntryAddUser

            // removeUser takes a userId and returns a value of the error-code type.
            _owner.Actions[ccEntryRemoveUser] = new SOLNOTECAction(_owner, ccEntryRemoveUser);
            _owner.Actions[ccEntryRemoveUser].AddParameter<String>(cpUserId);
            _owner.Actions[ccEntryRemoveUser].AddReturn<Definitions.EntryUserManagementErrorCode>(ctEntryErrorCode);
            _owner.Actions[ccEntryRemoveUser].Create(false, false);
            _owner.Actions[ccEntryRemoveUser].onExecuted += delegate (String a, IDictionary<String, DriverEntityValue> v)
            {
                this.onConsole?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] entryUserManagement:removeUser");
                SOLNOTECAction.getString(v, cpUserId);
                _owner.Actions[ccEntryRemoveUser].returnedValue = Definitions.EntryUserManagementErrorCode.None;
            }; // ccEntryRemoveUser

            // modifyUser takes a userId plus name, pin, schedule and enabled. The pin parameter
            // carries the pin-range key, and the schedule carries the schedule type key.
            _owner.Actions[ccEntryModifyUser] = new SOLNOTECAction(_owner, ccEntryModifyUser);
            _owner.Actions[ccEntryModifyUser].AddParameter<String>(cpUserId);
            _owner.Actions[ccEntryModifyUser].AddParameter<String>(cName, null, null, null, true, true, null, null);
            _owner.Actions[ccEntryModifyUser].AddParameter<String>(cPin, cpEntryPinRange, null, null, false, true, null, null);
            _owner.Actions[ccEntryModifyUser].AddParameter<Definitions.EntryUserManagementSchedule>(cSched, null, null, null, true, true, null, ctEntryUserSchedule);
            _owner.Actions[ccEntryModifyUser].AddParameter<bool>(cEnable, null, null, null, true, true, null, null);
            _owner.Actions[ccEntryModifyUser].AddReturn<Definitions.EntryUserManagementErrorCode>(ctEntryErrorCode);
            _owner.Actions[ccEntryModifyUser].Create(false, false);
            _owner.Actions[ccEntryModifyUser].onExecuted += delegate (String a, IDictionary<String, DriverEntityValue> v)
            {
                this.onConsole?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] entryUserManagement:modifyUser");

                _owner.Actions[ccEntryModifyUser].returnedValue = Definitions.EntryUserManagementErrorCode.None;
            }; // ccEntryModifyUser
        }

        /// <summary>
        /// No events are registered here; the method only logs.
        /// </summary>
        public void establishEvents()
        {
            this.onConsole?.Invoke(string.Format("{0}[{1}] establishEvents  {2}", Device, _device.Name, _owner));
        }

        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] handleInitialization");

                // Polling is started through the owner. An exception from it goes to onException
                // rather than to the caller.
                _owner.startPolling();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("CPLLCSDKDeviceEntry[" + _device.Name + "] handleInitialization", ex);
            }
        }

        public void Update()
        {
            // Reports licence state from the owner, plus the device's on, moving and available
            // flags. The device name is printed twice: once in the prefix and once as C.
            this.onConsole?.Invoke(string.Format("{0}[{1}] Update C:[{2}]  L:[{3}] isON:[{4}:{5}] isAv:[{6}]",
                Device, _device.Name, _device.Name, _owner.isLicensed, _device.isOn, _device.isMoving, _device.isAvailable));
        }

        /// <summary>
        /// Log sinks that the host attaches. They are null until set, which is why every call site
        /// uses the null-conditional ?.Invoke.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<bool> onStateChanged;
        public Action<bool> onMoving;
    }
}
