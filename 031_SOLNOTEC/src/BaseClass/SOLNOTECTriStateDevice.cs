/*
 * Extends the open/close/stop device base with two timing values, two UI text values, six boolean
 * flags and virtual commands for opening, closing, stopping, positioning, tilt, presets, recall
 * and store, all of which do nothing in this class.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        public SOLNOTECTriStateDevice() : base() { }
        /// <summary>
        /// Both timing fields start at 10, and their setters store any long unchecked, including
        /// zero or negative values.
        /// </summary>
        private long _openTime = 10L;
        public long openTime { get { return _openTime; } set { _openTime = value; } }
        private long _closeTime = 10L;
        public long closeTime { get { return _closeTime; } set { _closeTime = value; } }
        /// <summary>
        /// Each instance computes its initial UI text once in this field initializer; assigning the
        /// property replaces it, and null is stored as given.
        /// </summary>
        private string _uiOpening = o.ct(1355650049);
        public string uiOpening { get { return _uiOpening; } set { _uiOpening = value; } }
        private string _uiClosing = o.ct(1355650096);
        public string uiClosing { get { return _uiClosing; } set { _uiClosing = value; } }
        /// <summary>
        /// All six flags default to false and are plain stored values; no method in this class
        /// reads them.
        /// </summary>
        private bool _hasNothing = false;
        public bool hasNothing { get { return _hasNothing; } set { _hasNothing = value; } }
        private bool _hasSetPosition = false;
        public bool hasSetPosition { get { return _hasSetPosition; } set { _hasSetPosition = value; } }
        private bool _hasOpenTilt = false;
        public bool hasOpenTilt { get { return _hasOpenTilt; } set { _hasOpenTilt = value; } }
        private bool _hasCloseTilt = false;
        public bool hasCloseTilt { get { return _hasCloseTilt; } set { _hasCloseTilt = value; } }
        private bool _hasStopTilt = false;
        public bool hasStopTilt { get { return _hasStopTilt; } set { _hasStopTilt = value; } }
        private bool _hasSetTiltPosition = false;
        public bool hasSetTiltPosition { get { return _hasSetTiltPosition; } set { _hasSetTiltPosition = value; } }
        /// <summary>
        /// Every command method here has an empty body, so calling one on this class changes no
        /// state; only an override gives it behavior.
        /// </summary>
        public virtual void setRetract()
        {

        }
        public virtual void setExtend()
        {

        }
        public virtual void setOpen()
        {

        }
        public virtual void setOpening()
        {

        }
        public virtual void setClosing()
        {

        }
        public virtual void setClose()
        {

        }
        public virtual void setStop()
        {

        }
        public virtual void setPosition(int position)
        {

        }
        public virtual void setTiltOpen()
        {

        }
        public virtual void setTiltClose()
        {

        }
        public virtual void setTiltStop()
        {

        }
        public virtual void setTiltPosition(int position)
        {

        }
        /// <summary>
        /// The int and string setPreset overloads are chosen by argument type at compile time, and
        /// both do nothing here.
        /// </summary>
        public virtual void setPreset(int preset)
        {

        }
        public virtual void setPreset(string preset)
        {

        }
        public virtual void setRecall()
        {

        }
        public virtual void setStore()
        {

        }

    }
}
