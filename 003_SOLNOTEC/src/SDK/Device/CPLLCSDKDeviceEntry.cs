/*
 * Builds the schema and behaviour of an entry (user access) device for an owner that keeps
 * string-keyed registries of type definitions, properties and actions. Type definitions are
 * registered first, because later definitions, properties and action parameters refer to them only
 * by key, such as "user" or "master_schedule". Each action is then tied to a handler that puts its
 * result in the action's returnedValue. Only addUser keeps state: it records each new user in a
 * dictionary and also appends it to the "user_schedules" property list. Console and exception
 * callbacks are public fields and are passed down to sub-objects while the schema is being built.
 */
namespace SOLNOTEC.SDK.Device
{
  using System;
  using System.Collections.Generic;

  using SOLNOTEC.BaseClass;
  using SOLNOTEC.SDK.Device.Definitions;

  using Crestron.SimplSharp;

  using Crestron.DeviceDrivers.EntityModel.Data;
  using Crestron.DeviceDrivers.EntityModel;
  using Crestron.DeviceDrivers.SDK.EntityModel;
  using Crestron.SimplSharp.CrestronIO;

  using driverType = BaseClass.SOLNOTECEntryDevice;

  /// <summary>
  /// Implements the owner's device interface; the owner drives it through the establish,
  /// initialization and update methods.
  /// </summary>
  public class CPLLCSDKDeviceEntry : ICPLLCDevice
  {
    /// <summary>
    /// Optional callbacks; every call site uses ?.Invoke, so leaving them null only silences
    /// output.
    /// </summary>
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    public Action<Boolean> onStateChanged;
    public Action<Boolean> onMoving;

    /// <summary>
    /// Supplies the Name used as the prefix of every log line, and the state flags printed by
    /// Update.
    /// </summary>
    driverType device { get; set; }

    /// <summary>
    /// Owns the TypeDefinitions, Properties and Actions registries that this class fills in.
    /// </summary>
    ICPLLCOwner owner { get; set; }
    private object listLock = new object();
    /// <summary>
    /// Users added through add_user, keyed by the GUID string returned to the caller as tempId.
    /// </summary>
    private Dictionary<string, Definitions.EntryUserManagementUser> users { get; set; } = new Dictionary<string, EntryUserManagementUser>();
    driverType parent { get; set; }

    public CPLLCSDKDeviceEntry(ICPLLCOwner owner, driverType device)
    {
      this.owner = owner;
      this.device = device;
    }

