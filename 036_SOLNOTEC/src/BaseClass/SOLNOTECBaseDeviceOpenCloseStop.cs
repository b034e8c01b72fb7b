/*
 * Gathers the range, labels, icons, UI keys and transition times for devices driven by open,
 * close, stop and toggle commands. It also declares the interfaces that the relay, outlet, fan and
 * fireplace classes inherit. Its defaults describe a power switch: the open side is labelled Off
 * and the close side On.
 */
namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// 2-Way "Stop, Open, Stop, Close" Base Device
    /// </summary>
    public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECEntryDevice, ICPLLCOnOffToggle, ICPLLCTransition,
        ICPLLCOpenCloseStopToggle, ICPLLCAutoOff
    {
        /// <summary>
        /// Minimum Value
        /// </summary>
        public long min { get; set; } = 0;

        /// <summary>
        /// Maximum Value
        /// </summary>
        public long max { get; set; } = 120;
        /// <summary>
        /// With the defaults, min, max and step give 0 to 120 in steps of 1. Nothing here clamps a
        /// value to that range.
        /// </summary>
        public long step { get; set; } = 1;
        public long units { get; set; } = 0;
        public bool hasFields { get; set; } = false;
        
        public string iconOpen { get; set; } = "icPowerDisable";
        public string textOpen { get; set; } = "Off";
        public string uiOpen { get; set; } = "^Off";
        public string uiOpenFeedback { get; set; } = "^Off";
        public string uiOpening { get; set; } = "^Opening";
        
        public string textToggle { get; set; } = "Toggle";
        public string iconClose { get; set; } = "icPower";
        public string textClose { get; set; } = "On";
        public string uiClose { get; set; } = "^On";
        public string uiCloseFeedback { get; set; } = "^On";
        public string uiClosing { get; set; } = "^Closing";

        public string iconStop { get; set; } = "icStop";
        public string textStop { get; set; } = "Stop";
        public string uiStop { get; set; } = "^Stop";
        public string uiStopFeedback { get; set; } = "^Stopped";

        public string uiAutoMinutes { get; set; } = "^AutoOffM";
        public string uiAutoSeconds { get; set; } = "^AutoOffS";

        /// <summary>
        /// Both transition times default to 5 with hasTransition on. The times are stored as given,
        /// in whatever unit the caller uses.
        /// </summary>
        public long transitionOpen { get; set; } = 5;
        public long transitionClose { get; set; } = 5;
        public bool hasTransition { get; set; } = true;
    }
}
