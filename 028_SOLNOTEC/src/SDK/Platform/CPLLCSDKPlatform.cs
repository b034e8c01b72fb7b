/*
 * Hosts a Crestron driver entity that owns the license key, collects configuration errors and
 * pairs extension devices as sub-controllers. A configuration apply runs through
 * ApplyConfigurationItems, which resets the error map. The invalid* helpers then fill that map,
 * and handleApplyConfigurationItemsReturn turns it into a result. Pairing uses filterPairedDevice,
 * then establishPairedDevice for each new extension, then onEnd to publish the collected
 * sub-controllers and managed-device entries. License changes reach extensions through the
 * onPlatformLicense event and through a direct loop over the extensions map, and console output
 * appears only when CPLLCIO reports testing mode.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using System.Reflection;
using static SOLNOTEC.Support.SOLNOTECLogger;
using SOLNOTEC.License;
using Definitions;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Summary description for CPLLCSDKPlatform.
    /// </summary>
    public partial class CPLLCSDKPlatform : ReflectedAttributeDriverEntity, IPlatform
    {
        /// <summary>
        /// Registers the entity under the id platformMonitor. The assignments below must come
        /// before establishLicense, because it reads Device.licenseKey and its messages use
        /// debugPrefix.
        /// </summary>
        public CPLLCSDKPlatform(
            DriverControllerCreationArgs args,
            DriverImplementationResources  resources,
            SOLNOTECBaseDevice device)
            :
            base(
            "platformMonitor"
            )
        {
            this.args        = args;
            this.resources   = resources;
            this.Device      = device;
            this.debugPrefix = device.debugPrefix;

            // Runs before m_isTesting is read from CPLLCIO, so the IsLicensed line it writes right
            // away is dropped by onConsole; only messages from later license events can reach the
            // console.
            establishLicense();

            this.dccArgs     = DataDrivenConfigurationControllerArgs.FromResources(this.args, this.resources, ControllerId);

            this.m_isTesting = CPLLCIO.isTesting();

            if (isTesting())
            {
                // The logger's output is routed to printMessage, which prints to the Crestron console
                // prefixed with debugPrefix.
                logger.Start();
                logger.displayMessage  += printMessage;
            }



            onConsole($"isTesting: {isTesting()}");
            onConsole("Device Created");

            // Taken from the driver's data directory path and exposed through the Directory
            // property.
            this.Directory = args.DriverDataDirectoryPath;
        }

        /// <summary>
        /// Raised from the license callback with the new state; establishPairedDevice attaches each
        /// paired extension's onLicenseStateChanged here.
        /// </summary>
        public event sendBool   onPlatformLicense;
        public event sendBool   onPlatformDebug;
        public event sendNothing onPlatformDisconnect;

        /// <summary>
        /// License state for the whole platform; extensions copy its isLicensed value when paired
        /// and on each change.
        /// </summary>
        LicenseKey desKey             = new LicenseKey(Assembly.GetExecutingAssembly(), 60);
        bool       m_isTesting        = false;

        /// <summary>
        /// Sub-controller entities built in establishPairedDevice and handed, with removedSubId, to
        /// UpdateSubControllers in onEnd.
        /// </summary>
        internal List<ConfigurableDriverEntity> subs         = new List<ConfigurableDriverEntity>();
        internal List<string>                   removedSubId = new List<string>();

        /// <summary>
        /// Paired extensions keyed by device ID; filterPairedDevice checks this map and onUpdate
        /// routes updates through it.
        /// </summary>
        Dictionary<string, IPlatformExtension>  extensions        = new Dictionary<string, IPlatformExtension>();
        DataDrivenConfigurationController       configController;
        SOLNOTECBaseDevice         m_Device;

        private IDictionary < string, PlatformManagedDevice > m_ManagedDevices =
                new Dictionary<string, PlatformManagedDevice>();

        string m_Directory;
        string debugPrefix;
        string IPDuplicateCheck;
        bool ignoreUsernameCheck = true;
        string tempLicenseKey;

        Dictionary<string, ICPLLCAttribute>     configurationAttributes = new Dictionary<string, ICPLLCAttribute>();

        internal DriverControllerCreationArgs args;
        internal DriverImplementationResources resources;

        DataDrivenConfigurationControllerArgs dccArgs;

        CPLLCIO io;

        SOLNOTECLogger logger = new SOLNOTECLogger();

        /// <summary>
        /// Field-key to message map for the current apply cycle. It is created anew in
        /// ApplyConfigurationItems, so the invalid* helpers and handleApplyConfigurationItemsReturn
        /// need that call to have run first.
        /// </summary>
        Dictionary<string, string> loggerReturn;

        internal bool isTesting()
        {
            return m_isTesting;
        }

        protected virtual void handleDebug()
        {
            // Always reports false to subscribers.
            onPlatformDebug?.Invoke(false);
        }

        protected virtual void handleDisconnect()
        {
            onPlatformDisconnect?.Invoke();
        }

        protected void establishLicense()
        {
            onConsole($"IsLicensed : {desKey.isLicensed}");
            desKey.setID(Device.licenseKey);
            // The handler pushes the new state first through onPlatformLicense and then directly
            // to each extension in the map. Extensions paired by establishPairedDevice are also
            // subscribed to that event, so their onLicenseStateChanged runs twice per change.
            desKey.onLicensed += () =>
            {
                onConsole($"IsLicensed : {desKey.isLicensed}");

                onPlatformLicense?.Invoke(desKey.isLicensed);
                if (desKey.isLicensed)
                {
                    onConsole("*****      " + debugPrefix + " LICENSED");
                }
                else
                {
                    onError("*****      " + debugPrefix + " NOT LICENSED");
                }
                foreach (KeyValuePair<string, IPlatformExtension> dev in extensions)
                {
                    dev.Value.isLicensed = desKey.isLicensed;
                    dev.Value.onLicenseStateChanged(desKey.isLicensed);
                }
            };
        }


        #region Configuration Items
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(
                        DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,
                        IDictionary<string, DriverEntityValue?> values)
        {
            onConsole($"STEP: {stepId} ACTION: {action}");

            // Replaced before the step check so errors from a previous apply never carry over,
            // including for the manage step.
            loggerReturn = new Dictionary<string, string>();
            // The manage step returns without reading values or touching the license.
            if (stepId == "manage")
            {
                return null;
            }

            io.Update(values);

            // When the license attribute is registered, only a changed value is passed to the key;
            // when it is not registered at all, the key is told to ignore licensing.
            if (configurationAttributes.ContainsKey(CPL_License.Key))
            {
                if (configurationAttributes[CPL_License.Key].Changed)
                {
                    tempLicenseKey = io.getString(CPL_License.Key);
                    desKey.Changed(tempLicenseKey);
                }

            }
            else
            {
                desKey.ignoreLicense();
            }


            // Always null here; errors gathered through the invalid* helpers are returned by
            // handleApplyConfigurationItemsReturn.
            return null;
        }
        #endregion

        #region Pairing
        /// <summary>
        /// Returns true when an extension is already registered for this device ID, so callers can
        /// skip the device rather than pair it twice.
        /// </summary>
        protected bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            onConsole($"filterPairedDevice");
            onConsole($"device: {device}");
            onConsole("--- >>>");


            return extensions.ContainsKey(device.ID);
        }


        protected void establishPairedDevice(
                        IPlatformExtension  paired,
                        SOLNOTECBaseDevice     device,
                        DeviceUxCategory    ux
            )
        {
            onPlatformLicense   += paired.onLicenseStateChanged;
            onPlatformDebug     += paired.onDebuggingStateChange;
            onPlatformDisconnect += paired.onPlatformDisconnect;

            // paired must also derive from ReflectedAttributeDriverEntity and implement
            // IPlatformDevice, since the sub-controller needs its ControllerId, entity and
            // ConfigurationController.
            var platformDriver = paired as ReflectedAttributeDriverEntity;
            var platformDev = paired as IPlatformDevice;

            var sub = new ConfigurableDriverEntity( platformDriver.ControllerId, platformDriver, platformDev.ConfigurationController);
            subs.Add(sub);

            PlatformManagedDevice d = new PlatformManagedDevice(
                                        ux,
                                        device.Name,
                                        device.Manufacturer,
                                        device.Model,
                                        device.SerialNumber);

            // Keyed by the extension's ControllerId, while extensions below is keyed by device.ID;
            // Dictionary.Add throws ArgumentException if either key is already present.
            ManagedDevices.Add(platformDriver.ControllerId, d);

            // Console forwarding is attached only in testing mode; exception forwarding is
            // attached either way.
            if (isTesting())
            {
                paired.onExtensionConsole += onConsole;
            }

            paired.onExtensionException += onException;

            // Set before Link so the extension sees the current testing and license state while
            // linking.
            paired.isTesting        = isTesting();
            paired.isLicensed       = desKey.isLicensed;

            paired.Link();

            extensions.Add(device.ID, paired);
        }
        #endregion

        /// <summary>
        /// Publishes the pairing result: sub-controllers are pushed to the SDK, then managedDevices
        /// is re-sent so its change notification carries the new entries.
        /// </summary>
        protected void onEnd()
        {
            onConsole($"subs.Count[{subs.Count}]");

            UpdateSubControllers(subs, removedSubId);
            NotifyPropertyChanged("platform:managedDevices", CreateValueForEntries(ManagedDevices));
        }

        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            onConsole($"onUpdate[{desKey.isLicensed}::{device.ID}]");
            // Updates are dropped while unlicensed or for devices with no paired extension.
            if (!desKey.isLicensed) return;
            if (!extensions.ContainsKey(device.ID)) return;

            extensions[device.ID].Update();
        }

        /// <summary>
        /// Each invalid* helper records one message per field key; repeated calls for the same key
        /// keep the first message.
        /// </summary>
        protected void invalidIPAddress()
        {   
            onConsole($"invalidIPAddress");
            if (loggerReturn.ContainsKey("ipAddress")) return;
            loggerReturn.Add("ipAddress", "Please Enter a Valid IP Address.");
        }

        protected void invalidUsernamePassword()
        {   
            onConsole($"invalidUsernamePassword");
            if (loggerReturn.ContainsKey("username")) return;
            loggerReturn.Add("username", "Please Enter a Valid Username and Password.");
        }

        protected void invalidToken()
        {
            onConsole($"invalidToken");
            if (loggerReturn.ContainsKey("token")) return;
            loggerReturn.Add("token", "Invalid Token/Invalid SN.");
        }

        protected void invalidURL()
        {
            onConsole($"invalidURL");
            if (loggerReturn.ContainsKey("www")) return;
            loggerReturn.Add("www", "Please enter a valid URL.");
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            onConsole($"handleApplyConfigurationItemsReturn.Count[{loggerReturn.Count}]");

            // Null means success. Otherwise all field messages are returned, with the first value
            // in the dictionary's enumeration as the summary; for example, after invalidIPAddress
            // and invalidToken the map holds both ipAddress and token entries.
            return loggerReturn.Count > 0 ? new ConfigurationItemErrors(loggerReturn,new List<String>(loggerReturn.Values)[0]) : null;
        }

        #region sendConsole and sendException
        /// <summary>
        /// event is fired when messages are attempting to be sent from multimediadevice
        /// </summary>
        /// <param name="message">console message</param>
        protected void onConsole(string message)
        {
            // Drops every message outside testing mode, which also mutes the onError banners.
            if (!isTesting()) return;
            logger.Log(message);
        }

        /// <summary>
        /// Event is fired when exceptions are encounter
        /// </summary>
        /// <param name="area">exception area</param>
        /// <param name="ex">exception thrown</param>
        protected void onException(string area, Exception ex)
        {
            onError(area + ": " + ex.Message);
            // The Crestron error log receives the message even when console output is off.
            ErrorLog.Error(area + ": " + ex.Message);
        }

        /// <summary>
        /// Event is fired when a something wrong is encoutnered
        /// </summary>
        /// <param name="message"></param>
        protected void onError(string message)
        {
            onConsole("*****      " + debugPrefix + " ****************************************");
            onConsole("*****      " + debugPrefix + ": " + message);
            onConsole("*****      " + debugPrefix + " ****************************************");
        }
        #endregion
        private void printMessage(string toLog)
        {
            // Attached to logger.displayMessage in the constructor, and only in testing mode.
            CrestronConsole.PrintLine(this.debugPrefix + ": " + toLog);
        }

        #region Dependent Properties
        /// <summary>
        /// This entity id matches the property name notified in onEnd.
        /// </summary>
        [EntityProperty(Id = "platform:managedDevices")]
        public IDictionary<string, PlatformManagedDevice> ManagedDevices
        {
            get { return m_ManagedDevices; }
            set { m_ManagedDevices = value; }
        }

        public string Directory
        {
            get { return m_Directory; }
            set { m_Directory = value; }
        }

        public SOLNOTECBaseDevice Device
        {
            get
            {
                return m_Device;
            }

            set
            {
                m_Device = value;
            }
        }
        #endregion
    }
}
