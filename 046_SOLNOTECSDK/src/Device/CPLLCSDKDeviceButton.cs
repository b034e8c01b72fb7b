/*
 * Adapts a button device to the owner's entity model. establishProperties, establishActions and
 * establishEvents register the owner's shared properties, actions and events, plus Press, Release,
 * Toggle and the key-pressed and key-released events according to the device's hasActions,
 * hasPress and hasRelease flags, while establishAttributes runs the owner's extension steps in a
 * fixed order. An executed action stores the requested state in Device.isOn, flags an event as
 * pending, drives the physical device when isDevice is set, and asks the owner to update. updateUI
 * then writes the FWMeta status properties in one batch and, if an event is pending, consumes the
 * flag and raises the matching key event. Logging and errors go through the optional onConsole and
 * onException delegates, each checked for null before use.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using Newtonsoft.Json;

namespace SOLNOTEC.SDK.Device
{

    /// <summary>
    /// Every method dereferences both Device and Owner, so the constructor's arguments must be
    /// non-null before any other member is called.
    /// </summary>
    public class CPLLCSDKDeviceButton : ICPLLCDevice
    {

        /// <summary>
        /// Optional log sink; when it is null, messages are simply not produced.
        /// </summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Optional hook that establishAttributes calls after the polling extension and before the
        /// saved extension, so attributes added here fall between those two steps.
        /// </summary>
        public Action addAttributes;

        private SOLNOTECButtonDevice _device;
        private ICPLLCOwner _owner;
        /// <summary>
        /// Set by executeProcessingGeneral after an accepted press or release and cleared by
        /// updateUI when it handles the event, so a key event is raised once per state change
        /// rather than on every UI refresh.
        /// </summary>
        private bool _eventPending;

        /// <summary>
        /// Stores the owner and device that every later call goes through.
        /// </summary>
        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device)
        {
            try
            {
                Device = device;
                Owner = owner;
            } 
            catch (Exception e)
            {
                if (onException != null)
                {
                    onException("CPLLCSDKDeviceButton::" + Device.Name + ":CPLLCSDKDeviceButton:: Owner Exception!", e);
                }
            }
        }

        internal SOLNOTECButtonDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        internal ICPLLCOwner Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// Marks the owner initialized first, so the initialization check in updateUI is already
        /// satisfied when it runs.
        /// </summary>
        public void Link()
        {
            updateUIInitialize();
            updateUI();
        }

        /// <summary>
        /// Stops the polling that handleInitialization started for this device.
        /// </summary>
        public void Dispose()
        {
            Owner.stopPolling(Device);
        }

        public void licenseStateChanged(Boolean state)
        {

        }

        /// <summary>
        /// Runs the owner's extension steps in order: begin, a logged step, UI, polling, the
        /// optional addAttributes hook, saved, and finally end, which is handed func. An exception
        /// in any step skips the remaining ones and is reported through onException.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {

            try
            {
                if (onConsole != null)
                {
                    onConsole(String.Format("CPLLCSDKDeviceButton::CPLLCSDKDeviceButton:: {0} ~ Owner Attached on {1}. {2}, {3}, {4}, {5} !", "establishAttributes", Device.Name, Owner.isTesting, Device.Model, Device.ID, Owner));
                }

                Owner.beginExtension(Device);

                Owner.ew.addStep("Start Configuration Controller Attributes");

                Owner.uiExtension(Device);
                Owner.pollingExtension(Device);

                if (addAttributes != null)
                {
                    addAttributes();
                }

                Owner.savedExtension(Device);

                Owner.endExtension(Device, func);
            } catch (Exception e)
            {
                if (onException != null)
                {
                    onException("CPLLCSDKDeviceButton::" + Device.Name + ":establishAttributes:: Exception!", e);
                }
            }
 
        }


        public void establishProperties()
        {

            try
            {
                if (onConsole != null)
                {
                    onConsole(String.Format("CPLLCSDKDeviceButton::CPLLCSDKDeviceButton:: {0} ~ Owner Attached on {1}. {2} !", "establishProperties", Device.Name, Owner));
                }


                Owner.Base.establishPropertiesMain();

                Owner.Base.establishPropertiesPincode();


            } catch (Exception e)
            {
                if (onException != null)
                    onException("CPLLCSDKDeviceButton::" + Device.Name + ":establishProperties:: Exception!", e);
            }
        }


        /// <summary>
        /// The enable/disable and pin code actions are always registered; Press, Release and Toggle
        /// are only added when the device reports hasActions.
        /// </summary>
        public void establishActions()
        {

            if (onConsole != null)
            {
                onConsole(String.Format("CPLLCSDKDeviceButton::CPLLCSDKDeviceButton:: {0} ~ Owner Attached on {1}. {2}, device.hasActions: {3}, device.hasPress: {4}, device.hasRelease: {5} !", "establishActions", Device.Name, Owner, Device.hasActions, Device.hasPress, Device.hasRelease));
            }

            Owner.Base.establishActionsEnableDisable("Enable/Disable Integration");

            Owner.Base.establishActionsPinCode();

            if (!Device.hasActions)
                return;

            if (Device.hasPress)
            {
                // Any existing Press action is removed first, so a repeated call replaces it;
                // Release and Toggle follow the same remove-then-create pattern.
                SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Press");

                SOLNOTECAction press = SOLNOTECAction.SQ(Owner.Entity, Owner.Actions, "Press", Device.coverType + " Integration fired button.");

                press.onExecuted += executeProcessingPress;
            }

            if (Device.hasRelease)
            {
                SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Release");

                SOLNOTECAction release = SOLNOTECAction.SQ(Owner.Entity, Owner.Actions, "Release", Device.coverType + " Integration was released.");

                release.onExecuted += executeProcessingRelease;
            }

            // Toggle is offered when either direction is supported; executeProcessingToggle
            // decides which one to request.
            if (Device.hasPress || Device.hasRelease)
            {
                SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Toggle");

                SOLNOTECAction toggle = SOLNOTECAction.UI(Owner.Entity, Owner.Actions, "Toggle");

                toggle.onExecuted += executeProcessingToggle;
            }


        }

        /// <summary>
        /// Shared path of all three actions, where e is the requested on state (true means
        /// pressed). While the integration is disabled or unlicensed nothing changes, not even the
        /// pending flag; otherwise the state is stored, an event is flagged for the next updateUI,
        /// and the owner's onUpdate is called.
        /// </summary>
        private void executeProcessingGeneral(Boolean e)
        {

            try
            {
                if (onConsole != null)
                {
                    onConsole(String.Format("CPLLCSDKDeviceButton::CPLLCSDKDeviceButton:: {0} ~ executeProcessingGeneral on {1}. isOn: {2}, isEnabled: {3}, isLicensed: {4}, Device.isOn: {5} !", "executeProcessingGeneral", Device.Name, e, Owner.isEnabled, Owner.isLicensed, Device.isOn));
                }

                if (!Owner.isEnabled || !Owner.isLicensed)
                    return;

                Device.isOn = e;
                _eventPending = true;

                // Only a device with isDevice set is driven directly: setPress for the on state,
                // setRelease for the off state.
                if (Device.isDevice)
                {

                    if (onConsole != null)
                    {
                        onConsole(String.Format("CPLLCSDKDeviceButton::CPLLCSDKDeviceButton:: {0}.executeProcessingGeneral ~ isDevice: {1} on {2} !", "", Device.Name, Device.isOn));
                    }

                    if (Device.isOn)
                        Device.setPress();
                    else
                        Device.setRelease();
                }

                // Called after isOn and the pending flag are set, so any refresh it triggers reads
                // the new state.
                Owner.Base.onUpdate();


            }
            catch (Exception err)
            {
                if (onException != null)
                    onException("CPLLCSDKDeviceButton::" + Device.Name + ":executeProcessingGeneral:: Exception!", err);
            }
        }

        private void executeProcessingPress(String key, IDictionary<string, DriverEntityValue> args)
        {
            executeProcessingGeneral(true);
        }

        private void executeProcessingRelease(String key, IDictionary<string, DriverEntityValue> args)
        {
            executeProcessingGeneral(false);
        }

        /// <summary>
        /// Flips the current state; a device without Press support always takes the released path.
        /// </summary>
        private void executeProcessingToggle(String key, IDictionary<string, DriverEntityValue> args)
        {
            executeProcessingGeneral(Device.hasPress && !Device.isOn); 
            
        }

        /// <summary>
        /// Each key event is removed and re-added only when the device supports it, so a device
        /// without Press or Release support is left with no entry for that event.
        /// </summary>
        public void establishEvents()
        {

            if (onConsole != null)
            {
                onConsole(String.Format("CPLLCSDKDeviceButton::CPLLCSDKDeviceButton:: {0} ~ Owner Attached on {1}. {2} !", "establishEvents", Device.Name, Owner));
            }

            // Setup the SOLNOTEC Events
            Owner.Base.establishEventsEnableDisable("Enable/Disable Integration");

            // Button Pressed
            Owner.Events.Remove(EWEvents.EVENT_KEY_PRESSED);
            if (Device.hasPress)
                Owner.Events[EWEvents.EVENT_KEY_PRESSED] = new SOLNOTECEvent(Owner.Entity, EWEvents.EVENT_KEY_PRESSED, Device.coverType + " Integration was pressed.", true);

            // Button Released
            Owner.Events.Remove(EWEvents.EVENT_KEY_RELEASED);
            if (Device.hasRelease)
                Owner.Events[EWEvents.EVENT_KEY_RELEASED] = new SOLNOTECEvent(Owner.Entity, EWEvents.EVENT_KEY_RELEASED, Device.coverType + " Integration was released.", true);


        }

        /// <summary>
        /// The stored enable/disable state is applied before polling starts; if that step throws,
        /// polling is not started and the error goes to onException.
        /// </summary>
        public void handleInitialization()
        {

            try
            {
                if (onConsole != null)
                {
                    onConsole("CPLLCSDKDeviceButton::" + Device.Name + ":handleInitialization:: ");
                }

                Owner.Base.establishEnableDisableState();

                Owner.startPolling(Device);
            }
            catch (Exception e)
            {
                if (onException != null)
                    onException("CPLLCSDKDeviceButton::" + Device.Name + ":handleInitialization:: ", e);
            }


        }

        public void updateUIInitialize()
        {

            if (onConsole != null)
            {
                onConsole("CPLLCSDKDeviceButton::" + Device.Name + ":updateUIInitialize:: ");
            }

            Owner.isInitialized = true;

        }

        /// <summary>
        /// Returns early while the owner reports an error, is still initializing, or is unlicensed;
        /// the pending event then stays flagged for a later call. Example: with the integration
        /// disabled, both EnableDisable properties get " (Disabled)" and Called gets "false ~
        /// Integration Is Disabled."; with it enabled, all three get empty strings.
        /// </summary>
        public void updateUI()
        {
            if (onConsole != null)
            {
                onConsole(String.Format("CPLLCSDKDeviceButton::CPLLCSDKDeviceButton:: {0} ~ CPLLCSDKDeviceButton device {1} hasError: {2}, Initializing: {3}, isLicensed: {4}, DeviceState: {5}, Device.isOn: {6} !", "updateUI", Device.Name, Owner.Base._hasError, Owner.initializing, Owner.isLicensed, Owner.isEnabled, Device.isOn));
            }

            if (Owner.Base._hasError || Owner.initializing || !Owner.isLicensed)
                return;

            if (!Owner.isInitialized)
                updateUIInitialize();

            String _disabledMark = !Owner.isEnabled ? " (Disabled)" : String.Empty;
            String _called = !Owner.isEnabled ? "false ~ Integration Is Disabled." : String.Empty;

            // setSections and the four FWMeta writes are grouped into one batched update of the
            // owner's property change tracker.
            using (var batch = Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {

                Owner.Base.setSections();

                ((SOLNOTECProperty<string>)Owner.Properties["FWMeta.LastUpdate"]).Value = "Updated";
                ((SOLNOTECProperty<string>)Owner.Properties["FWMeta.Called"]).Value = _called;
                ((SOLNOTECProperty<string>)Owner.Properties["FWMeta.EnableDisable"]).Value = _disabledMark;
                ((SOLNOTECProperty<string>)Owner.Properties["FWMeta.EnableDisable1"]).Value = _disabledMark;

            }


            // The event is raised once, on the update that follows a press or release.
            if (!Device.hasEvents || !_eventPending)
                return;
            // The flag is consumed even when the device lacks support for the matching event, in
            // which case nothing fires. A device without hasEvents returns before this line, so
            // its flag is left set.
            _eventPending = false;

            // Process Events
            if (Device.isOn)
            {
                if (Device.hasPress)
                    Owner.Events[EWEvents.EVENT_KEY_PRESSED].Trigger();
            }
            else
            {
                if (Device.hasRelease)
                    Owner.Events[EWEvents.EVENT_KEY_RELEASED].Trigger();
            }


        }

    }
}
