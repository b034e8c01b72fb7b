namespace SOLNOTEC.Device
{
    /// <summary>
    /// The Kasa texts the local and cloud transports share: the cloud's addresses and headers, the JSON pieces of each
    /// command, the broadcast that finds devices on the LAN, and the log lines. The cloud, region and broadcast
    /// addresses are fields so a setting can point them elsewhere.
    /// </summary>
    public static class GlobalOmKasa
    {
        /// <summary>
        /// Not const, so the settings can overwrite it. The change is static, so it applies across
        /// the whole process.
        /// </summary>
        public static string KasaCloudDomain = "https://wap.tplinkcloud.com";
        /// <summary>The server of an account outside the US, {0} its country code in lower case.</summary>
        public static string KasaCloudRegionUrl = "https://{0}-wap.tplinkcloud.com";
        public static string KasaLocalBroadcastIP = "255.255.255.255";
        public const string KasaCloudPath = "?token=";
        public const string KasaHeaderMedia = "application/json";
        /// <summary>
        /// Despite its name, this is the User-Agent header, sent with the value on the next line.
        /// </summary>
        public const string KasaHeaderContentType = "User-Agent";
        public const string KasaHeaderContentTypeValue = "Dart/2.8 (dart:io)";
        public const string KasaTypePassthrough = "passthrough";
        public const string KasaCJGSysInfo = "{\"system\":{\"get_sysinfo\":{}}}";
        /// <summary>
        /// The LAN search sends the same get_sysinfo command used for a single device.
        /// </summary>
        public const string KasaLocalBroadcastData = KasaCJGSysInfo;
        public const string KasaMake = "TP-Link Kasa";

        public const string KasaQuote = "\"";
        /// <summary>
        /// Closes one quoted value and opens the next, as in ","
        /// </summary>
        public const string KasaDelim = "\",\"";
        /// <summary>
        /// Closes the three braces a KasaCJ prefix opens. KasaCJDevState + KasaJPState + KasaJPOn +
        /// KasaCJBrace gives {"system":{"set_relay_state":{"state":1}}}.
        /// </summary>
        public const string KasaCJBrace = "}}}";
        /// <summary>
        /// Unlike KasaCJDevState it has no opening brace, so it can follow KasaJPChildIdEnd inside
        /// the same object.
        /// </summary>
        public const string KasaJPSetRelayState = "\"system\":{\"set_relay_state\":{";
        public const string KasaJPState = "\"state\":";
        public const string KasaJPChildId = "\"context\":{\"child_ids\":[\"";
        public const string KasaJPChildIdEnd = "\"]},";
        /// <summary>
        /// Sent as bare numbers, not quoted strings.
        /// </summary>
        public const string KasaJPOn = "1";
        public const string KasaJPOff = "0";
        public const string KasaJPBrightness = "\"brightness\"";
        public const string KasaCJBrightness = "{\"smartlife.iot.dimmer\":{\"set_dimmer_transition\":{";
        public const string KasaCJDevState = "{\"system\":{\"set_relay_state\":{";
        public const string KasaCJLselfLss = "{\"smartlife.iot.smartbulb.lightingservice\":{\"transition_light_state\":{";
        public const string KasaCJLslStrip = "{\"smartlife.iot.lightStrip\":{\"set_light_state\":{";

        public const string KasaSpacePad = " (";
        public const string KasaCParen = ")";
        /// <summary>
        /// Takes devices, attempts, port and wait in that order.
        /// </summary>
        public const string KasaLocalLink = "SOLNOTECKasaLocal.Link - Devices: {0}, Attempts: {1}, Port: {2}, Wait: {3}";
        public const string KasaLocalLinkAttempt = "SOLNOTECKasaLocal.Link - Attempt {0} of {1}, Devices {2} of {3}";
        public const string KasaLocalBroadcast = "SOLNOTECKasaLocal.broadcast - Broadcasting get_sysinfo";
        public const string KasaLocalJson = "SOLNOTECKasaLocal.call - ";
        public const string KasaLocalJsonResponse = "SOLNOTECKasaLocal.call - Response";
        public const string KasaExcDispose = "SOLNOTECKasa.Dispose";
        public const string KasaExcLink = "SOLNOTECKasaCloud.Link";
        public const string KasaExcLinkLocal = "SOLNOTECKasaLocal.Link";
        public const string KasaExcToken = "SOLNOTECKasaCloud.getToken";
        public const string KasaExcDevices = "SOLNOTECKasaCloud.getDevices";
        public const string KasaExcAddDevice = "SOLNOTECKasa.addDevice - Name: {0}, Model: {1}, Type: {2}";
        public const string KasaExcGetDevice = "SOLNOTECKasaCloud.getDevice - Name: {0}, Online: {1}";
        public const string KasaExcUpdateDevice = "SOLNOTECKasa.updateDevice - Name: {0}, Online: {1}";
        public const string KasaExcUpdateDeviceOutput = "SOLNOTECKasaCloud.updateDevice - Type: {0}, Name: {1}";
        public const string KasaExcUpdateDeviceDimmer = "SOLNOTECKasaCloud.updateDevice - {0}, On: {1}, Level: {2}";
        public const string KasaExcUpdateDeviceLight = "SOLNOTECKasaCloud.updateDevice - {0}, On: {1}, I: {2}, H: {3}, S: {4}, T: {5}";
        public const string KasaExcSetOutlet = "SOLNOTECKasa.setOutlet - Name: {0}, On: {1}, Online: {2}";
        public const string KasaExcSetSwitch = "SOLNOTECKasa.setSwitch - \"";
        public const string KasaExcSetSwitchOut = "SOLNOTECKasa.setSwitch - Sending to ";
        public const string KasaExcSetLight = "SOLNOTECKasa.setLight - Name: {0}, On: {1}, Type: {2}";
        public const string KasaExcLightOut = "SOLNOTECKasa.setLight - On: {0}, I: {1}, H: {2}, S: {3}, T: {4}";
        public const string KasaExcCall = "SOLNOTECKasaLocal.call";
        public const string KasaExcCallHostTimeout = "SOLNOTECKasaLocal.call - No answer from ";
        public const string KasaExcCallSocket = "SOLNOTECKasaLocal.call - Socket: ";
    }
}
