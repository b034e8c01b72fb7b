/*
 * Drives a garage door through the library's tri-state device. The constructor fills a
 * SOLNOTECTriStateDevice with labels, icons and flags, and wraps it in a CPLLCSDKDeviceTriState.
 * It then links it and sets up attributes and properties, passing ApplyConfigurationItems as the
 * configuration callback. When configuration arrives outside the "Initialization" step and eDict
 * ends up empty, the device reads its attributes back and builds its actions, events and
 * initialization before the definition change is raised. onInitialize and onUpdate forward UI
 * refreshes to the wrapped device, so they rely on the constructor having created it.
 */
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension {
    public class Extension : CPLLCSDKExtension {
        private SOLNOTECTriStateDevice triDevice;
        private CPLLCSDKDeviceTriState libdevice;

        /// <summary>
        /// Static seed passed to the base constructor; its debugPrefix is also copied onto the
        /// tri-state device.
        /// </summary>
        private static readonly SOLNOTECBaseDevice localExtension = new SOLNOTECBaseDevice() {
            debugPrefix = "GarageDoor",
            licenseKey = "LICENSE_KEY_PLACEHOLDER"
        };

        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) 
            : base(args, resources, localExtension) {
            
            try {
                // Device is assigned before the cast, so the typed field and the inherited
                // property refer to the same object.
                Device = new SOLNOTECTriStateDevice();
                triDevice = (SOLNOTECTriStateDevice)Device;

                Base = this;
                Entity = this;

                triDevice.debugPrefix = localExtension.debugPrefix;
                triDevice.Name = "GarageDoor";
                triDevice.ui = "ui";
                triDevice.hasAuto = true;
                triDevice.hasStop = true;
                triDevice.coverType = "garageDoor";
                triDevice.uiTitle = "Garage_Door";
                triDevice.iconClose = "Garage_Door_Down";
                triDevice.textClose = "Close";
                triDevice.uiClose = "Close";
                triDevice.uiClosing = "Closing";
                triDevice.iconStop = "tap_to_stop_in_garage_door";
                triDevice.textStop = "Stop";
                triDevice.uiStop = "Stop";
                triDevice.uiOpening = "Opening";
                triDevice.iconOpen = "Garage_Door_Up";
                triDevice.textOpen = "Open";
                triDevice.uiOpen = "Open";
                triDevice.isExtension = true;
                triDevice.isMinutes = true;
                triDevice.uiAutoMinutes = "Minutes";
                triDevice.uiAutoSeconds = "Seconds";
                triDevice.URL = "/html/index.html";
                // The travel times, auto close and stop are settings of this door.
                triDevice.promptTransition = true;
                triDevice.promptAuto = true;
                triDevice.promptStop = true;

                libdevice = new CPLLCSDKDeviceTriState(Base, triDevice);
                
                // Console output is wired only when isTesting is set, while exceptions are routed
                // to onException whenever this point is reached.
                if (isTesting) {
                    libdevice.onConsole += onConsole;
                }
                libdevice.onException += onException;
                libdevice.Link();

                // ApplyConfigurationItems is passed as the callback, so configuration the platform
                // applies later comes back through that method.
                libdevice.establishAttributes(ApplyConfigurationItems);
                libdevice.establishProperties();
            }
            catch (System.Exception ex) {
                onException("SOLNOTEC Constructor", ex);
            }
        }
        protected override ConfigurationItemErrors ApplyConfigurationItems(
            DataDrivenConfigurationController.ApplyConfigurationAction action,
            string stepId,
            System.Collections.Generic.IDictionary<string, DriverEntityValue?> values) {

            try {
                onConsole($"{triDevice.debugPrefix} {triDevice.Name} ApplyConfigurationItems action={action} stepId={stepId}");

                // The initialization step returns null, which skips both the base handling and the
                // shared return handler.
                if (stepId == "Initialization") {
                    return null;
                }
                base.ApplyConfigurationItems(action, stepId, values);

                // eDict is checked after the base call. The setup sequence runs only when eDict
                // has no entries, and RaiseDefinitionChangedEvent then publishes the rebuilt
                // actions and events before onEnd.
                if (eDict.Count == 0) {
                    libdevice.RetrieveAttributes();
                    libdevice.handleTransitionTimes();
                    libdevice.handleHasAuto();
                    libdevice.handleHasStop();
                    libdevice.establishActions();
                    libdevice.establishEvents();
                    libdevice.handleInitialization();
                    RaiseDefinitionChangedEvent();
                    onEnd();
                }
            }
            catch (System.Exception ex) {
                onException("SOLNOTEC ApplyConfigurationItems", ex);
            }
            // Reached both after normal handling and after a caught exception.
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize() {
            libdevice.updateUIInitialize();
        }
        public override void onUpdate() {
            libdevice.updateUI();
        }
    }
}
