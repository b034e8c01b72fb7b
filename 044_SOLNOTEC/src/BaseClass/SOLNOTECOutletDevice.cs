using System.Linq;


namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Provides the framework for an Outlet Controller. Typically will have Driver Properties, Commbund, Status, Monitoring, and Outpu properties that match the type of device. When creating a new device driver inherit from this class instead of the IOpenCloseStopControlBasicIO class
    /// </summary>
    public class SOLNOTECOutletDevice : SOLNOTECRelayDevice
    {
        /// <summary>
        /// Constructor for an Outlet Controller SOLNOTECOutletDevice class instance
        /// </summary>
        public SOLNOTECOutletDevice()
        {

        }

        /// <summary>
        /// Helper define
        /// </summary>
        public virtual void setOn()
        {
            // On maps to closing the relay and off to opening it, so an outlet follows whatever a
            // subclass does in setClose and setOpen.
            setClose();
        }

        /// <summary>
        /// Helper define
        /// </summary>
        public virtual void setOff()
        {
            // Off is the relay's open state, the inverse of setOn.
            setOpen();
        }
    }
}
