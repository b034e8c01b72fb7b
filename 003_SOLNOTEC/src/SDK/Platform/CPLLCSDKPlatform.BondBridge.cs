using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The names 003's Bond Bridge platform gives the base's own state (built in 041 with the base): the configuration
    /// reader (SDKIO, the nd the base updates on every apply), the paired extensions, the licence state, and the
    /// configuration and its controller.
    /// </summary>
    public partial class CPLLCSDKPlatform
    {
        protected CPLLCIO SDKIO { get { return nd; } set { nd = value; } }
        protected Dictionary<string, IPlatformExtension> registry { get { return _paired; } }
        protected bool licensed { get { return _license.isLicensed; } }

        protected void SetConfigurationController(DataDrivenConfigurationControllerArgs args) { cfgArgs = args; }
        protected void SetConfigurationController(DataDrivenConfigurationController controller) { ConfigurationController = controller; }
    }
}
