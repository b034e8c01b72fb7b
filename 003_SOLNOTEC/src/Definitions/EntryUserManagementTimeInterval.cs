/*
 * Holds a start and a stop time as plain strings. The constructor stores them as given, with no
 * parsing, format check or ordering check between the two.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    [EntityDataType(
        Id = "entryUserManagement:TimeInterval" )]
    public class EntryUserManagementTimeInterval
    {

		#region ---------- Construct

        public EntryUserManagementTimeInterval( 
            string startTime,
            string stopTime)        
        {
			StartTime = startTime;
			StopTime = stopTime;
        }

        #endregion

		#region ---------- Properties

        /// <summary>
        /// Any string, including an empty one, passes through unchanged.
        /// </summary>
        [EntityProperty]
        public string StartTime { get; private set; }
        [EntityProperty]
        public string StopTime { get; private set; }

        #endregion
    }

}
