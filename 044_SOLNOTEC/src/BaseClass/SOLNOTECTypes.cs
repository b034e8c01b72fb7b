/*
 * Declares the category and lock-state enums and the cover UI contracts that cover, auto-close,
 * transition and speed classes implement. The interfaces only declare members, with one speed
 * setter as the only method, so all state and behaviour live in the implementing types.
 */
namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Each enum starts at zero, so a default or unset field reads as the first member: unknown
    /// here and in the two below, and locked for SOLNOTECLockStatus.
    /// </summary>
    public enum SOLNOTECSwitchCat { unknown, switched, outlet };
    public enum SOLNOTECLightCat { unknown, switched, dimmable, dimmableTunable, colorHSV, colorHSVTunable };
    public enum SOLNOTECCoverCat { unknown, shade, curtin, garagedoor, door, gate };
    /// <summary>
    /// The lock states run locked, locking, unlocking, unlocked, so their integer values are 0 to 3
    /// in that order.
    /// </summary>
    public enum SOLNOTECLockStatus { locked, locking, unlocking, unlocked };

    #region Cover UI Interfaces
    /// <summary>
    /// Several member names here (coverType, textOpen, textClose) recur in the other cover
    /// interfaces, so one class implementing several of them can satisfy each shared name with a
    /// single public property.
    /// </summary>
    public interface ICPLLCOnOffToggle
    {
        string coverType { get; set; }
        string iconOpen { get; set; }
        string textOpen { get; set; }
        string uiOpen { get; set; }
        string uiOpenFeedback { get; set; }
        string iconClose { get; set; }
        string textClose { get; set; }
        string uiClose { get; set; }
        string uiCloseFeedback { get; set; }
        string textToggle { get; set; }
    }

    /// <summary>
    /// Repeats every member of ICPLLCOnOffToggle instead of inheriting from it, so the two
    /// interfaces are unrelated types even though a class can implement both with the same
    /// properties.
    /// </summary>
    public interface ICPLLCOpenCloseStopToggle
    {
        #region OnOff

        string coverType { get; set; }
        string iconOpen { get; set; }
        string textOpen { get; set; }
        string uiOpen { get; set; }
        string uiOpenFeedback { get; set; }
        string iconClose { get; set; }
        string textClose { get; set; }
        string uiClose { get; set; }
        string uiCloseFeedback { get; set; }
        string textToggle { get; set; }
        #endregion

        #region OpenClose

        string iconStop { get; set; }
        string textStop { get; set; }
        string uiStop { get; set; }
        bool hasStop { get; set; }
        #endregion
    }

    public interface ICPLLCAutoOff
    {
        #region AutoClose
        long units { get; set; }
        bool isMinutes { get; set; }
        bool autoRunning { get; set; }
        string coverType { get; set; }
        string textClose { get; set; }
        string textOpen { get; set; }
        #endregion
    }

    public interface ICPLLCTransition
    {
        bool hasTransition { get; set; }
        bool hasMultiState { get; set; }
        bool isMoving { get; set; }
        bool autoRunning { get; set; }
        bool useOnlyFeedback { get; set; }
        long transitionOpen { get; set; }
        long transitionClose { get; set; }
    }

    public interface ICPLLCSpeed
    {
        bool hasSetSpeed { get; set; }
        double speedStep { get; set; }
        double speedCurrent { get; set; }
        double speedCurrentStep { get; set; }
        int speedSteps { get; set; }
        string coverType { get; set; }

        bool isMinutes { get; set; }
        /// <summary>
        /// setFanSpeed takes a double percentage, while speedSteps, speedStep and speedCurrentStep
        /// are separate members, so any mapping between a percentage and a step is left to the
        /// implementer.
        /// </summary>
        void setFanSpeed(double percentage);
    }
    #endregion
}
