namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The keys, captions and texts of the HTTP GET buttons extension: its configuration items, properties, the
    /// error marker and the enabled/disabled texts (the same texts as the HTTP POST buttons extension, 050).
    /// </summary>
    public static class SOLNOTECAttribute
    {
        /// <summary>
        /// Each item below is a key, a caption (_Msg) and a help text (_Info). These are const, so
        /// their texts are copied into every assembly that uses them. A changed text reaches
        /// another assembly only when that assembly is rebuilt.
        /// </summary>
        public const string useHTTPS = "useHTTPS";
        public const string useHTTPS_Msg = "Enable SSL";
        public const string useHTTPS_Info = "Disable on standard HTTP Link";

        public const string IPIDTag = "IPIDTag";
        public const string IPIDTag_Msg = "Port";
        public const string IPIDTag_Info = "Port of the HTTP server on this processor (127.0.0.1)";

        public const string bearerToken = "bearerToken";
        public const string bearerToken_Msg = "Bearer Token";
        public const string bearerToken_Info = "Will use over Basic if both populated (config only)";

        public const string username = "username";
        public const string username_Msg = "Basic Authorization Username";
        public const string username_Info = "Used for Basic Authentication (config only)";

        public const string password = "password";
        public const string password_Msg = "Basic Authorization Password";
        public const string password_Info = "Used for Basic Authentication (config only)";

        public const string versionText = "versionText";
        public const string versionText_Msg = "Display Name";
        public const string versionText_Info = "Name shown for this extension";
        public const string versionText_Default = "HTTP Get";

        public const string statusText = "statusText";
        public const string statusText_Msg = "Display Icon";
        public const string statusText_Info = "Icon shown for this extension";
        public const string statusText_Default = "Default";

        public const string command = "command";
        public const string userFeedback = "userFeedback";
        public const string hasError = "hasError";
        public const string version = "version";
        public const string findError = "NO";

        /// <summary>
        /// This is not the same constant as Constants.adminLogin below. The short name adminLogin
        /// here means this one.
        /// </summary>
        public const string adminLogin = "GenericUI";
        public const string adminAllowed = "~ENABLED~";
        public const string adminDenied = "~DISABLED~";

        /// <summary>
        /// Inside SOLNOTECAttribute the name Constants means this nested class and hides the
        /// namespace-level Constants. From within it, initialInfo must be reached as
        /// SOLNOTEC.SDK.Extension.Constants.initialInfo.
        /// </summary>
        public static class Constants
        {
            public const string adminLogin = "Wildcard";
        }
    }

    /// <summary>Step ids the configuration only acknowledges.</summary>
    public static class Constants
    {
        public const string initialInfo = "##NoStepId";
    }

    /// <summary>Console texts of the registration steps.</summary>
    public static class SOLNOTECRegister
    {
        public static class Config { public const string Started = "Register Configuration"; }
        public static class Props { public const string Started = "Register Properties"; }
        public static class Actions { public const string Started = "Register Actions"; }
        public static class Events { public const string Started = "Register Events"; }
    }

    /// <summary>The extension's debug prefix, licence id, UI name and help link.</summary>
    public static class SOLNOTECAuthorization
    {
        public const string debugPrefix = "Wildcard HTTP Get:";
        public const string licenseKey = "wildcardhttpget";
        public const string ui = "UiDefinition";
        public const string URL = "https://vendor.example";
    }
}
