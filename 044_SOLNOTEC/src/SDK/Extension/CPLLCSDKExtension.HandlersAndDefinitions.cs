/*
 * Declares callback delegates for relay, switch, stop and slider handlers, plus enums exposed as
 * entity data types under fixed ids.
 */
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// feedback defaults to false, so callers may invoke this handler with only state and units.
    /// </summary>
    public delegate void handleRelay(bool state, long units, bool feedback = false);
    public delegate bool handleSwitch(bool state);
    public delegate void handleStop();
    public delegate T handleSlider<T>(T value);
}

#region Driver Definitions

namespace Definitions
{
    [EntityDataType(Id = "crestron:CommandFunction")]
    public enum CommandFunction
    {
        Pulse,
        High,
        Low
    }

    [EntityDataType(Id = "errorIndicator:DeviceErrorCodeSeverity")]
    public enum DeviceErrorCodeSeverity
    {
        Unknown,
        Error,
        Warning,
        Info
    }

    [EntityDataType(Id = "entry:Error")]
    public enum EntryError
    {
        Jammed,
        ObjectInPath,
        ManuallyStopped,
        ManualInterventionRequired,
        Unknown,
    }

    /// <summary>
    /// Closed comes first, so an unset EntryState reads as Closed.
    /// </summary>
    [EntityDataType(Id = "entry:State")]
    public enum EntryState
    {
        Closed,
        Open,
        PartiallyOpen,
        Opening,
        Closing,
        Moving,
    }
}


#endregion Driver Definitions
