using System.Collections.Generic;

// The Sensibo request and reply bodies SOLNOTECSensibo sends and reads beside the pod classes in its own file: the
// same classes 055_SOLNOTEC holds (055_SOLNOTEC/src/Devices/SensiboJSONStructs.cs, from SensiboJSONgetCurrent on, and
// its SensiboJSONSetACState). They are copied rather than referenced because the rest of 055's file defines the pod
// classes this part already holds, in the same namespace.
namespace SOLNOTEC.Devices
{
    public class SensiboJSONgetCurrent
    {
        public string status { get; set; }
        public List<SensiboJSONAcR> result { get; set; }
        public bool moreResults { get; set; }
    }

    /// <summary>
    /// Property names keep the service's lowercase keys because serialization writes them exactly
    /// as declared. Reading matches keys case-insensitively.
    /// </summary>
    public class SensiboJSONsetCurrent
    {
        public SensiboJSONSetACState acState { get; set; }
    }

    public class SensiboJSONgetClimateReactState
    {
        public string status { get; set; }
        public SensiboJSONSmartMode result { get; set; }
    }

    public class SensiboJSONsetClimateReactState
    {
        /// <summary>
        /// This is written even when false, so one body both turns Climate React on and off.
        /// </summary>
        public bool enabled { get; set; }
    }

    public class SensiboJSONpatchDeviceString
    {
        public string newValue { get; set; }

    }

    /// <summary>
    /// There is one patch body per JSON value type. Pick the class whose newValue type matches the
    /// device property being changed. newValue is always written, so false or 0 is sent as a value
    /// rather than left out.
    /// </summary>
    public class SensiboJSONpatchDeviceBool
    {
        public bool newValue { get; set; }

    }

    public class SensiboJSONpatchDeviceInteger
    {
        public int newValue { get; set; }

    }

    /// <summary>
    /// This has the same fields as SensiboJSONAcS without the native temperature pair, so a patch
    /// reply cannot be read into SensiboJSONAcS's native fields.
    /// </summary>
    public class SensiboJSONpatchAcState
    {
        public SensiboJSONTimestamp timestamp { get; set; }
        public bool on { get; set; }
        public string mode { get; set; }
        public int targetTemperature { get; set; }
        public string temperatureUnit { get; set; }
        public string fanLevel { get; set; }
        public string swing { get; set; }
    }

    public class SensiboJSONpatchResult
    {
        public string id { get; set; }
        public string status { get; set; }
        public SensiboJSONpatchAcState acState { get; set; }
        public List<string> changedProperties { get; set; }
        public string reason { get; set; }
        public object failureReason { get; set; }
    }

    public class SensiboJSONpatchResponse
    {
        public string status { get; set; }
        public SensiboJSONpatchResult result { get; set; }
    }

    public class SensiboJSONSetACState
    {
        public bool on { get; set; }
        public string mode { get; set; }
        public string fanLevel { get; set; }
        public int targetTemperature { get; set; }
    }
}
