/*
 * Contract for the object that owns the devices. It has hooks to begin and end an extension, a
 * license callback and a link step. It also carries the shared state that devices read: status
 * flags, platform args and controllers, the logger and transport, and string-keyed dictionaries
 * for attributes, properties, events, actions and eDict.
 */
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK {
    public interface ICPLLCOwner {
        void beginExtension(SOLNOTECBaseDevice device);
        /// <summary>
        /// endExtension takes the same configuration callback type that establishAttributes
        /// accepts.
        /// </summary>
        void endExtension(SOLNOTECBaseDevice device, DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        void licenseStateChanged(bool state);
        void extensionLink();

        // Properties
        bool isTesting { get; set; }
        bool isLicensed { get; set; }
        bool isInitialized { get; set; }
        bool initializing { get; set; }
        CPLLCIO nd { get; set; }
        bool isEnabled { get; set; }
        DriverControllerCreationArgs Args { get; set; }
        DriverImplementationResources Resources { get; set; }
        DataDrivenConfigurationController ConfigurationController { get; set; }
        DataDrivenConfigurationControllerArgs cfgArgs { get; set; }
        ReflectedAttributeDriverEntity Entity { get; set; }
        CPLLCSDKExtensionBase Base { get; set; }
        IComponentLogger Logger { get; set; }
        DriverEntityTransportTxChannel Transport { get; set; }
        Dictionary<string, ICPLLCAttribute> Attributes { get; set; }
        Dictionary<string, ICPLLCProperty> Properties { get; set; }
        Dictionary<string, SOLNOTECEvent> Events { get; set; }
        Dictionary<string, SOLNOTECAction> Actions { get; set; }
        /// <summary>
        /// Extension treats an empty eDict as the signal to finish setup after configuration is
        /// applied.
        /// </summary>
        Dictionary<string, string> eDict { get; set; }
    }
}
