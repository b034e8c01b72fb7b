/*
 * Keeps an in-memory set of entry users keyed by generated GUID strings and exposes it, with a PIN
 * range, a fixed user limit and the supported schedule access types, as entity properties. The
 * constructor publishes every property's starting value once. The add, remove and modify commands
 * change the dictionary under a shared lock and find the user's position in the dictionary's
 * enumeration order. After leaving the lock, each sends an incremental list update (insertion,
 * deletion or replacement) at that position, so listeners can patch their copy of the users list
 * without receiving it again in full.
 */
namespace SOLNOTEC.SDK.Enhancers {

    using Definitions;

    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

    using System.Collections.Generic;
    using System.Linq;

    public class CPLLCSDKEnhancerEntry : ReflectedAttributeDriverEntity
    {
        #region Fields

        /// <summary>
        /// Holds every user by its id, and its enumeration order is what the list indexes in change
        /// notifications refer to. Reads and writes of the dictionary go through usersLock.
        /// </summary>
        private Dictionary<string, EntryUserManagementUser> users = new();

        private readonly DriverEntityValueRange defaultPinRange = new(4, 10);

        private readonly object usersLock = new();

        private readonly List<EntryUserManagementAccessType> supportedAccessTypes = new()
        {
            EntryUserManagementAccessType.Always,
            EntryUserManagementAccessType.Weekly,
            EntryUserManagementAccessType.Temporary
        };

        /// <summary>
        /// Published as entryUserManagement:pinRange, which the pin parameters of addUser and
        /// modifyUser name as their RangeProperty.
        /// </summary>
        private readonly DriverEntityValueRange pinRange = new(4, 10);


        #endregion

        public CPLLCSDKEnhancerEntry(string controllerId) : base(controllerId)
        {
            // Sends the starting value of each property, so listeners hold a full state before any
            // incremental user updates arrive.
            NotifyEntryUserManagementPinRangeChanged();
            NotifyEntryUserManagementMaxNumberOfUsersChanged();
            NotifyEntryUserManagementSupportedScheduleAccessTypesChanged();
            NotifyEntryUserManagementUsersChanged();
        }

        #region EntryUserManagement

        #region Entity properties

        [EntityProperty(Id = "entryUserManagement:pinRange")]
        public DriverEntityValueRange EntryUserManagementPinRange => this.pinRange;

        [EntityProperty(Id = "entryUserManagement:maxNumberOfUsers")]
        public long EntryUserManagementMaxNumberOfUsers => 50;

        [EntityProperty(Id = "entryUserManagement:users")]
        public ICollection<EntryUserManagementUser> EntryUserManagementUsers
        {
            get
            {
                lock (this.usersLock)
                {
                    return this.users.Values;
                }
            }
        }

        [EntityProperty(Id = "entryUserManagement:supportedScheduleAccessTypes")]
        public ICollection<EntryUserManagementAccessType> EntryUserManagementSupportedScheduleAccessTypes =>
        this.supportedAccessTypes.ToArray();

        private void NotifyEntryUserManagementSupportedScheduleAccessTypesChanged() => NotifyPropertyChanged("entryUserManagement:supportedScheduleAccessTypes", this.CreateValueForObjects(this.EntryUserManagementSupportedScheduleAccessTypes));

        /// <summary>
        /// Sends the whole users list; the overloads below send a single list change instead.
        /// </summary>
        private void NotifyEntryUserManagementUsersChanged() => NotifyPropertyChanged("entryUserManagement:users", this.CreateValueForObjects(this.EntryUserManagementUsers));
        private void NotifyEntryUserManagementUsersChanged(int i, EntryUserManagementUser value) => NotifyPropertyChanged("entryUserManagement:users", DriverEntityValueUpdate.Create(DriverEntityValueUpdate.CreateListInsertion(i, this.CreateValueForObject(value))));
        /// <summary>
        /// The unused bool only selects this overload, which reports a replacement at index i
        /// rather than an insertion.
        /// </summary>
        private void NotifyEntryUserManagementUsersChanged(int i, EntryUserManagementUser value, bool _) => NotifyPropertyChanged("entryUserManagement:users", DriverEntityValueUpdate.Create(DriverEntityValueUpdate.Create(i, this.CreateValueForObject(value))));
        /// <summary>
        /// Reports a deletion at index i, which must be the index the user had before removal.
        /// </summary>
        private void NotifyEntryUserManagementUsersChanged(int i) => NotifyPropertyChanged("entryUserManagement:users", DriverEntityValueUpdate.Create(DriverEntityValueUpdate.CreateDeletion(i)));


