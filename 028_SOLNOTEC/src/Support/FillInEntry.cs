namespace SOLNOTEC.Support
{
    /// <summary>
    /// Key and value pair object for FillIn commands
    /// </summary>
    public class FillInEntry
    {
        /// <summary>
        /// key for fill in entry
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// value for fill in entry
        /// </summary>
        public string value { get; set; }
    }
}
