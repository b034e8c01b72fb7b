using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    /// <summary>
    /// When an entry user's PIN is let in: always, on a weekly schedule, or between two times.
    /// </summary>
    [EntityDataType(Id = "entryUserManagement:AccessType")]
    public enum EntryUserManagementAccessType
    {
        Always,
        Weekly,
        Temporary
    }

    /// <summary>
    /// The outcome of an entry-user command.
    /// </summary>
    [EntityDataType(Id = "entryUserManagement:ErrorCode")]
    public enum EntryUserManagementErrorCode
    {
        None,
        UserNotFound
    }

    /// <summary>
    /// The days of a weekly access time, in the order of System.DayOfWeek.
    /// </summary>
    [EntityDataType(Id = "entryUserManagement:DayOfWeek")]
    public enum DayOfWeek
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }
}
