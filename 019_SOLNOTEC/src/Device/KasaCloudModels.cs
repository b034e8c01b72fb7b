// The cloud's login, device-list and passthrough replies, moved here from SOLNOTECKasa.cs so 032 builds the same
// file.
using System.Collections.Generic;

namespace SOLNOTEC.Device
{
    public class KasaJSgTokenResp
    {
        /// <summary>
        /// Property names match the cloud's JSON keys as sent, so renaming one stops it binding.
        /// </summary>
        public int error_code { get; set; }
        public KasaJStokenResp result { get; set; }
        public string msg { get; set; }
    }

    public class KasaJStokenResp
    {
        public string accountId { get; set; }
        public string regTime { get; set; }
        public string countryCode { get; set; }
        public int riskDetected { get; set; }
        public string email { get; set; }
        /// <summary>
        /// The token the later calls send, appended after KasaCloudPath.
        /// </summary>
        public string token { get; set; }
    }
    public class KasaJSgDevices
    {
        public int error_code { get; set; }
        public KasaJSResult result { get; set; }
        public string msg { get; set; }
    }

    public class KasaJSResult
    {
        public List<KasaJSDevice> deviceList { get; set; }
    }

    public class KasaJSDevice
    {
        public string deviceType { get; set; }
        public int role { get; set; }
        public string fwVer { get; set; }
        public string appServerUrl { get; set; }
        public string deviceRegion { get; set; }
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string deviceHwVer { get; set; }
        public string alias { get; set; }
        public string deviceMac { get; set; }
        public string oemId { get; set; }
        public string deviceModel { get; set; }
        public string hwId { get; set; }
        public string fwId { get; set; }
        public bool isSameRegion { get; set; }
        public int status { get; set; }
    }

    public class KasaJSpRequest
    {
        public string method { get; set; }
        /// <summary>
        /// The @ lets the keyword params be a property name; its key is "params".
        /// </summary>
        public KasaJSParams @params { get; set; }
    }
    public class KasaJSParams
    {
        public string deviceId { get; set; }
        /// <summary>
        /// The device command travels as a string holding JSON, not as a nested object.
        /// </summary>
        public string requestData { get; set; }
    }
    /// <summary>
    /// Passthrough reply. result.responseData is a JSON string that the caller deserialises a
    /// second time into the model-specific shape.
    /// </summary>
    public class KasaJSgDSResponse
    {
        public int error_code { get; set; }
        public KasaJSgDSRD result { get; set; }
        public string msg { get; set; }
    }
    public class KasaJSgDSRD
    {
        public string responseData { get; set; }
    }

    /// <summary>
    /// Nests as system, then get_sysinfo, the same shape as the get_sysinfo command sent to
    /// devices.
    /// </summary>
    public class KasaJSgOutlet
    {
        public KasaJSgOSys system { get; set; }
    }
    public class KasaJSgOSys
    {
        public KasaJSgSIOutlet get_sysinfo { get; set; }
    }
}
