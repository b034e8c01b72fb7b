namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECAction
    {
        /// <summary>
        /// The names of a command's value and transition-time parameters, as 033's light commands take them.
        /// </summary>
        public const string ValueKey = "value";
        public const string TimeKey = "time";
    }
}
