namespace SOLNOTEC.Support
{
    /// <summary>
    /// The bearer-token header under the spelling 037's Pharos client calls (AddBearerAuthentication).
    /// </summary>
    public partial class SOLNOTECHttp
    {
        public void AddBearerAuthentication(string token)
        {
            AddBearerAuthetication(token);
        }
    }
}
