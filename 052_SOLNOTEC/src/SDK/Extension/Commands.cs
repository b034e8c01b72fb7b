namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// One configurable slot: Index is the 1-based slot number, the other fields default to empty
    /// strings and false.
    /// </summary>
    public class Commands
    {
        private int index_;
        /// <summary>
        /// The strings start empty, not null, so they can be formatted or compared before being
        /// set. A setter given null stores null.
        /// </summary>
        private string command_ = string.Empty;
        private string icon_ = string.Empty;
        private string url_ = string.Empty;
        private string payload_ = string.Empty;
        private bool display_;
        private bool error_;

        public Commands()
        {

        }

        public int Index
        {
            get
            {
                return index_;
            }
            set
            {
                index_ = value;
            }
        }

        public string Command
        {
            get
            {
                return command_;
            }
            set
            {
                command_ = value;
            }
        }

        public string Icon
        {
            get
            {
                return icon_;
            }
            set
            {
                icon_ = value;
            }
        }

        public string URL
        {
            get
            {
                return url_;
            }
            set
            {
                url_ = value;
            }
        }

        public string Payload
        {
            get
            {
                return payload_;
            }
            set
            {
                payload_ = value;
            }
        }

        public bool Display
        {
            get
            {
                return display_;
            }
            set
            {
                display_ = value;
            }
        }

        public bool Error
        {
            get
            {
                return error_;
            }
            set
            {
                error_ = value;
            }
        }

        /// <summary>
        /// Index and Payload are not in this text, so two slots that differ only in those print the
        /// same.
        /// </summary>
        public override string ToString()
        {
            return string.Format("command_={0}, icon_={1}, url_={2}, display_={3}, error_={4}", Command, Icon, URL, Display, Error);
        }
    }
}
