using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A wildcard light: a paired light standing for a placeholder ("WildCard", ID 0000n) that
    /// multi-channel feedback for its zone is routed to.
    /// </summary>
    public class CPLLCSDKLightWildcard : CPLLCSDKPairedLight
    {
        public CPLLCSDKLightWildcard(CPLLCSDKPlatform owner, SOLNOTECLightDevice device) : base(owner, device, false)
        {
        }
    }
}
