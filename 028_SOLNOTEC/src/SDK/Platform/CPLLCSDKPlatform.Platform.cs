using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The names 028's and 037's platforms give the base's own state: the configuration reader (_io is the nd
    /// the base updates on every apply), its attributes (the ones the licence check reads), the step's errors,
    /// the paired extensions and the sub-controllers.
    /// </summary>
    public partial class CPLLCSDKPlatform
    {
        protected DataDrivenConfigurationControllerArgs _conf { get { return cfgArgs; } set { cfgArgs = value; } }
        protected CPLLCIO _io { get { return nd; } set { nd = value; } }
        protected Dictionary<string, ICPLLCAttribute> _attr { get { return Attributes; } }
        protected Dictionary<string, string> _errors { get { return eDict; } }
        protected Dictionary<string, IPlatformExtension> _pair { get { return _paired; } }
        protected List<ConfigurableDriverEntity> _devices { get { return controllersToAdd; } }
        protected DataDrivenConfigurationController _config { get { return ConfigurationController; } set { ConfigurationController = value; } }

        protected DriverImplementationResources getResources() { return Resources; }
        protected DriverControllerCreationArgs getCreationArgs() { return Args; }
        protected bool hasConsoleCommands() { return isTesting; }

        /// <summary>
        /// Hands the sub-controllers marked for removal to the host (at once when forced, else
        /// with the next publish).
        /// </summary>
        protected void ForceRemovals(bool force)
        {
            if (!force) return;
            UpdateSubControllers(controllersToAdd, controllersToRemove);
            controllersToRemove.Clear();
        }
    }
}
