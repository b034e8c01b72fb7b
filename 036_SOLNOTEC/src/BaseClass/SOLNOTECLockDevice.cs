/*
 * Extends the tri-state device for locks. It adds a list of users, a lock status and feature
 * flags, plus lock, unlock and entry methods with empty bodies that a derived lock overrides. A
 * user is an id and name pair that prints as the id, two spaces and the name.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECLockDeviceUsers
    {
        public string id { get; set; }

        public string name { get; set; }

        public override string ToString()
        {
            return $"{id}  {name}";
        }
    }

    public class SOLNOTECLockDevice : SOLNOTECTriStateDevice
    {
        /// <summary>
        /// Starts empty rather than null, so users can be added or listed straight away.
        /// </summary>
        public List<SOLNOTECLockDeviceUsers> users { get; set; } = new List<SOLNOTECLockDeviceUsers>();

        public SOLNOTECLockStatus Status { get; set; }

        public bool hasAutoLock { get; set; }

        public bool hasAutoLockDelay { get; set; }

        public bool hasPrivacyMode { get; set; }

        public bool hasVolume { get; set; }

        public bool hasTracking { get; set; }

        public bool hasPinCodes { get; set; }

        public bool hasDoorbell { get; set; }

        public bool hasOverride { get; set; }

        public bool hasLock { get; set; }

        public bool hasUnLock { get; set; }

        public virtual void setLock() { }
        public virtual void setUnlock() { }
        /// <summary>
        /// Takes the string id of the user who entered. The matching against users is left to an
        /// override.
        /// </summary>
        public virtual void triggerEntered(string id) { }
    }
}
