using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The host's creation arguments and resources under the names the outlet entity hands to its base, and the
    /// licence client's end.
    /// </summary>
    public partial class CPLLCSDKPlatform
    {
        internal DriverControllerCreationArgs driver { get { return args; } }
        internal DriverImplementationResources interfaceEntity { get { return resources; } }

        /// <summary>The host removes the driver: the licence client stops.</summary>
        public override void Dispose()
        {
            license.Dispose();
        }
    }
}
