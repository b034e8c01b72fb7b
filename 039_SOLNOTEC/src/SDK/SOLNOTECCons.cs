/*
 * String constants used as keys and names, so each has one spelling. Values with a colon join a
 * capability and a member, as in "lightDimmer:setLevel", while bare values such as "level" or
 * "hue" sit beside them. The first block covers status, UI, keypad, license, host, port and serial
 * names, and the Lights block covers level, color, temperature and on or off keys.
 */
namespace SOLNOTEC.SDK {
    public static class SOLNOTECCons {
        /// <summary>
        /// These two name the online and ready indicator members in the same capability:member
        /// form.
        /// </summary>
        public const string cIsOnline = "onlineIndicator:isOnline";
        public const string cIsReady = "readyIndicator:isReady";
        public const string cValue = "value";
        public const string cPropertyUI = "extension:uiDefinition";
        public const string cMainIcon = "mainIcon";
        public const string cSecIcon = "secIcon";
        public const string cMainTitle = "mainTitle";
        public const string cMainStatus = "mainStatus";
        public const string cControls = "controls";
        public const string cPincode = "pinCode";
        public const string cKeypad = "keypad";
        public const string cPin = "pin";
        /// <summary>
        /// cSave and caSave share the value "save", so comparing against either matches the same
        /// string.
        /// </summary>
        public const string cSave = "save";
        public const string caChange = "change";
        public const string caCheck = "check";
        public const string caCancel = "cancel";
        public const string caSave = "save";
        public const string caKeypress = "keypress";
        /// <summary>
        /// ceEnabled and ceDisabled end in "This", while caEnabled and caDisable are the bare words
        /// "enabled" and "disabled", so the two pairs never match each other.
        /// </summary>
        public const string ceEnabled = "enableThis";
        public const string ceDisabled = "disableThis";
        public const string caEnabled = "enabled";
        public const string caDisable = "disabled";
        public const string cUiHome = "uiHome";
        public const string cUiRoom = "uiRoom";
        public const string cUiClick = "uiClick";
        public const string cUiFeedback = "uiFeedback";
        public const string cUiTile = "uiTile";
        public const string cInitialPin = "initialPin";
        public const string cLicenseKey = "licenseKey";
        public const string cLMOB = "LMOB";
        public const string csSOLNOTEC = "SOLNOTEC";
        public const string csTCP = "TCP";
        public const string csSerial = "Serial";
        /// <summary>
        /// Names wrapped in underscores, such as "_Host_", differ from the bare cUsername and
        /// cPassword values, so "_Username_" and "Username" are separate keys.
        /// </summary>
        public const string ciHost = "_Host_";
        public const string ciPort = "_Port_";
        public const string ciUsername = "_Username_";
        public const string ciPassword = "_Password_";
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
        /// csEnabled and csPinCode begin with "saved", while csState's value is "saveState", so a
        /// key must match that exact spelling.
        /// </summary>
        public const string csEnabled = "savedEnabled";
        public const string csPinCode = "savedPincode";
        public const string csState = "saveState";
        public const string cLMRequired = "LMRQ";
        // Lights
        public const string clColorMode = "lightTunable:mode";
        public const string clSetLevels = "lightTunable:setLevels";
        /// <summary>
        /// clLevel, clHue, clSat, clInt and clTemp are bare member names, whereas qualified forms
        /// such as clHueLight or clLDLevel include the capability prefix.
        /// </summary>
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
        public const string clLDLevel = "lightDimmer:level";
        public const string clLDSet = "lightDimmer:setLevel";
        public const string clLDRange = "lightDimmer:levelRange";
        public const string clLDRaise = "lightDimmer:raise";
        public const string clLDLower = "lightDimmer:lower";
        public const string clTemp = "colorTemperature";
        public const string clTempRange = "lightColorTemperature:range";
        public const string clEmTemp = "emulatedColorTemperature";
        public const string clEmTempRange = "lightEmulatedColorTemperature:range";
        /// <summary>
        /// The emulated color temperature capability has its own level, setLevel, raise and lower
        /// members, parallel to the lightDimmer ones.
        /// </summary>
        public const string clEMLevel = "lightEmulatedColorTemperature:level";
        public const string clEMLevelSet = "lightEmulatedColorTemperature:setLevel";
        public const string clEMLevelRaise = "lightEmulatedColorTemperature:raise";
        public const string clEMLevelLower = "lightEmulatedColorTemperature:lower";
        public const string clTransitionTime = "transitionTime";
        public const string clWarmDimMode = "warmDimMode";
        /// <summary>
        /// clKelvin and clMilliseconds are plain words with no capability part.
        /// </summary>
        public const string clKelvin = "Kelvin";
        public const string clMilliseconds = "Milliseconds";
        public const string clAction = "action";
        /// <summary>
        /// The light capability keys: isOn, plus the on and off members.
        /// </summary>
        public const string clIsOn = "light:isOn";
        public const string clOn = "light:on";
        public const string clOff = "light:off";
        public const string clHigh = "high";
        public const string clLow = "low";
    }
}
