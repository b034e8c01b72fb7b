/*
 * Plain data classes whose public get/set properties mirror JSON request and response bodies for
 * air-conditioner devices: nested payload pieces first, then envelopes that pair a status string
 * with a result. The classes hold no logic, and callers fill or read them through a JSON
 * serializer. Nesting follows property types, so both SensiboJSONGetAll and SensiboJSONGetDevice
 * lead to SensiboJSONRes, which pulls in most other classes. Property names are written as the
 * JSON keys, so renaming one can stop it binding to its key under default serializer settings.
 * Unassigned value-typed properties read as false or 0, and reference-typed ones as null.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    #region Individual Payloads
    public class SensiboJSONRoom
    {
        public string uid { get; set; }
        public string name { get; set; }
        public string icon { get; set; }
    }

    /// <summary>
    /// Shared timestamp shape reused by the state, location, connection and measurement classes, so
    /// changing it changes every one of those payloads; it carries both an absolute time and a
    /// relative secondsAgo count.
    /// </summary>
    public class SensiboJSONTimestamp
    {
        public DateTime time { get; set; }
        public int secondsAgo { get; set; }
    }

    /// <summary>
    /// Same members as SensiboJSONAcS in a different order; SensiboJSONpatchAcState is this shape
    /// without the two native fields.
    /// </summary>
    public class SensiboJSONAcState
    {
        public SensiboJSONTimestamp timestamp { get; set; }
        public bool on { get; set; }
        public string mode { get; set; }
        /// <summary>
        /// Each temperature is paired with its own unit string, and the native pair repeats the
        /// target under nativeTemperatureUnit.
        /// </summary>
        public int targetTemperature { get; set; }
        public string temperatureUnit { get; set; }
        public int nativeTargetTemperature { get; set; }
        public string nativeTemperatureUnit { get; set; }
        public string fanLevel { get; set; }
        public string swing { get; set; }
    }

    public class SensiboJSONLocation
    {
        public string id { get; set; }
        public string name { get; set; }
        public List<double> latLon { get; set; }
        /// <summary>
        /// Members typed object or List&lt;object&gt; have no fixed shape here; they receive
        /// whatever the serializer builds for that key, so reading code must check the runtime
        /// type.
        /// </summary>
        public List<object> address { get; set; }
        public object country { get; set; }
        public SensiboJSONTimestamp createTime { get; set; }
        public SensiboJSONTimestamp updateTime { get; set; }
        public List<object> features { get; set; }
        public int geofenceTriggerRadius { get; set; }
        public object subscription { get; set; }
        public string occupancy { get; set; }
    }

    public class SensiboJSONConnState
    {
        public bool isAlive { get; set; }
        public SensiboJSONTimestamp lastSeen { get; set; }
    }

    public class SensiboJSONSensorsCal
    {
        public double temperature { get; set; }
        public double humidity { get; set; }
    }

    /// <summary>
    /// batteryVoltage is an int here but object in SensiboJSONMeas, and only the object form can
    /// hold a JSON null.
    /// </summary>
    public class SensiboJSONMeasurements
    {
        public SensiboJSONTimestamp time { get; set; }
        public int rssi { get; set; }
        public double temperate { get; set; }
        public double humidity { get; set; }
        public bool motion { get; set; }
        public int batteryVoltage { get; set; }
        public List<object> piezo { get; set; }
    }

    public class SensiboJSONTemprange
    {
        public bool isNative { get; set; }
        /// <summary>
        /// Allowed temperatures are whole numbers because values is a List&lt;int&gt;.
        /// </summary>
        public List<int> values { get; set; }
    }

    public class SensiboJSONTemps
    {
        /// <summary>
        /// F and C are the JSON keys themselves, giving one range for each unit.
        /// </summary>
        public SensiboJSONTemprange F { get; set; }
        public SensiboJSONTemprange C { get; set; }
    }

    public class SensiboJSONMode
    {
        public SensiboJSONTemps temperatures { get; set; }
        public List<string> fanLevels { get; set; }
        public List<string> swing { get; set; }
    }

    public class SensiboJSONModes
    {
        public SensiboJSONMode cool { get; set; }
        public SensiboJSONMode heat { get; set; }
        public SensiboJSONMode fan { get; set; }
        public SensiboJSONMode dry { get; set; }
        public SensiboJSONMode auto { get; set; }
    }

    public class SensiboJSONRemoteCap
    {
        /// <summary>
        /// Keyed by mode name, so a JSON object with any set of mode keys binds here, each value
        /// shaped as SensiboJSONMode, unlike the five fixed properties of SensiboJSONModes.
        /// </summary>
        public Dictionary<string, SensiboJSONMode> modes { get; set; }
    }

    #endregion

    public class SensiboJSONRemote
    {
        public bool toggle { get; set; }
        public bool window { get; set; }
    }

    /// <summary>
    /// Used both at device level in SensiboJSONRes and for each sensor in SensiboJSONMotion.
    /// </summary>
    public class SensiboJSONMeas
    {
        public double temperature { get; set; }
        public double humidity { get; set; }
        public SensiboJSONTimestamp time { get; set; }
        public int rssi { get; set; }
        public object batteryVoltage { get; set; }
        public List<object> piezo { get; set; }
        public int pm25 { get; set; }
        public int tvoc { get; set; }
        public int co2 { get; set; }
    }

    public class SensiboJSONAP
    {
        public string ssid { get; set; }
        public object password { get; set; }
    }

    /// <summary>
    /// Two double thresholds, each paired with a full SensiboJSONTempState and a webhook string;
    /// the same class is also the whole result of SensiboJSONgetClimateReactState.
    /// </summary>
    public class SensiboJSONSmartMode
    {
        public bool enabled { get; set; }
        public string type { get; set; }
        public string deviceUid { get; set; }
        public double lowTemperatureThreshold { get; set; }
        public double highTemperatureThreshold { get; set; }
        public SensiboJSONTempState lowTemperatureState { get; set; }
        public SensiboJSONTempState highTemperatureState { get; set; }
        public string lowTemperatureWebhook { get; set; }
        public string highTemperatureWebhook { get; set; }
    }

    /// <summary>
    /// One sensor linked to its device by parentDeviceUid; it reuses the measurement and connection
    /// classes of the device record.
    /// </summary>
    public class SensiboJSONMotion
    {
        public string id { get; set; }
        public string qrId { get; set; }
        public string firmwareVersion { get; set; }
        public string firmwareType { get; set; }
        public string macAddress { get; set; }
        public string productModel { get; set; }
        public string configGroup { get; set; }
        public string serial { get; set; }
        public string parentDeviceUid { get; set; }
        public SensiboJSONMeas measurements { get; set; }
        public SensiboJSONConnState connectionStatus { get; set; }
        public bool isMainSensor { get; set; }
    }

    /// <summary>
    /// Enter and exit settings come in matching pairs; the AC states are typed object, and
    /// onExitDelayMinutes is a whole number of minutes.
    /// </summary>
    public class SensiboJSONMotionConfig
    {
        public bool enabled { get; set; }
        public bool onEnterACChange { get; set; }
        public object onEnterACState { get; set; }
        public bool onEnterCRChange { get; set; }
        public bool onExitACChange { get; set; }
        public object onExitACState { get; set; }
        public bool onExitCRChange { get; set; }
        public int onExitDelayMinutes { get; set; }
    }

    /// <summary>
    /// Full record for one device; each nested class property stays null when the JSON omits its
    /// key, so a device without acState makes acState.on throw unless it is checked first.
    /// </summary>
    public class SensiboJSONRes
    {
        public bool isGeofenceOnEnterEnabledForThisUser { get; set; }
        public bool isClimateReactGeofenceOnEnterEnabledForThisUser { get; set; }
        public bool isMotionGeofenceOnEnterEnabled { get; set; }
        public bool isOwner { get; set; }
        public string id { get; set; }
        public string qrId { get; set; }
        public string temperatureUnit { get; set; }
        public SensiboJSONRoom room { get; set; }
        public SensiboJSONAcState acState { get; set; }
        public SensiboJSONLocation location { get; set; }
        public SensiboJSONConnState connectionStatus { get; set; }
        public string firmwareVersion { get; set; }
        public string firmwareType { get; set; }
        public string productModel { get; set; }
        public string configGroup { get; set; }
        public string currentlyAvailableFirmwareVersion { get; set; }
        public bool cleanFiltersNotificationEnabled { get; set; }
        public bool shouldShowFilterCleaningNotification { get; set; }
        public bool isGeofenceOnExitEnabled { get; set; }
        public bool isClimateReactGeofenceOnExitEnabled { get; set; }
        public bool isMotionGeofenceOnExitEnabled { get; set; }
        public string serial { get; set; }
        public SensiboJSONSensorsCal sensorsCalibration { get; set; }
        public List<SensiboJSONMotion> motionSensors { get; set; }
        public List<object> tags { get; set; }
        public object timer { get; set; }
        public List<object> schedules { get; set; }
        public SensiboJSONMotionConfig motionConfig { get; set; }
        public object filtersCleaning { get; set; }
        public bool roomIsOccupied { get; set; }
        public object mainMeasurementsSensor { get; set; }
        public object pureBoostConfig { get; set; }
        public string warrantyEligible { get; set; }
        public List<object> features { get; set; }
        public object runningHealthcheck { get; set; }
        public bool homekitSupported { get; set; }
        public SensiboJSONRemoteCap remoteCapabilities { get; set; }
        public SensiboJSONRemote remote { get; set; }
        public string remoteFlavor { get; set; }
        public List<string> remoteAlternatives { get; set; }
        public SensiboJSONSmartMode smartMode { get; set; }
        public SensiboJSONMeas measurements { get; set; }
        public SensiboJSONAP accessPoint { get; set; }
        public string macAddress { get; set; }
    }

    /// <summary>
    /// List envelope holding one SensiboJSONRes per device; SensiboJSONGetDevice is the same
    /// envelope with a single record.
    /// </summary>
    public class SensiboJSONGetAll
    {
        public string status { get; set; }
        public List<SensiboJSONRes> result { get; set; }
    }

    public class SensiboJSONGetDevice
    {
        public string status { get; set; }
        public SensiboJSONRes result { get; set; }
    }

    public class SensiboJSONAcS
    {
        public SensiboJSONTimestamp timestamp { get; set; }
        public bool on { get; set; }
        public string mode { get; set; }
        public int targetTemperature { get; set; }
        public string temperatureUnit { get; set; }
        public string fanLevel { get; set; }
        public string swing { get; set; }
        public int nativeTargetTemperature { get; set; }
        public string nativeTemperatureUnit { get; set; }
    }

    /// <summary>
    /// One state-change record holding the new acState, the names of changed properties and a
    /// reason string; failureReason is object, so it accepts null or any shape.
    /// </summary>
    public class SensiboJSONAcR
    {
        public string id { get; set; }
        public string status { get; set; }
        public SensiboJSONAcS acState { get; set; }
        public List<string> changedProperties { get; set; }
        public string reason { get; set; }
        public object failureReason { get; set; }
    }

    /// <summary>
    /// moreResults is a flag carried next to the list and is separate from the list's length.
    /// </summary>
    public class SensiboJSONgetCurrent
    {
        public string status { get; set; }
        public List<SensiboJSONAcR> result { get; set; }
        public bool moreResults { get; set; }
    }

    /// <summary>
    /// Serializing this writes an acState object holding only the four SensiboJSONSetACState keys
    /// (on, mode, fanLevel, targetTemperature), with no unit or swing; the bool and int are always
    /// written, so an unset instance sends on false and targetTemperature 0.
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

    /// <summary>
    /// An instance left unset serializes enabled as false.
    /// </summary>
    public class SensiboJSONsetClimateReactState
    {
        public bool enabled { get; set; }
    }

    /// <summary>
    /// The three patch bodies differ only in the type of newValue, so the JSON value comes out as a
    /// string, a boolean or a number; pick the class that matches the property being changed.
    /// </summary>
    public class SensiboJSONpatchDeviceString
    {
        public string newValue { get; set; }

    }

    public class SensiboJSONpatchDeviceBool
    {
        public bool newValue { get; set; }

    }

    public class SensiboJSONpatchDeviceInteger
    {
        public int newValue { get; set; }

    }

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

    /// <summary>
    /// Same fields as SensiboJSONAcR, but its acState is SensiboJSONpatchAcState, which has no
    /// native temperature fields.
    /// </summary>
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

    /// <summary>
    /// Shares the status key with the success envelopes, so the same response text can be read into
    /// either shape.
    /// </summary>
    public class SensiboJSONerrorResponse
    {
        public string status { get; set; }
        public string reason { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Unlike SensiboJSONSetACState, this state also carries temperatureUnit and swing.
    /// </summary>
    public class SensiboJSONTempState
    {
        public bool on { get; set; }
        public int targetTemperature { get; set; }
        public string temperatureUnit { get; set; }
        public string mode { get; set; }
        public string fanLevel { get; set; }
        public string swing { get; set; }
    }

    public class SensiboJSONSetACState
    {
        public bool on { get; set; }
        public string mode { get; set; }
        public string fanLevel { get; set; }
        public int targetTemperature { get; set; }
    }
}
