/*
 * Presents a relay device as a two-state sensor entity. The constructor fixes the relay's labels,
 * icons and capability flags, then builds a relay SDK helper that registers attributes and
 * properties, with ApplyConfigurationItems as the configuration callback. Four extra string
 * attributes let the user replace the true and false icons and texts. When an apply step finishes
 * with eDict empty, changed strings are copied onto the relay and the UI is redrawn before
 * actions, events and initialization are set up again. Link forwards console and exception output,
 * and onInitialize and onUpdate hand UI drawing to the helper.
 */
namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using System.Collections.Generic;

    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Starts as the same object as Device; updateDevice later reassigns only this field, not
        /// Device.
        /// </summary>
        private SOLNOTECRelayDevice relayDevice;
        /// <summary>
        /// Created once in the constructor, after every relay field has been set, and used for
        /// attributes, properties, actions, events and UI updates.
        /// </summary>
        private CPLLCSDKDeviceRelay relaySDK;
        
        /// <summary>
        /// Backing fields for the private properties below; ApplyConfigurationItems reads the
        /// configured strings from Base.nd, not from these.
        /// </summary>
        private string _icon_active_true;
        private string _icon_active_false;

        private string _text_active_true;
        private string _text_active_false;

        /// <summary>
        /// The base receives device.ID, so the entity takes its identity from the device. The relay
        /// fields must be set before relaySDK is built, and onAddAttributes is subscribed before
        /// establishAttributes is called so the handler is in place if that call raises
        /// addAttributes.
        /// </summary>
        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            relayDevice = device;
            Base = this;
            Entity = this;

            isTesting = testing;
            relayDevice.debugPrefix = "relayDevice";
            relayDevice.ui = "Relay";
            relayDevice.hasAuto = false;
            // The close side carries the Open label and the open side the Closed label;
            // ApplyConfigurationItems later writes the true-state strings to the close side and
            // the false-state strings to the open side.
            relayDevice.coverType = "Sensor";
            relayDevice.uiTitle = "Sensor";
            relayDevice.iconClose = "text-open";
            relayDevice.textClose = "Open";
            relayDevice.uiClose = "Open";
            relayDevice.iconOpen = "text-closed";
            relayDevice.textOpen = "Closed";
            relayDevice.uiOpen = "Closed";
            // Click, pin and actions are off while screen and events are on, so the entity shows
            // state and raises events but takes no commands.
            relayDevice.hasClick = false;
            relayDevice.hasPin = false;
            relayDevice.hasScreen = true;
            relayDevice.hasTileOnly = false;
            relayDevice.hasEvents = true;
            relayDevice.hasActions = false;
            relayDevice.defHome = false;
            relayDevice.defRoom = true;
            relayDevice.defClick = false;
            relayDevice.defFeedback = false;
            relayDevice.defTileOnly = true;
            relayDevice.isExtension = false;
            relayDevice.isMinutes = true;
            relayDevice.uiAutoMinutes = "Instant";
            relayDevice.uiAutoSeconds = "automatically";
            relayDevice.URL = "https://www.vendor.example";
            relayDevice.Model = device.Model;
            relayDevice.Manufacturer = device.Manufacturer;
            relayDevice.Name = device.Name;

            relaySDK = new CPLLCSDKDeviceRelay(Base, relayDevice);

            relaySDK.addAttributes += onAddAttributes;
            relaySDK.establishAttributes(new DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc(ApplyConfigurationItems));
            relaySDK.establishProperties();
        }

        public override string ToString()
        {
            return "SOLNOTECBridgeDeviceExtensionPairedLock: " + relayDevice.Name;
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            relayDevice = (SOLNOTECRelayDevice)device;
        }

        public override void Link()
        {
            onConsole(string.Format("Link isTesting: {0}", isTesting));
            if (isTesting)
            {
                _name = relayDevice.Name;
                nd.onConsole += onConsole;
                relaySDK.onConsole += onConsole;
            }
            nd.onException += onException;
            relaySDK.onException += onException;
        }

        /// <summary>
        /// Registers four string attributes, each with an empty default; their keys are later
        /// checked for Changed and read back with Base.nd.getString.
        /// </summary>
        private void onAddAttributes()
        {
            Base.nd.addString(strIconActiveTrue, "Icon Active True", "Icon for True state", "", true, false);
            Base.nd.addString(strIconActiveFalse, "Icon Active False", "Icon for False state", "", true, false);
            Base.nd.addString(strTextActiveTrue, "Text Active True", "Text for True state", "", true, false);
            Base.nd.addString(strTextActiveFalse, "Text Active False", "Text for False state", "", true, false);
        }

        private string _strIconActiveTrue
        {
            get { return _icon_active_true; }
            set { _icon_active_true = value; }
        }

        private string _strIconActiveFalse
        {
            get { return _icon_active_false; }
            set { _icon_active_false = value; }
        }

        private string _strTextActiveTrue
        {
            get { return _text_active_true; }
            set { _text_active_true = value; }
        }

        private string _strTextActiveFalse
        {
            get { return _text_active_false; }
            set { _text_active_false = value; }
        }


        /// <summary>
        /// Returns null at once for the "InitialActionAddStep" step. Otherwise the base applies the
        /// values, follow-up work runs only if eDict is empty, and
        /// handleApplyConfigurationItemsReturn gives the result.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0} SOLNOTECBridgeDeviceExtensionPairedLock ApplyConfigurationItems {1} {2}", relayDevice.Name, action, stepId));

            if (stepId == "InitialActionAddStep")
            {
                return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            if (eDict.Count == 0)
            {
                relaySDK.handleHasAuto();
                // If any one of the four changed, all four are re-read. Example: the user changes
                // only Text Active True to "Tripped"; textClose and uiClose become "Tripped", and
                // the other three take the values nd currently holds.
                if (Attributes[strIconActiveTrue].Changed || Attributes[strIconActiveFalse].Changed ||
                    Attributes[strTextActiveTrue].Changed || Attributes[strTextActiveFalse].Changed)
                {
                    relayDevice.iconClose = Base.nd.getString(strIconActiveTrue);
                    relayDevice.textClose = Base.nd.getString(strTextActiveTrue);
                    relayDevice.uiClose = relayDevice.textClose;
                    relayDevice.iconOpen = Base.nd.getString(strIconActiveFalse);
                    relayDevice.textOpen = Base.nd.getString(strTextActiveFalse);
                    relayDevice.uiOpen = relayDevice.textOpen;
                    // Cleared just before onUpdate, so relaySDK.updateUI runs with isInitialized
                    // false.
                    isInitialized = false;
                    onUpdate();
                }
                // Actions, events and initialization are rebuilt on every error-free apply, then
                // RaiseDefinitionChangedEvent and onEnd close the step.
                relaySDK.establishActions();
                relaySDK.establishEvents();
                relaySDK.handleInitialization();

                RaiseDefinitionChangedEvent();
                onEnd();
            }
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Hands first-time UI drawing to the relay helper.
        /// </summary>
        public override void onInitialize()
        {
            relaySDK.updateUIInitialize();
        }

        /// <summary>
        /// Logs the device name, then hands the UI refresh to the relay helper.
        /// </summary>
        public override void onUpdate()
        {
            onConsole("relayDevice onUpdate " + relayDevice.Name + " updateUI");
            relaySDK.updateUI();
        }
    }
}
