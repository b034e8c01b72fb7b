using SOLNOTEC.Device.TalviVex;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A wildcard motor: a paired motor standing for a placeholder ("WildCard", ID 0000n) that
    /// multi-channel feedback for its zone is routed to.
    /// </summary>
    public class CPLLCCSMotorWildcard : Motor.CPLLCCSPairedMotor
    {
        public CPLLCCSMotorWildcard(CPLLCSDKPlatform owner, CsMotor device) : base(owner, device, false)
        {
        }
    }
}
