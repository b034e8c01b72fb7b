/*
 * Reports a lock event as an event type plus the id of the user tied to it. Both are fixed at
 * construction and exposed as entity properties.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Definitions
{
    [EntityDataType(
        Id = "lock:Event" )]
    public class LockEvent
    {

		#region ---------- Construct

        public LockEvent( 
            LockEventType eventType,
            string associatedUserId)        
        {
			EventType = eventType;
			AssociatedUserId = associatedUserId;
        }

        #endregion

		#region ---------- Properties

        [EntityProperty]
        public LockEventType EventType { get; private set; }
        [EntityProperty]
        public string AssociatedUserId { get; private set; }

        #endregion
    }

}
