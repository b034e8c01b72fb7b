/*
 * Acts as the root driver entity that owns the licence, the configuration input and every paired
 * extension. The constructor stores the SDK arguments and device, binds the licence, and enables
 * logging only in test mode. establishPairedDevice wires an extension to the platform's events,
 * registers it as a sub-controller and as a managed device, links it and stores it by device ID.
 * onEnd then publishes the sub-controller list and the managed-device property.
 * ApplyConfigurationItems resets ConfigErrors on each pass, the invalid helpers add at most one
 * entry per key, and handleApplyConfigurationItemsReturn turns the collected entries into the SDK
 * error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

using SOLNOTEC.Support;
using SOLNOTEC.License;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPlatform: ReflectedAttributeDriverEntity, IPlatform
    {
        private bool _testing;
        private LicenseKey _license = new LicenseKey(Assembly.GetExecutingAssembly(), 60);
        /// <summary>
        /// Holds one ConfigurableDriverEntity per paired extension; onEnd hands it to
        /// UpdateSubControllers together with RemovedSubControllers.
        /// </summary>
        internal List<ConfigurableDriverEntity> SubControllers = new List<ConfigurableDriverEntity>();
        internal List<string> RemovedSubControllers = new List<string>();
        /// <summary>
        /// Keyed by the device ID; filterPairedDevice tests this map, and Dictionary.Add throws if
        /// an ID is added twice.
        /// </summary>
        private Dictionary<string, IPlatformExtension> _pairedDevices = new Dictionary<string, IPlatformExtension>();
        private DataDrivenConfigurationController _dataController;
        private SOLNOTECBaseDevice _device;
        /// <summary>
        /// Keyed by each extension's ControllerId and published as platform:managedDevices.
        /// </summary>
        private IDictionary<string, Definitions.PlatformManagedDevice> _managedDevices = new Dictionary<string, Definitions.PlatformManagedDevice>();
        private string _directory;
        private string _debugPrefix;
        private string _label;
        private bool _enabled = true;
        private string _licenseID;
        private Dictionary<string, ICPLLCAttribute> _configAttributes = new Dictionary<string, ICPLLCAttribute>();
        private DriverControllerCreationArgs _driverArgs;
        private DriverImplementationResources _driverResources;
        private DataDrivenConfigurationControllerArgs _controllerArgs;
        private CPLLCIO _configIO;
        private SOLNOTECLogger _logger = new SOLNOTECLogger();
        /// <summary>
        /// Replaced by a new dictionary at the start of every ApplyConfigurationItems call, so the
        /// invalid helpers must run after that call or they find no dictionary.
        /// </summary>
        private Dictionary<string, string> _configErrors;

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device) : base(p.ci(-1731072785))
        {
            DriverArgs = args;
            DriverResources = resources;
            // Device is set before DebugPrefix and establishLicense, which both read it.
            Device = device;
            DebugPrefix = Device.debugPrefix;
            // IsTestMode is still false while establishLicense runs, so that method's console line
            // is not logged.
            establishLicense();
            ControllerArgs = DataDrivenConfigurationControllerArgs.FromResources(DriverArgs, DriverResources, this.ControllerId);
            IsTestMode = CPLLCIO.isTesting();
            if (IsTestMode)
            {
                // The logger is started, and its output routed to printMessage, only in test mode.
                Logger.Start();
                Logger.displayMessage += printMessage;
            }
            onConsole(string.Format(p.ci(-1731072797), IsTestMode));
            onConsole(p.ci(-1731072807));
            this.Directory = args.DriverDataDirectoryPath;
        }

        public event sendBool onPlatformLicense;

        public event sendBool onPlatformDebug;

        public event sendNothing onPlatformDisconnect;

        internal LicenseKey PlatformLicense { get => _license; set => _license = value; }
        internal bool IsTestMode { get => _testing; set => _testing = value; }
        internal Dictionary<string, IPlatformExtension> PairedDevices { get => _pairedDevices; set => _pairedDevices = value; }
        internal DataDrivenConfigurationController DataController { get => _dataController; set => _dataController = value; }
        public SOLNOTECBaseDevice Device { get => _device; set => _device = value; }

        [EntityProperty(Id = "platform:managedDevices")]
        public IDictionary<string, Definitions.PlatformManagedDevice> ManagedDevices { get => _managedDevices; set => _managedDevices = value; }

        public string Directory { get => _directory; set => _directory = value; }
        internal string DebugPrefix { get => _debugPrefix; set => _debugPrefix = value; }
        internal string Label { get => _label; set => _label = value; }
        internal bool Enabled { get => _enabled; set => _enabled = value; }
        internal string LicenseID { get => _licenseID; set => _licenseID = value; }
        internal Dictionary<string, ICPLLCAttribute> ConfigAttributes { get => _configAttributes; set => _configAttributes = value; }
        internal DriverControllerCreationArgs DriverArgs { get => _driverArgs; set => _driverArgs = value; }
        internal DriverImplementationResources DriverResources { get => _driverResources; set => _driverResources = value; }
        internal DataDrivenConfigurationControllerArgs ControllerArgs { get => _controllerArgs; set => _controllerArgs = value; }
        internal CPLLCIO ConfigIO { get => _configIO; set => _configIO = value; }
        internal SOLNOTECLogger Logger { get => _logger; set => _logger = value; }
        internal Dictionary<string, string> ConfigErrors { get => _configErrors; set => _configErrors = value; }

        /// <summary>
        /// Always raises onPlatformDebug with false, and only when a handler is attached.
        /// </summary>
        protected virtual void handleDebug()
        {
            if (onPlatformDebug != null)
            {
                onPlatformDebug(false);
            }
        }

        protected virtual void handleDisconnect()
        {
            if (onPlatformDisconnect != null)
            {
                onPlatformDisconnect();
            }
        }

        public override void Dispose()
        {
            onConsole(p.ci(-1731072844));
            base.Dispose();
        }

        protected void establishLicense()
        {
            onConsole(string.Format(p.ci(-1731072869), PlatformLicense.isLicensed));
            // The ID is set before licenseChanged is subscribed, so later licence changes reach
            // the paired extensions through licenseChanged.
            PlatformLicense.setID(this.Device.licenseKey);
            PlatformLicense.onLicensed += licenseChanged;
        }

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format(p.ci(-1731072642), stepId, action));
            // A fresh error dictionary is created even for the step that returns early.
            ConfigErrors = new Dictionary<string, string>();
            if (stepId == p.ci(-1731084672))
            {
                return null;
            }
            // Values are pushed into ConfigIO first so that the licence lookup below reads this
            // pass's values.
            ConfigIO.Update(values);
            // If the licence attribute is registered, the licence ID is re-read only when that
            // attribute reports Changed; if it is not registered, the licence is ignored.
            if (ConfigAttributes.ContainsKey(p.ci(-1731097761)))
            {
                if (ConfigAttributes[p.ci(-1731097761)].Changed)
                {
                    LicenseID = ConfigIO.getString(p.ci(-1731097761));
                    PlatformLicense.Changed(LicenseID);
                }
            }
            else
            {
                PlatformLicense.ignoreLicense();
            }
            // Always reports no errors; subclasses return handleApplyConfigurationItemsReturn to
            // surface ConfigErrors.
            return null;
        }

        protected bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            onConsole(p.ci(-1731072735));
            onConsole(string.Format(p.ci(-1731072718), device));
            onConsole(p.ci(-1731072741));
            // Returns true when the device ID is already paired, which lets a caller avoid the
            // duplicate-key throw in establishPairedDevice.
            return PairedDevices.ContainsKey(device.ID);
        }

        /// <summary>
        /// The paired object must also be a ReflectedAttributeDriverEntity and an IPlatformDevice,
        /// or the casts below throw InvalidCastException. A repeated ControllerId or device ID
        /// makes the Add calls throw.
        /// </summary>
        protected void establishPairedDevice(IPlatformExtension paired, SOLNOTECBaseDevice device, Definitions.DeviceUxCategory ux)
        {
            // add handlers for important events.
            onPlatformLicense += paired.onLicenseStateChanged;
            // These handlers are added on top of the private ones the extension's own constructor
            // subscribed to the same platform events.
            onPlatformDebug += paired.onDebuggingStateChange;
            onPlatformDisconnect += paired.onPlatformDisconnect;
            ReflectedAttributeDriverEntity entity = (ReflectedAttributeDriverEntity)paired;
            IPlatformDevice platformDevice = (IPlatformDevice)paired;
            // add child items
            ConfigurableDriverEntity item = new ConfigurableDriverEntity(entity.ControllerId, entity, platformDevice.ConfigurationController);
            SubControllers.Add(item);
            // add to managed items too
            Definitions.PlatformManagedDevice managed = new Definitions.PlatformManagedDevice(ux, device.Name, device.Manufacturer, device.Model, device.SerialNumber);
            this.ManagedDevices.Add(entity.ControllerId, managed);

            // add logging if in testing
            if (IsTestMode)
            {
                paired.onExtensionConsole += onConsole;
            }
            // add default error handling
            paired.onExtensionException += onException;
            // start the device
            paired.isTesting = IsTestMode;
            paired.isLicensed = PlatformLicense.isLicensed;
            paired.Link();
            // store dictionary
            PairedDevices.Add(device.ID, paired);
            onConsole(string.Format(p.ci(-1731072539), device));
        }

        protected void onEnd()
        {
            // Publishes the sub-controller list to the SDK, then sends the managed-device map as a
            // property change.
            onConsole(string.Format(p.ci(-1731072572), SubControllers.Count));
            UpdateSubControllers(SubControllers, RemovedSubControllers);
            NotifyPropertyChanged(p.ci(-1731072603), CreateValueForEntries(ManagedDevices));
        }

        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            try
            {
                onConsole(string.Format(p.ci(-1731072629), PlatformLicense.isLicensed, device.ID));
                // The update goes out only while licensed and only for a paired device ID; an
                // exception is logged and not rethrown.
                if (PlatformLicense.isLicensed && PairedDevices.ContainsKey(device.ID))
                {
                    PairedDevices[device.ID].Update();
                }
            }
            catch (Exception ex)
            {
                onException(p.ci(-1731072392), ex);
            }
        }

        protected void invalidIPAddress()
        {
            onConsole(p.ci(-1731072424));
            // Repeated calls in one configuration pass add nothing, so each error key appears at
            // most once; the same holds for the helpers below.
            if (ConfigErrors.ContainsKey(p.ci(-1731072464)))
            {
                return;
            }
            ConfigErrors.Add(p.ci(-1731072464), p.ci(-1731072512));
        }

        protected void invalidUsernamePassword()
        {
            onConsole(p.ci(-1731072279));
            if (ConfigErrors.ContainsKey(p.ci(-1731072296)))
            {
                return;
            }
            ConfigErrors.Add(p.ci(-1731072296), p.ci(-1731072337));
        }

        protected void invalidToken()
        {
            onConsole(p.ci(-1731072374));
            if (ConfigErrors.ContainsKey(p.ci(-1731072154)))
            {
                return;
            }
            ConfigErrors.Add(p.ci(-1731072154), p.ci(-1731072134));
        }

        protected void invalidURL()
        {
            onConsole(p.ci(-1731072186));
            if (ConfigErrors.ContainsKey(p.ci(-1731072224)))
            {
                return;
            }
            ConfigErrors.Add(p.ci(-1731072224), p.ci(-1731072198));
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            onConsole(string.Format(p.ci(-1731092215), ConfigErrors.Count));
            // With no entries it returns null; with two entries it returns both, and the message
            // is the first value the dictionary yields.
            return ConfigErrors.Count <= 0 ? null : new ConfigurationItemErrors(ConfigErrors, ConfigErrors.Values.ToList()[0]);
        }

        protected void onConsole(string message)
        {
            if (!IsTestMode)
            {
                return;
            }
            Logger.Log(message);
        }

        /// <summary>
        /// Errors reach the console only in test mode through onError, but ErrorLog records them in
        /// every mode.
        /// </summary>
        protected void onException(string area, Exception ex)
        {
            onError(area + p.ci(-1731096188) + ex.Message);
            ErrorLog.Error(area + p.ci(-1731096188) + ex.Message);
        }

        protected void onError(string message)
        {
            // Writes three console lines: the message sits between two identical lines built from
            // the same prefix pieces.
            onConsole(p.ci(-1731076958) + DebugPrefix + p.ci(-1731076755));
            onConsole(p.ci(-1731076958) + DebugPrefix + p.ci(-1731096188) + message);
            onConsole(p.ci(-1731076958) + DebugPrefix + p.ci(-1731076755));
        }

        private void printMessage(string message)
        {
            CrestronConsole.PrintLine(DebugPrefix + p.ci(-1731096188) + message);
        }

        private void licenseChanged()
        {
            // Listeners on onPlatformLicense are told first; then every paired extension has its
            // flag set and onLicenseStateChanged called directly.
            onConsole(string.Format(p.ci(-1731072252), PlatformLicense.isLicensed));
            if (onPlatformLicense != null)
            {
                onPlatformLicense(PlatformLicense.isLicensed);
            }
            if (PlatformLicense.isLicensed)
            {
                onConsole(p.ci(-1731076958) + DebugPrefix + p.ci(-1731072013));
            }
            else
            {
                onError(p.ci(-1731076958) + DebugPrefix + p.ci(-1731072034));
            }
            foreach (KeyValuePair<string, IPlatformExtension> pair in PairedDevices)
            {
                pair.Value.isLicensed = PlatformLicense.isLicensed;
                pair.Value.onLicenseStateChanged(PlatformLicense.isLicensed);
            }
        }
    }
}
