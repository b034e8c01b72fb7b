/*
 * Holds the string names the driver uses for entity properties, actions, events, saved settings,
 * connection settings and light capabilities, so that callers share one spelling. Names with a
 * colon carry an interface prefix, as in "onlineIndicator:isOnline", while the rest are bare.
 * Every member is const, so its value is compiled into each place that uses it.
 */
namespace SOLNOTEC.SDK
{
    public static class SOLNOTECCons
    {
        /// <summary>
        /// Status names use the prefixed form, with the interface name before the property name.
        /// </summary>
        public const string cIsOnline = "onlineIndicator:isOnline";
        public const string cIsReady = "readyIndicator:isReady";
        public const string cValue = "value";
        public const string cPropertyUI = "extension:uiDefinition";

        /// <summary>
        /// Keys for parts of the UI definition: the icons, the title, the status and the controls.
        /// </summary>
        public const string cMainIcon = "mainIcon";
        public const string cSecIcon = "secIcon";
        public const string cMainTitle = "mainTitle";
        public const string cMainStatus = "mainStatus";
        public const string cControls = "controls";

        /// <summary>
        /// Each command value has a leading c, so "copen" is a different string from a bare "open".
        /// </summary>
        public const string cOpen = "copen";
        public const string cClose = "cclose";
        public const string cStop = "cstop";
        public const string cPress = "cpress";

        /// <summary>
        /// Pin-entry names. cSave here and caSave below share the value "save", so a comparison
        /// against either one matches both.
        /// </summary>
        public const string cPincode = "pinCode";
        public const string cKeypad = "keypad";
        public const string cPin = "pin";
        public const string cSave = "save";

        /// <summary>
        /// Setting name for the polling interval in seconds.
        /// </summary>
        public const string cPollingSeconds = "pollingSeconds";

        public const string caChange = "change";
        public const string caCheck = "check";
        public const string caCancel = "cancel";
        public const string caSave = "save";
        public const string caKeypress = "keypress";

        /// <summary>
        /// Event names. ceEnabled maps to "enableThis", not to "enabled", which is the value of
        /// caEnabled.
        /// </summary>
        public const string ceEnabled = "enableThis";
        public const string ceDisabled = "disableThis";
        public const string cePinUnlocked = "pinUnlocked";
        public const string cePinLocked = "pinLocked";

        public const string caEnabled = "enabled";
        public const string caDisable = "disabled";

        public const string cUiHome = "uiHome";
        public const string cUiRoom = "uiRoom";
        public const string cUiClick = "uiClick";
        public const string cUiFeedback = "uiFeedback";
        public const string cUiTile = "uiTile";
        public const string cUiPolling = "uiPolling";

        /// <summary>
        /// Names of the settings for the automatic option, the stop option and the opening and
        /// closing times.
        /// </summary>
        public const string cUiAuto = "uiAutoEnabled";
        public const string cUiAutoSeconds = "uiAutoSeconds";
        public const string cUiStop = "uiStopEnabled";
        public const string cUiOpeningTime = "uiTimeOpening";
        public const string cUiClosingTime = "uiTimeClosing";

        public const string cUiControlsTitle = "uiControlsTitle";

        /// <summary>
        /// Icon, text and feedback setting names, repeated once each for close, open and stop.
        /// </summary>
        public const string cUiCloseIcon = "uiCloseIcon";
        public const string cUiCloseText = "uiCloseText";
        public const string cUiCloseFeedback = "uiCloseFeedback";

        public const string cUiOpenIcon = "uiOpenIcon";
        public const string cUiOpenText = "uiOpenText";
        public const string cUiOpenFeedback = "uiOpenFeedback";

        public const string cUiStopIcon = "uiStopIcon";
        public const string cUiStopText = "uiStopText";
        public const string cUiStopFeedback = "uiStopFeedback";

        /// <summary>
        /// ciInitialPin and ciPinSeconds carry the ui prefix in their values, unlike their ci
        /// member names.
        /// </summary>
        public const string ciInitialPin = "uiInitialPin";
        public const string ciPinSeconds = "uiPinSeconds";
        public const string cLicenseKey = "licenseKey";
        public const string cLMOB = "LMOB";

        public const string csSOLNOTEC = "SOLNOTEC";

