/*
 * Describes one entry user by id, display name, enabled flag and access schedule, all as settable
 * entity properties. An internal card code carries no entity attribute and is not set by the
 * constructor.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    [EntityDataType(
        Id = "entryUserManagement:User" )]
    public class EntryUserManagementUser
    {

		#region ---------- Construct

        public EntryUserManagementUser( 
            string userId,
            string name,
            bool enabled,
            EntryUserManagementSchedule accessSchedule)        
        {
			// Nothing is validated here, so a null id or schedule is stored as is.
			this.UserId = userId;
			this.Name = name;
            this.Enabled = enabled;
			this.AccessSchedule = accessSchedule;
        }

        #endregion

		#region ---------- Properties

        [EntityProperty]
        public string UserId { get; set; }
        [EntityProperty]
        public string Name { get; set; }
        [EntityProperty]
        public bool Enabled { get; set; }
        [EntityProperty]
        public EntryUserManagementSchedule AccessSchedule { get; set; }

        #endregion

        /// <summary>
        /// Stays null after construction; only code in the same assembly can read or assign it.
        /// </summary>
        internal string        cardCode                                            { get; set; }

    }

}
