/*
 * Wraps a list-buttons device in a driver built from three UI helpers: an optional enable/disable
 * control, a pin-code lock and an interlocked button list. Each lifecycle stage is passed on to
 * those helpers. The constructor creates the helpers, Link wires their events back into this class
 * and into the onConsole/onException callbacks, and the establish* methods register attributes,
 * properties, actions and events with the owner. updateUI does nothing while the base reports an
 * error, the owner is initializing or it is unlicensed, and it runs updateUIInitialize once before
 * the first refresh. Pin lock changes, interlock state changes and hold actions arrive through
 * private handlers that write the owner's ui_* string properties inside batched updates.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {

        /// <summary>
        /// Diagnostic text sink. Link hands it to the helpers only when the device is in testing
        /// mode.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Error sink used by every catch block in this class. Link subscribes it on each helper
        /// whatever the testing flag.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Optional hook that establishAttributes runs after the helpers' attributes and before
        /// endExtension, so extra attributes land in the same extension.
        /// </summary>
        public Action addAttributes = null;

        internal SOLNOTECListButtonsDevice Device { get; set; } = null!;
        internal ICPLLCOwner owner { get; set; } = null!;

        private CPLLCSDKExtensionUIEnableDisable uiEnableDisable { get; set; } = null!;
        private CPLLCSDKExtensionUIPinCode uiPinCode { get; set; } = null!;
        private CPLLCSDKExtensionUIListInterlock uiListInterlock { get; set; } = null!;

        private bool hasInitializeFeedback { get; set; } = false;

        /// <summary>
        /// Holds the ui_auto_delay value that handleHasAuto reads from the owner's nd store.
        /// </summary>
        private long timerDelay { get; set; } = 0;
        private SOLNOTECTimer timerInitialize { get; set; } = null!;

        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device)
        {
            try
            {
                this.Device = device;
                this.owner = owner;
                // The enable/disable helper exists only when the device supports it, so every
                // later use checks it for null, and Link falls back to building the enabled UI
                // directly.
                if (this.Device.hasEnableDisable)
                {
                    this.uiEnableDisable = new CPLLCSDKExtensionUIEnableDisable(this.owner);
                }
                // The pin and interlock helpers are created unconditionally, so most methods can
                // call them directly.
                this.uiPinCode = new CPLLCSDKExtensionUIPinCode(owner, this.Device, 10);
                this.uiListInterlock = new CPLLCSDKExtensionUIListInterlock(this.owner, this.Device.coverType, 21, 10);
            }
            catch (Exception e)
            {
                onException?.Invoke("Device-" + this.Device.Name + ":Constructor: Failed!", e);
            }
        }
        public void Dispose()
        {
            // Null-conditional calls cover the case where the enable/disable helper was never
            // created.
            this.uiEnableDisable?.Dispose();
            this.uiListInterlock?.Dispose();
        }
        //link
        public void Link()
        {
            try
            {
                this.onConsole?.Invoke(String.Format("{0}-{1}:Link: Testing-{2}", "Device", this.Device.Name, this.Device.isTesting));
                //link ui enable/disable
                if (this.uiEnableDisable != null)
                {
                    if (this.Device.isTesting)
                    {
                        // Delegates are combined by value, so onConsole and onException must be
                        // assigned before Link. Reassigning them later does not reach the helpers.
                        this.uiEnableDisable.onConsole += this.onConsole;
                    }
                    this.uiEnableDisable.onException += this.onException;
                    this.uiEnableDisable.onStateChanged += onEnableDisableStateChanged;
                }
                else
                {
                    // Without an enable/disable helper, nothing ever raises
                    // onEnableDisableStateChanged, so the home UI is built in its enabled form
                    // right away.
                    enableDisableUI(true);
                }
                //link pin
                if (this.Device.isTesting)
                {
                    this.uiPinCode.onConsole += this.onConsole;
                }
                this.uiPinCode.onException += this.onException;
                // The pin helper is linked before its lock and unlock events are subscribed here.
                this.uiPinCode.Link(this.Device.isTesting);
                this.uiPinCode.onPinLocked += onPinLocked;
                this.uiPinCode.onPinUnLocked += onPinUnLocked;

                //link interlock
                if (this.Device.isTesting)
                {
                    this.uiListInterlock.onConsole += this.onConsole;
                }
                this.uiListInterlock.onException += this.onException;
                this.uiListInterlock.Link(this.Device.isTesting);
                // Any interlock button press extends the pin helper's timer through
                // onIPTHeartbeat.
                this.uiListInterlock.onButtonPressed += onIPTHeartbeat;
                this.uiListInterlock.onStateChanged += onStateChanged;
            }
            catch (Exception e)
            {
                this.onException?.Invoke("Device-" + this.Device.Name + ":Link: Failed!", e);
            }
        }

        public void RetrieveAttributes()
        {
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":RetrieveAttributes");
            this.uiListInterlock?.retrieveAttributes();
            this.uiEnableDisable?.retrieveAttributes();
            this.uiPinCode?.retrieveAttributes();
        }

        /// <summary>
        /// Writes into the deviceLicenseState property that establishProperties creates, so it must
        /// run after that method.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)this.owner.Properties["deviceLicenseState"]).Value = state;
        }

        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(String.Format("{0}-{1}:establishAttributes: Testing-{2}", "Device", this.Device.Name, owner.isTesting));
                // Order matters here. The extension is opened, a Main step is added, the standard
                // prompts go first, then each helper's attributes, then the addAttributes hook,
                // and finally endExtension applies func.
                this.owner.beginExtension(false);
                this.owner.nd!.addStep("Main");
                this.owner.standardPromptsExtension();
                if (this.uiEnableDisable != null)
                {
                    this.uiEnableDisable.establishAttributes("Main");
                }
                this.uiPinCode?.establishAttributes();
                this.uiListInterlock?.establishAttributes();

                this.addAttributes?.Invoke();

                this.owner.endExtension(func);
            }
            catch (Exception e)
            {
                this.onException?.Invoke("Device-" + this.Device.Name + ":establishAttributes: Failed!", e);
            }
        }
        public void establishProperties()
        {
            try
            {
                this.onConsole?.Invoke("Device-" + this.Device.Name + ":establishProperties");
                this.owner.Base.establishPropertiesMain();
                // deviceLicenseState starts with Value true and keeps it until licenseStateChanged
                // writes a new value.
                this.owner.Properties["deviceLicenseState"] = new SOLNOTECProperty<bool>(this.owner.Entity, "deviceLicenseState", null, null, null, null, false, true, false) { Value = true };
                if (this.uiEnableDisable != null)
                {
                    this.uiEnableDisable.establishProperties();
                }
                this.uiPinCode?.establishProperties();
                this.uiListInterlock?.establishProperties();
            }
            catch (Exception e)
            {
                this.onException?.Invoke("Device-" + this.Device.Name + ":establishProperties", e);
            }
        }

        public void establishActions()
        {
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":establishActions");
            if (this.uiEnableDisable != null)
            {
                this.uiEnableDisable.establishActions("Main");
            }
            this.uiPinCode?.establishActions();
            this.uiListInterlock?.establishActions();

            // Hold presses on the UI page are routed to onUIHold, which advances the interlock
            // only when hasClick is set.
            SOLNOTECAction.UI(this.owner.Entity, this.owner.Actions, "ui-page-button-hold").onExecuted += this.onUIHold;
        }

        public void establishEvents()
        {
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":establishEvents");
            if (this.uiEnableDisable != null)
            {
                this.uiEnableDisable.establishEvents("Main");
            }
            this.uiPinCode?.establishEvents("Main_Action");
            // With usePress the interlock uses its parameterless event setup. Otherwise it
            // receives the hasActive and hasInactive flags.
            if (this.Device.usePress)
            {
                this.uiListInterlock?.establishEvents();
            } else
            {
                this.uiListInterlock?.establishEvents(this.Device.hasActive, this.Device.hasInactive);
            }
        }
        /// <summary>
        /// Caches ui_auto on the device and ui_auto_delay in timerDelay, then returns the auto
        /// flag.
        /// </summary>
        public bool handleHasAuto()
        {
            this.Device.hasAuto = this.owner.nd!.getBool("ui_auto");
            this.timerDelay = this.owner.nd!.getLong("ui_auto_delay");
            return this.Device.hasAuto;
        }
        public bool handleUseFeedbackOnly()
        {
            // forceFeedback overrides the setting. For example, ui_show_state false with
            // forceFeedback true still yields true.
            this.Device.useOnlyFeedback = this.owner.nd!.getBool("ui_show_state") || this.Device.forceFeedback;
            return this.Device.useOnlyFeedback;
        }
        public void handleFields()
        {
            this.onConsole?.Invoke(String.Format("{0}-{1}:handleFields: promptFields-{2}", "Device", this.Device.Name, this.Device.promptFields));
            // When promptFields is set, clearing isInitialized makes the next updateUI rerun
            // updateUIInitialize.
            if (!this.Device.promptFields)
            {
                return;
            }
            this.owner.isInitialized = false;
        }
        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke("Device-" + this.Device.Name + ":handleInitialization");
                // Pushes the interlock's current label back into it as the selected button.
                this.uiListInterlock.setButton(this.uiListInterlock.getLabel());
            }
            catch (Exception e)
            {
                this.onException?.Invoke("Device-" + this.Device.Name + ":handleInitialization", e);
            }

        }
        public void enableDisableUI(bool state)
        {
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":enableDisableUI");
            // true gives the full page, empty options and the interlock label. false gives the
            // stripped page, the options value "disabled" and an empty label for both home and
            // room.
            string content = (state) ? uiHomeEnabled() : uiHomeDisabled();
            string options = (state) ? "" : "disabled";
            string label = (state) ? this.uiListInterlock.getLabel() : "";
            // The four property writes share one batched update.
            using (var disposable = this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)this.owner.Properties["ui_home_content"]).Value = content;
                ((SOLNOTECProperty<string>)this.owner.Properties["ui_home_options"]).Value = options;
                ((SOLNOTECProperty<string>)this.owner.Properties["ui_home_label"]).Value = label;
                ((SOLNOTECProperty<string>)this.owner.Properties["ui_room_label"]).Value = label;
            }
        }

        private string uiHomeEnabled()
        {
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":uiHomeEnabled");
            // Concatenates the header, a Side Relay page holding the pin UI and a buttons control
            // group with the interlock buttons, then the page end and footer. A null helper result
            // concatenates as an empty string.
            return CPLLCSDKUIX.uiHeader(
                this.Device.hasHome,
                this.Device.hasRoom,
                this.Device.hasClick,
                this.Device.hasTileOnly,
                this.Device.hasPin
                ) +
                CPLLCSDKUIX.uiPageBegin("Side Relay", true) +
                    this.uiPinCode?.createUI() +
                    CPLLCSDKUIX.uiControlGroupBegin("buttons", 12) +
                        this.uiListInterlock?.createUI(
                            15
                        ) +
                    CPLLCSDKUIX.uiControlGroupEnd(12) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter();
        }

        private string uiHomeDisabled()
        {
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":uiHomeDisabled");
            // The disabled form passes only the home and room flags to the header and leaves the
            // page body empty.
            return CPLLCSDKUIX.uiHeader(
                this.Device.hasHome,
                this.Device.hasRoom
                ) +
                CPLLCSDKUIX.uiPageBegin("Side Relay", true) +
                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter();
        }

        //work
        public void updateUIInitialize()
        {
            // Writes the cover type, then has each helper initialize its UI, all inside one batch.
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":updateUIInit");
            using (var disposable = this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)this.owner.Properties["deviceCoverType"]).Value = this.Device.coverType;
                this.uiEnableDisable?.initializeUI();
                this.uiPinCode?.initializeUI();
                this.uiListInterlock?.initializeUI();
            }
            // Set after the batch so later updateUI calls skip this step until handleFields clears
            // the flag again.
            this.owner.isInitialized = true;
        }
        public void updateUI()
        {
            try
            {
                this.onConsole?.Invoke($"Device-{this.Device.Name!}:updateUI-BRF= {this.owner.Base._hasError}, Init= {this.owner.initializing}, Lic= {this.owner.isLicensed}, Enabled= {this.owner.isEnabled}, State= {this.Device.isOn}");
                // Any one of error, initializing or unlicensed stops the refresh before anything
                // is written.
                if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed)
                {
                    return;
                }
                // The first allowed refresh initializes the UI before the incremental update
                // below.
                if (!this.owner.isInitialized)
                {
                    updateUIInitialize();
                }
                this.onConsole?.Invoke("Device-" + this.Device.Name + ":updateUI");
                using (var disposable = this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // The pin and interlock updates share one batch.
                    this.uiPinCode?.updateUI(true, true);
                    this.uiListInterlock?.updateUI(true, true);
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke("Device-" + this.Device.Name + ":updateUI", e);
            }

        }

        /// <summary>
        /// Rebuilds the whole home UI in its enabled or disabled form whenever the enable/disable
        /// helper reports a change.
        /// </summary>
        private void onEnableDisableStateChanged(bool state)
        {
            this.onConsole?.Invoke(String.Format("{0}-{1}:enableDisableUI: EN/DIS Pressed, State-{2}", "Device", this.Device.Name, state));
            enableDisableUI(state);
        }

        private void onPinLocked()
        {
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":onPinLocked: Pin Locked ");
            // hasPin mirrors the helper's hasPinCode on lock, and the interlock UI is reset.
            this.Device.hasPin = this.uiPinCode.hasPinCode;
            this.uiListInterlock?.resetUi();
        }

        private void onPinUnLocked()
        {
            // On unlock, the room label is restored from the interlock's label before hasPin is
            // refreshed and the interlock is reset.
            this.onConsole?.Invoke("Device-" + this.Device.Name + ":onPinUnLocked: Pin Unlocked");

            ((SOLNOTECProperty<string>)this.owner.Properties["ui_room_label"]).Value = this.uiListInterlock?.getLabel();
            this.Device.hasPin = this.uiPinCode.hasPinCode;
            this.uiListInterlock?.resetUi();
        }

        private void onIPTHeartbeat()
        {
            // Runs for each interlock button press and does nothing if the pin helper is null.
            this.uiPinCode?.timerExtend();
        }

        private void onStateChanged(string state, string label)
        {
            // The interlock reports a page state and a label. The label goes to both the home and
            // room labels in one batch.
            this.onConsole?.Invoke(String.Format("{0}-{1}:onStateChanged: Page={2}, Room Label={3}", "Device", this.Device.Name, state, label));
            using (var disposable = this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)this.owner.Properties["ui_home_state"]).Value = state;
                ((SOLNOTECProperty<string>)this.owner.Properties["ui_home_label"]).Value = label;
                ((SOLNOTECProperty<string>)this.owner.Properties["ui_room_label"]).Value = label;
            }
        }
        private void onUIHold(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            // Hold presses only move the interlock to its next button when the device allows
            // clicking.
            this.onConsole?.Invoke(String.Format("{0}-{1}:onUIHold: Able To Cal-{2}", "Device", this.Device.Name, this.Device.hasClick));
            if (!this.Device.hasClick)
            {
                return;
            }
            this.uiListInterlock?.nextButton();
        }
    }
}