    /// <summary>
    /// Only logs; there is no other link work here.
    /// </summary>
    public void Link() { onConsole?.Invoke("[" + device.Name + "] :  SIMPL LINKED"); }
    public void licenseStateChanged(bool state) { }
    public void Dispose() { }
    public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) { }
    public void RetrieveAttributes() { }
    /// <summary>
    /// Each definition is created, stored under a key equal to its own name, filled in, then
    /// Create() is called. One try covers the whole sequence, so an exception stops all definitions
    /// after the failing one and is reported through onException.
    /// </summary>
    public void establishTypeDefinitions()
    {
      try
      {
        onConsole?.Invoke("[" + device.Name + "] :  establish type definitions");

        // Enum-backed string types take their allowed values from the enum's members.
        ICPLLCTypeDefinition dayOfWeek = new SOLNOTECTypeDefinition<string>(owner, "day_of_week");
        owner.TypeDefinitions["day_of_week"] = dayOfWeek;
        dayOfWeek.AddEnumAvailableValues<Definitions.DayOfWeek>();
        dayOfWeek.Create();

        ICPLLCTypeDefinition error = new SOLNOTECTypeDefinition<string>(owner, "error");
        owner.TypeDefinitions["error"] = error;
        error.AddEnumAvailableValues<EntryError>();
        error.Create();

        ICPLLCTypeDefinition state = new SOLNOTECTypeDefinition<string>(owner, "state");
        owner.TypeDefinitions["state"] = state;
        state.AddEnumAvailableValues<EntryState>();
        state.Create();

        // The access-type enum is registered under this key; master_schedule's accessType property
        // refers to it by the same string.
        ICPLLCTypeDefinition accessType = new SOLNOTECTypeDefinition<string>(owner, "enums.master_schedule.event_date");
        owner.TypeDefinitions["enums.master_schedule.event_date"] = accessType;
        accessType.AddEnumAvailableValues<EntryUserManagementAccessType>();
        accessType.Create();

        // The error-code enum lives under this key; user_result.error and the delete_user and
        // modify_user returns all use it.
        ICPLLCTypeDefinition errorCode = new SOLNOTECTypeDefinition<string>(owner, "enums.master_schedule.active_date");
        owner.TypeDefinitions["enums.master_schedule.active_date"] = errorCode;
        errorCode.AddEnumAvailableValues<EntryUserManagementErrorCode>();
        errorCode.Create();

        ICPLLCTypeDefinition dateRange = new SOLNOTECTypeDefinition<Object>(owner, "master_schedule.date_range");
        owner.TypeDefinitions["master_schedule.date_range"] = dateRange;
        // A collection property whose element type is the "day_of_week" definition registered
        // above.
        dateRange.AddProperty<ICollection<Definitions.DayOfWeek>>("valid_days_of_week", "day_of_week", default, default, default, default, default);
        dateRange.AddProperty<long>("validFromDateTime", default, default, default, default, default, default);
        dateRange.AddProperty<long>("validUntilDateTime", default, default, default, default, default, default);
        dateRange.Create();

        ICPLLCTypeDefinition timeRange = new SOLNOTECTypeDefinition<Object>(owner, "master_schedule.time_range");
        owner.TypeDefinitions["master_schedule.time_range"] = timeRange;
        timeRange.AddProperty<long>("startTimeSecondsFromMidnight", default, default, default, default, default, default);
        timeRange.AddProperty<long>("endTimeSecondsFromMidnight", default, default, default, default, default, default);
        timeRange.Create();

        // Composes three types by key, so all three must already be created when this runs.
        ICPLLCTypeDefinition masterSchedule = new SOLNOTECTypeDefinition<Object>(owner, "master_schedule");
        owner.TypeDefinitions["master_schedule"] = masterSchedule;
        masterSchedule.AddProperty("accessType", "enums.master_schedule.event_date");
        masterSchedule.AddProperty("dateRange", "master_schedule.date_range");
        masterSchedule.AddProperty("timeRange", "master_schedule.time_range");
        masterSchedule.Create();

        // Nests a schedule through the "master_schedule" key; it is the item type of the
        // user_schedules list.
        ICPLLCTypeDefinition user = new SOLNOTECTypeDefinition<Object>(owner, "user");
        owner.TypeDefinitions["user"] = user;
        user.AddProperty<string>("tempId", default, default, default, default, default, default);
        user.AddProperty<string>("userName", default, default, default, default, default, default);
        user.AddProperty<bool>("isEnabled", default, default, default, default, default, default);
        user.AddProperty("schedule", "master_schedule");
        user.Create();

        // Pairs a tempId with an error code; this is the return type of add_user.
        ICPLLCTypeDefinition userResult = new SOLNOTECTypeDefinition<Object>(owner, "user_result");
        owner.TypeDefinitions["user_result"] = userResult;
        userResult.AddProperty<string>("tempId", default, default, default, default, default, default);
        userResult.AddProperty("error", "enums.master_schedule.active_date");
        userResult.Create();
      }
      catch (Exception ex) { onException?.Invoke("[" + device.Name + "] :  establish type definitions", ex); }
    }
    /// <summary>
    /// No try/catch here, so any exception reaches the caller.
    /// </summary>
    public void establishProperties()
    {
      onConsole?.Invoke("[" + device.Name + "] : establishProperties");
      // The keyCode parameters of add_user and modify_user refer to this property by the name
      // "key_code".
      owner.Properties["key_code"] = new SOLNOTECProperty<DriverEntityValueRange>(owner, "key_code");
      ((SOLNOTECProperty<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange>)owner.Properties["key_code"]).Value = new DriverEntityValueRange(1, 6, 1);
      owner.Properties["timeout"] = new SOLNOTECProperty<long>(owner, "timeout");
      ((SOLNOTECProperty<long>)owner.Properties["timeout"]).Value = 10;

      // onConsole and onException are added with their current delegate values. Any callback
      // assigned after this call never reaches the list, so set the callbacks first.
      owner.Properties["user_schedules"] = new SOLNOTECPropertyList<EntryUserManagementUser>(owner, "user_schedules", "user");
      ((SOLNOTECPropertyList<EntryUserManagementUser>)owner.Properties["user_schedules"]).onConsole += onConsole;
      ((SOLNOTECPropertyList<EntryUserManagementUser>)owner.Properties["user_schedules"]).onException += onException;
    }

