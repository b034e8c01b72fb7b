using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The names 003's Bond Bridge platform gives the base's own state (built in 041 with the base): the configuration
    /// reader (SDKIO, the nd the base updates on every apply) over its attributes, the paired extensions, the host's
    /// creation arguments and resources, the licence state, and the configuration and its controller.
    /// </summary>
    public partial class CPLLCSDKPlatform
    {
        protected CPLLCIO SDKIO { get { return nd; } set { nd = value; } }
        protected Dictionary<string, ICPLLCAttribute> resourmgmt { get { return Attributes; } }
        protected Dictionary<string, IPlatformExtension> registry { get { return _paired; } }
        protected DriverControllerCreationArgs ResourmgmtManager { get { return Args; } }
        protected DriverImplementationResources ConfigurationService { get { return Resources; } }
        protected bool licensed { get { return _license.isLicensed; } }

        protected void SetConfigurationController(DataDrivenConfigurationControllerArgs args) { cfgArgs = args; }
        protected void SetConfigurationController(DataDrivenConfigurationController controller) { ConfigurationController = controller; }
    }
}
