/*
 * Exposes entry user management for a driver entity. It offers the pin range, maximum user count,
 * supported schedule types and user list as entity properties, plus add, remove and modify
 * commands. Users are kept in a dictionary keyed by a generated GUID id and guarded by _userLock.
 * Each command looks up or changes the dictionary under the lock and takes the user's position in
 * the value enumeration. After leaving the lock, it sends a list insertion, replacement or
 * deletion at that position. The constructor publishes all four properties once so their initial
 * values are announced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using static SOLNOTEC.SDK.Enhancers.Definitions;

namespace SOLNOTEC.SDK.Enhancers
{
    public class CPLLCSDKEnhancerEntry : ReflectedAttributeDriverEntity 
    {
       
        /// <summary>
        /// Value published as entryUserManagement:maxNumberOfUsers.
        /// </summary>
        private const uint MaximumSupportedDeviceUsers = 50;
        /// <summary>
        /// Guards _users. It is held only for dictionary access and index lookups, not while
        /// notifications are sent or while modify edits user fields.
        /// </summary>
        private readonly object _userLock = new object();
        private Dictionary<string, EntryUserManagementUser> _users = new Dictionary<string, EntryUserManagementUser>();
        private readonly DriverEntityValueRange _pinRange = new DriverEntityValueRange(4, 10);
        /// <summary>
        /// Schedule access types advertised to clients; the property getter returns a fresh array
        /// copy of this list.
        /// </summary>
        private readonly List<EntryUserManagementAccessType> _accessScheduleTypes = new List<EntryUserManagementAccessType> { EntryUserManagementAccessType.Always, EntryUserManagementAccessType.Weekly, EntryUserManagementAccessType.Temporary };

        /// <summary>
        /// The pin parameters of add and modify name this 4 to 10 range as their RangeProperty.
        /// </summary>
        [EntityProperty(Id = "entryUserManagement:pinRange")]
        public DriverEntityValueRange EntryUserManagementPinRange { get; } = new DriverEntityValueRange(4, 10);

        public CPLLCSDKEnhancerEntry(string controllerId) : base(controllerId)
        {
            TriggerEntryUserManagementPinRangeChangedEvent();
            TriggerEntryUserManagementMaxNumberOfUsersChangedEvent();
            TriggerEntryUserManagementSupportedScheduleAccessTypesChangedEvent();
            TriggerEntryUserManagementUsersChangedEvent();
        }

        [EntityProperty(Id = "entryUserManagement:maxNumberOfUsers")]
        public long EntryUserManagementMaxNumberOfUsers => MaximumSupportedDeviceUsers;

        [EntityProperty(Id = "entryUserManagement:users")]
        public ICollection<EntryUserManagementUser> EntryUserManagementUsers
        {
            get
            {
                lock (_userLock)
                {
                    return _users.Values;
                }
            }
        }
        [EntityProperty(Id = "entryUserManagement:supportedScheduleAccessTypes")]
        public ICollection<EntryUserManagementAccessType> EntryUserManagementSupportedScheduleAccessTypes { get { return _accessScheduleTypes.ToArray(); } }

        private void TriggerEntryUserManagementSupportedScheduleAccessTypesChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:supportedScheduleAccessTypes",  CreateValueForObjects<EntryUserManagementAccessType>(EntryUserManagementSupportedScheduleAccessTypes));
        }
        private void TriggerEntryUserManagementUsersChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:users", CreateValueForObjects<EntryUserManagementUser>(EntryUserManagementUsers));
        }
        /// <summary>
        /// Sends only an insertion at index instead of the whole list.
        /// </summary>
        private void TriggerEntryUserManagementAddUserChangedEvent(int index, EntryUserManagementUser user)
        {
            NotifyPropertyChanged("entryUserManagement:users", DriverEntityValueUpdate.Create( new[] { DriverEntityValueUpdate.CreateListInsertion(index, CreateValueForObject(user)) }));
        }
        /// <summary>
        /// Sends a replacement of the single entry at index.
        /// </summary>
        private void TriggerEntryUserManagementUpdateUserChangedEvent(int index, EntryUserManagementUser user)
        {
            NotifyPropertyChanged("entryUserManagement:users", DriverEntityValueUpdate.Create(new[] { DriverEntityValueUpdate.Create( index, CreateValueForObject(user)) }));
        }
        /// <summary>
        /// Sends a deletion of the single entry at index.
        /// </summary>
        private void TriggerEntryUserManagementDeleteUsersChangedEvent(int index )
        {
            NotifyPropertyChanged("entryUserManagement:users", DriverEntityValueUpdate.Create(new[] { DriverEntityValueUpdate.CreateDeletion(index) }));
        }

        private void TriggerEntryUserManagementMaxNumberOfUsersChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:maxNumberOfUsers", new DriverEntityValue(EntryUserManagementMaxNumberOfUsers));
        }
        private void TriggerEntryUserManagementPinRangeChangedEvent()
        {
            NotifyPropertyChanged("entryUserManagement:pinRange", new DriverEntityValue(EntryUserManagementPinRange));
        }

        [EntityCommand(Id = "entryUserManagement:addUser")]
        public EntryUserManagementAddUserResult EntryUserManagementAddUser(
            [EntityParameter(OptionalFeature = true)]string name, 
            [EntityParameter(RangeProperty = "entryUserManagement:pinRange")]string pin, 
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] EntryUserManagementSchedule schedule, 
            [EntityParameter(OptionalFeature = true)]bool enabled)
        {
            EntryUserManagementUser user;
            int index;
            lock(_userLock)
            {
                // Each user gets a new GUID string, so ids do not collide on Add.
                string userId = GetNextUserId();
                user = new EntryUserManagementUser(userId, name, enabled, schedule);
                user.Pin = pin;
                _users.Add(userId, user);
                // The index is the user's position in the dictionary's current value enumeration,
                // found by a linear scan. It is read inside the lock so it matches the state just
                // after the add.
                index = _users.Values.ToList().IndexOf(user);
            }
            TriggerEntryUserManagementAddUserChangedEvent( index, user );
            // The add path returns error code None whenever it completes.
            return new EntryUserManagementAddUserResult(user.UserId, EntryUserManagementErrorCode.None);
        }      
 
        private string GetNextUserId()
        {
            return Guid.NewGuid( ).ToString();
        }

        [EntityCommand(Id = "entryUserManagement:removeUser")]
        public EntryUserManagementErrorCode EntryUserManagementRemoveUser(string userId)
        {  
            int index;
            lock( _userLock)
            {
                // An unknown id returns UserNotFound and sends no notification.
                if (!_users.ContainsKey(userId))
                {
                    return EntryUserManagementErrorCode.UserNotFound;
                }
                // The position must be taken before Remove, because the key is gone afterwards.
                // For example, with keys A, B and C in that enumeration order, removing B sends a
                // deletion at index 1.
                index = _users.Keys.ToList( ).IndexOf( userId );
                _users.Remove(userId);
                
            }
            TriggerEntryUserManagementDeleteUsersChangedEvent( index );
            return EntryUserManagementErrorCode.None;
        }

        [EntityCommand(Id = "entryUserManagement:modifyUser")]
        public EntryUserManagementErrorCode EntryUserManagementModifyUser(string userId, 
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] string name, 
            [EntityParameter(RangeProperty = "entryUserManagement:pinRange", OptionalParameter = true)] string pin, 
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] EntryUserManagementSchedule schedule, 
            [EntityParameter(OptionalFeature = true, OptionalParameter = true)] bool? enabled)
        {
            EntryUserManagementUser user;
            int index;
            lock( _userLock)
            {
                if (!_users.TryGetValue(userId, out user))
                {
                    return EntryUserManagementErrorCode.UserNotFound;
                }
                // The index is read under the lock, but the field edits below happen after it is
                // released.
                index = _users.Values.ToList( ).IndexOf(user);
            }
            // Only supplied values overwrite fields; an empty name or pin, a null enabled and a
            // null schedule each leave the field unchanged.
            if(!string.IsNullOrEmpty(name))
                user.Name = name;
            if (!string.IsNullOrEmpty( pin))
                user.Pin = pin;
            if (enabled != null && user.Enabled != enabled)
                user.Enabled = enabled.Value;
            if (schedule != null )
                user.AccessSchedule = schedule;

            // The replacement notice is sent even when no field changed.
            TriggerEntryUserManagementUpdateUserChangedEvent(index, user);
            return EntryUserManagementErrorCode.None;
        }
	}
}
