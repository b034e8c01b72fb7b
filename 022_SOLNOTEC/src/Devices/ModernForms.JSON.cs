/*
 * Data classes that Newtonsoft.Json maps to and from the device's HTTP JSON bodies.
 * MFJSONgetConfigRead and MFJSONpostConfigRead are the two reply shapes of "config-read": the
 * first is read by the GET probe, the second by the POST fallback that marks a version 3 device.
 * MFJSONpostStaticShadowData is the reply to a static query, and it supplies the fan, light and
 * name settings. Each command class holds a single property, so its body carries only that key,
 * and MFJSONResponse is the state reply that sendCommand copies into the controller.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{
	public class MFJSONgetConfigRead
	{
		public string T { get; set; }
		public string N { get; set; }
        /// <summary>
        /// Declared as object, so a number, string or nested object under this key all deserialize
        /// without a type mismatch.
        /// </summary>
        public object C { get; set; }
        public string PO { get; set; }
        public string HD { get; set; }
        public string FW { get; set; }
        public string RF { get; set; }
        public string cerifiedID { get; set; }
        /// <summary>
        /// The JSON key contains a space and a hyphen, which a C# identifier cannot, so the
        /// attribute maps it to this property.
        /// </summary>
        [JsonProperty(PropertyName = "Wi-Fi strength")]
        public string wifiStrength { get; set; }
	}
	public class MFJSONpostConfigRead
	{
		public string Name { get; set; }
        public string Protocol { get; set; }
        /// <summary>
        /// The version 3 reply uses spaced keys such as "Firmware Rev", so each one is mapped here
        /// explicitly.
        /// </summary>
        [JsonProperty(PropertyName = "Firmware Rev")]
        public string FW { get; set; }
        [JsonProperty(PropertyName = "RF Rev")]
        public string RF { get; set; }
		public string cerifiedID { get; set; }
		[JsonProperty(PropertyName = "Wi-Fi strength")]
		public string wifiStrength { get; set; }
	}
	public class MFJSONpostStaticShadowData
	{
		public string clientId { get; set; }
		public string mac { get; set; }
		public string lightType { get; set; }
		public string fanType { get; set; }
		public string fanMotorType { get; set; }
		/// <summary>
		/// Typed as int, so a non-numeric value in the reply makes deserialization throw, and
		/// getStaticStatus catches that and reports it.
		/// </summary>
		public int brand { get; set; }
		public string dateCode { get; set; }
		public string productionLotNumber { get; set; }
		public string owner { get; set; }
		public string federatedIdentity { get; set; }
		public string deviceName { get; set; }
		public string firmwareVersion { get; set; }
		public string mainMcuFirmwareVersion { get; set; }
		public string firmwareUrl { get; set; }
	}

	// Commands
	public class MFJSONStaticQuery
	{
		/// <summary>
		/// getStaticStatus sends this set to 1 as the body of its POST to "mf".
		/// </summary>
		public int queryStaticShadowData { get; set; }
	}
	public class MFJSONDynamicQuery
	{
		public int queryDynamicShadowData { get; set; }
	}
	/// <summary>
	/// Inherits lightOn, so the serialized body carries both lightBrightness and lightOn, and
	/// setLightLevel sets lightOn false only when the level is 0.
	/// </summary>
	public class MFJSONSetLightLevel : MFJSONSetLight
	{
		public int lightBrightness { get; set; }
	}
	public class MFJSONSetLight
	{
		public bool lightOn { get; set; }
	}
	public class MFJSONFanOn
	{
		public bool fanOn { get; set; }
	}
	public class MFJSONFanSpeed
	{
		public int	fanSpeed { get; set; }
	}
	public class MFJSONFanDirection
	{
		/// <summary>
		/// Holds "forward" or "reverse", as mapped from the bool in setFanDirection.
		/// </summary>
		public string fanDirection { get; set; }
	}
	public class MFJSONSetWindSpeed
	{
		public int	windSpeed { get; set; }
	}
	public class MFJSONSetWind
	{
		public bool wind { get; set; }
	}

	/// <summary>
	/// sendCommand copies the fan and light fields into the controller on every OK reply with a
	/// body, and it reads wind and windSpeed only for version 3 devices.
	/// </summary>
	public class MFJSONResponse
	{
		public string clientId { get; set; }
		public bool lightOn { get; set; }
		public bool fanOn { get; set; }
		public int lightBrightness { get; set; }
		public int fanSpeed { get; set; }
        public string fanDirection { get; set; }
		public bool wind { get; set; }
		public int windSpeed { get; set; }
		public bool rfPairModeActive { get; set; }
		public bool resetRfPairList { get; set; }
		public bool factoryReset { get; set; }
		public int fanSleepTimer { get; set; }
		public int lightSleepTimer { get; set; }
		public bool decommission { get; set; }
		public string schedule { get; set; }
		public bool adaptiveLearning { get; set; }
	}
}
