namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The texts the paired tiles set on their devices: UI definition names, cover kinds, icons and the words shown
    /// for each state. DeviceUxCategory hands on the SDK's categories (045's Definitions.DeviceUxCategory).
    /// </summary>
    public static class Definitions
    {
        /// <summary>
        /// global:: is needed because inside this class the bare name Definitions resolves to this
        /// class, not the SDK's.
        /// </summary>
        public static class DeviceUxCategory
        {
            public const global::Definitions.DeviceUxCategory Light = global::Definitions.DeviceUxCategory.Light;
            public const global::Definitions.DeviceUxCategory Sensor = global::Definitions.DeviceUxCategory.Sensor;
            public const global::Definitions.DeviceUxCategory Shade = global::Definitions.DeviceUxCategory.Shade;
        }

        public const string DeviceUiTypeTile = "UiDefinitionTile";
        public const string DeviceUiTypeControl = "UiDefinitionControl";
        public const string DeviceCoverTypeButton = "button";
        public const string DeviceCoverTypeBoolean = "boolean";
        public const string DeviceCoverTypeInput = "input";
        public const string DeviceCoverTypeRollershade = "rollershade";
        public const string DeviceHostNamePartial = "^Shade";
        public const string DeviceIONamePartial = "^Input";
        public const string DeviceSmartDocumentationRoot = "https://vendor.example/docs";
        /// <summary>
        /// The open state uses the power-on icon and the closed state the power-off icon.
        /// </summary>
        public const string DeviceIconOpen = "icPowerOn";
        public const string DeviceIconClose = "icPowerOff";
        public const string DeviceIconStop = "icStop";
        public const string DeviceUxOn = "On";
        public const string DeviceUxOff = "Off";
        public const string DeviceUxOpen = "Open";
        public const string DeviceUxClose = "Closed";
        public const string DeviceUxStop = "Stopped";
        /// <summary>
        /// The ^ forms go to ui* fields and the plain words to text* fields, as the fireplace tile
        /// sets them.
        /// </summary>
        public const string DeviceUiOpen = "^Open";
        public const string DeviceUiOpening = "^Opening";
        public const string DeviceUiClose = "^Closed";
        public const string DeviceUiClosing = "^Closing";
        public const string DeviceUiStop = "^Stopped";
        public const string DeviceUiAutoMinutes = "^AutoOffM";
        public const string DeviceUiAutoSeconds = "^AutoOffS";
        /// <summary>
        /// Log pieces: the trailing and leading spaces let a name sit between them.
        /// </summary>
        public const string PropIconFull = "onUpdate ";
        public const string PropUpdateProperties = " - updating properties";
    }

    /// <summary>The ids of the general properties every paired tile shows.</summary>
    public static class SOLNOTECPlatformExtensionMisc
    {
        /// <summary>
        /// Each id is the key a tile's general property is set under; changing one changes the key.
        /// </summary>
        public const string propGeneralName = "general:name";
        public const string propGeneralMessage = "general:message";
        public const string propGeneralIcon = "general:icon";
        public const string propGeneralText = "general:text";
        public const string propGeneralInitialized = "general:initialized";
        public const string propGeneralExtInstalled = "general:extensionInstalled";
    }
}