        public const string csTCP = "TCP";
        public const string csSerial = "Serial";

        /// <summary>
        /// Connection setting names are wrapped in underscores, which keeps "_Username_" apart from
        /// the "Username" value of cUsername.
        /// </summary>
        public const string ciHost = "_Host_";
        public const string ciPort = "_Port_";
        public const string ciUsername = "_Username_";
        public const string ciPassword = "_Password_";

        /// <summary>
        /// Serial-line settings: channel, protocol, baud rate, data bits, stop bits, parity and the
        /// two handshake options.
        /// </summary>
        public const string ciChannel = "_ChannelId_";
        public const string ciProtocol = "_Protocol_";
        public const string ciBaudRate = "_BaudRate_";
        public const string ciDataBits = "_DataBits_";
        public const string ciStopBits = "_StopBits_";
        public const string ciParity = "_Parity_";
        public const string ciHW = "_HardwareHandshake_";
        public const string ciSW = "_SoftwareHandshake_";

        public const string cUsername = "Username";
        public const string cPassword = "Password";

        /// <summary>
        /// Names under which the enabled state, pin code, state and auto-close setting are saved.
        /// </summary>
        public const string csEnabled = "savedEnabled";
        public const string csPinCode = "savedPincode";
        public const string csState = "savedState";
        public const string csAutoClose = "savedAutoClose";

        public const string cpRange = "autoRange";
        public const string cpAutoClose = "autoClose";
        public const string caSetAutoClose = "setAutoClose";
        public const string cLMRequired = "LMRQ";

        #region light

        /// <summary>
        /// Light names come in two forms, bare ones such as "hue" and prefixed ones such as
        /// "lightColor:hue". They are different strings, so one cannot stand in for the other.
        /// </summary>
        public const string clColorMode = "lightTunable:mode";
        public const string clSetLevels = "lightTunable:setLevels";

        public const string clLevel = "level";
        public const string clLevelRange = "levelRange";

        public const string clHue = "hue";
        public const string clHueLight = "lightColor:hue";
        public const string clHueRange = "lightColor:hueRange";
        public const string clHueSet = "lightColor:setHue";

        public const string clSat = "saturation";
        public const string clSatLight = "lightColor:saturation";
        public const string clSatRange = "lightColor:saturationRange";
        public const string clSatSet = "lightColor:setSaturation";

        public const string clInt = "intensity";
        public const string clIntRange = "intensityRange";

        /// <summary>
        /// Dimmer names for the current level, set, range, raise and lower.
        /// </summary>
        public const string clLDLevel = "lightDimmer:level";
        public const string clLDSet = "lightDimmer:setLevel";
        public const string clLDRange = "lightDimmer:levelRange";
        public const string clLDRaise = "lightDimmer:raise";
        public const string clLDLower = "lightDimmer:lower";

        public const string clTemp = "colorTemperature";
        public const string clTempRange = "lightColorTemperature:range";

        /// <summary>
        /// Emulated color temperature has its own range, level, set, raise and lower names, kept
        /// separate from colorTemperature.
        /// </summary>
        public const string clEmTemp = "emulatedColorTemperature";
        public const string clEmTempRange = "lightEmulatedColorTemperature:range";
        public const string clEMLevel = "lightEmulatedColorTemperature:level";
        public const string clEMLevelSet = "lightEmulatedColorTemperature:setLevel";
        public const string clEMLevelRaise = "lightEmulatedColorTemperature:raise";
        public const string clEMLevelLower = "lightEmulatedColorTemperature:lower";

        public const string clTransitionTime = "transitionTime";
        public const string clWarmDimMode = "warmDimMode";

        public const string clKelvin = "Kelvin";
        public const string clMilliseconds = "Milliseconds";

        public const string clAction = "action";
        /// <summary>
        /// The on/off names share the "light:" prefix, while clAction holds the bare "action".
        /// </summary>
        public const string clIsOn = "light:isOn";
        public const string clOn = "light:on";
        public const string clOff = "light:off";

        /// <summary>
        /// Bare lowercase "high" and "low", which differ in case from the High and Low members of
        /// CommandFunction.
        /// </summary>
        public const string clHigh = "high";
        public const string clLow = "low";

        #endregion
    }
}
