/*
 * Adds a press/release button to a driver entity by working through an owner object:
 * establishAttributes, establishProperties, establishActions and establishEvents each open a
 * section on the owner and register prompts, polling, UI properties, actions and events for the
 * wrapped button device. The device press action and the UI press and release actions all lead
 * into SDKDevicePress, which drives the hardware and then asks the owner's base to refresh.
 * updateUI writes icon, enabled-state text and visibility into the owner's property table inside a
 * batched update, and on the first run after a press it fires the SDKPress event. The
 * _pressPending flag is the only state carried from a press to that refresh. Link writes
 * properties created in establishProperties, so that must have run first.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// the button mixin extension to the simpl sharp driver
    /// </summary>
    public class CPLLCSDKDeviceButton : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// on console delegate
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// on exception delegate
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// add SDK entity attributes for the device
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Button device whose flags (hasPress, hasRelease, hasActions, hasEvents, isDevice) decide
        /// what gets registered and how a press is handled.
        /// </summary>
        SOLNOTECButtonDevice _dev;

        /// <summary>
        /// Supplies the entity, the property, action and event tables, polling, and the licence and
        /// enable state; every method here goes through it.
        /// </summary>
        ICPLLCOwner _owner;

        /// <summary>
        /// Set by a press and cleared by updateUI when it fires SDKPress, so several presses before
        /// one successful update produce a single event.
        /// </summary>
        bool _pressPending;

        /// <summary>
        /// constructs an instance of the extension
        /// </summary>
        /// <param name="owner">device instance</param>
        /// <param name="device">button device</param>
        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device)
        {
            try
            {
                dev = device;
                this.owner = owner;
            }
            catch (Exception e)
            {
                onException?.Invoke(@"Device [" + dev.Name + @"] Could not Construct Extension", e);
            }
        }
        /// <summary>
        /// Wrappers over the backing fields; the constructor assigns through them.
        /// </summary>
        internal SOLNOTECButtonDevice dev { get => _dev; set => _dev = value; }
        internal ICPLLCOwner owner { get => _owner; set => _owner = value; }

        /// <summary>
        /// loads the device
        /// void It is expected that the device driver is a thin client to a device that has already been initialized by the russian doll constructor.
        /// </summary>
        public void Link()
        {
            // Icon and label are written first because updateUI can return early during an error,
            // initialization or while unlicensed, and the initial values still need to show.
            updateUIInitialize();
            updateUI();
        }
        /// <summary>
        /// Releases all resources and unregisters event handlers
        /// </summary>
        public void Dispose()
        {
            // Ends the polling that handleInitialization starts.
            owner.stopPolling(dev);
        }

        /// <summary>
        /// licensing event handler
        /// </summary>
        /// <param name="state">license states</param>
        public void licenseStateChanged(bool state)
        {
        }

        /// <summary>
        /// establishes entity attributes for a device
        /// </summary>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format(@"{0}: {1} isTesting[{2}] Model: {3} ID: {4} Class: {5}",
                    @"Device", dev.Name, owner.isTesting, dev.Model, dev.ID, owner));

                // beginExtension and endExtension bracket the step; everything added between them
                // is applied through func when endExtension runs.
                owner.beginExtension(dev);

                owner.Steps.addStep("Device Property Mapping");

                owner.standardPromptsExtension(dev);
                owner.pollingExtension(dev);

                // Device-specific attributes from the caller's delegate are added after the
                // standard prompts and polling and before endExtension.
                addAttributes?.Invoke();

                owner.endExtension(dev, func);
            }
            catch (Exception e)
            {
                onException?.Invoke(@"Device [" + dev.Name + @"] Attribute mapping error", e);
            }
        }

        /// <summary>
        /// establishes entity Properties for a device
        /// </summary>
        public void establishProperties()
        {
            try
            {
                owner.beginProperties(dev);

                // These names and types must match the casts in updateUIInitialize and updateUI; a
                // wrong type there throws InvalidCastException.
                owner.Properties["UIPressIcon"] = new SOLNOTECProperty<string>(owner.Entity, "UIPressIcon");
                owner.Properties["UIPressLabel"] = new SOLNOTECProperty<string>(owner.Entity, "UIPressLabel");
                owner.Properties["UIPressVisible"] = new SOLNOTECProperty<bool>(owner.Entity, "UIPressVisible");
            }
            catch (Exception e)
            {
                onException?.Invoke(@"Device [" + dev.Name + @"] Property mapping error", e);
            }
        }

        /// <summary>
        /// establishes entity actions for a device
        /// </summary>
        public void establishActions()
        {
            owner.beginActions(dev);

            // Returning here also skips the Remove calls below, so earlier action registrations
            // stay in place.
            if (!dev.hasActions)
            {
                return;
            }

            // Each action is removed before it is re-created, so one left from an earlier run
            // disappears when hasPress is now false.
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, "SDKDevicePress");
            if (dev.hasPress)
            {
                // The label is coverType followed by " Press"; a coverType of "Door" gives "Door
                // Press".
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, "SDKDevicePress", dev.coverType + " Press").onExecuted += SDKDevicePressExecuted;
            }

            SOLNOTECAction.Remove(owner.Entity, owner.Actions, "SDKUIPress");
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, "SDKUIRelease");
            if (dev.hasPress)
            {
                // Both UI actions depend on hasPress; the release action is not gated on
                // hasRelease.
                SOLNOTECAction.UI(owner.Entity, owner.Actions, "SDKUIPress").onExecuted += SDKUIPress;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, "SDKUIRelease").onExecuted += SDKUIRelease;
            }
        }

        /// <summary>
        /// state true is a press, false a release.
        /// </summary>
        private void SDKDevicePress(bool state)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}: {1} Press: State: {2} Enabled: {3} License {4} Shadow State {5}",
                    @"Device", dev.Name, state, owner.isEnabled, owner.isLicensed, dev.isOn));

                // When disabled or unlicensed, nothing is sent, no event is marked pending and no
                // refresh is requested.
                if (!owner.isEnabled || !owner.isLicensed)
                {
                    return;
                }

                // Only an isDevice button gets setPress or setRelease; otherwise the press is
                // still recorded and the refresh still requested.
                if (dev.isDevice)
                {
                    onConsole?.Invoke(string.Format("{0}: {1} Press: Shadow State {2}",
                        @"Device", dev.Name, dev.isOn));

                    if (state)
                    {
                        dev.setPress();
                    }
                    else
                    {
                        dev.setRelease();
                    }
                }

                // Only a press marks the event pending; a release just requests the refresh.
                if (state) _pressPending = true;
                owner.Base.onUpdate();
            }
            catch (Exception e)
            {
                onException?.Invoke(@"Device [" + dev.Name + @"] Execute Error", e);
            }
        }

        /// <summary>
        /// establishes entity events for a device
        /// </summary>
        public void establishEvents()
        {
            owner.beginEvents(dev);

            // Same remove-then-recreate pattern as the actions; the press event depends on
            // hasPress and the release event on hasRelease.
            SOLNOTECEvent.Remove(owner.Entity, owner.Events, "SDKPress");
            if (dev.hasPress)
            {
                owner.Events["SDKPress"] = new SOLNOTECEvent(owner.Entity, "SDKPress", dev.coverType + " Press", true);
            }

            SOLNOTECEvent.Remove(owner.Entity, owner.Events, "SDKRelease");
            if (dev.hasRelease)
            {
                owner.Events["SDKRelease"] = new SOLNOTECEvent(owner.Entity, "SDKRelease", dev.coverType + " Release", true);
            }
        }

        /// <summary>
        /// initializes an instance of a device
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(@"Device [" + dev.Name + @"] Marking Input Offline");

                // The enable state is set up before polling starts.
                owner.Base.establishEnableDisableState();

                owner.startPolling(dev);
            }
            catch (Exception e)
            {
                onException?.Invoke(@"Device [" + dev.Name + @"] Marking Input Offline", e);
            }
        }

        /// <summary>
        /// updates the UI after device initialized/linked
        /// <para>Be sure to call the base class's updateUI</para>
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke(@"Device [" + dev.Name + @"] Update UI Initialize...");

            // The batch groups the two writes; each write also notifies the entity through the
            // Value setter.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)owner.Properties["UIPressIcon"]).Value = dev.pressIcon;
                ((SOLNOTECProperty<string>)owner.Properties["UIPressLabel"]).Value = dev.pressUI;
            }

            // Marks the device initialized so updateUI does not call this again.
            owner.isInitialized = true;
        }

        /// <summary>
        /// updates the UI with the latest value
        /// <para>Be sure to call the base class's updateUI</para>
        /// </summary>
        public void updateUI()
        {
            onConsole?.Invoke(string.Format("{0}: {1} Update: Error {2} isInit {3} License {4} Enabled {5} Status {6}",
                @"Device", dev.Name, owner.Base._hasError, owner.initializing, owner.isLicensed, owner.isEnabled, dev.isOn));

            // A pending press is kept here and fires on a later update that gets past this check.
            if (owner.Base._hasError || owner.initializing || !owner.isLicensed)
            {
                return;
            }

            if (!owner.isInitialized)
            {
                updateUIInitialize();
            }

            // When enabled both texts are empty; when disabled one description gets "(Disabled) "
            // in front and UIHealthDescription gets " (Disabled)".
            string prefix = owner.isEnabled ? string.Empty : "(Disabled) ";
            string suffix = owner.isEnabled ? string.Empty : " (Disabled)";

            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                owner.Base.setSections();

                ((SOLNOTECProperty<string>)owner.Properties["UIPressIcon"]).Value = dev.pressIcon;
                ((SOLNOTECProperty<string>)owner.Properties["UIHealthDescription"]).Value = suffix;
                ((SOLNOTECProperty<string>)owner.Properties["SystemHealthStatusDescription"]).Value = prefix;
                ((SOLNOTECProperty<string>)owner.Properties["DeviceControlsDescription"]).Value = prefix;
                ((SOLNOTECProperty<bool>)owner.Properties["UIPressVisible"]).Value = dev.hasPress && owner.Base.showControls;
            }

            // Only the press event fires on update, on the first one after a press; release is
            // never triggered from here.
            if (!dev.hasEvents || !_pressPending)
            {
                return;
            }
            // Cleared before the trigger so a later update does not fire the same press again.
            _pressPending = false;

            // The event exists only if hasPress was true when establishEvents ran.
            if (owner.Events.ContainsKey("SDKPress"))
            {
                owner.Events["SDKPress"].Trigger();
            }
        }

        private void SDKDevicePressExecuted(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            SDKDevicePress(true);
        }
        private void SDKUIPress(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            SDKDevicePress(true);
        }
        private void SDKUIRelease(string id, IDictionary<string, DriverEntityValue> parameters)
        {
            SDKDevicePress(false);
        }
    }
}
