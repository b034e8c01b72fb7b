using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The names Platform.cs gives the base's own state: the configuration reader (_io is the io
    /// the base updates on every apply), its attributes (the ones the licence check reads), the
    /// step's errors, the paired extensions and the sub-controllers.
    /// </summary>
    public partial class CPLLCSDKPlatform
    {
        protected DataDrivenConfigurationControllerArgs _conf { get { return dccArgs; } set { dccArgs = value; } }
        protected CPLLCIO _io { get { return io; } set { io = value; } }
        protected Dictionary<string, ICPLLCAttribute> _attr { get { return configurationAttributes; } }
        protected Dictionary<string, string> _errors { get { return loggerReturn; } }
        protected Dictionary<string, IPlatformExtension> _pair { get { return extensions; } }
        protected List<ConfigurableDriverEntity> _devices { get { return subs; } }

        /// <summary>The configuration the host applies the platform's settings through.</summary>
        public DataDrivenConfigurationController ConfigurationController { get { return configController; } }
        protected DataDrivenConfigurationController _config { get { return configController; } set { configController = value; } }

        protected DriverImplementationResources getResources() { return resources; }
        protected DriverControllerCreationArgs getCreationArgs() { return args; }
        protected bool hasConsoleCommands() { return isTesting(); }

        /// <summary>
        /// Hands the sub-controllers marked for removal to the host (at once when forced, else
        /// with the next publish).
        /// </summary>
        protected void ForceRemovals(bool force)
        {
            if (!force) return;
            UpdateSubControllers(subs, removedSubId);
            removedSubId.Clear();
        }
    }
}
