namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Represents any cover device controlled by virtual cover gateway
    /// </summary>
    public class SOLNOTECCoverDevice : SOLNOTECBaseDeviceOpenCloseStop
    {
        Definitions.EntryError _Error;
        Definitions.EntryState _State;
        SOLNOTECCoverCat _Category;
        int _ClosingSeconds = 0;
        int _OpeningSeconds = 0;

        /// <summary>
        /// Error, State and Category start at their type defaults and both timings start at zero
        /// until set by the caller.
        /// </summary>
        public SOLNOTECCoverDevice() : base()
        {

        }

        /// <summary>
        /// Cover error
        /// </summary>
        public Definitions.EntryError Error
        {
            get
            {
                return _Error;
            }
            set
            {
                _Error = value;
            }
        }

        /// <summary>
        /// Cover state
        /// </summary>
        public Definitions.EntryState State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;
            }
        }

        /// <summary>
        /// Cover category
        /// </summary>
        public SOLNOTECCoverCat Category
        {
            get
            {
                return _Category;
            }
            set
            {
                _Category = value;
            }
        }

        /// <summary>
        /// Time to close from open
        /// </summary>
        public int ClosingSeconds
        {
            get
            {
                return _ClosingSeconds;
            }
            set
            {
                // No range check is made, so zero or negative values are stored as given.
                _ClosingSeconds = value;
            }
        }

        /// <summary>
        /// Time to open from close
        /// </summary>
        public int OpeningSeconds
        {
            get
            {
                return _OpeningSeconds;
            }
            set
            {
                // Stored separately from ClosingSeconds because a cover may take a different time
                // in each direction.
                _OpeningSeconds = value;
            }
        }

    }
}
