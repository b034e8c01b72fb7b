/*
 * Carries the result of adding an entry user: the user's id and an error code. The constructor
 * sets both and exposes them as entity properties under the declared data type id.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    [EntityDataType(
        Id = "entryUserManagement:AddUserResult" )]
    public class EntryUserManagementAddUserResult
    {

		#region ---------- Construct

        public EntryUserManagementAddUserResult( 
            string userId,
            EntryUserManagementErrorCode errorCode)        
        {
			UserId = userId;
			ErrorCode = errorCode;
        }

        #endregion

		#region ---------- Properties

        /// <summary>
        /// The private setters mean only this class can change these values after construction.
        /// </summary>
        [EntityProperty]
        public string UserId { get; private set; }
        [EntityProperty]
        public  EntryUserManagementErrorCode ErrorCode { get; private set; }

        #endregion
    }

}
