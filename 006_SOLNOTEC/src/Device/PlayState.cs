namespace SOLNOTEC.Device
 {
    /// <summary>
    /// Specify the state of transport, playing, stopping or paused
    /// </summary>
    public enum playState
    {
        /// <summary>
        /// Queue is paused
        /// </summary>
        paused                          = 0,
        /// <summary>
        /// Queue is playing
        /// </summary>
        playing                         = 1, 
        /// <summary>
        /// Queue is stopped
        /// </summary>
        stopped                         = 2, 
    }
}
