namespace SOLNOTEC.Device.YeeLightPro
    {
    /// <summary>
    /// The gateway's parameter keys in a node's params and set (the short names YLPParam maps), and
    /// the method of a set request.
    /// </summary>
    public static class CPLLCYLProP
        {
        public const string POWER_STATE = "p";
        public const string BRIGHTNESS = "l";
        public const string TEMP = "ct";
        public const string RGB = "c";
        public const string COLOR_MODE = "m";
        public const string CONNECTED = "o";
        public const string SET = "set";
        }
    }
