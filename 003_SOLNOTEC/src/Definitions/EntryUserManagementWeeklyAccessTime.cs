/*
 * Describes weekly access as a collection of active days plus start and stop times counted in
 * minutes. The constructor keeps the caller's collection reference and does not check the range or
 * order of the minute values.
 */
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    [EntityDataType(
        Id = "entryUserManagement:WeeklyAccessTime" )]
    public class EntryUserManagementWeeklyAccessTime
    {

		#region ---------- Construct

        public EntryUserManagementWeeklyAccessTime( 
            ICollection<DayOfWeek> activeDays,
            long startTimeInMinutes,
            long stopTimeInMinutes)        
        {
			// The caller's own collection instance is kept, so later changes made through that
			// reference show up here.
			ActiveDays = activeDays;
			StartTimeInMinutes = startTimeInMinutes;
			StopTimeInMinutes = stopTimeInMinutes;
        }

        #endregion

		#region ---------- Properties

        [EntityProperty]
        public ICollection<DayOfWeek> ActiveDays { get; private set; }
        [EntityProperty]
        public long StartTimeInMinutes { get; private set; }
        [EntityProperty]
        public long StopTimeInMinutes { get; private set; }

        #endregion
    }

}
