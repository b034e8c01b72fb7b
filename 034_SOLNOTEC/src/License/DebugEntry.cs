namespace SOLNOTEC.License {
    /// <summary>
    /// A key and value pair; both stay null until set.
    /// </summary>
    public class DebugEntry {
        private string _key;
        private string _value;

        public DebugEntry() { }

        public string key {
            get { return _key; }
            set { _key = value; }
        }

        public string value {
            get { return _value; }
            set { _value = value; }
        }
    }
}
