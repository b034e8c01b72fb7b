/*
 * Declares the contracts between devices, their extensions and an owner that holds shared driver
 * state. A device can be linked and told of license changes. An extension sets up its attributes,
 * properties, actions and events and refreshes its UI. The owner exposes the SDK objects, status
 * flags and name-keyed dictionaries, plus begin, polling, update and end steps that each take a
 * SOLNOTECBaseDevice.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    public interface ICPLLCDevice
    {
        void Link();
        void licenseStateChanged(bool state);
    }

    public interface ICPLLCDeviceExtension
    {
        /// <summary>
        /// Attribute setup receives the callback that applies configuration item values, while the
        /// other establish steps take no arguments.
        /// </summary>
        void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
        void establishProperties();
        void establishActions();
        void establishEvents();

        void handleInitialization();
        void updateUIInitialize();
        void updateUI();
    }

    public interface ICPLLCOwner
    {
        /// <summary>
        /// Status flags shared by every holder of the owner; the interface lets callers both read
        /// and write them.
        /// </summary>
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

        /// <summary>
        /// Each dictionary is keyed by string, so a name maps to at most one entry in that
        /// dictionary.
        /// </summary>
        Dictionary<string, ICPLLCAttribute> Attributes { get; set; }
        Dictionary<string, ICPLLCProperty> Properties { get; set; }
        Dictionary<string, SOLNOTECEvent> Events { get; set; }
        Dictionary<string, SOLNOTECAction> Actions { get; set; }
        Dictionary<string, string> eDict { get; set; }

        void beginExtension(SOLNOTECBaseDevice device);

        void standardPromptsExtension(SOLNOTECBaseDevice device);

        void pollingExtension(SOLNOTECBaseDevice device);

        /// <summary>
        /// Unlike the begin step, the end step also takes the callback that applies configuration
        /// item values.
        /// </summary>
        void endExtension(SOLNOTECBaseDevice device, DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);

        /// <summary>
        /// The item argument defaults to an empty string, so callers may leave it out.
        /// </summary>
        void beginProperties(SOLNOTECBaseDevice device, string item = "");

        void beginActions(SOLNOTECBaseDevice device, string item = "");
        
        void beginEvents(SOLNOTECBaseDevice device, string item = "");

        void updateUISettings(SOLNOTECBaseDevice device);

        void updateAutoClose(SOLNOTECBaseDevice device);

        /// <summary>
        /// Takes the narrower open-close-stop device type instead of SOLNOTECBaseDevice.
        /// </summary>
        void updateTransition(SOLNOTECBaseDeviceOpenCloseStop device);

        void updateState(SOLNOTECBaseDevice device);

        void startPolling(SOLNOTECBaseDevice device);

        void stopPolling(SOLNOTECBaseDevice device);

        void licenseStateChanged(bool state);

        void extensionLink();
    }
}
