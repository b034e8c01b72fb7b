/*
 * Extends the shared base with UI prompt, default, capability, pin and motion settings, which the
 * device classes built on it inherit. It only stores values and declares no methods. Prompt flags
 * say what the setup screen asks for, def values give the starting choice, and has flags mark what
 * the device offers. SOLNOTECEntryDevice adds one entry flag on top for contact-sensor style
 * devices.
 */
namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Base Device Class
    /// </summary>
    public partial class SOLNOTECBaseDevice : SOLNOTECBase
    {
        #region Fields

        public string uiTitle { get; set; } = "^Outlet";

        /// <summary>
        /// The prompt defaults are mixed: the screen, pin, tile-only and click prompts start on,
        /// and the rest start off. A subclass only sets the ones it changes.
        /// </summary>
        public bool promptScreen { get; set; } = true;

        public string coverType { get; set; }

        public bool promptFeedback { get; set; }

        public bool promptFields { get; set; } = false;

        public bool promptAuto { get; set; } = false;

        public bool promptStop { get; set; } = false;

        public bool promptPolling { get; set; } = false;

        public bool promptIcons { get; set; } = false;

        public bool promptTransition { get; set; } = false;

        public bool promptPin { get; set; } = true;

        public bool promptTileOnly { get; set; } = true;

        public bool promptClick { get; set; } = true;

        public bool defRoom { get; set; } = true;

        public bool defClick { get; set; } = true;

        public bool defTileOnly { get; set; } = true;

        public bool defHome { get; set; } = false;

        public bool defFeedback { get; set; } = false;

        public bool defStop { get; set; } = false;

        /// <summary>
        /// defAuto is a string starting as "Off", not a bool like the other def values. Code that
        /// reads it must compare text.
        /// </summary>
        public string defAuto { get; set; } = "Off";

        public bool hasHome { get; set; } = false;

        public bool hasPin { get; set; } = false;

        public bool hasRoom { get; set; } = true;

        public bool hasClick { get; set; } = false;

        public bool hasTileOnly { get; set; } = false;

        public bool hasAuto { get; set; } = false;

        public bool useOnlyFeedback { get; set; } = false;

        public string initialPin { get; set; } = "";

        /// <summary>
        /// autoClose and pinExpire are plain longs, 5 and 10 by default. Nothing here checks their
        /// sign or range.
        /// </summary>
        public long autoClose { get; set; } = 5;

        public bool hasOpen { get; set; } = false;

        public bool hasClose { get; set; } = false;

        public bool hasStop { get; set; } = false;

        public bool hasToggle { get; set; } = false;

        public bool isMinutes { get; set; } = true;

        /// <summary>
        /// The force, running, moving, pin-only and eat-click flags have no initialiser, so they
        /// start false.
        /// </summary>
        public bool forceStop { get; set; }

        public bool forcePin { get; set; }

        public bool forceFeedback { get; set; }

        public bool autoRunning { get; set; }

        public bool isMoving { get; set; }

        public bool onlyPin { get; set; }

        public bool eatClick { get; set; }

        public long pinExpire { get; set; } = 10;

        /// <summary>
        /// The configuration version the driver requires (set by 035's extension).
        /// </summary>
        public string requiredConfigurationVersion { get; set; }
        #endregion
    }

    /// <summary>
    /// Contact Sensor Device Class
    /// </summary>
    public class SOLNOTECEntryDevice : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Starts false, so a derived device must turn it on to report an entry state.
        /// </summary>
        public bool hasEntry { get; set; } = false;
    }
}
