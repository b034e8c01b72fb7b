/*
 * Shows a paired relay device as a read-only sensor tile with configurable on and off icons and
 * texts. The constructor sets the relay device's presentation flags and wraps it in a
 * CPLLCSDKDeviceRelay helper. It adds four icon and text fields through the helper's addAttributes
 * hook and sets up attributes and properties with this class's ApplyConfigurationItems as
 * callback. Link forwards logging and exceptions and hands over to the helper. After a
 * configuration past Step001 applies with an empty eDict, changed icons or texts are copied to the
 * device and the helper rebuilds actions, events and initialization.
 */
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Platform;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    {
        #region Construct

        /// <summary>
        /// The base constructor reads device.ID, so a null device throws before this body runs. All
        /// flags below are set on the device before the helper is built from it.
        /// </summary>
        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            RelayDevice(device);
            Base = this;
            Entity = this;
            isTesting = testing;
            // No enable/disable block on this tile: it is enabled (041's relay ignores presses and reports otherwise).
            isEnabled = true;
            // The category is Sensor; click, pin and actions are off below, while screen and
            // events stay on.
            UxCategory = Definitions.DeviceUxCategory.Sensor;

            RelayDevice().debugPrefix = "SDKPairedBinarySensor";

            RelayDevice().ui = Definitions.DeviceUiTypeTile;
            RelayDevice().hasAuto = false;
            RelayDevice().coverType = Definitions.DeviceCoverTypeBoolean;
            RelayDevice().uiTitle = Definitions.DeviceIONamePartial;
            RelayDevice().iconClose = Definitions.DeviceIconClose;
            RelayDevice().textClose = Definitions.DeviceUxOff;
            RelayDevice().uiClose = Definitions.DeviceUxOff;
            RelayDevice().iconOpen = Definitions.DeviceIconOpen;
            RelayDevice().textOpen = Definitions.DeviceUxOn;
            RelayDevice().uiOpen = Definitions.DeviceUxOn;
            RelayDevice().hasClick = false;
            RelayDevice().hasPin = false;
            RelayDevice().hasScreen = true;
            RelayDevice().hasTileOnly = false;
            RelayDevice().hasEvents = true;
            RelayDevice().hasActions = false;
            RelayDevice().defHome = false;
            RelayDevice().defRoom = true;
            RelayDevice().defClick = false;
            RelayDevice().defFeedback = false;
            RelayDevice().defTileOnly = true;
            RelayDevice().isExtension = false;
            RelayDevice().isMinutes = true;
            RelayDevice().uiAutoMinutes = Definitions.DeviceUiAutoMinutes;
            RelayDevice().uiAutoSeconds = Definitions.DeviceUiAutoSeconds;
            RelayDevice().URL = Definitions.DeviceSmartDocumentationRoot;

            RelayDevice().Model = device.Model;
            RelayDevice().Manufacturer = device.Manufacturer;
            RelayDevice().Name = device.Name;
            // The sensor follows the paired device's own report (041's relay adapter reads isOn when isDevice is set).
            RelayDevice().isDevice = true;

            // The helper is built from the fully flagged device, with this object as its base.
            PlatformDevice(new CPLLCSDKDeviceRelay(Base, RelayDevice()));

            // The hook is attached before establishAttributes runs, so it is in place for that
            // call.
            PlatformDevice().addAttributes += addAttributes;

            // Configuration results are routed back to ApplyConfigurationItems in this class.
            PlatformDevice().establishAttributes(ApplyConfigurationItems);
            PlatformDevice().establishProperties();
        }

        #endregion

        #region Attributes

        SOLNOTECRelayDevice bDevice;
        private SOLNOTECRelayDevice RelayDevice() { return bDevice; }
        private void RelayDevice(SOLNOTECRelayDevice b) { bDevice = b; }

        CPLLCSDKDeviceRelay bPlatformDevice;
        private CPLLCSDKDeviceRelay PlatformDevice() { return bPlatformDevice; }
        private void PlatformDevice(CPLLCSDKDeviceRelay b) { bPlatformDevice = b; }

        #endregion

        #region toString

        public override string ToString()
        {
            return "SDKPairedBinarySensor: " + RelayDevice().Name;
        }

        #endregion

        #region updateDevice

        /// <summary>
        /// The cast throws InvalidCastException for a device that is not a SOLNOTECRelayDevice.
        /// Only this wrapper's reference changes; Device and the helper are not reassigned here.
        /// </summary>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            RelayDevice((SOLNOTECRelayDevice)device); ;
        }

        #endregion

        #region LINK

        /// <summary>
        /// With isTesting set, the name is cached and console output from nd and the helper is
        /// forwarded. Exception forwarding is attached in every case, and the helper's Link runs
        /// last, after the handlers are in place.
        /// </summary>
        public override void Link()
        {
            onConsole(string.Format("{0}\r\n{1}", "Binary", isTesting));
            if (isTesting)
            {
                _name = RelayDevice().Name;
                nd.onConsole += onConsole;
                PlatformDevice().onConsole += onConsole;
            }
            nd.onException += onException;
            PlatformDevice().onException += onException;
            PlatformDevice().Link();
        }

        #endregion

        #region Static definitions

        /// <summary>
        /// The defaults match what the constructor set on the device, so an untouched configuration
        /// keeps the initial icons and texts.
        /// </summary>
        private void addAttributes()
        {
            Base.nd.addString("txtIconClose", "Text", "Select the icon to diplay", Definitions.DeviceIconClose, true, false);
            Base.nd.addString("txtClose", "Text", "Update to display when False", Definitions.DeviceUxOff, true, false);
            Base.nd.addString("txtIconOpen", "Text", "Select the icon to diplay", Definitions.DeviceIconOpen, true, false);
            Base.nd.addString("txtOpen", "Text", "Select what to display when True", Definitions.DeviceUxOn, true, false);
        }

        #endregion

        #region Static inputed values

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format("{0}\r\n{1}\r\nAction\r\n{2}\r\nStep\r\n{3}", "Binary", RelayDevice().Name, action, stepId));
            // Step001 returns null at once without calling the base handler, so nothing below runs
            // for that step.
            if (stepId == "Step001")
            {
                return null;
            }
            base.ApplyConfigurationItems(action, stepId, values);
            // The follow-up runs only when eDict is empty after the base call; otherwise the
            // method goes straight to the return.
            if (eDict.Count == 0)
            {
                PlatformDevice().handleHasAuto();

                // Icons and texts are copied only if at least one of the four fields changed, and
                // then all four are read again. Example: changing txtOpen to Wet sets textOpen and
                // uiOpen to Wet and re-reads the other three unchanged.
                if (Attributes["txtIconClose"].Changed ||
                    Attributes["txtClose"].Changed ||
                    Attributes["txtIconOpen"].Changed ||
                    Attributes["txtOpen"].Changed)
                {
                    RelayDevice().iconClose = Base.nd.getString("txtIconClose");
                    RelayDevice().textClose = Base.nd.getString("txtClose");
                    RelayDevice().uiClose = RelayDevice().textClose;
                    RelayDevice().iconOpen = Base.nd.getString("txtIconOpen");
                    RelayDevice().textOpen = Base.nd.getString("txtOpen");
                    RelayDevice().uiOpen = RelayDevice().textOpen;
                    PlatformDevice().refreshButtons();
                    // isInitialized is cleared before onUpdate redraws the tile with the new
                    // buttons and texts.
                    isInitialized = false;
                    onUpdate();
                }

                // Actions, events and initialization are rebuilt on every apply that reaches here.
                // Then the definition change is raised and onEnd is called, and a polling device
                // is polled at once.
                PlatformDevice().establishActions();
                PlatformDevice().establishEvents();
                PlatformDevice().handleInitialization();
                RaiseDefinitionChangedEvent();
                onEnd();
                if (RelayDevice().hasPolling)
                {
                    RelayDevice().pollingUpdate();
                }
            }
            // This result is returned whether or not the follow-up ran.
            return handleApplyConfigurationItemsReturn();
        }

        #endregion

        #region OnInitialize - OnUpdate

        public override void onInitialize()
        {
            PlatformDevice().updateUIInitialize();
        }

        /// <summary>
        /// Logs the device name, then the helper redraws the tile.
        /// </summary>
        public override void onUpdate()
        {
            onConsole(Definitions.PropIconFull + RelayDevice().Name + Definitions.PropUpdateProperties);
            PlatformDevice().updateUI();
        }
        #endregion
    }
}
