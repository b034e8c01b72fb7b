/*
 * Binds a relay device record to its owner entity on the Crestron driver platform. It adds
 * configuration entries, creates UI properties, and registers actions and events, and each action
 * ends in a call to setFeedback, the one path that changes the relay state. setFeedback may drive
 * the physical device, then starts or stops the auto-off countdown and fires the on or off event,
 * and unless a feedback-only request returns early it stores, saves and publishes isOn. The
 * countdown counts down whole units in the counter field, shows the time left and turns the relay
 * off at zero. handleInitialization restores the saved counter and state and starts polling, and
 * updateUI copies the device state into the properties in one batch.
 */
using SOLNOTEC.SDK.Surface;
using System;
using SOLNOTEC.BaseClass;
using System.Collections.Generic;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Device {
    /// <summary>
    /// Virtual relay driver that connects a SOLNOTECRelayDevice to its owner. It registers the
    /// configuration attributes, properties, actions and events, and it runs the optional auto-off
    /// countdown. The owner must be enabled and licensed before any command changes the relay
    /// state.
    /// </summary>
    public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension {
        #region Public Events

        /// <summary>
        /// Optional log sink; every use goes through ?.Invoke, so leaving it unassigned only
        /// silences logging.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Optional error sink that receives a context label and the caught exception; the
        /// try/catch blocks report here instead of rethrowing.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Hook run inside establishAttributes between the field entries and the auto-off entry, so
        /// a host can add its own configuration items at that point in the list.
        /// </summary>
        public Action addAttributes;

        #endregion

        #region Private Members

        private SOLNOTECRelayDevice _device;
        private ICPLLCOwner _owner;
        /// <summary>
        /// Countdown value still to run, already scaled by blockTimerOn (minutes times 60), and
        /// decremented by one on each onElapsed call.
        /// </summary>
        private long _counter;
        /// <summary>
        /// Delay requested by the last setFeedback call, in the device's unit (minutes when
        /// isMinutes, else seconds); zero means no auto-off.
        /// </summary>
        private long _lastTimeSave;
        /// <summary>
        /// Saved counter value, read from configuration at start and replaced by setCounter;
        /// resetCounter passes it as the delay.
        /// </summary>
        private long _saveState;
        /// <summary>
        /// Auto-off timer; it is disposed and replaced on each new countdown, so at most one
        /// countdown runs for this relay.
        /// </summary>
        private SOLNOTECTimer intervalTimer;

        /// <summary>
        /// Constructor of a deterministic driver
        /// </summary>
        /// <param name="owner">
        /// Reference to the _owner. This is supplied by the platform, as a singleton owner can supply driver
        /// entities
        /// </param>
        /// <param name="device">Reference to device data</param>
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device) {
            try {
                Device = device;
                Owner = owner;
            } catch (Exception e) {
                onException?.Invoke(UI.Initializing_Key + Device.Name + "_CPLLCSDKDeviceRelay()", e);
            }
        }

        #endregion

        #region Public Interface

        internal SOLNOTECRelayDevice Device {
            get { return _device; }
            set { _device = value; }
        }

        internal ICPLLCOwner Owner {
            get { return _owner; }
            set { _owner = value; }
        }

        #region IExtensionDevice

        /// <summary>
        /// Called after device has completed initialization and is ready for use.
        /// </summary>
        public void Link() {
            // Link pushes the initial attribute values and then a full state refresh, so
            // properties are filled before the first command arrives.
            try {
                onConsole?.Invoke(UI.Initializing_Key + Device.Name + UI.InitializationComplete);
                this.updateUIInitialize();
                this.updateUI();
            } catch (Exception e) {
                onException?.Invoke(UI.Initializing_Key + Device.Name + UI.InitializationComplete, e);
            }
        }

        public void Dispose() {
            // Stops the owner's polling for this device only.
            this.Owner.stopPolling(this.Device);
        }

        /// <summary>
        /// Handle license change from "onLicenseUpdate"
        /// </summary>
        /// <param name="state">True or False Flag</param>
        public void licenseStateChanged(bool state) {
        }

        /// <summary>
        /// Defines our Driver Attributes to the rest of the driver ecosystem.
        /// Do not modify these names between developmental releases; any changes
        /// will constitute a breaking change and force customers to rewrite their
        /// SIMPL modules.
        /// </summary>
        /// <param name="func">Configuration Item callback function</param>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) {
            try {
                // The format arguments include the owner's testing flag and the device model and
                // ID, which makes attribute setup traceable in the log.
                onConsole?.Invoke(string.Format(UI.establishAttributes, UI.Print_Key, this.Device.Name, this.Owner.isTesting, this.Device.Model, this.Device.ID, this.Owner));
                // Every configuration entry below must be added between beginExtension and
                // endExtension; endExtension receives func, so the entries become visible only
                // after the whole list is built.
                this.Owner.beginExtension(this.Device);
                this.Owner.nd.addStep(UI.Fields_Small);
                this.Owner.uiExtension(this.Device);
                this.Owner.pollingExtension(this.Device);
                // The seven cover and label strings are offered only for devices with fields;
                // handleFields reads the same keys back and skips them under the same flag.
                if (this.Device.hasFields) {
                    this.Owner.nd.addString(UI.uiCoverType, UI.uiCoverType_Value, UI.uiCoverType_Hint, UI.uiCoverType_Default, true, false);
                    this.Owner.nd.addString(UI.uiIconClose, UI.uiIconClose_Value, UI.uiIconClose_Hint, UI.uiIconClose_Default, true, false);
                    this.Owner.nd.addString(UI.uiTextClose, UI.uiTextClose_Value, UI.uiTextClose_Hint, UI.Default_Close, true, false);
                    this.Owner.nd.addString(UI.uiUIClose, UI.uiUIClose_Value, UI.uiUIClose_Hint, UI.Default_Close, true, false);
                    this.Owner.nd.addString(UI.uiIconOpen, UI.uiIconOpen_Value, UI.uiIconOpen_Hint, UI.uiIconOpen_Default, true, false);
                    this.Owner.nd.addString(UI.uiTextOpen, UI.uiTextOpen_Value, UI.uiTextOpen_Hint, UI.Default_Open, true, false);
                    this.Owner.nd.addString(UI.uiUIOpen, UI.uiUIOpen_Value, UI.uiUIOpen_Hint, UI.Default_Open, true, false);
                    this.Owner.nd.addCrestronIcons();
                }
                // The host's extra entries go after the field strings and before the auto-off
                // flag, which keeps the order in the configuration list fixed.
                this.addAttributes?.Invoke();
                if (this.Device.hasAuto) {
                    this.Owner.nd.addBoolean(UI.uiHasAuto, UI.uiHasAuto_Value, UI.uiPolling_Hint, false, true, false);
                }
                // Default of 5 for the saved counter; handleInitialization reads it back as
                // counterPin, so a fresh install with auto-off gives a 5-unit delay through
                // resetCounter.
                this.Owner.nd.addData(UI.uiCounter, (long)5);
                this.Owner.nd.addSaveEnabled();
                this.Owner.nd.addSaveState();
                this.Owner.nd.addSavePinCode();
                this.Owner.endExtension(this.Device, func);
            } catch (Exception e) {
                onException?.Invoke(UI.Initializing_Key + Device.Name + "_establishAttributes()", e);
            }
        }

        /// <summary>
        /// Defines our Driver Properties to the rest of the platform.
        /// Do not modify these names between developmental releases; any changes
        /// will constitute a breaking change and force customers to rewrite their
        /// SIMPL modules.
        /// </summary>
        public void establishProperties() {
            try {
                onConsole?.Invoke(string.Format(UI.establishProperties, UI.Print_Key, this.Device.Name, this.Owner));
                // The base creates the shared main and pin code properties first; the
                // relay-specific ones below are added to the same Properties map by key.
                this.Owner.Base.establishPropertiesMain();
                this.Owner.Base.establishPropertiesPincode();
                // The range property is created empty and then assigned from the device's min, max
                // and step, so it reflects the device at the time establishProperties runs.
                this.Owner.Properties[UI.uiRange] = new SOLNOTECProperty<DriverEntityValueRange>(this.Owner.Entity, UI.uiRange, null,
                    null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)this.Owner.Properties[UI.uiRange]).Value = new DriverEntityValueRange(this.Device.min, this.Device.max, this.Device.step);
                // The counter property passes UI.uiRange as its third argument, naming the range
                // property created just above.
                this.Owner.Properties[UI.uiCounter] = new SOLNOTECProperty<long>(this.Owner.Entity, UI.uiCounter, UI.uiRange, null,
                    null, null, false, true, false);
                this.Owner.Properties[UI.uiAutoMinutes] = new SOLNOTECProperty<string>(this.Owner.Entity, UI.uiAutoMinutes, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiIsOn] = new SOLNOTECProperty<bool>(this.Owner.Entity, UI.uiIsOn, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiIsOff] = new SOLNOTECProperty<bool>(this.Owner.Entity, UI.uiIsOff, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiHasNot] = new SOLNOTECProperty<bool>(this.Owner.Entity, UI.uiHasNot, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiHasAutoMinutes] = new SOLNOTECProperty<bool>(this.Owner.Entity, UI.uiHasAutoMinutes, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiHasControls] = new SOLNOTECProperty<bool>(this.Owner.Entity, UI.uiHasControls, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiNotCaption] = new SOLNOTECProperty<string>(this.Owner.Entity, UI.uiNotCaption, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiControlsCaption] = new SOLNOTECProperty<string>(this.Owner.Entity, UI.uiControlsCaption, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiIconCloseAttr] = new SOLNOTECProperty<string>(this.Owner.Entity, UI.uiIconCloseAttr, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiHasAutoCaption] = new SOLNOTECProperty<string>(this.Owner.Entity, UI.uiHasAutoCaption, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiUIOpenAttr] = new SOLNOTECProperty<string>(this.Owner.Entity, UI.uiUIOpenAttr, null,
                    null, null, null, false, true, false);
                this.Owner.Properties[UI.uiUICloseAttr] = new SOLNOTECProperty<string>(this.Owner.Entity, UI.uiUICloseAttr, null,
                    null, null, null, false, true, false);
            } catch (Exception e) {
                onException?.Invoke(UI.Initializing_Key + Device.Name + "_establishProperties()", e);
            }
        }

        #endregion

        #region Counter Method

        /// <summary>
        /// These wrappers give the three long fields and the timer their countdown roles: counter
        /// is time left, counterIn is the requested delay, counterPin is the saved value.
        /// </summary>
        private long counter { get { return _counter; } set { _counter = value; } }

        private long counterIn { get { return _lastTimeSave; } set { _lastTimeSave = value; } }

        private long counterPin { get { return _saveState; } set { _saveState = value; } }

        private SOLNOTECTimer timer { get { return intervalTimer; } set { intervalTimer = value; } }

        #endregion

        #region Commands

        /// <summary>
        /// Defines our Control Commands to the rest of the platform.
        /// Do not modify these names between developmental releases; any changes
        /// will constitute a breaking change and force customers to rewrite their
        /// SIMPL modules.
        /// </summary>
        public void establishActions() {
            // The enable/disable and pin code actions are always registered, even for devices
            // without actions.
            onConsole?.Invoke(string.Format(UI.establishActions, UI.Print_Key, this.Device.Name, this.Owner));
            this.Owner.Base.establishActionsEnableDisable(UI.Method_updateUISimple);
            this.Owner.Base.establishActionsPinCode();
            // Without hasActions the relay exposes no open, close, toggle, delay or counter
            // commands, so only the base actions above exist.
            if (!this.Device.hasActions) {
                return;
            }
            // The guard keeps repeated calls from adding the three main commands or their handlers
            // a second time.
            if (!this.Owner.Actions.ContainsKey(UI.attrClose)) {
                // The close action key is wired to setOpen and the open key to setClose, so the
                // close command ends in setFeedback(false) and the open command in
                // setFeedback(true).
                SOLNOTECAction.SQ(this.Owner.Entity, this.Owner.Actions, UI.attrClose, this.Device.coverType + UI.AdHoc_Space + this.Device.textOpen).onExecuted += this.setOpen;
                SOLNOTECAction.SQ(this.Owner.Entity, this.Owner.Actions, UI.attrOpen, this.Device.coverType + UI.AdHoc_Space + this.Device.textClose).onExecuted += this.setClose;
                SOLNOTECAction.SQ(this.Owner.Entity, this.Owner.Actions, UI.attrToggle, this.Device.coverType + UI.AdHoc_Space + this.Device.textToggle).onExecuted += this.sendToggle;
            }
            // The two icon actions are removed on every call and re-added only for feedback-only
            // devices, so switching that option off takes them away.
            SOLNOTECAction.Remove(this.Owner.Entity, this.Owner.Actions, UI.attrIconClose);
            SOLNOTECAction.Remove(this.Owner.Entity, this.Owner.Actions, UI.attrIconOpen);
            if (this.Device.useOnlyFeedback) {
                // These feedback actions call setFeedback with isBasic true, so they update isOn
                // even on a feedback-only device, unlike the main commands.
                SOLNOTECAction.SQ(this.Owner.Entity, this.Owner.Actions, UI.attrIconOpen, this.Device.coverType + UI.AdHoc_Hyphen + this.Device.textOpen).onExecuted += this.setFeedbackOpen;
                SOLNOTECAction.SQ(this.Owner.Entity, this.Owner.Actions, UI.attrIconClose, this.Device.coverType + UI.AdHoc_Hyphen + this.Device.textClose).onExecuted += this.setFeedbackClose;
            }
            // The delay action is rebuilt on every call so its caption and parameter name follow
            // the current isMinutes setting.
            SOLNOTECAction.Remove(this.Owner.Entity, this.Owner.Actions, UI.attrDelay);
            // The parameter name is the minutes or seconds caption, the same key sendCommand
            // reads, so both must use one isMinutes value.
            SOLNOTECAction.get<long>(this.Owner.Entity, this.Owner.Actions, UI.attrDelay, this.Device.coverType + UI.AdHoc_Space + this.Device.textOpen + UI.AdHoc_And + this.Device.textClose,
                this.Device.isMinutes ? UI.UI_MinutesCaption : UI.UI_SecondsCaption,
                this.Device.isMinutes ? UI.UI_MinutesCaption : UI.UI_SecondsCaption, null).onExecuted += this.sendCommand;
            // The UI open, close and toggle actions are guarded like the main commands; the UI
            // open action turns the relay off and the UI close action turns it on.
            if (!this.Owner.Actions.ContainsKey(UI.uiAttrOpen)) {
                SOLNOTECAction.UI(this.Owner.Entity, this.Owner.Actions, UI.uiAttrOpen).onExecuted += this.toggleAuto;
                SOLNOTECAction.UI(this.Owner.Entity, this.Owner.Actions, UI.uiAttrClose).onExecuted += this.toggleAutoBlock;
                SOLNOTECAction.UI(this.Owner.Entity, this.Owner.Actions, UI.uiAttrToggle).onExecuted += this.sendToggle;
            }
            // Remove then re-add keeps exactly one handler on the show-controls action, which
            // starts a countdown from the saved counter.
            if (this.Owner.Actions.ContainsKey(UI.uiHasControls)) {
                SOLNOTECAction.Remove(this.Owner.Entity, this.Owner.Actions, UI.uiHasControls);
            }
            SOLNOTECAction.UI(this.Owner.Entity, this.Owner.Actions, UI.uiHasControls).onExecuted += this.resetCounter;
            // The set-counter action stores a new saved value; it does not change the relay state.
            SOLNOTECAction.set<long>(this.Owner.Entity, this.Owner.Actions, UI.attrCounter).onExecuted += this.setCounter;
        }

        /// <summary>
        /// Central state change. isOn is the requested state, counter is the auto-off delay (0 for
        /// none), and isBasic marks feedback-only requests that still must update isOn.
        /// </summary>
        private void setFeedback(bool isOn, long counter, bool isBasic) {
            try {
                onConsole?.Invoke(string.Format(UI.SetFeedback_Print,
                    UI.Print_Key, this.Device.Name, isOn, counter, this.Owner.isEnabled, this.Owner.isLicensed, this.Device.isOn, this.Device.isDevice));
                // A disabled or unlicensed owner drops the request after logging it: no device
                // call, event or timer change happens.
                if (!this.Owner.isEnabled || !this.Owner.isLicensed) {
                    return;
                }
                // Only real devices are driven: a true request calls setClose and a false request
                // calls setOpen, before any events or state updates.
                if (this.Device.isDevice) {
                    onConsole?.Invoke(string.Format(UI.setCommand_Print, this.Device.Name, this.Device.isOn));
                    if (isOn) {
                        this.Device.setClose();
                    }
                    else {
                        this.Device.setOpen();
                    }
                }
                // Starts the owner's base timer before any feedback state is recorded.
                this.Owner.Base.timerStart();
                // counterIn must be set before blockTimerOn below, since that method reads it to
                // decide whether to count down.
                this.counterIn = counter;
                // The on/off events run only when events exist and are enabled; the auto-off timer
                // starts on "on" and is disposed on "off" either way.
                if (this.Owner.Events.ContainsKey(UI.attrEventClose) && this.Device.hasEvents) {
                    if (isOn) {
                        this.Owner.Events[UI.attrIconTitle].Trigger();
                    }
                    else {
                        this.Owner.Events[UI.attrEventClose].Trigger();
                    }
                }
                // An on request may start a countdown; an off request always disposes any running
                // one, including when onElapsed itself turns the relay off.
                if (isOn) { this.blockTimerOn(); } else { this.timer?.Dispose(); }
                // On a feedback-only device, regular commands stop here, so isOn, the saved state
                // and the refresh are left to the feedback actions (isBasic true).
                if (!isBasic && this.Device.useOnlyFeedback) {
                    return;
                }
                // isOn is stored, saved to configuration and then published through onUpdate, in
                // that order, so a restart restores the last state.
                this.Device.isOn = isOn;
                this.Owner.nd.updateSaveState(this.Device.isOn);
                this.Owner.Base.onUpdate();
            } catch (Exception e) {
                onException?.Invoke(UI.Initializing_Key + this.Device.Name + "_setFeedback()", e);
            }
        }

        /// <summary>
        /// Set delay Actions
        /// </summary>
        private void blockTimerOn() {
            // Reads counterIn set by setFeedback; called with the delay 0, it returns without
            // touching the running timer.
            onConsole?.Invoke(string.Format(UI.blockTimerOn_Print, UI.Print_Key, this.Device.Name, this.Device.hasAuto, this.counterIn, this.Device.isMinutes, this.Device.isOn));
            // No countdown without the auto-off option or with a zero delay, so plain on commands
            // leave the relay on indefinitely.
            if (!this.Device.hasAuto || this.counterIn == 0) {
                return;
            }
            // Minutes are turned into the tick count: a delay of 5 with isMinutes gives 300,
            // without it 5.
            this.counter = (this.Device.isMinutes ? ((this.counterIn) * 60) : this.counterIn);
            this.timer?.Dispose();
            // Any older timer is disposed first, so a new on command with a delay restarts the
            // countdown rather than running two at once.
            this.timer = new SOLNOTECTimer(this.onElapsed, 1.0, true, false);
        }

        /// <summary>
        /// Timer callback: removes one from counter, then either ends the countdown or shows the
        /// time left.
        /// </summary>
        private void onElapsed() {
            long val = this.counter;
            this.counter = (val - 1);
            // The countdown also ends early when the relay is already off; in both cases the off
            // path runs through setFeedback, which publishes isOn false. A negative start value
            // never reaches zero by decrement, so only the isOn check ends it.
            if ((this.counter == 0) || (!this.Device.isOn)) {
                this.timer?.Dispose();
                this.setFeedback(false, 0, false);
                return;
            }

            // The remaining count is shown as a TimeSpan in seconds: with 300 left the value is 5
            // minutes, written to both the UI and status properties.
            TimeSpan t = TimeSpan.FromSeconds(this.counter);
            string text = string.Format(UI.Format_TimeSpan, t);

            ((SOLNOTECProperty<string>)this.Owner.Properties[UI.attrUI]).Value = text;
            ((SOLNOTECProperty<string>)this.Owner.Properties[UI.attrUIStatus]).Value = text;
        }

        /// <summary>
        /// Publishes the current state and then restarts the countdown from the last requested
        /// delay in counterIn.
        /// </summary>
        private void baseUpdateData() {
            this.Owner.Base.onUpdate();
            this.blockTimerOn();
        }

        #endregion

        #region Events

        /// <summary>
        /// Define Events used by our driver
        /// </summary>
        public void establishEvents() {
            // The base enable/disable events are always created; the open and close events below
            // are optional.
            onConsole?.Invoke(string.Format(UI.establishEvents, UI.Print_Key, this.Device.Name, this.Owner));
            this.Owner.Base.establishEventsEnableDisable(UI.Method_updateUISimple);
            // Nothing is added when the events exist already or the device has no events, so
            // repeated calls do not replace existing events.
            if (this.Owner.Events.ContainsKey(UI.attrIconTitle) || (!this.Device.hasEvents)) {
                return;
            }
            // The two event captions combine the cover type with the open or close text, read at
            // the time establishEvents runs.
            this.Owner.Events[UI.attrIconTitle] = new SOLNOTECEvent(this.Owner.Entity, UI.attrIconTitle, this.Device.coverType + UI.AdHoc_Colon + this.Device.textOpen, true);
            this.Owner.Events[UI.attrEventClose] = new SOLNOTECEvent(this.Owner.Entity, UI.attrEventClose, this.Device.coverType + UI.AdHoc_Colon + this.Device.textClose, true);
        }

        #endregion

        #region ExtensionDevice Methods

        /// <summary>
        /// Copies the configured auto-off flag into the device and returns it, so the caller can
        /// use the value at once.
        /// </summary>
        public bool handleHasAuto() {
            this.Device.hasAuto = this.Owner.nd.getBool(UI.uiHasAuto);
            return this.Device.hasAuto;
        }

        /// <summary>
        /// Same pattern for the feedback-only flag, which decides the icon actions and the early
        /// return in setFeedback.
        /// </summary>
        public bool handleUseFeedbackOnly() {
            this.Device.useOnlyFeedback = this.Owner.nd.getBool(UI.uiFeedbackOnly);
            return this.Device.useOnlyFeedback;
        }

        /// <summary>
        /// Handle fields initialization from "onFieldInitialize"
        /// </summary>
        public void handleFields() {
            // Without fields, the device keeps its current labels and icons, since none of these
            // entries were added to configuration.
            if (!this.Device.hasFields) {

                return;
            }
            // Each value is read under the same key that establishAttributes added, so renaming a
            // key breaks the pairing.
            this.Device.coverType = this.Owner.nd.getString(UI.uiCoverType);
            this.Device.iconClose = this.Owner.nd.getString(UI.uiIconClose);
            this.Device.textClose = this.Owner.nd.getString(UI.uiTextClose);
            this.Device.uiClose = this.Owner.nd.getString(UI.uiUIClose);
            this.Device.iconOpen = this.Owner.nd.getString(UI.uiIconOpen);
            this.Device.textOpen = this.Owner.nd.getString(UI.uiTextOpen);
            this.Device.uiOpen = this.Owner.nd.getString(UI.uiUIOpen);
        }

        /// <summary>
        /// Initialization Handling from "onStart()"
        /// </summary>
        public void handleInitialization() {
            try {
                onConsole?.Invoke(UI.Initializing_Key + this.Device.Name + UI.Method_onStart);
                // Restores the saved counter from configuration, 5 when never changed, and
                // publishes it; this cast expects establishProperties to have created the counter
                // property.
                this.counterPin = this.Owner.nd.getLong(UI.uiCounter);
                ((SOLNOTECProperty<long>)this.Owner.Properties[UI.uiCounter]).Value = this.counterPin;
                this.Owner.Base.establishEnableDisableState();
                // With save state enabled, the last stored on/off value is restored before the
                // events fire, so the startup event matches it.
                if (this.Device.useSaveState) {
                    this.Device.isOn = this.Owner.nd.getBool(UI.uiSaveState);
                }
                // With events, startup fires the event matching the restored state, so listeners
                // start out in sync with the relay; polling starts either way.
                if (this.Owner.Events.ContainsKey(UI.attrEventClose) && this.Device.hasEvents) {
                    if (this.Device.isOn) {
                        this.Owner.Events[UI.attrEventClose].Trigger();
                    }
                    else {
                        this.Owner.Events[UI.attrIconTitle].Trigger();
                    }
                }
                // Polling starts last, after state and events are in place.
                this.Owner.startPolling(this.Device);
            } catch (Exception e) {
                onException?.Invoke(UI.Initializing_Key + Device.Name + UI.Method_onStart, e);
            }
        }
        #endregion

        #region Extended Methods

        /// <summary>
        /// Update UI Attributes this.Owner.UI Initialization
        /// </summary>
        public void updateUIInitialize() {
            onConsole?.Invoke(UI.Initializing_Key + this.Device.Name + UI.Print_updateUI);
            // Batched update: the property changes are grouped in one batch, closed when the using
            // block ends.
            using (var tracker = this.Owner.Base.PropertyChangeTracker.StartBatchedUpdate()) {
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.uiIconCloseAttr]).Value = this.Device.iconClose;
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.uiNotCaption]).Value = this.Device.iconOpen;
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.uiIconTitle]).Value = this.Device.uiTitle;
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.uiUIOpenAttr]).Value = this.Device.uiClose;
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.uiUICloseAttr]).Value = this.Device.uiOpen;
                // Auto-off labels are set only for devices with auto-off; the unit label and
                // caption follow isMinutes, for example the minutes label and uiAutoMinutes
                // caption when it is true.
                if (this.Device.hasAuto) {
                    ((SOLNOTECProperty<string>)this.Owner.Properties[UI.uiAutoMinutes]).Value = this.Device.isMinutes ? UI.UI_MinutesLabel : UI.UI_SecondsLabel;
                    ((SOLNOTECProperty<string>)this.Owner.Properties[UI.uiHasAutoCaption]).Value = this.Device.isMinutes ? this.Device.uiAutoMinutes : this.Device.uiAutoSeconds;
                }
            }
            // Marks initialization done, so updateUI does not run this method again.
            this.Owner.isInitialized = true;
        }

        /// <summary>
        /// Update UI after Command
        /// </summary>
        public void updateUI() {
            onConsole?.Invoke(string.Format(UI.updateUI_Print, UI.Print_Key, this.Device.Name, this.Owner.Base._hasError, this.Owner.initializing, this.Owner.isLicensed, this.Owner.isEnabled, this.Device.isOn));
            // No refresh while the base reports an error, during initialization or without a
            // license; a disabled owner still refreshes but shows the unavailable text.
            if (this.Owner.Base._hasError || this.Owner.initializing || !this.Owner.isLicensed) {
                return;
            }
            // The first refresh after start fills the static attributes if Link has not done it
            // yet.
            if (!this.Owner.isInitialized) {
                this.updateUIInitialize();
            }
            string icon = string.Empty;
            string strUI = string.Empty;
            // Off shows the open icon and label and on shows the close ones; for example isOn
            // false gives iconOpen and uiOpen.
            icon = (!this.Device.isOn ? this.Device.iconOpen : this.Device.iconClose);
            strUI = (!this.Device.isOn ? this.Device.uiOpen : this.Device.uiClose);
            // A disabled owner shows the unavailable label and text in place of the state label;
            // an enabled owner shows the state label with empty text.
            var displayUI = (!this.Owner.isEnabled ? UI.UI_Unavailable : strUI);
            var displayText = !(this.Owner.isEnabled) ? UI.UI_UnavailableText : string.Empty;
            // All state properties are written in one batch, including both isOn and its inverse.
            using (var tracker = this.Owner.Base.PropertyChangeTracker.StartBatchedUpdate()) {
                this.Owner.Base.setSections();
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.attrIcon]).Value = icon;
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.attrText]).Value = displayText;
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.attrUI]).Value = displayUI;
                ((SOLNOTECProperty<string>)this.Owner.Properties[UI.attrUIStatus]).Value = displayUI;
                ((SOLNOTECProperty<long>)this.Owner.Properties[UI.uiCounter]).Value = this.counterPin;
                ((SOLNOTECProperty<bool>)this.Owner.Properties[UI.uiIsOn]).Value = this.Device.isOn;
                ((SOLNOTECProperty<bool>)this.Owner.Properties[UI.uiIsOff]).Value = !this.Device.isOn;
                ((SOLNOTECProperty<bool>)this.Owner.Properties[UI.uiHasAutoMinutes]).Value = this.Device.isOn;
                ((SOLNOTECProperty<bool>)this.Owner.Properties[UI.uiHasControls]).Value = (this.Device.hasAuto) && (this.Owner.Base.showControls);
            }
            // When events exist, the close event fires when on and the title event when off, each
            // only on a change of state.
            if (this.Owner.Events.ContainsKey(UI.attrEventClose) && this.Device.hasEvents) {
                if (this.Device.isOn) {
                    // lastTrigger remembers the last event fired (1 after on, 2 after off), so
                    // repeated refreshes in the same state fire nothing new.
                    if (this.Device.lastTrigger != 1) {
                        this.Owner.Events[UI.attrEventClose].Trigger();
                    }
                    this.Device.lastTrigger = 1;
                }
                else {
                    if (this.Device.lastTrigger != 2) {
                        this.Owner.Events[UI.attrIconTitle].Trigger();
                    }
                    this.Device.lastTrigger = 2;
                }
            }
        }

        /// <summary>
        /// Set Action Open//false
        /// </summary>
        private void setOpen(string originator, IDictionary<string, DriverEntityValue> parms) {
            // No delay is passed, and isBasic false means a feedback-only device does not change
            // its stored state from this command.
            this.setFeedback(false, 0, false);
        }

        /// <summary>
        /// Set Action Close//true
        /// </summary>
        private void setClose(string originator, IDictionary<string, DriverEntityValue> parms) {
            this.setFeedback(true, 0, false);
        }

        /// <summary>
        /// Set Action Toggle
        /// </summary>
        private void sendToggle(string originator, IDictionary<string, DriverEntityValue> parms) {
            // Toggle inverts the stored isOn, so on a feedback-only device it keeps sending the
            // same request until feedback updates isOn.
            this.setFeedback(!this.Device.isOn, 0, false);
        }

        /// <summary>
        /// Set FeedBack Open
        /// </summary>
        private void setFeedbackOpen(string originator, IDictionary<string, DriverEntityValue> parms) {
            // isBasic true lets this request update isOn even on a feedback-only device.
            this.setFeedback(true, 0, true);
        }

        /// <summary>
        /// Set FeedBack Close
        /// </summary>
        private void setFeedbackClose(string originator, IDictionary<string, DriverEntityValue> parms) {
            this.setFeedback(false, 0, true);
        }

        /// <summary>
        /// Set FeedBack Command
        /// </summary>
        private void sendCommand(string originator, IDictionary<string, DriverEntityValue> parms) {
            // The delay is read under the minutes or seconds caption that was registered with the
            // delay action. It is then passed on as counterIn together with an on request, as
            // resetCounter does with the saved counter.
            long counter = SOLNOTECAction.getLong(parms, this.Device.isMinutes ? UI.UI_MinutesCaption : UI.UI_SecondsCaption);
            // The delay goes through setFeedback, which stores it as counterIn and starts the
            // countdown when auto-off is on.
            this.setFeedback(true, counter, false);
        }

        /// <summary>
        /// Set UI Action Open
        /// </summary>
        private void toggleAuto(string originator, IDictionary<string, DriverEntityValue> parms) {
            // Same effect as setOpen: turns the relay off without a delay.
            this.setFeedback(false, 0, false);
        }

        /// <summary>
        /// Set UI Action Close
        /// </summary>
        private void toggleAutoBlock(string originator, IDictionary<string, DriverEntityValue> parms) {
            // Same effect as setClose: turns the relay on without a delay.
            this.setFeedback(true, 0, false);
        }

        /// <summary>
        /// Set Action Close with the saved counter
        /// </summary>
        private void resetCounter(string originator, IDictionary<string, DriverEntityValue> parms) {
            // Uses the saved counter as the delay, so a saved value of 5 starts a 5-unit countdown
            // if auto-off is on.
            this.setFeedback(true, this.counterPin, false);
        }

        /// <summary>
        /// Set and save the counter
        /// </summary>
        private void setCounter(string originator, IDictionary<string, DriverEntityValue> parms) {
            // The new value replaces counterPin and is shown at once; a later resetCounter uses
            // it.
            this.counterPin = SOLNOTECAction.getLong(parms, UI.paramCounter);
            ((SOLNOTECProperty<long>)this.Owner.Properties[UI.uiCounter]).Value = this.counterPin;
            // The value is stored as text padded to at least five digits: 7 becomes "00007", and
            // 123456 stays "123456".
            CPLLCIO.SaveValue(this.Owner.ConfigurationController, UI.uiCounter, this.counterPin.ToString("00000"));
        }
        #endregion
        #endregion
    }
}
