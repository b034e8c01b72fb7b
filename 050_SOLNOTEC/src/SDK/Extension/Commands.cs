namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// One configurable button slot; Index is 1-based and is the hex suffix used in the Line,
    /// Command, Event, Icon and Display names.
    /// </summary>
    public class Commands
    {
        private int _index;
        private bool _display;
        private bool _error;
        private string _command = string.Empty;
        private string _icon = string.Empty;
        private string _url = string.Empty;
        private string _payload = string.Empty;

        public Commands()
        { }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public string Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Payload
        {
            get { return _payload; }
            set { _payload = value; }
        }

        public bool Display
        {
            get { return _display; }
            set { _display = value; }
        }

        public bool Error
        {
            get { return _error; }
            set { _error = value; }
        }

        /// <summary>
        /// Error and Display stay independent, so a slot can be flagged Error while it still shows
        /// an earlier valid command.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Command: {0}) Icon: {1} URL: {2} Display: {3} Error: {4}", this.Command, this.Icon, this.URL, this.Display, this.Error);
        }
    }
}
