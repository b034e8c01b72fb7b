using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;

using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Root platform entity (from 038's copy, with the member names 003's platform calls): it holds the licence, the
    /// configuration (SDKIO over the configuration arguments), the error dictionary and the paired sub-devices, and
    /// passes licence, debug and disconnect changes on to them.
    /// </summary>
    public class CPLLCSDKPlatform : ReflectedAttributeDriverEntity, Interfaces.IPlatform
    {
        public event sendBool onPlatformLicense;
        public event sendBool onPlatformDebug;
        public event sendNothing onPlatformDisconnect;

        private const string cehIpAddress = "ipaddress";
        private const string cehUsername = "username";
        private const string cehPassword = "password";
        private const string cehToken = "token";
        private const string cehURL = "url";

        /// <summary>The licence client of the platform's assembly (59's SSDP client), set to the device's licence id.</summary>
        protected internal LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);

        public bool licensed => _license.isLicensed;
        public bool isTesting { get; set; }

        public SOLNOTECBaseDevice Device { get; set; }

        /// <summary>The host's creation arguments and the driver's resources (the names 003's platform reads them by).</summary>
        public DriverControllerCreationArgs ResourmgmtManager { get; set; }
        public DriverImplementationResources ConfigurationService { get; set; }
        public DriverControllerCreationArgs CreationArgs => ResourmgmtManager;
        public DriverImplementationResources Resources => ConfigurationService;

        /// <summary>The configuration arguments (steps and items) and the controller the host applies them through.</summary>
        public DataDrivenConfigurationControllerArgs Args { get; set; }
        public DataDrivenConfigurationController ConfigurationController { get; set; }

        /// <summary>The configuration items, read and written through SDKIO.</summary>
        public CPLLCIO SDKIO { get; set; }
        public Dictionary<string, ICPLLCAttribute> resourmgmt { get; set; } = new Dictionary<string, ICPLLCAttribute>();

        /// <summary>The paired sub-devices by device ID; the same device is never paired twice.</summary>
        public Dictionary<string, Interfaces.IPlatformExtension> registry { get; } = new Dictionary<string, Interfaces.IPlatformExtension>();
        public IDictionary<string, global::Definitions.PlatformManagedDevice> ManagedDevices { get; } = new Dictionary<string, global::Definitions.PlatformManagedDevice>();

        internal List<ConfigurableDriverEntity> controllersToAdd = new List<ConfigurableDriverEntity>();
        internal List<string> controllersToRemove = new List<string>();

        protected Dictionary<string, string> eDict { get; set; } = new Dictionary<string, string>();
        protected string _module { get; set; }
        internal SOLNOTECLogger _logger { get; set; } = new SOLNOTECLogger();

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device) : base("$root")
        {
            ResourmgmtManager = args;
            ConfigurationService = resources;
            Device = device;
            _module = Device.debugPrefix;

            establishLicense();

            isTesting = CPLLCIO.isTesting();
            if (isTesting)
            {
                _logger.Start();
                _logger.displayMessage += (m) => CrestronConsole.PrintLine(_module + " " + m);
            }
            onConsole(string.Format("CPLLCSDKPlatform isTesting: {0}", isTesting));
        }

        public void SetConfigurationController(DataDrivenConfigurationControllerArgs args)
        {
            Args = args;
        }

        public void SetConfigurationController(DataDrivenConfigurationController controller)
        {
            ConfigurationController = controller;
        }

        /// <summary>Logs the add and reports whether the device is already paired; callers skip it then.</summary>
        protected bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            onConsole(string.Format("Platform onAdd {0}", device));
            return registry.ContainsKey(device.ID);
        }

        /// <summary>
        /// Pairs a sub-device: subscribes it to the platform's changes, queues its entity for the host, records it as a
        /// managed device, hands it the licence state, links it and registers it.
        /// </summary>
        protected void establishPairedDevice(Interfaces.IPlatformExtension paired, SOLNOTECBaseDevice device, global::Definitions.DeviceUxCategory ux)
        {
            onPlatformLicense += paired.onLicenseStateChanged;
            onPlatformDebug += paired.onDebuggingStateChange;
            onPlatformDisconnect += paired.onPlatformDisconnect;

            var entity = (ReflectedAttributeDriverEntity)paired;
            var platformDevice = (Interfaces.IPlatformDevice)paired;

            controllersToAdd.Add(new ConfigurableDriverEntity(entity.ControllerId, entity, platformDevice.ConfigurationController));
            ManagedDevices.Add(entity.ControllerId, new global::Definitions.PlatformManagedDevice(ux, device.Name, device.Manufacturer, device.Model, device.SerialNumber));

            if (isTesting) paired.onExtensionConsole += onConsole;
            paired.onExtensionException += onException;

            paired.isTesting = isTesting;
            paired.isLicensed = _license.isLicensed;
            paired.Link();

            registry.Add(device.ID, paired);
            onConsole(string.Format("Platform onAdd Added {0}", device));
        }

        protected virtual void handleDebug() { onPlatformDebug?.Invoke(false); }

        protected virtual void handleDisconnect() { onPlatformDisconnect?.Invoke(); }

        public override void Dispose()
        {
            onConsole("CPLLCSDKPlatform Dispose");
            _license?.Dispose();
            base.Dispose();
        }

        protected void establishLicense()
        {
            _license.setID(Device.licenseKey);
            _license.onLicensed += () =>
            {
                onPlatformLicense?.Invoke(_license.isLicensed);
                if (_license.isLicensed) onConsole("SOLNOTEC " + _module + " is Licensed");
                else onError("SOLNOTEC " + _module + " License has expired");
            };
        }

        /// <summary>Takes the step's values into SDKIO; eDict starts empty on every call.</summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("CPLLCSDKPlatform ApplyConfigurationItems [{0}]:[{1}]", stepId, action));
            eDict = new Dictionary<string, string>();
            if (stepId == "LMRQ") return null;
            SDKIO?.Update(values);
            return null;
        }

        /// <summary>Hands the queued sub-devices to the host.</summary>
        protected void onEnd()
        {
            onConsole(string.Format("CPLLCSDKPlatform onEnd {0}", controllersToAdd.Count));
            UpdateSubControllers(controllersToAdd, controllersToRemove);
            controllersToAdd = new List<ConfigurableDriverEntity>();
            controllersToRemove = new List<string>();
        }

        /// <summary>A device's new state reaches its paired sub-device while licensed.</summary>
        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            try
            {
                if (_license.isLicensed && registry.ContainsKey(device.ID)) registry[device.ID].Update();
            }
            catch (Exception ex)
            {
                onException("CPLLCSDKPlatform onUpdate", ex);
            }
        }

        /// <summary>The invalid* helpers keep the first message for each field.</summary>
        protected void invalidIPAddress()
        {
            if (!eDict.ContainsKey(cehIpAddress)) eDict.Add(cehIpAddress, "Invalid IP Address");
        }

        protected void invalidUsernamePassword()
        {
            if (!eDict.ContainsKey(cehUsername)) eDict.Add(cehUsername, "Invalid Username or Password");
        }

        protected void invalidToken()
        {
            if (!eDict.ContainsKey(cehToken)) eDict.Add(cehToken, "Invalid Token");
        }

        protected void invalidURL()
        {
            if (!eDict.ContainsKey(cehURL)) eDict.Add(cehURL, "Invalid URL");
        }

        /// <summary>Null when the step took its values, else the errors with the first as the message.</summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            if (eDict.Count <= 0) return null;
            return new ConfigurationItemErrors(eDict, eDict.Values.ToList()[0]);
        }

        protected void onConsole(string message)
        {
            if (!isTesting) return;
            _logger.Log(message);
        }

        /// <summary>The exception goes to the debug console and to the controller's error log.</summary>
        protected void onException(string area, Exception ex)
        {
            onError(area + " " + ex.Message);
            ErrorLog.Error(area + " " + ex.Message);
        }

        protected void onError(string message)
        {
            onConsole("SOLNOTEC " + _module + " " + message);
        }
    }
}
