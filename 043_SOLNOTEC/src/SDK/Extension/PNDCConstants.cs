namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The tile's properties as the PND extension names them: its UI definition, the status message ("auto" while
    /// disabled) and the state shown as the page title once it is ready.
    /// </summary>
    public static class PNDCConstants
    {
        public const string PROP_PNDC_UI    = "extension:uiDefinition";
        public const string PROP_PNDC_MSG   = "mainStatus";
        public const string PROP_PNDC_STATE = "mainTitle";

        public const string STR_READY = "Ready";
    }

    /// <summary>
    /// Ids of the configuration steps an extension may add besides the main one.
    /// </summary>
    public static class SOLNOTECOptionalStep
    {
        public const string SCREEN = "Screen";
    }
}
