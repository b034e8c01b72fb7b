namespace SOLNOTEC.SDK
{
    /// <summary>Typed views of the properties kept in an extension's Properties.</summary>
    public static class ICPLLCPropertyExtensions
    {
        /// <summary>The property as the string property it is.</summary>
        public static SOLNOTECProperty<string> asString(this ICPLLCProperty property)
        {
            return (SOLNOTECProperty<string>)property;
        }
    }
}