    /// <summary>
    /// Each action is registered, given parameters and a return type key, created, and only then
    /// given its handler. Only add_user receives the console and exception callbacks.
    /// </summary>
    public void establishActions()
    {
      onConsole?.Invoke(string.Format("{0} [{1}] : establish actions {2}", "Entry", device.Name, owner));

      SOLNOTECAction addUserAction = new SOLNOTECAction(owner, "add_user");
      owner.Actions["add_user"] = addUserAction;
      addUserAction.onConsole += onConsole;
      addUserAction.onException += onException;
      addUserAction.AddParameter<string>("userName", default, default, default, true, false, default, default);
      addUserAction.AddParameter<string>("keyCode", "key_code", default, default, false, false, default, default);
      addUserAction.AddParameter<EntryUserManagementSchedule>("masterSchedule", default, default, default, true, true, default, "master_schedule");
      addUserAction.AddParameter<bool>("isEnabled", default, default, default, true, false, default, default);
      addUserAction.AddReturn<EntryUserManagementAddUserResult>("user_result");
      addUserAction.Create();
      addUserAction.onExecuted += addUser;

      SOLNOTECAction deleteUserAction = new SOLNOTECAction(owner, "delete_user");
      owner.Actions["delete_user"] = deleteUserAction;
      deleteUserAction.AddParameter<string>("tempId", default, default, default, false, false, default, default);
      deleteUserAction.AddReturn<EntryUserManagementErrorCode>("enums.master_schedule.active_date");
      deleteUserAction.Create();
      deleteUserAction.onExecuted += deleteUser;

      SOLNOTECAction modifyUserAction = new SOLNOTECAction(owner, "modify_user");
      owner.Actions["modify_user"] = modifyUserAction;
      modifyUserAction.AddParameter<string>("tempId", default, default, default, false, false, default, default);
      modifyUserAction.AddParameter<string>("userName", default, default, default, true, true, default, default);
      modifyUserAction.AddParameter<string>("keyCode", "key_code", default, default, false, true, default, default);
      modifyUserAction.AddParameter<EntryUserManagementSchedule>("masterSchedule", default, default, default, true, true, default, "master_schedule");
      modifyUserAction.AddParameter<bool>("isEnabled", default, default, default, true, true, default, default);
      modifyUserAction.AddReturn<EntryUserManagementErrorCode>("enums.master_schedule.active_date");
      modifyUserAction.Create();
      modifyUserAction.onExecuted += modifyUser;
    }

    /// <summary>
    /// Registers no events; it only logs.
    /// </summary>
    public void establishEvents()
    {
      onConsole?.Invoke(string.Format("{0} [{1}] : establish events {2}", "Entry", device.Name, owner));
    }

    /// <summary>
    /// Starts the owner's polling; any failure is reported instead of thrown.
    /// </summary>
    public void handleInitialization()
    {
      try
      {
        onConsole?.Invoke("[" + device.Name + "] : handle initialization");
        owner.startPolling();
      }
      catch (Exception ex) { onException?.Invoke("[" + device.Name + "] : handle initialization", ex); }
    }

    /// <summary>
    /// Diagnostic only; {1} is used twice, so the device name appears twice.
    /// </summary>
    public void Update()
    {
      onConsole?.Invoke(string.Format("{0} Update: DEVICE[{1}] {1}[{2}] owner.isLicensed [{3}] device.isOn [{4}] device.isMoving[{5}] device.isAvailable[{6}]", "Entry", device.Name, device.Name, owner.isLicensed, device.isOn, device.isMoving, device.isAvailable));
    }

