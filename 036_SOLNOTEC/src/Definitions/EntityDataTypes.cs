/*
 * Data shapes registered with the entity model under the ids given in their EntityDataType
 * attributes, covering user schedules, users, add-user results, lock events and managed devices. A
 * schedule nests the access type, a weekly time and a time interval. Most types take every value
 * in their constructor and keep it behind private setters. The user type is the exception: its
 * members have public setters, and it adds an internal Pin.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
	[EntityDataType(Id = "entryUserManagement:WeeklyAccessTime")]
	public class EntryUserManagementWeeklyAccessTime
	{
		/// <summary>
		/// The collection is stored by reference, so changes the caller later makes to it show
		/// through ActiveDays.
		/// </summary>
		public EntryUserManagementWeeklyAccessTime(ICollection<DayOfWeek> activeDays, long startTimeInMinutes, long stopTimeInMinutes)
		{
			ActiveDays = activeDays;
			StartTimeInMinutes = startTimeInMinutes;
			StopTimeInMinutes = stopTimeInMinutes;
		}

		[EntityProperty]
		public ICollection<DayOfWeek> ActiveDays
		{
			get;
			private set;
		}

		/// <summary>
		/// Start and stop are plain minute counts with no range check, and nothing here requires
		/// start to come before stop.
		/// </summary>
		[EntityProperty]
		public long StartTimeInMinutes
		{
			get;
			private set;
		}

		[EntityProperty]
		public long StopTimeInMinutes
		{
			get;
			private set;
		}
	}

	[EntityDataType(Id = "entryUserManagement:TimeInterval")]
	public class EntryUserManagementTimeInterval
	{
		/// <summary>
		/// Both times are kept as unparsed strings, so any format checking has to happen where they
		/// are read.
		/// </summary>
		public EntryUserManagementTimeInterval(string startTime, string stopTime)
		{
			StartTime = startTime;
			StopTime = stopTime;
		}

		[EntityProperty]
		public string StartTime
		{
			get;
			private set;
		}

		[EntityProperty]
		public string StopTime
		{
			get;
			private set;
		}
	}

	[EntityDataType(Id = "entryUserManagement:Schedule")]
	public class EntryUserManagementSchedule
	{
		/// <summary>
		/// None of the three parts is checked, so a schedule may carry null weekly or interval
		/// parts.
		/// </summary>
		public EntryUserManagementSchedule(EntryUserManagementAccessType accessType, EntryUserManagementWeeklyAccessTime weeklyAccessSchedule, EntryUserManagementTimeInterval timeInterval)
		{
			AccessType = accessType;
			WeeklyAccessSchedule = weeklyAccessSchedule;
			TimeInterval = timeInterval;
		}

		[EntityProperty]
		public EntryUserManagementAccessType AccessType
		{
			get;
			private set;
		}

		[EntityProperty]
		public EntryUserManagementWeeklyAccessTime WeeklyAccessSchedule
		{
			get;
			private set;
		}

		[EntityProperty]
		public EntryUserManagementTimeInterval TimeInterval
		{
			get;
			private set;
		}
	}
	
	[EntityDataType(Id = "entryUserManagement:User")]
	public class EntryUserManagementUser
	{
		private string _userId;
		private string _name;
		private string _pin;
		private bool _enabled;
		private EntryUserManagementSchedule _schedule;

		/// <summary>
		/// Pin is not set here and stays null until something assigns it through the internal
		/// setter.
		/// </summary>
		public EntryUserManagementUser(string userId, string name, bool enabled, EntryUserManagementSchedule accessSchedule)
		{
			this._userId = userId;
			this._name = name;
			this._enabled = enabled;
			this._schedule = accessSchedule;
		}

		[EntityProperty]
		public string UserId
		{
			get 
			{ 
				return _userId; 
			}
			set 
			{ 
				_userId = value; 
			}
		}

		[EntityProperty]
		public string Name
		{
			get 
			{ 
				return _name; 
			}
			set 
			{ 
				_name = value; 
			}
		}

		[EntityProperty]
		public bool Enabled
		{
			get 
			{ 
				return _enabled; 
			}
			set 
			{ 
				_enabled = value; 
			}
		}

		[EntityProperty]
		public EntryUserManagementSchedule AccessSchedule
		{
			get 
			{ 
				return _schedule; 
			}
			set 
			{ 
				_schedule = value; 
			}
		}

		/// <summary>
		/// Unlike the other members, Pin carries no EntityProperty attribute, and it can only be
		/// reached from inside this assembly.
		/// </summary>
		internal string Pin
		{
			get 
			{ 
				return _pin; 
			}
			set 
			{ 
				_pin = value; 
			}
		}
	}

	[EntityDataType(Id = "entryUserManagement:AddUserResult")]
	public class EntryUserManagementAddUserResult
	{
		/// <summary>
		/// Pairs the user id with the error code from an add attempt, so the caller can tell which
		/// user the outcome belongs to.
		/// </summary>
		public EntryUserManagementAddUserResult(string userId, EntryUserManagementErrorCode errorCode)
		{
			UserId = userId;
			ErrorCode = errorCode;
		}

		[EntityProperty]
		public string UserId
		{
			get;
			private set;
		}

		[EntityProperty]
		public EntryUserManagementErrorCode ErrorCode
		{
			get;
			private set;
		}
	}
	
	[EntityDataType(Id = "lock:Event")]
	public class LockEvent
	{
		/// <summary>
		/// The associated user id is stored as given and may be null when no user is involved.
		/// </summary>
		public LockEvent(LockEventType eventType, string associatedUserId)
		{
			EventType = eventType;
			AssociatedUserId = associatedUserId;
		}

		[EntityProperty]
		public LockEventType EventType
		{
			get;
			private set;
		}

		[EntityProperty]
		public string AssociatedUserId
		{
			get;
			private set;
		}
	}

	[EntityDataType(Id = "platform:ManagedDevice")]
	public class PlatformManagedDevice
	{
		/// <summary>
		/// All five values are fixed at construction, and none of the strings is checked for null
		/// or empty.
		/// </summary>
		public PlatformManagedDevice(DeviceUxCategory uxCategory, string name, string manufacturer, string model, string serialNumber)
		{
			UxCategory = uxCategory;
			Name = name;
			Manufacturer = manufacturer;
			Model = model;
			SerialNumber = serialNumber;
		}

		[EntityProperty]
		public DeviceUxCategory UxCategory
		{
			get;
			private set;
		}

		[EntityProperty]
		public string Name
		{
			get;
			private set;
		}

		[EntityProperty]
		public string Manufacturer
		{
			get;
			private set;
		}

		[EntityProperty]
		public string Model
		{
			get;
			private set;
		}

		[EntityProperty]
		public string SerialNumber
		{
			get;
			private set;
		}
	}
}
