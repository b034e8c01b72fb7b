namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Outlet Device Class
    /// </summary>
    public class SOLNOTECOutletDevice : SOLNOTECRelayDevice
    {

        /// <summary>
        /// On maps to the relay's Close and Off to Open, matching the base "On" and "Off" labels.
        /// </summary>
        public virtual void setOn() { setClose(); }

        public virtual void setOff() { setOpen(); }

    }
}