    /// <summary>
    /// Handler for add_user. It reads the arguments, makes a GUID tempId, builds the user with
    /// keyCode as cardCode, stores it, appends it to user_schedules and returns the tempId with
    /// error code None. If an exception escapes, returnedValue stays null.
    /// </summary>
    void addUser(string name, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
    {
      try
      {
        onConsole?.Invoke("[" + device.Name + "] : addUser");
        // Cleared first so that a failed run does not leave the previous call's result in place.
        owner.Actions["add_user"].returnedValue = null;
        CrestronConsole.PrintLine("addUser Starting");

        string userName = SOLNOTECAction.getString(arguments, "userName");
        CrestronConsole.PrintLine("addUser userName");

        string keyCode = SOLNOTECAction.getString(arguments, "keyCode");
        CrestronConsole.PrintLine("addUser keyCode");

        bool isEnabled = SOLNOTECAction.getBool(arguments, "isEnabled");

        // Used only for the trace line below; getType is called whether or not the key is present.
        var masterScheduleExists = arguments.ContainsKey("masterSchedule");
        CrestronConsole.PrintLine($"found masterSchedule {masterScheduleExists}");

        SOLNOTEC.SDK.Device.Definitions.EntryUserManagementSchedule masterSchedule = SOLNOTEC.SDK.SOLNOTECAction.getType<EntryUserManagementSchedule>(arguments, "masterSchedule");
        CrestronConsole.PrintLine("addUser masterSchedule");

        // A new GUID per call gives each user a unique key and tempId.
        string user_id = System.Guid.NewGuid().ToString();
        CrestronConsole.PrintLine(string.Format("addUser {0} userName {1} isEnabled {2} tempId {3}", "add_user", userName, isEnabled, user_id));

        CrestronConsole.PrintLine("addUser creating User");
        var driverUser = new EntryUserManagementUser(user_id, userName, isEnabled, masterSchedule);
        driverUser.cardCode = keyCode;
        CrestronConsole.PrintLine("addUser created User");

        // Dictionary.Add throws on a duplicate key; the outer catch would then send it to
        // onException.
        users.Add(user_id, driverUser);
        // The list index comes from the dictionary size after the insert; for example, the third
        // user gets index 2.
        int total = users.Count - 1;
        // A failure while adding to the list is only printed. The user stays in the dictionary,
        // and the result below still reports None.
        try
        {
          CrestronConsole.PrintLine("addUser adding driver user  count = {0}", users.Count);
          ((SOLNOTECPropertyList<EntryUserManagementUser>)owner.Properties["user_schedules"]).Add(total, driverUser);
          CrestronConsole.PrintLine("addUser added driver user");
        }
        catch (System.Exception Ex)
        {
          CrestronConsole.PrintLine(" *** " + Ex.Message + " *** ");
        }
        CrestronConsole.PrintLine("addUser set returned value");
        // Set last, so a non-null result means every earlier step finished without an uncaught
        // exception.
        owner.Actions["add_user"].returnedValue = new EntryUserManagementAddUserResult(user_id, EntryUserManagementErrorCode.None);
        CrestronConsole.PrintLine("addUser Ending");
      }
      catch (System.Exception Ex)
      {
        onException?.Invoke("addUser", Ex);
      }
    }

    /// <summary>
    /// Handler for delete_user; it reads tempId and sets the result to
    /// EntryUserManagementErrorCode.None.
    /// </summary>
    void deleteUser(string name, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
    {
      onConsole?.Invoke("[" + device.Name + "] : deleteUser");
      var user_id = SOLNOTECAction.getString(arguments, "tempId");
      owner.Actions["delete_user"].returnedValue = EntryUserManagementErrorCode.None;
    }

    /// <summary>
    /// Handler for modify_user; it sets the result to EntryUserManagementErrorCode.None without
    /// reading the arguments.
    /// </summary>
    void modifyUser(string name, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> arguments)
    {
      onConsole?.Invoke("[" + device.Name + "] : modifyUser");
      owner.Actions["modify_user"].returnedValue = EntryUserManagementErrorCode.None;
    }
  }
}
