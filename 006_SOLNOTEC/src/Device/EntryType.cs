namespace SOLNOTEC.Device
 {
    /// <summary>
    /// Specify the type of favorite entry type
    /// </summary>
    public enum entryType
    {
        /// <summary>
        /// Favorite entry
        /// </summary>
        favorite                        = 0,
        /// <summary>
        /// Playlist entry
        /// </summary>
        playlist                        = 1,
    }
}
