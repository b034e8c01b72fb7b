/*
 * Plain data classes that Newtonsoft.Json maps to and from the shade cloud's request and response
 * bodies, grouped as authentication, devices, groups and status. QMotion builds the request types
 * (code exchange, move, empty stop body) and deserializes lists of the response types. It copies
 * only a few fields into its own device and group models. Property names are lowercase so they
 * match the JSON keys directly, except where JsonProperty supplies a dotted key.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
  /// <summary>
  /// https://prod-bcs-qm-shadecloud-app.azurewebsites.net/help
  /// </summary>

  #region Authentication

  public class QMotionJSONgetToken
  {
    /// <summary>
    /// These defaults form the body getToken sends when exchanging a code; QMotion never overrides
    /// them.
    /// </summary>
    public string description { get; set; } = "Crestron Home";
    public string name { get; set; } = "Example Integrations";
    public string version { get; set; } = "1.0";
  }

  /// <summary>
  /// Of these fields, getToken reads only token.
  /// </summary>
  public class QMotionJSONgetTokenResponse
  {
    public string id { get; set; }
    public string token { get; set; }
    public string userId { get; set; }
    public string name { get; set; }
    public string version { get; set; }
    public string description { get; set; }
  }

  #endregion Authentication

  #region Common

  public class QMotionJSONgatewayID
  {
    public string gatewayId { get; set; }
  }

  #endregion Common

  #region Devices

  public class QMotionJSONgetDevices
  {
    public List<QMotionJSONgetDevice> devices { get; set; }
  }

  /// <summary>
  /// Every metric is held as a string, so a numeric reading has to be converted by whoever uses it.
  /// </summary>
  public class QMotionJSONgetMetrics
  {
    public string status { get; set; }
    public string ipAddress { get; set; }
    public string permitJoining { get; set; }
    public string firmware { get; set; }
    public string model { get; set; }
    public string numberOfChildren { get; set; }
    public string sbChannel { get; set; }
    public string macDevVersion { get; set; }
    public string systemVersion { get; set; }
    public string internetSource { get; set; }
    public string activeInternetSource { get; set; }
    public string BCSCloudCertExpirationDate { get; set; }
    public string manufacturer { get; set; }
    public string lqi { get; set; }
    public string otaFwVersion { get; set; }
    public string curPosLiftPercentage { get; set; }

    /// <summary>
    /// Dotted JSON keys cannot be C# identifiers, so JsonProperty binds each one to a plain
    /// property name.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("qmwcc.lowerLimit")]
    public string lowerLimit { get; set; }

    [Newtonsoft.Json.JsonProperty("qmwcc.upperLimit")]
    public string upperLimit { get; set; }

    [Newtonsoft.Json.JsonProperty("qmwcc.currentLift")]
    public string currentLift { get; set; }

    public string rssi { get; set; }
    public string currentLevel { get; set; }
    public string batteryVoltage { get; set; }
    public string batteryLevel { get; set; }
    public string otaImageType { get; set; }
  }

  /// <summary>
  /// getDevices copies id, name and deviceType. The platform matches deviceType case-insensitively
  /// against "gateway" and "shade".
  /// </summary>
  public class QMotionJSONgetDevice
  {
    public string id { get; set; }
    public string name { get; set; }
    public string deviceStatus { get; set; }
    public string serialNumber { get; set; }
    public string deviceType { get; set; }
    public string gatewaySerialNumber { get; set; }
    public string gatewayId { get; set; }
    public string owner { get; set; }
    public string macAddress { get; set; }
    public string order { get; set; }
    public QMotionJSONgetMetrics Metrics { get; set; }
  }

  /// <summary>
  /// https://developer-qmotion.com/curtain-protocol/#command-definition
  /// 0 to 100, 0 = open, 100 = close
  /// </summary>
  public class QMotionJSONmoveDevice
  {
    /// <summary>
    /// Builds the body for both single and group lift commands.
    /// </summary>
    public QMotionJSONmoveDevice(int moveTo)
    {
      this.clientId = 2050;
      // Ticks modulo 255 keeps commandId within 0 to 254; Ticks of 1000 would give 1000 % 255 =
      // 235. Two commands built in the same tick get the same id.
      this.commandId = (int)(System.DateTime.Now.Ticks % 255);
      this.context = "percentage";
      // The caller's value is copied as is; nothing here clamps it to the 0 to 100 range.
      this.percentage = moveTo;
      this.timeout = 0;
    }

    public int clientId { get; set; }
    public int commandId { get; set; }
    public string context { get; set; }
    public int percentage { get; set; }
    public int timeout { get; set; }
  }

  /// <summary>
  /// postJSON deserializes into this, but callers judge success by the status code alone.
  /// </summary>
  public class QMotionJSONmoveResponse
  {
    public int clientId { get; set; }
    public int commandId { get; set; }
  }

  #endregion Devices

  #region Group

  /// <summary>
  /// Newtonsoft serializes this to an empty JSON object, the body sent with both stop commands.
  /// </summary>
  public class QMotionJSONnoData { }
  
  /// <summary>
  /// getGroups copies only id and name from each entry.
  /// </summary>
  public class QMotionJSONgetGroup
  {
    public string id { get; set; }
    public string name { get; set; }
    public string gatewayId { get; set; }
    public List<string> devices { get; set; }
    public int level { get; set; }
    public string description { get; set; }
    public string LastUpdateDate { get; set; }
    public int order { get; set; }
    public int gatewayGroupId { get; set; }
  }

  #endregion Group

  #region Status

  /// <summary>
  /// One named reading from a metrics call. statusShade and statusGroup look for the name
  /// curPosLiftPercentage and parse value as an integer.
  /// </summary>
  public class QMotionJSONgetStatus
  {
    public string name { get; set; }
    public DateTime date { get; set; }
    public string value { get; set; }
  }

  #endregion Status
}