        private void NotifyEntryUserManagementMaxNumberOfUsersChanged() => NotifyPropertyChanged("entryUserManagement:maxNumberOfUsers", new DriverEntityValue(EntryUserManagementMaxNumberOfUsers));

        private void NotifyEntryUserManagementPinRangeChanged() => NotifyPropertyChanged("entryUserManagement:pinRange", new DriverEntityValue(this.EntryUserManagementPinRange));

        #endregion

        #region Commands

        [EntityCommand(Id = "entryUserManagement:addUser")]
        public EntryUserManagementAddUserResult EntryUserManagementAddUser(
        [EntityParameter(OptionalFeature = true)] string name,
        [EntityParameter(RangeProperty = "entryUserManagement:pinRange")] string pin,
        [EntityParameter(OptionalFeature = true, OptionalParameter = true)] EntryUserManagementSchedule schedule,
        [EntityParameter(OptionalFeature = true)] bool enabled)
        {
            EntryUserManagementUser user;
            string userid;
            int insert;
            lock (usersLock)
            {
                // Each user gets a fresh GUID string, so the Add below does not meet an existing
                // key.
                userid = GetUserId();
                user = new EntryUserManagementUser(userid, name, enabled, schedule);
                // A null or empty pin leaves the user without a PIN rather than failing.
                if (!string.IsNullOrEmpty(pin))
                {
                    user.SetInsecurePin(pin);
                }
                users.Add(userid, user);
                // The index is taken inside the lock so that it matches the dictionary state the
                // insertion notification describes.
                insert = users.Values.ToList().IndexOf(user);
            }
            // Notifies outside the lock, so listener code does not run while usersLock is held.
            NotifyEntryUserManagementUsersChanged(insert, user);

            return new EntryUserManagementAddUserResult(user.UserId, EntryUserManagementErrorCode.None);
        }

        private string GetUserId()
        {
            return System.Guid.NewGuid().ToString();
        }

        [EntityCommand(Id = "entryUserManagement:removeUser")]
        public EntryUserManagementErrorCode EntryUserManagementRemoveUser(string userId)
        {
            int remove;
            lock (usersLock)
            {
                if (!this.users.ContainsKey(userId))
                {
                    return EntryUserManagementErrorCode.UserNotFound;
                }
                // The index must be read before Remove. For example, with keys [a, b, c], removing
                // b gives index 1, and a deletion at 1 is reported.
                remove = users.Keys.ToList().IndexOf(userId);
                this.users.Remove(userId);
            }
            this.NotifyEntryUserManagementUsersChanged(remove);

            return EntryUserManagementErrorCode.None;
        }

        [EntityCommand(Id = "entryUserManagement:modifyUser")]
        public EntryUserManagementErrorCode EntryUserManagementModifyUser(
            string userId,
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] string name,
            [EntityParameter(RangeProperty = "entryUserManagement:pinRange", OptionalParameter = true)] string pin,
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] EntryUserManagementSchedule schedule,
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] bool? enabled)
        {
            EntryUserManagementUser user;
            int replace;
            lock (this.usersLock)
            {
                // Only the lookup and index happen under the lock. The field changes below are
                // made on the same user object after the lock is released.
                if (!this.users.TryGetValue(userId, out user))
                {
                    return EntryUserManagementErrorCode.UserNotFound;
                }
                replace = users.Values.ToList().IndexOf(user);
            }
            // Null or empty name and pin, null enabled and null schedule each leave that field
            // unchanged.
            if (!string.IsNullOrEmpty(name))
            {
                user.Name = name;
            }
            if (!string.IsNullOrEmpty(pin))
            {
                user.SetInsecurePin(pin);
            }
            if (enabled.HasValue)
            {
                if (user.Enabled != enabled)
                {
                    user.Enabled = enabled.Value;
                }
            }
            if(schedule != null)
            {
                user.AccessSchedule = schedule;
            }
            // Sends a replacement even when no field changed.
            this.NotifyEntryUserManagementUsersChanged(replace, user, true);
            return EntryUserManagementErrorCode.None;
        }
        #endregion

        #endregion
    }
}
