namespace SOLNOTEC.Support
{
    public partial class SOLNOTECHttp
    {
        /// <summary>
        /// A secret as a log line may show it: every character starred but the last <paramref name="shown"/> ones
        /// (all starred when it is no longer than that). Mask("b0nd5e1f", 4) gives "****5e1f".
        /// </summary>
        public static string Mask(string secret, int shown)
        {
            if (string.IsNullOrEmpty(secret)) return string.Empty;
            if (secret.Length <= shown) return new string('*', secret.Length);
            return new string('*', secret.Length - shown) + secret.Substring(secret.Length - shown);
        }
    }
}
