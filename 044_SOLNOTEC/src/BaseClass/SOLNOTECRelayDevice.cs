using System.Linq;


namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Provides the framework for a Relay Controller. Typically will have Driver Properties, Commbund, Status, Monitoring, and Outpu properties that match the type of device. When creating a new device driver inherit from this class instead of the IOpenCloseStopControlBasicIO class
    /// </summary>
    public class SOLNOTECRelayDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        /// <summary>
        /// Constructor for a Relay Controller SOLNOTECRelayDevice class instance
        /// </summary>
        public SOLNOTECRelayDevice()
        {

        }

        /// <summary>
        /// Opens the relay.
        /// </summary>
        public virtual void setOpen()
        {

        }

        /// <summary>
        /// Closes the relay.
        /// </summary>
        public virtual void setClose()
        {

        }
    }
}
