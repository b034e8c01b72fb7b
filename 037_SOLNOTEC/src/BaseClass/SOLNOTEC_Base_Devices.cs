/*
 * Declares device classes whose actions are empty virtual hooks for subclasses to override. An
 * outlet builds on a relay by turning on and off into the relay's close and open calls. The
 * tri-state device holds travel times, in-motion labels and capability flags beside a wider set of
 * movement, tilt and preset hooks.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECOutletDevice : SOLNOTECRelayDevice
    {
        public SOLNOTECOutletDevice() { }
        /// <summary>
        /// Turning on closes the relay, so a subclass that overrides only setClose also changes
        /// what setOn does.
        /// </summary>
        public virtual void setOn()
        {
            setClose();
        }
        /// <summary>
        /// Turning off opens the relay, so the work happens in whichever setOpen override is in
        /// force.
        /// </summary>
        public virtual void setOff()
        {
            setOpen();
        }
    }
    public class SOLNOTECRelayDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        public SOLNOTECRelayDevice() { }
        /// <summary>
        /// Both relay actions do nothing here, so a concrete relay must override them for setOn and
        /// setOff to have any effect.
        /// </summary>
        public virtual void setOpen() { }
        public virtual void setClose() { }
    }
    public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        public SOLNOTECTriStateDevice() { }
        /// <summary>
        /// Both times default to 10. This class only stores the values and never reads them.
        /// </summary>
        private long _openTime = 10;
        public long openTime
        {
            get { return _openTime; }
            set { _openTime = value; }
        }
        private long _closeTime = 10;
        public long closeTime
        {
            get { return _closeTime; }
            set { _closeTime = value; }
        }
        /// <summary>
        /// Labels for the two in-motion states default to the plain words and can be replaced per
        /// device.
        /// </summary>
        private string _uiOpening = "Opening";
        public string uiOpening
        {
            get { return _uiOpening; }
            set { _uiOpening = value; }
        }
        private string _uiClosing = "Closing";
        public string uiClosing
        {
            get { return _uiClosing; }
            set { _uiClosing = value; }
        }

        #region [Action Capabilities]
        /// <summary>
        /// All capability flags start false, so a device offers none of these extra actions until
        /// its setup turns them on.
        /// </summary>
        private bool _hasNothing = false;
        public bool hasNothing
        {
            get { return _hasNothing; }
            set { _hasNothing = value; }
        }
        private bool _hasSetPosition = false;
        public bool hasSetPosition
        {
            get { return _hasSetPosition; }
            set { _hasSetPosition = value; }
        }
        private bool _hasOpenTilt = false;
        public bool hasOpenTilt
        {
            get { return _hasOpenTilt; }
            set { _hasOpenTilt = value; }
        }
        private bool _hasCloseTilt = false;
        public bool hasCloseTilt
        {
            get { return _hasCloseTilt; }
            set { _hasCloseTilt = value; }
        }
        private bool _hasStopTilt = false;
        public bool hasStopTilt
        {
            get { return _hasStopTilt; }
            set { _hasStopTilt = value; }
        }
        private bool _hasSetTiltPosition = false;
        public bool hasSetTiltPosition
        {
            get { return _hasSetTiltPosition; }
            set { _hasSetTiltPosition = value; }
        }

        #endregion

        /// <summary>
        /// Every action here is an empty hook, so calling one on a device that has not overridden
        /// it does nothing. setPreset takes either an int or a string, so a preset can be chosen by
        /// number or by name.
        /// </summary>
        public virtual void setRetract() { }
        public virtual void setExtend() { }
        public virtual void setOpen() { }
        public virtual void setOpening() { }
        public virtual void setClosing() { }
        public virtual void setClose() { }
        public virtual void setStop() { }
        public virtual void setPosition(int position) { }
        public virtual void setTiltOpen() { }
        public virtual void setTiltClose() { }
        public virtual void setTiltStop() { }
        public virtual void setTiltPosition(int position) { }
        public virtual void setPreset(int preset) { }
        public virtual void setPreset(string preset) { }
        public virtual void setRecall() { }
        public virtual void setStore() { }
    }
}
