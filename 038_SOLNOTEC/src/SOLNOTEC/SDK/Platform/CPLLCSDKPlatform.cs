/*
 * Acts as the root driver entity "$root" that owns the licence, the configuration arguments and
 * the paired extension devices. The constructor builds the licence, hooks its change notice, and
 * prepares the configuration arguments. It turns on console logging only when the assembly is in
 * testing mode. establishPairedDevice wires in each paired device: it subscribes the device to the
 * platform events, queues its controller, records it as a managed device and links it. onEnd then
 * publishes the queue and the managed-device list. Configuration applies reset eDict, feed values
 * through nd and handle the licence key. The invalid helpers collect errors that
 * handleApplyConfigurationItemsReturn turns into the reply.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;

using SOLNOTEC.BaseClass;

using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Platform
{
    public partial class CPLLCSDKPlatform : ReflectedAttributeDriverEntity, SOLNOTEC.SDK.Platform.Interfaces.IPlatform
    {
        #region Events

        /// <summary>
        /// Each extension passed to establishPairedDevice is subscribed to these three events.
        /// </summary>
        public event sendBool onPlatformLicense;
        public event sendBool onPlatformDebug;
        public event sendNothing onPlatformDisconnect;

        #endregion

        #region Constants and Variables
        /// <summary>
        /// These are the keys under which the invalid helpers store errors in eDict, so each kind
        /// is reported at most once per apply.
        /// </summary>
        private const string cehIpAddress = "ipaddress";
        private const string cehUsername = "username";
        private const string cehPassword = "password";
        private const string cehToken = "token";
        private const string cehURL = "url";

        #endregion

        #region Properties
        /// <summary>
        /// The licence is built with the value 60 at the start of the constructor, from the platform's own
        /// assembly (this base is built once, in 041), so establishLicense can hook it straight away.
        /// </summary>
        internal LicenseKey _license { get; set; }

        /// <summary>
        /// Set in the constructor from the assembly. It gates all console logging and is copied to
        /// each paired extension.
        /// </summary>
        internal Boolean isTesting { get; set; }

        public DataDrivenConfigurationController ConfigurationController { get; set; }

        public SOLNOTECBaseDevice Device { get; set; }

        /// <summary>
        /// establishPairedDevice appends here, and onEnd hands the list to UpdateSubControllers
        /// together with controllersToRemove.
        /// </summary>
        internal List<ConfigurableDriverEntity> controllersToAdd = new List<ConfigurableDriverEntity>();

        internal List<string> controllersToRemove = new List<string>();

        /// <summary>
        /// Keyed by device ID. Dictionary.Add throws on a repeated ID, and filterPairedDevice lets
        /// callers check for that first.
        /// </summary>
        internal Dictionary<string, SOLNOTEC.SDK.Platform.Interfaces.IPlatformExtension> _paired { get; set; } = new Dictionary<string, SOLNOTEC.SDK.Platform.Interfaces.IPlatformExtension>();

        public string Directory { get; set; }

        /// <summary>
        /// Published as the "platform:managedDevices" entity property and keyed by controller id.
        /// onEnd sends its current contents.
        /// </summary>
        [EntityProperty(Id = "platform:managedDevices")]
        public IDictionary<string, Definitions.PlatformManagedDevice> ManagedDevices { get; set; } = new Dictionary<string, Definitions.PlatformManagedDevice>();

        internal String _module { get; set; }
        internal String _licenseID { get; set; }
        internal String _licenseKey { get; set; }
        internal Boolean _firstTime { get; set; } = true;

        internal DriverControllerCreationArgs Args { get; set; }
        internal DriverImplementationResources Resources { get; set; }
        internal DataDrivenConfigurationControllerArgs cfgArgs { get; set; }

        internal CPLLCIO nd { get; set; }
        /// <summary>
        /// Replaced by a new empty dictionary at the start of every ApplyConfigurationItems call.
        /// The invalid helpers and handleApplyConfigurationItemsReturn therefore need that call to
        /// have run first.
        /// </summary>
        internal Dictionary<string, String> eDict { get; set; }

        internal Dictionary<string, ICPLLCAttribute> Attributes { get; set; } = new Dictionary<string, ICPLLCAttribute>();

        internal SOLNOTECLogger _logger { get; set; } = new SOLNOTECLogger();

        #endregion

        #region Paired Functions
        /// <summary>
        /// Logs the device, then answers whether its ID is already in _paired.
        /// </summary>
        protected Boolean filterPairedDevice(SOLNOTECBaseDevice device)
        {
            onConsole("^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
            onConsole(string.Format("Platform onAdd {0}", device.ToString()));
            onConsole("^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
            return _paired.ContainsKey(device.ID);
        }

        /// <summary>
        /// paired must also be a ReflectedAttributeDriverEntity and an IPlatformDevice, or the
        /// casts below throw InvalidCastException.
        /// </summary>
        protected void establishPairedDevice(SOLNOTEC.SDK.Platform.Interfaces.IPlatformExtension paired, SOLNOTECBaseDevice device, Definitions.DeviceUxCategory ux)
        {

            onPlatformLicense += paired.onLicenseStateChanged;
            onPlatformDebug += paired.onDebuggingStateChange;
            onPlatformDisconnect += paired.onPlatformDisconnect;

            var entity = (ReflectedAttributeDriverEntity)paired;
            var platformDevice = (SOLNOTEC.SDK.Platform.Interfaces.IPlatformDevice)paired;

            // The controller is only queued here. It is handed on when onEnd calls
            // UpdateSubControllers.
            var cDevice = new ConfigurableDriverEntity(entity.ControllerId, entity, platformDevice.ConfigurationController);
            controllersToAdd.Add(cDevice);
            var managedDevice = new Definitions.PlatformManagedDevice(ux, device.Name, device.Manufacturer, device.Model, device.SerialNumber);
            ManagedDevices.Add(entity.ControllerId, managedDevice);

            if (isTesting) paired.onExtensionConsole += onConsole;
            paired.onExtensionException += onException;

            // The extension gets the current testing flag and licence state before Link runs, so
            // Link already sees them.
            paired.isTesting = isTesting;
            paired.isLicensed = _license.isLicensed;
            paired.Link();

            // Recorded last, after Link, so onUpdate forwards to the extension only once it is
            // linked.
            _paired.Add(device.ID, paired);
            onConsole(string.Format("Platform onAdd Added {0}", device.ToString()));
        }
        #endregion

        /// <summary>
        /// "$root" is passed to the base constructor. Device must be set before establishLicense,
        /// which reads Device.licenseKey.
        /// </summary>
        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device) : base("$root")
        {
            this.Args = args;
            this.Resources = resources;
            this.Device = device;
            _module = this.Device.debugPrefix;

            _license = new LicenseKey(GetType().Assembly, 60);

            // isTesting is still false at this point, so the log line in establishLicense is not
            // written.
            establishLicense();

 

            // Built from the creation args, the resources and this entity's ControllerId.
            cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(Args, Resources, ControllerId);

            isTesting = CPLLCIO.isTesting(GetType().Assembly);

            // In testing the logger starts, and each of its messages is printed to the Crestron
            // console prefixed with the device's debugPrefix.
            if (isTesting == true)
            {
                _logger.Start();
                _logger.displayMessage += (m) =>
                {
                    CrestronConsole.PrintLine(_module + " " + m);
                };
            }
            onConsole(string.Format("CPLLCSDKPlatform isTesting: {0}", isTesting.ToString()));
            onConsole("CPLLCSDKPlatform Constructor");

            Directory = args.DriverDataDirectoryPath;
        }

        protected virtual void handleDebug()
        {
            // Always reports debugging as off to subscribers.
            onPlatformDebug?.Invoke(false);
        }

        protected virtual void handleDisconnect()
        {
            onPlatformDisconnect?.Invoke();
        }


        public override void Dispose()
        {
            onConsole("CPLLCSDKPlatform Dispose");
            base.Dispose();
        }

        /// <summary>
        /// The handler runs on each licence notice. It raises onPlatformLicense and logs licensed
        /// or expired. It then copies the state to each entry in _paired and calls that entry's
        /// onLicenseStateChanged.
        /// </summary>
        protected void establishLicense()
        {
            onConsole(string.Format("establishLicense {0}", _license.isLicensed));
            _license.setID(Device.licenseKey);
            _license.onLicensed += () =>
            {
                onConsole(string.Format("CPLLCSDKPlatform establishLicense onLicensed {0}", _license.isLicensed));

                onPlatformLicense?.Invoke(_license.isLicensed);

                if (_license.isLicensed)
                {
                    onConsole("SOLNOTEC " + _module + " is Licensed");
                }
                else
                {
                    onError("SOLNOTEC " + _module + " License has expired");
                }

                foreach (var p in _paired)
                {
                    p.Value.isLicensed = _license.isLicensed;
                    p.Value.onLicenseStateChanged(_license.isLicensed);
                }
            };
        }


        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("CPLLCSDKPlatform ApplyConfigurationItems [{0}]:[{1}]",stepId, action.ToString()));
            // A fresh eDict is made even for the "LMRQ" step, so errors from an earlier apply
            // never carry over.
            eDict = new Dictionary<string, String>();

            if (stepId == "LMRQ") return null;

            // nd must be set before the first apply.
            nd.Update(values);

            // If the licenseKey attribute changed, the new key is passed to the licence. Without
            // such an attribute, the licence is told to ignore licensing.
            if (Attributes.ContainsKey("licenseKey"))
            {
                if (Attributes["licenseKey"].Changed)
                {
                    _licenseKey = nd.getString("licenseKey");
                    _license.Changed(_licenseKey);
                }
            }
            else
            {
                _license.ignoreLicense();
            }

            // Always null. Derived overrides build their reply with
            // handleApplyConfigurationItemsReturn instead.
            return null;
        }

        protected void onEnd()
        {
            onConsole(string.Format("CPLLCSDKPlatform onEnd {0}", controllersToAdd.Count));
            // Publishes the queued controllers, then notifies listeners of the managed-device
            // list.
            UpdateSubControllers(controllersToAdd, controllersToRemove);
            NotifyPropertyChanged("platform:managedDevices", CreateValueForEntries(ManagedDevices));
        }




        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            try
            {
                onConsole(string.Format("CPLLCSDKPlatform **onUpdate** {0}:{1}:", _license.isLicensed, device.ID));

                // Updates reach a paired extension only while licensed and only for IDs in
                // _paired. Exceptions are logged, not rethrown.
                if (_license.isLicensed && _paired.ContainsKey(device.ID))
                {
                    _paired[device.ID].Update();
                }

            }
            catch (Exception ex)
            {
                onException("CPLLCSDKPlatform onUpdate", ex);
            }
        }

        protected void invalidIPAddress()
        {
            onConsole("CPLLCSDKPlatform invalidIPAddress");
            // Only the first error per key is kept, so a repeat call leaves eDict unchanged.
            if (eDict.ContainsKey(cehIpAddress)) return;
            eDict.Add(cehIpAddress, "Invalid IP Address");
        }

        protected void invalidUsernamePassword()
        {
            onConsole("CPLLCSDKPlatform invalidUsernamePassword");
            if (eDict.ContainsKey(cehUsername)) return;
            eDict.Add(cehUsername, "Invalid Username or Password");
        }

        protected void invalidToken()
        {
            onConsole("CPLLCSDKPlatform invalidToken");
            if (eDict.ContainsKey(cehToken)) return;
            eDict.Add(cehToken, "Invalid Token");
        }

        protected void invalidURL()
        {
            onConsole("CPLLCSDKPlatform invalidURL");
            if (eDict.ContainsKey(cehURL)) return;
            eDict.Add(cehURL, "Invalid URL");
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            onConsole(string.Format("CPLLCSDKPlatform Errors {0}", eDict.Count));
            if (eDict.Count <= 0) return null;
            // Example: after invalidIPAddress alone, eDict holds {"ipaddress": "Invalid IP
            // Address"}, and the reply carries that dictionary with "Invalid IP Address" as its
            // message. With no entries the reply is null, meaning no errors.
            return new ConfigurationItemErrors(eDict, eDict.Values.ToList<string>()[0]);
        }

        protected void onConsole(string message)
        {

            // Logs only in testing; otherwise the message is dropped.
            if (!isTesting) return;
            _logger.Log(message);
        }

        protected void onException(string area, Exception ex)
        {
            // The message reaches the console only in testing, but ErrorLog.Error records it every
            // time.
            onError(area + " " + ex.Message);
            ErrorLog.Error(area + " " + ex.Message);
        }

        protected void onError(string message)
        {
            onConsole("SOLNOTEC " + _module + " ???????????????????????????????????????????????????????????????????????????????????????");
            onConsole("SOLNOTEC " + _module + " " + message);
            onConsole("SOLNOTEC " + _module + " ???????????????????????????????????????????????????????????????????????????????????????");

        }
    }
}
