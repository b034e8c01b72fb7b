namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The ids, names and texts of the platform's entities: property keys and names, the COLOR action and its
    /// parameters, labels, the status template's file name parts and markers, and the configuration keys.
    /// </summary>
    public static class SOLNOTECCode
    {
        public const string PROP_MAIN_TEXT = "MainText";
        public const string PROP_ERROR_ICON = "ErrorIcon";
        public const string PROP_ERROR_MESSAGE = "ErrorMessage";
        public const string PROP_ERROR_TITLE = "ErrorTitle";
        public const string PROP_STATUS = "Status";
        public const string PROP_SHOW_ERROR = "ShowError";
        public const string PROP_IP_ADDRESS = "IpAddress";
        public const string PROP_CONNECT = "Connect";
        public const string PROP_RECONNECT = "Reconnect";
        public const string PROP_IS_CONNECTED = "IsConnected";
        public const string PROP_AVAILABLE = "Available";
        public const string PROP_SERVICE_STATUS_OK = "ServiceStatusOk";
        public const string PROP_MODE = Crestron.DeviceDrivers.EntityModel.Data.LightTunableProperties.TuningMode;
        public const string NAME_AVAILABLE = PROP_AVAILABLE;
        public const string NAME_SERVICE_STATUS_OK = PROP_SERVICE_STATUS_OK;
        public const string NAME_MODE = PROP_MODE;
        public const string ACT_COLOR = "COLOR";
        public const string NAME_COLOR = ACT_COLOR;
        public const string PARM_H = "h";
        public const string PARM_V = "v";
        public const string PARM_S = "s";
        public const string PARM_I = "i";
        public const string PARM_T = "t";
        public const string PARM_TIME = "time";
        public const string PARM_TRANS = "trans";
        public const string PARM_TRANSITION = PARM_TRANS;
        public const string LABEL_H = "hue";
        public const string LABEL_S = "saturation";
        public const string LABEL_GOESTO = "goes to";
        public const string LABEL_TIMES = "times";
        public const string LABEL_KELVIN = "Kelvin";
        public const string LABEL_MS = "Milliseconds";
        public const string LABEL_SECONDS = "Seconds";
        public const string CH_D00 = "[D00]";
        public const string CH_D01 = "[D01]";
        public const string CH_D22 = "[D22]";
        public const string CH_D23 = "[D23]";
        public const string CH_P01 = "[P01]";
        public const string CH_I01 = "[I01]";
        public const string FN_MAIN = "main";
        public const string FN_EXT = ".txt";
        public const string ICON_ERROR = "icAlertRegular";
        public const string UNLICENSED = "unlicensed";
        public const string ENTITY_CONF_PINCODE = "pincode";
        public const string ENTITY_CONF_RECONNECT = "reconnect";
        public const string ENTITY_CONF_IP = "ip";
        public const string STEP_CONFIG_DISC = "discovery";
    }

    /// <summary>
    /// The light entities' transition-time range and the values of their fade commands.
    /// </summary>
    public static class Definitions
    {
        public const string DEFAULTTIME = "TransitionTimeRange";
        public enum CommandFunction { up, down }
    }
}

namespace SOLNOTEC.Basis
{
    /// <summary>
    /// The format of the licence part of the COLOR action's log line.
    /// </summary>
    public static class BASIS
    {
        public const string TXT01 = "licensed={0}";
    }
}

namespace SOLNOTEC.Instance
{
    /// <summary>
    /// Marks the namespace CPLLCSDKPlatformExtension imports; nothing is taken from it.
    /// </summary>
    internal class NamespaceMarker { }
}
