/*
 * Bundles one access schedule from three parts: an access type, a weekly access time and a time
 * interval. The constructor stores each part as given, with no checks, so any reference part may
 * arrive as null.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    [EntityDataType(
        Id = "entryUserManagement:Schedule" )]
    public class EntryUserManagementSchedule
    {

		#region ---------- Construct

        /// <summary>
        /// All three values go into properties with private setters, so callers can read a built
        /// schedule but cannot reassign its parts.
        /// </summary>
        public EntryUserManagementSchedule( 
            EntryUserManagementAccessType accessType,
            EntryUserManagementWeeklyAccessTime weeklyAccessSchedule,
            EntryUserManagementTimeInterval timeInterval)        
        {
			AccessType = accessType;
			WeeklyAccessSchedule = weeklyAccessSchedule;
			TimeInterval = timeInterval;
        }

        #endregion

		#region ---------- Properties

        [EntityProperty]
        public EntryUserManagementAccessType AccessType { get; private set; }
        [EntityProperty]
        public EntryUserManagementWeeklyAccessTime WeeklyAccessSchedule { get; private set; }
        [EntityProperty]
        public EntryUserManagementTimeInterval TimeInterval { get; private set; }

        #endregion
    }

}
