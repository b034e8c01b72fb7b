/*
 * Adds a relay device to an owner object: it registers configuration steps, properties, actions
 * and events, then drives the relay's on/off state with an optional auto-off countdown. Every
 * action handler funnels into timerTrigger. That method checks the owner's enabled and licensed
 * flags, opens or closes the device, fires the matching event and, when a duration is given,
 * starts a countdown whose callback is AutoTimeout. The on/off state and the timer values are
 * fields shared by these methods. Properties and events must be created before
 * handleInitialization, timerTrigger or updateUI run, because those look up and cast the stored
 * entries by key.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

using SOLNOTEC.SDK.Extension.Properties;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Implements both device interfaces. All configuration, UI state and persistence go through
    /// the owner passed in; this class keeps only the relay state and the countdown.
    /// </summary>
    public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Optional logging sink. Each call site uses the null-conditional invoke, so leaving it
        /// unassigned just silences output.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Optional error sink receiving a composed message plus the caught exception. Most
        /// lifecycle methods swallow their exceptions and report them here.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Only stores the owner and device references. Everything else happens in the establish
        /// and handle methods that the owner calls later.
        /// </summary>
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device)
        {
            try
            {
                this.device = device;
                this.owner = owner;
            }
            catch (Exception e)
            {
                onException?.Invoke(Resources.DeviceError + device.Name + Resources.DeviceInitializationError, e);
            }
        }

        #region Constructor Propertues

        private SOLNOTECRelayDevice _device;
        /// <summary>
        /// Relay model. It supplies names, icons, texts, min/max/step, the hasAuto and isMinutes
        /// flags, and the setOpen/setClose operations.
        /// </summary>
        internal SOLNOTECRelayDevice device
        {
            get { return _device; }
            set { _device = value; }
        }

        private ICPLLCOwner _owner;
        /// <summary>
        /// Shared host holding configuration (nd), Properties, Actions, Events, the Base helpers
        /// and the enabled/licensed flags.
        /// </summary>
        internal ICPLLCOwner owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #endregion

        #region ICPLLCDeviceExtension Implementation

        public void Link()
        {

        }

        public void licenseStateChanged(bool state)
        {
            return;
        }

        /// <summary>
        /// Builds the configuration steps between beginExtension and endExtension. The order of the
        /// add calls is the order the steps are registered in. The license step is added only for
        /// extension devices. The auto option defaults to false, and the auto timeout defaults to
        /// 5.
        /// </summary>
        public void establishAttributes(
            DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                // SOLNOTEC Boilerplate:
                onConsole?.Invoke(string.Format(Resources.EstablishAttributes, device.Name, owner.isTesting, device.Model, device.ID, owner));
                owner.beginExtension(device);

                // Add Steps for the SOLNOTECMain
                owner.nd.addStep(Resources.StepAuthorize);
                if (device.isExtension)
                {
                    owner.nd.addLM(device.licenseURL);
                }
                owner.nd.addScreen();
                owner.nd.addClick();
                owner.nd.addTileOnly();
                owner.nd.addPinCode();
                owner.nd.addMissingUI();

                // Add Steps unique to this device
                owner.nd.addBoolean(Resources.HasAuto, Resources.HasAutoDesc, Resources.HasAutoInfo, false);
                owner.nd.addData(Resources.AutoTimeout, 5L);

                // Add ND Objects for internal use
                owner.nd.addSaveEnabled();
                owner.nd.addSaveState();
                owner.nd.addSavePinCode();

                // Finalize Attributes
                owner.endExtension(device, func);
            }
            catch (Exception e)
            {
                onException?.Invoke(Resources.DeviceError + device.Name + Resources.DeviceAttributesError, e);
            }
        }

        /// <summary>
        /// Creates the entries that later methods cast by key. Assigning by key means a repeated
        /// call replaces the existing property objects instead of adding duplicates.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                // SOLNOTEC Boilerplate:
                onConsole?.Invoke(string.Format(Resources.EstablishProperties, device.Name, owner));
                owner.Base.establishPropertiesMain();
                owner.Base.establishPropertiesPincode();

                // Data Properties for this device
                owner.Properties[Resources.AutoRange] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, Resources.AutoRange);
                ((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties[Resources.AutoRange]).Value = new DriverEntityValueRange(device.min, device.max, device.step);

                // The timeout property is created with the range key as an extra argument. That
                // range was just filled from the device's min, max and step.
                owner.Properties[Resources.AutoTimeout] = new SOLNOTECProperty<long>(owner.Entity, Resources.AutoTimeout, Resources.AutoRange);
                owner.Properties[Resources.AutoTimeUnits] = new SOLNOTECProperty<string>(owner.Entity, Resources.AutoTimeUnits);

                owner.Properties[Resources.IsAutoOn] = new SOLNOTECProperty<bool>(owner.Entity, Resources.IsAutoOn);
                owner.Properties[Resources.IsStateOn] = new SOLNOTECProperty<bool>(owner.Entity, Resources.IsStateOn);
                owner.Properties[Resources.IsAutoVisibleOn] = new SOLNOTECProperty<bool>(owner.Entity, Resources.IsAutoVisibleOn);
                owner.Properties[Resources.IsAutoVisibleOff] = new SOLNOTECProperty<bool>(owner.Entity, Resources.IsAutoVisibleOff);
                owner.Properties[Resources.IsAutoRelayVisible] = new SOLNOTECProperty<bool>(owner.Entity, Resources.IsAutoRelayVisible);

                // UI Visualization and Text
                owner.Properties[Resources.IconStateOn] = new SOLNOTECProperty<string>(owner.Entity, Resources.IconStateOn);
                owner.Properties[Resources.AutoTimeText] = new SOLNOTECProperty<string>(owner.Entity, Resources.AutoTimeText);
                owner.Properties[Resources.IconStateOff] = new SOLNOTECProperty<string>(owner.Entity, Resources.IconStateOff);
                owner.Properties[Resources.AutoTimeLabel] = new SOLNOTECProperty<string>(owner.Entity, Resources.AutoTimeLabel);
                owner.Properties[Resources.UserInterfaceStateOff] = new SOLNOTECProperty<string>(owner.Entity, Resources.UserInterfaceStateOff);
                owner.Properties[Resources.UserInterfaceState] = new SOLNOTECProperty<string>(owner.Entity, Resources.UserInterfaceState);
            }
            catch (Exception e)
            {
                // SOLNOTEC Boilerplate:
                onException?.Invoke(Resources.DeviceError + device.Name + Resources.DevicePropertiesError, e);
            }
        }

        long _timer;
        /// <summary>
        /// Duration requested by the last trigger, in minutes or seconds according to
        /// device.isMinutes. A value of 0 means no countdown.
        /// </summary>
        internal long timer
        {
            get { return _timer; }
            set { _timer = value; }
        }

        long _timerRemains;
        /// <summary>
        /// Seconds left in the running countdown. AutoTimeout decrements it once per timer
        /// callback.
        /// </summary>
        internal long timerRemains
        {
            get { return _timerRemains; }
            set { _timerRemains = value; }
        }

        long _timerMax;
        /// <summary>
        /// Default auto duration. It is loaded from saved configuration in handleInitialization and
        /// replaced by the set-seconds action, and it is used by the auto-on action and shown as
        /// the timeout property.
        /// </summary>
        internal long timerMax
        {
            get { return _timerMax; }
            set { _timerMax = value; }
        }

        bool _hasAutoExecuted;
        /// <summary>
        /// Checked by timerTrigger, autoTimerHandler and updateUI. timerTrigger resets it to false
        /// each time it gets past its checks.
        /// </summary>
        internal bool hasAutoExecuted
        {
            get { return _hasAutoExecuted; }
            set { _hasAutoExecuted = value; }
        }

        bool _isStateOn;
        /// <summary>
        /// Logical relay state used to reject repeated requests and to choose icons and texts. It
        /// can be restored from configuration without driving the device.
        /// </summary>
        internal bool isStateOn
        {
            get { return _isStateOn; }
            set { _isStateOn = value; }
        }

        SOLNOTECTimer _autoTimer;
        SOLNOTECTimer autoTimer
        {
            get { return _autoTimer; }
            set { _autoTimer = value; }
        }

        /// <summary>
        /// Registers actions on the owner. The on/off and user on/off/toggle sets are added only if
        /// absent, so handlers are not attached twice. The auto action is removed and re-added only
        /// when hasAuto is set, so its presence follows the current auto setting on each call.
        /// </summary>
        public void establishActions()
        {
            // SOLNOTEC Boilerplate:
            onConsole?.Invoke(string.Format(Resources.EstablishActions, device.Name, owner));
            owner.Base.establishActionsEnableDisable(Resources.EnableDisable);
            owner.Base.establishActionsPinCode();

            // Custom Actions
            if (!owner.Actions.ContainsKey(Resources.ActionOnText))
            {
                // Action descriptions are built by concatenation, for example cover type + the
                // "on" text + the device's open text.
                SOLNOTECAction.Add(owner.Entity, owner.Actions, Resources.ActionOnText, device.coverType + Resources.longTextOn + device.textOpen).onExecuted += SOLNOTECAction_onExecutedOn;
                SOLNOTECAction.Add(owner.Entity, owner.Actions, Resources.ActionOffText, device.coverType + Resources.longTextOn + device.textClose).onExecuted += SOLNOTECAction_onExecutedOff;
            }

            SOLNOTECAction.Remove(owner.Entity, owner.Actions, Resources.ActionAutoText);
            if (device.hasAuto)
            {
                // The long parameter is named and described with the minutes or seconds resource.
                // The auto handler reads it back with the same key choice.
                SOLNOTECAction.Add<long>(owner.Entity, owner.Actions, Resources.ActionAutoText,
                    device.coverType + Resources.longTextOn + device.textOpen + Resources.SetAutoDescriptionState + device.textClose, device.isMinutes == true ? Resources.SetAutoDescriptionMinutes : Resources.SetAutoDescriptionSeconds,
                    device.isMinutes == true ? Resources.SetAutoDescriptionMinutes : Resources.SetAutoDescriptionSeconds).onExecuted += SOLNOTECAction_onExecutedAuto;
            }

            if (!owner.Actions.ContainsKey(Resources.userOn))
            {
                SOLNOTECAction.Add(owner.Entity, owner.Actions, Resources.userOn).onExecuted += SOLNOTECAction_onDisplayOn;
                SOLNOTECAction.Add(owner.Entity, owner.Actions, Resources.userOff).onExecuted += SOLNOTECAction_onDisplayOff;
                SOLNOTECAction.Add(owner.Entity, owner.Actions, Resources.userToggle).onExecuted += SOLNOTECAction_onDisplayToggle;
            }

            // Removed before re-adding so a second call does not fail on an existing key or stack
            // a second handler.
            if (owner.Actions.ContainsKey(Resources.IsAutoRelayVisible))
            {
                SOLNOTECAction.Remove(owner.Entity, owner.Actions, Resources.IsAutoRelayVisible);
            }
            SOLNOTECAction.Add(owner.Entity, owner.Actions, Resources.IsAutoRelayVisible).onExecuted += SOLNOTECAction_onAutoOn;
            SOLNOTECAction.Add<long>(owner.Entity, owner.Actions, Resources.SetAutoSeconds).onExecuted += SOLNOTECAction_onSetAutoSeconds;
        }

        private void SOLNOTECAction_onExecutedOn(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            timerTrigger(true, 0);
        }

        private void SOLNOTECAction_onExecutedOff(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            timerTrigger(false, 0);
        }

        /// <summary>
        /// Reads the duration with the same minutes/seconds key used when the action was
        /// registered, then requests "on" with that duration.
        /// </summary>
        private void SOLNOTECAction_onExecutedAuto(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            long time = SOLNOTECAction.getLong(data, device.isMinutes ? Resources.SetAutoDescriptionMinutes : Resources.SetAutoDescriptionSeconds);
            timerTrigger(true, time);
        }

        private void SOLNOTECAction_onDisplayOn(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            timerTrigger(true, 0);
        }

        private void SOLNOTECAction_onDisplayOff(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            timerTrigger(false, 0);
        }

        private void SOLNOTECAction_onDisplayToggle(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            // Inverts the current logical state. For example, when isStateOn is true this calls
            // timerTrigger(false, 0).
            timerTrigger(!isStateOn, 0);
        }

        /// <summary>
        /// Turns on with the stored default duration, so the countdown length comes from timerMax
        /// rather than from the action data.
        /// </summary>
        private void SOLNOTECAction_onAutoOn(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            timerTrigger(true, timerMax);
        }

        /// <summary>
        /// Updates the default duration, mirrors it into the timeout property and persists it.
        /// After a restart, handleInitialization reloads it.
        /// </summary>
        private void SOLNOTECAction_onSetAutoSeconds(string commandId, IDictionary<string, DriverEntityValue> data)
        {
            timerMax = SOLNOTECAction.getLong(data, Resources.AutoDescription);
            ((SOLNOTECProperty<long>)owner.Properties[Resources.AutoTimeout]).Value = timerMax;
            CPLLCIO.SaveValue(owner.ConfigurationController, Resources.AutoTimeout, string.Format(Resources.AutoText, timerMax));
        }

        /// <summary>
        /// Central state change used by every action and by the countdown. It returns early if the
        /// owner is disabled or unlicensed, if hasAutoExecuted is set, or if the state already
        /// matches. For example, "on" while already on does nothing, which also means a running
        /// countdown is neither restarted nor replaced.
        /// </summary>
        private void timerTrigger(bool state, long time)
        {
            try
            {
                onConsole?.Invoke(string.Format(Resources.TimerTrigger, device.Name, state, time, owner.isEnabled, owner.isLicensed, isStateOn));

                if (!owner.isEnabled) return;
                if (hasAutoExecuted) return;
                if (!owner.isLicensed) return;
                if (isStateOn == state) return;

                // device.isOn is set first because the open/close choice below reads it back.
                device.isOn = state;

                if (device.isDevice)
                {
                    onConsole?.Invoke(string.Format(Resources.TimerOperations, device.Name, device.isOn));
                    if (device.isOn == true) { device.setOpen(); } else { device.setClose(); }
                }

                // Start System Timer to acknowledge user actions
                owner.Base.timerStart();

                // Execute Timers and Events
                timer = time;
                // The timer and state fields must be set before autoTimerHandler runs, since it
                // reads timer and hasAutoExecuted.
                hasAutoExecuted = false;
                isStateOn = state;

                // Turning on fires the on event and may start a countdown. Turning off fires the
                // off event and disposes any running countdown so its callback stops.
                if (isStateOn)
                {
                    owner.Events[Resources.EventDisplayOn].Trigger();
                    autoTimerHandler();
                }
                else
                {
                    owner.Events[Resources.EventDisplayOff].Trigger();
                    autoTimer?.Dispose();
                };

                // Update UI
                owner.nd.updateSaveState(isStateOn);
                // Persists the new state so handleInitialization can restore it, then refreshes
                // the UI through the owner.
                owner.Base.onUpdate();
            }
            catch (Exception e)
            {
                onException?.Invoke(Resources.DeviceError + device.Name + Resources.TimerTriggerError, e);
            }
        }

        /// <summary>
        /// Starts a countdown only when the device has auto enabled, the requested time is nonzero
        /// and hasAutoExecuted is false. A plain on (time 0) therefore leaves the relay on with no
        /// countdown.
        /// </summary>
        private void autoTimerHandler()
        {
            onConsole?.Invoke(string.Format(Resources.AutoTimerHandler, device.Name, device.hasAuto, timer, device.isMinutes, isStateOn));
            if (!device.hasAuto) return;
            if (timer == 0) return;
            if (hasAutoExecuted) return;

            // Normalises to seconds. For example, with isMinutes and timer 5, timerRemains is 300.
            // With seconds and timer 45, it is 45.
            timerRemains = (device.isMinutes ? timer * 60 : timer);
            autoTimer = new SOLNOTECTimer(AutoTimeout, 1, true);
        }

        /// <summary>
        /// Countdown callback. Each call subtracts one and publishes the remaining time as text
        /// until the count reaches zero or the relay is already off.
        /// </summary>
        private void AutoTimeout()
        {
            timerRemains = timerRemains - 1;
            // At zero while on, the countdown is disposed and timerTrigger(false, 0) switches the
            // relay off. If the state was already off, that call returns at the matching-state
            // check, so only the timer is stopped.
            if (timerRemains == 0 || !isStateOn)
            {
                autoTimer?.Dispose();
                timerTrigger(false, 0);
                return;
            }

            // Remaining seconds become a TimeSpan for formatting. For example, 299 gives 4 minutes
            // 59 seconds.
            TimeSpan time = TimeSpan.FromSeconds(timerRemains);
            var autoText = string.Format(Resources.AutoTextFORMAT, time);
            ((SOLNOTECProperty<string>)owner.Properties[Resources.AutoTimeRemaining]).Value = autoText;
            ((SOLNOTECProperty<string>)owner.Properties[Resources.AutoStateText]).Value = autoText;
        }

        /// <summary>
        /// The enable/disable events are established on every call. The two custom events are
        /// created only on the first call, because the method returns once the on event exists.
        /// </summary>
        public void establishEvents()
        {
            // SOLNOTEC Boilerplate:
            onConsole?.Invoke(string.Format(Resources.EstablishEvents, device.Name, owner));
            owner.Base.establishEventsEnableDisable(Resources.EnableDisable);

            // Custom Events
            if (owner.Events.ContainsKey(Resources.EventDisplayOn)) return;
            owner.Events[Resources.EventDisplayOn] = new SOLNOTECEvent(owner.Entity, Resources.EventDisplayOn, device.coverType + Resources.longTextIs + device.textOpen);
            owner.Events[Resources.EventDisplayOff] = new SOLNOTECEvent(owner.Entity, Resources.EventDisplayOff, device.coverType + Resources.longTextIs + device.textClose);
        }

        /// <summary>
        /// Copies the configured auto flag onto the device and returns it. This changes what
        /// establishActions and updateUI do afterwards.
        /// </summary>
        public bool handleHasAuto()
        {
            device.hasAuto = owner.nd.getBool(Resources.HasAuto);
            return device.hasAuto;
        }

        /// <summary>
        /// Restores the saved default duration and the last on/off state from configuration. It
        /// fires the matching event but does not call setOpen or setClose, so the relay itself is
        /// not driven here.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                // SOLNOTEC Boilerplate:
                onConsole?.Invoke(Resources.DeviceError + device.Name + Resources.DeviceHandleInitialization);

                // Load the saved auto timeout
                timerMax = owner.nd.getLong(Resources.AutoTimeout);
                ((SOLNOTECProperty<long>)owner.Properties[Resources.AutoTimeout]).Value = timerMax;

                // Handle Sections
                owner.Base.establishEnableDisableState();

                // Set state of both on and off states
                isStateOn = owner.nd.getBool(Resources.DefaultModeLastState);
                // The on and off events were created in establishEvents. This indexer lookup
                // relies on that having run first.
                if (isStateOn) { owner.Events[Resources.EventDisplayOn].Trigger(); } else { owner.Events[Resources.EventDisplayOff].Trigger(); };

            }
            catch (Exception e)
            {
                // SOLNOTEC Boilerplate:
                onException?.Invoke(Resources.DeviceError + device.Name + Resources.DeviceHandleInitialization, e);
            }
        }

        /// <summary>
        /// One-time setup of the static icons, titles and labels. Unit text and label are set only
        /// for auto-capable devices. Setting isInitialized stops updateUI from calling this again.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke(Resources.DeviceError + device.Name + Resources.DeviceUpdateUIInitialize);
            // The batch groups these property writes into one change notification and is closed
            // when the using block ends.
            using (var x = owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)owner.Properties[Resources.IconStateOff]).Value = device.iconClose;
                ((SOLNOTECProperty<string>)owner.Properties[Resources.IconStateOn]).Value = device.iconOpen;
                ((SOLNOTECProperty<string>)owner.Properties[Resources.UserInterfaceTitle]).Value = device.uiTitle;
                ((SOLNOTECProperty<string>)owner.Properties[Resources.UserInterfaceStateOff]).Value = device.uiClose;
                ((SOLNOTECProperty<string>)owner.Properties[Resources.UserInterfaceState]).Value = device.uiOpen;

                if (device.hasAuto)
                {
                    ((SOLNOTECProperty<string>)owner.Properties[Resources.AutoTimeUnits]).Value = device.isMinutes == true ? Resources.AutoDescriptionMinutes : Resources.AutoDescriptionSeconds;
                    ((SOLNOTECProperty<string>)owner.Properties[Resources.AutoTimeLabel]).Value = device.isMinutes == true ? device.uiAutoMinutes : device.uiAutoSeconds;
                }
            }
            owner.isInitialized = true;
        }

        /// <summary>
        /// Recomputes the dynamic UI from the current state. It skips all work while the owner has
        /// an error, is initializing or is unlicensed.
        /// </summary>
        public void updateUI()
        {
            // SOLNOTEC Boilerplate:
            onConsole?.Invoke(string.Format(Resources.DeviceUpdateUI, device.Name, owner.Base._hasError, owner.initializing, owner.isLicensed, owner.isEnabled, isStateOn));
            if (owner.Base._hasError || owner.initializing || !owner.isLicensed) return;
            if (!owner.isInitialized) updateUIInitialize();

            // Variables for UI Visibility
            var iconState = string.Empty;
            var sUI = string.Empty;

            // Determination for Icon State
            iconState = isStateOn ? device.iconOpen : device.iconClose;

            // Icon State on for Configure Tile
            sUI = isStateOn ? device.uiOpen : device.uiClose;

            // Determination for Disabled or User Defined
            string user = (!owner.isEnabled == false ? sUI : Resources.Disabled);
            // When the owner is enabled, the user text is the on/off label and the authorization
            // text is empty. When disabled, the user text is the disabled text and the
            // authorization text is the not-authorized text.
            string auth = (!owner.isEnabled ? Resources.sNotAuthorized : string.Empty);

            // Opened manually so the finally block can close the batch even if a property cast or
            // lookup throws.
            var dispose = owner.Base.PropertyChangeTracker.StartBatchedUpdate();

            try
            {
                owner.Base.setSections();

                // Properties - Visual Representation
                ((SOLNOTECProperty<string>)owner.Properties[Resources.IconState]).Value = iconState;
                ((SOLNOTECProperty<string>)owner.Properties[Resources.UserInterfaceStateDesc]).Value = auth;
                // Properties - Text data or descriptions
                ((SOLNOTECProperty<string>)owner.Properties[Resources.AutoTimeRemaining]).Value = user;
                ((SOLNOTECProperty<string>)owner.Properties[Resources.AutoStateText]).Value = user;

                // Set or Reset Auto Range
                ((SOLNOTECProperty<long>)owner.Properties[Resources.AutoTimeout]).Value = timerMax;

                // Determine Button state of controls for UI World...
                ((SOLNOTECProperty<bool>)owner.Properties[Resources.IsAutoOn]).Value = (!isStateOn && !hasAutoExecuted);
                ((SOLNOTECProperty<bool>)owner.Properties[Resources.IsStateOn]).Value = (isStateOn && !hasAutoExecuted);

                // Driver Condition
                ((SOLNOTECProperty<bool>)owner.Properties[Resources.IsAutoVisibleOff]).Value = (!isStateOn && !hasAutoExecuted);
                ((SOLNOTECProperty<bool>)owner.Properties[Resources.IsAutoRelayVisible]).Value = (device.hasAuto && owner.Base.showControls);
            }
            finally
            {
                dispose?.Dispose();
            }
        }

        #endregion
    }
}
