/*
 * Wraps one on/off relay device as a driver entity and keeps its on state, hardware output,
 * events, saved state, auto-off countdown and UI properties in step. The establish methods each
 * open with the owner's matching begin call and fill the owner's shared Properties, Actions and
 * Events dictionaries. Every action handler except setAutoClose goes through cplRunState, which
 * records the new state, calls the device's setClose or setOpen when isDevice is set, fires
 * events, starts or stops the countdown, saves the state and asks the owner to refresh. The
 * countdown ticks through updateSeconds, which switches the device off through cplRunState when it
 * reaches zero. Configuration read from the owner's nd store lands on the device object and
 * reaches the UI through updateUIInitialize and updateUI.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// All entity state lives on ext and is keyed by SOLNOTECReg names; this class holds only the
    /// device, the callbacks and the countdown values setupCallback, autoTimer, autoUpdate and
    /// onTimer.
    /// </summary>
    public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Used to receive debug messages and important exceptions
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Used to receive debug messages and important exceptions
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Used to add aditional attributes/properties to the device service
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// The current device within the extension
        /// </summary>
        internal SOLNOTECRelayDevice _device { get; set; }

        /// <summary>
        /// The owner of the extension
        /// </summary>
        internal ICPLLCOwner ext { get; set; }

        /// <summary>
        /// Used to store the current auto close time
        /// </summary>
        private long setupCallback { get; set; }

        /// <summary>
        /// Used to store the current devices auto close time
        /// </summary>
        private long autoTimer { get; set; }

        /// <summary>
        /// Used to store the updated auto close time
        /// </summary>
        private long autoUpdate { get; set; }

        /// <summary>
        /// The current running auto close timer
        /// </summary>
        private SOLNOTECTimer onTimer { get; set; }



        /// <summary>
        /// Only stores the owner and device; the callbacks are still unassigned here, so nothing is
        /// logged until the caller sets them.
        /// </summary>
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device)
        {
            try
            {
                _device = device;
                ext = owner;
            }
            catch (Exception ex)
            {
                onException?.Invoke("[SDK] Error: Constructor Failed -> " + _device.Name + " Device", ex);
            }
        }

        /// <summary>
        /// Runs when the entity is successfully registered
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke("[SDK] Attempting to Activate -> " + _device.Name + " Device");

                // Runs the static text pass before the state pass; updateUI would also run
                // updateUIInitialize itself when isInitialized is false, but only if its error,
                // initializing and licensing checks let it through.
                updateUIInitialize();

                updateUI();
            }
            catch (Exception ex)
            {
                // Failures are reported through onException and swallowed, so the caller of Link
                // does not see them.
                onException?.Invoke("[SDK] Error: Failed to Activate -> " + _device.Name + " Device", ex);
            }
        }

        /// <summary>
        /// Runs when the license state is changed
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            
        }

        /// <summary>
        /// Builds the properties and actions to support the current device
        /// </summary>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(String.Format("[SDK] Start: Building Attributes -> {0} with Device \"{1}\" is Testing? {2} Model \"{3}\" ID \"{4}\" {5}", "[SDK] ", _device.Name, ext.isTesting, _device.Model, _device.ID, ext));

                // beginExtension and endExtension bracket the page, and addAttributes runs between
                // them so caller-added fields join the same page before endExtension receives
                // func.
                ext.beginExtension(_device);

                //Creates the data model steps for the current page
                ext.nd.addStep(SOLNOTECDataStrings.KStrInput);

                //Adds the standard fields for the current device
                ext.standardPromptsExtension(_device);

                //If the caller config is setup it will call those settings
                addAttributes?.Invoke();

                ext.endExtension(_device, func);
            }
            catch (Exception ex)
            {
                onException?.Invoke("[SDK] Error: Building Attributes -> " + _device.Name + " Device", ex);
            }
        }

        /// <summary>
        /// Builds the device properties from the attributes above
        /// </summary>
        public void establishProperties()
        {
            try
            {
                ext.beginProperties(_device, "[SDK] ");

                // The auto-terminate range is only set up when the device prompts for an auto
                // time; min, max and step come straight from the device.
                if (_device.promptAuto)
                {
                    ext.Base.establishAutoTerminate(_device.min, _device.max, _device.step);
                }

                // Each property is created anew and assigned over any entry with the same key, so
                // calling this again replaces rather than duplicates them; all share the same
                // flags and differ only in String or Boolean type.
                ext.Properties[SOLNOTECReg.P_AutoStateSelect] = new SOLNOTECProperty<String>(ext.Entity, SOLNOTECReg.P_AutoStateSelect, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_isOpen] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_isOpen, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_isClosed] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_isClosed, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_useOnlyFeedback] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_useOnlyFeedback, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_EnableClose] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_EnableClose, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_EnableAutoClose] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_EnableAutoClose, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_Title] = new SOLNOTECProperty<String>(ext.Entity, SOLNOTECReg.P_Title, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_CurrentState] = new SOLNOTECProperty<String>(ext.Entity, SOLNOTECReg.P_CurrentState, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_uiIconClose] = new SOLNOTECProperty<String>(ext.Entity, SOLNOTECReg.P_uiIconClose, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_uiAutoClose] = new SOLNOTECProperty<String>(ext.Entity, SOLNOTECReg.P_uiAutoClose, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_uiClose] = new SOLNOTECProperty<String>(ext.Entity, SOLNOTECReg.P_uiClose, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_uiOpen] = new SOLNOTECProperty<String>(ext.Entity, SOLNOTECReg.P_uiOpen, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_HideFeedback] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_HideFeedback, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_hideClose] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_hideClose, null, null, null, null, false, true, false);
                ext.Properties[SOLNOTECReg.P_hideOpen] = new SOLNOTECProperty<Boolean>(ext.Entity, SOLNOTECReg.P_hideOpen, null, null, null, null, false, true, false);
            }
            catch (Exception ex)
            {
                onException?.Invoke("[SDK] Error: Building Properties -> " + _device.Name + " Device", ex);
            }
        }

        /// <summary>
        /// Builds the device actions from the properties above
        /// </summary>
        public void establishActions()
        {
            ext.beginActions(_device, "[SDK] ");

            // The three run actions are added once, guarded by whether A_Run already exists, and
            // only for devices with hasActions.
            if (!ext.Actions.ContainsKey(SOLNOTECReg.A_Run) && _device.hasActions)
            {
                // A_Run switches the state off through cplRunClose and A_StopRun switches it on
                // through cplRunOpen; the handler, not the label text, decides the resulting
                // state.
                SOLNOTECAction.SQ(ext.Entity, ext.Actions, SOLNOTECReg.A_Run, _device.coverType + " " + _device.textOpen).onExecuted += (name, value) => cplRunClose(name, value);

                SOLNOTECAction.SQ(ext.Entity, ext.Actions, SOLNOTECReg.A_StopRun, _device.coverType + " " + _device.textClose).onExecuted += (name, value) => cplRunOpen(name, value);

                SOLNOTECAction.SQ(ext.Entity, ext.Actions, SOLNOTECReg.A_ToggleRun, _device.coverType + " " + _device.textToggle).onExecuted += (name, value) => cplRunToggle(name, value);
            }

            // The feedback actions are removed first and re-added only when the current flags
            // allow, so a rebuild after useOnlyFeedback or hasActions changes drops or restores
            // them.
            SOLNOTECAction.Remove(ext.Entity, ext.Actions, SOLNOTECReg.A_MarkInactive);
            SOLNOTECAction.Remove(ext.Entity, ext.Actions, SOLNOTECReg.A_MarkActive);
            if (_device.useOnlyFeedback || _device.hasActions)
            {
                // These pass feedback as true, which is what lets them past the useOnlyFeedback
                // check in cplRunState.
                SOLNOTECAction.SQ(ext.Entity, ext.Actions, SOLNOTECReg.A_MarkInactive, _device.coverType + " " + _device.textOpen).onExecuted += (name, value) => feedClose(name, value);

                SOLNOTECAction.SQ(ext.Entity, ext.Actions, SOLNOTECReg.A_MarkActive, _device.coverType + " " + _device.textClose).onExecuted += (name, value) => feedOpen(name, value);
            }

            SOLNOTECAction.Remove(ext.Entity, ext.Actions, SOLNOTECReg.A_SetAutoTime);
            if (_device.hasAuto && _device.hasActions)
            {
                // The parameter is named Minutes or Seconds from isMinutes, and setTimeRate reads
                // the value back under the same name, so both follow the same flag.
                SOLNOTECAction.@get<Int64>(ext.Entity, ext.Actions, SOLNOTECReg.A_SetAutoTime, _device.coverType + " " + _device.textClose + " --> " + _device.textOpen, _device.isMinutes ? "Minutes" : "Seconds", _device.isMinutes ? "Minutes" : "Seconds").onExecuted += (name, value) => setTimeRate(name, value);
            }

            // Guarded once by A_toggleRun like the run actions above: A_toggleRun switches off,
            // A_runClose switches on, and A_UIToggle inverts the state only when hasClick is set.
            if (!ext.Actions.ContainsKey(SOLNOTECReg.A_toggleRun) && _device.hasActions)
            {
                SOLNOTECAction.UI(ext.Entity, ext.Actions, SOLNOTECReg.A_toggleRun).onExecuted += (name, value) => runClose(name, value);

                SOLNOTECAction.UI(ext.Entity, ext.Actions, SOLNOTECReg.A_runClose).onExecuted += (name, value) => runOpen(name, value);

                SOLNOTECAction.UI(ext.Entity, ext.Actions, SOLNOTECReg.A_UIToggle).onExecuted += (name, value) => clickRun(name, value);
            }

            // Removed and re-added like the feedback actions, so P_EnableAutoClose follows hasAuto
            // on each rebuild; A_SetAutoClose is registered in the same branch.
            SOLNOTECAction.Remove(ext.Entity, ext.Actions, SOLNOTECReg.P_EnableAutoClose);
            if (_device.hasActions && _device.hasAuto)
            {
                SOLNOTECAction.UI(ext.Entity, ext.Actions, SOLNOTECReg.P_EnableAutoClose).onExecuted += (name, value) => runAuto(name, value);

                SOLNOTECAction.@set<Int64>(ext.Entity, ext.Actions, SOLNOTECReg.A_SetAutoClose).onExecuted += (name, value) => setAutoClose(name, value);
            }
        }

        /// <summary>
        /// Sets the current status of the device
        /// </summary>
        private void cplRunState(Boolean _state, long auto, Boolean feedback)
        {
            try
            {
                onConsole?.Invoke(String.Format("[SDK] Updating '{0}'\nState: {1} Auto: {2} Enabled: {3} Licensed {4} isOn: {5} isDevice: {6}", "[SDK] ", _device.Name, _state, auto, ext.isEnabled, ext.isLicensed, _device.isOn, _device.isDevice));

                // While the owner is disabled or unlicensed the request is dropped, not queued,
                // and isOn stays as it was.
                if (!ext.isEnabled || !ext.isLicensed) return;

                _device.isOn = _state;

                // When isDevice is set the output follows the new state at once: on calls
                // setClose, off calls setOpen.
                if (_device.isDevice)
                {
                    onConsole?.Invoke(String.Format("[SDK] Device required {0} State {1}", _device.Name, _device.isOn));
                    if (_device.isOn) { _device.setClose(); } else { _device.setOpen(); }
                }

                // For feedback-only devices a command without feedback stops here, after isOn and
                // the output have changed but before events, countdown, save and refresh.
                if (_device.useOnlyFeedback && !feedback) return;

                ext.Base.timerStart();

                // setupCallback keeps the requested auto time for timeStart; the plain command
                // handlers pass 0, which makes timeStart skip the countdown.
                setupCallback = auto;

                // Events fire on every accepted call without consulting lastTrigger, unlike
                // updateUI; the check tests only E_Active, and establishEvents creates E_Active
                // and E_Inactive together.
                if (ext.Events.ContainsKey(SOLNOTECReg.E_Active) && _device.hasEvents)
                {
                    if (!_device.isOn) { ext.Events[SOLNOTECReg.E_Inactive].Trigger(); }
                    else { ext.Events[SOLNOTECReg.E_Active].Trigger(); }
                }

                // Switching off disposes any running countdown; switching on calls timeStart,
                // which replaces any previous timer, so a repeated on restarts the count.
                if (!_device.isOn) { onTimer?.Dispose(); } else { timeStart(); }

                // The new state is saved through nd before the owner refresh.
                ext.nd.updateSaveState(_device.isOn);

                ext.Base.onUpdate();
            }
            catch (Exception ex)
            {
                onException?.Invoke("[SDK] Error updating \"" + _device.Name + "\" Device", ex);
            }
        }

        /// <summary>
        /// Starts the auto close timer, checks if the device is using minutes
        /// </summary>
        private void timeStart()
        {
            onConsole?.Invoke(String.Format("[SDK] Timer Setup '{0}'\nHas Auto: {1} Current: {2} isMins: {3} isOn: {4}", "[SDK] ", _device.Name, _device.hasAuto, setupCallback, _device.isMinutes, _device.isOn));

            // No countdown when the device lacks auto close or the requested time is 0.
            if (!_device.hasAuto || setupCallback == 0) return;

            // autoTimer counts calls of updateSeconds: a setupCallback of 5 with isMinutes set
            // gives 300, without it 5.
            autoTimer = _device.isMinutes ? setupCallback * 60 : setupCallback;

            onTimer?.Dispose();
            // A previous timer is disposed first and then replaced by one that calls
            // updateSeconds.
            onTimer = new SOLNOTECTimer(updateSeconds, 1.0, true, false);
        }

        /// <summary>
        /// Handles updating the auto close time and manages the returned call backs
        /// </summary>
        private void updateSeconds()
        {

            long current = autoTimer;

            autoTimer = current - 1;

            // With autoTimer at 2 the first tick leaves 1 and shows it, the next reaches 0 and
            // switches off; the isOn check also ends the countdown once something else has turned
            // the device off.
            if (autoTimer == 0 || !_device.isOn)
            {
                onTimer?.Dispose();
                // Switching off goes through cplRunState with auto 0, so events, save and refresh
                // run as for a command; if the owner is disabled or unlicensed at that moment,
                // cplRunState returns before changing isOn, with the timer already disposed.
                cplRunState(false, 0, false);
                return;
            }

            TimeSpan autoTimeSpan = TimeSpan.FromSeconds(autoTimer);

            // The remaining seconds go in as a TimeSpan with defAuto into the KStrAutoTimePR
            // format; formatted plainly, 90 seconds reads 00:01:30.
            string autoText = String.Format(SOLNOTECDataStrings.KStrAutoTimePR, _device.defAuto, autoTimeSpan);

            ((ICPLLCProperty<String>)ext.Properties[SOLNOTECReg.P_uiAutoText]).Value = autoText;
            ((ICPLLCProperty<String>)ext.Properties[SOLNOTECReg.P_uiAutoState]).Value = autoText;
        }

        /// <summary>
        /// Update the current device state 
        /// </summary>
        private void updateState()
        {
            // Refreshes through the owner, then restarts the countdown from the full
            // setupCallback, not from the remaining autoTimer.
            ext.Base.onUpdate();
            timeStart();
        }

        /// <summary>
        /// Builds the device events from the actions above
        /// </summary>
        public void establishEvents()
        {
            ext.beginEvents(_device, "[SDK] ");

            // Events are made once and only for devices with hasEvents; an existing E_Inactive
            // means both are already there.
            if (ext.Events.ContainsKey(SOLNOTECReg.E_Inactive) || !_device.hasEvents) return;

            // E_Inactive carries the open text and E_Active the close text, matching the isOn
            // false and true sides that trigger them.
            ext.Events[SOLNOTECReg.E_Inactive] = new SOLNOTECEvent(ext.Entity, SOLNOTECReg.E_Inactive, _device.coverType + " " + _device.textOpen, true);
            ext.Events[SOLNOTECReg.E_Active] = new SOLNOTECEvent(ext.Entity, SOLNOTECReg.E_Active, _device.coverType + " " + _device.textClose, true);
        }

        /// <summary>
        /// Reads the auto-close flag and time from nd into hasAuto and autoUpdate; the time stays
        /// in the unit isMinutes selects and is what runAuto later passes to cplRunState.
        /// </summary>
        public bool handleHasAuto()
        {
            _device.hasAuto = ext.nd.getBool(SOLNOTECDataStrings.KBoolAutoClose);
            autoUpdate = ext.nd.getLong(SOLNOTECDataStrings.KInt64AutoClose);
            return _device.hasAuto;
        }

        public bool handleUseFeedbackOnly()
        {
            // forceFeedback overrides the stored choice: when it is set the device is
            // feedback-only whatever nd holds.
            _device.useOnlyFeedback = ext.nd.getBool(SOLNOTECDataStrings.KBoolUseFeedback) || _device.forceFeedback;
            return _device.useOnlyFeedback;
        }

        public void handleFields()
        {
            onConsole?.Invoke(String.Format("[SDK] Updating '{0}' Fields? '{1}'", "[SDK] ", _device.Name, _device.promptFields));

            // Only devices with promptFields take their texts and icons from nd; the others keep
            // the device's own values.
            if (!_device.promptFields) return;

            _device.coverType = ext.nd.getString(SOLNOTECDataStrings.KStrBaseType);
            _device.iconClose = ext.nd.getString(SOLNOTECDataStrings.KStrIconClosed);
            _device.uiClose = ext.nd.getString(SOLNOTECDataStrings.KStrPressText);
            _device.uiCloseFeedback = ext.nd.getString(SOLNOTECDataStrings.KStrClosedFeedback);
            _device.iconOpen = ext.nd.getString(SOLNOTECDataStrings.KStrIconOpen);
            _device.uiOpen = ext.nd.getString(SOLNOTECDataStrings.KStrRunOpen);
            _device.uiOpenFeedback = ext.nd.getString(SOLNOTECDataStrings.KStrOpenFeedback);
            // Clearing isInitialized makes the next updateUI rerun updateUIInitialize, so the new
            // texts reach the UI.
            ext.isInitialized = false;
        }

        /// <summary>
        /// Accounts for any setup required before activation, evaluates the state of the device, sets up events and polls if required
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(_device.Name + " Device Initialize");

                // The owner's three update passes run before the event below, so it sees whatever
                // isOn they leave.
                ext.updateUISettings(_device);

                ext.updateAutoClose(_device);

                ext.updateState(_device);

                // Like cplRunState this triggers without touching lastTrigger, so a later updateUI
                // may trigger the same event again.
                if (ext.Events.ContainsKey(SOLNOTECReg.E_Active) && _device.hasEvents)
                {
                    if (_device.isOn) { ext.Events[SOLNOTECReg.E_Active].Trigger(); }
                    else { ext.Events[SOLNOTECReg.E_Inactive].Trigger(); }
                }

                // Polling starts last, after state and events are settled.
                ext.startPolling(_device);
            }
            catch (Exception ex)
            {
                onException?.Invoke("[SDK] Error Initialize \"" + _device.Name + "\" Device", ex);
            }
        }

        public void updateUIInitialize()
        {
            onConsole?.Invoke(_device.Name + " Device UI Initialize");

            // The batch is disposed when the using block exits, whether or not an exception leaves
            // it.
            using (ext.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_uiIconClose]).Value = _device.iconClose;
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_Title]).Value = _device.iconOpen;
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_uiClosed]).Value = _device.uiTitle;
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_uiClose]).Value = _device.uiClose;
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_uiOpen]).Value = _device.uiOpen;

                // Unit choice and unit label are pushed only for auto-capable devices; otherwise
                // those properties keep their earlier values.
                if (_device.hasAuto)
                {
                    ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_AutoStateSelect]).Value = _device.isMinutes ? SOLNOTECReg.P_AutoMins : SOLNOTECReg.P_AutoSecs;
                    ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_uiAutoClose]).Value = _device.isMinutes ? _device.uiAutoMinutes : _device.uiAutoSeconds;
                }
            }

            // Marks the static pass done, so updateUI skips it until handleFields clears the flag.
            ext.isInitialized = true;
        }

        public void updateUI()
        {
            onConsole?.Invoke(String.Format("[SDK] {0} Device Is On {1} Error {2} Initialized {3} Licensed {4} isEnabled {5}? {6}", "[SDK] ", _device.Name, ext.Base._hasError, ext.initializing, ext.isLicensed, ext.isEnabled, _device.isOn));

            // Skipped while the owner reports an error, is initializing or is unlicensed; a
            // disabled owner still gets an update showing the disabled texts.
            if (ext.Base._hasError || ext.initializing || !ext.isLicensed) return;

            if (!ext.isInitialized) updateUIInitialize();

            String icon = String.Empty;
            String stateText = String.Empty;

            // Off shows iconOpen and uiOpen, on shows iconClose and uiClose; a disabled owner
            // replaces the state text with uiCloseFeedback whatever the state, and sets _info to
            // uiDisabled.
            icon = !_device.isOn ? _device.iconOpen : _device.iconClose;
            stateText = !_device.isOn ? _device.uiOpen : _device.uiClose;
            stateText = !ext.isEnabled ? _device.uiCloseFeedback : stateText;

            String _info = !ext.isEnabled ? _device.uiDisabled : String.Empty;

            // Inside this batch the auto text properties get the state text, overwriting any
            // countdown text until the next tick; EnableClose mirrors isOn, and the three
            // visibility flags also need the owner's showControls.
            using (ext.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ext.Base.setSections();

                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_wcProperty]).Value = icon;
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_currentState]).Value = _info;
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_uiAutoText]).Value = stateText;
                ((SOLNOTECProperty<String>)ext.Properties[SOLNOTECReg.P_uiAutoState]).Value = stateText;

                // The stored auto time is shown only when the device prompts for it.
                if (_device.promptAuto)
                {
                    ((SOLNOTECProperty<Int64>)ext.Properties[SOLNOTECReg.P_SetAutoClose]).Value = autoUpdate;
                }

                ((SOLNOTECProperty<Boolean>)ext.Properties[SOLNOTECReg.P_isOpen]).Value = !_device.isOn;
                ((SOLNOTECProperty<Boolean>)ext.Properties[SOLNOTECReg.P_isClosed]).Value = _device.isOn;
                ((SOLNOTECProperty<Boolean>)ext.Properties[SOLNOTECReg.P_EnableClose]).Value = _device.isOn;
                ((SOLNOTECProperty<Boolean>)ext.Properties[SOLNOTECReg.P_EnableAutoClose]).Value = _device.hasAuto && ext.Base.showControls;
                ((SOLNOTECProperty<Boolean>)ext.Properties[SOLNOTECReg.P_hideClose]).Value = _device.hasClose && ext.Base.showControls;
                ((SOLNOTECProperty<Boolean>)ext.Properties[SOLNOTECReg.P_HideFeedback]).Value = _device.hasOpen && ext.Base.showControls;
            }

            // Only events remain; lastTrigger, 1 for active and 2 for inactive, makes repeated
            // updates with an unchanged state trigger once.
            if (!ext.Events.ContainsKey(SOLNOTECReg.E_Active) || !_device.hasEvents) { return; }

            if (_device.isOn)
            {
                // From 0 or 2, a device that is on triggers E_Active and stores 1; a second
                // updateUI while still on sees 1 and triggers nothing.
                if (_device.lastTrigger != 1) ext.Events[SOLNOTECReg.E_Active].Trigger();

                _device.lastTrigger = 1;
            }
            else
            {
                if (_device.lastTrigger != 2) ext.Events[SOLNOTECReg.E_Inactive].Trigger();

                _device.lastTrigger = 2;
            }
        }

        /// <summary>
        /// These handlers adapt action callbacks to cplRunState and ignore their name and value
        /// arguments, except setTimeRate and setAutoClose, which read value.
        /// </summary>
        void cplRunClose(String name, IDictionary<String, DriverEntityValue> value) 
        {
            cplRunState(false, 0, false);
        }

        void cplRunOpen(String name, IDictionary<String, DriverEntityValue> value) 
        {
            cplRunState(true, 0, false);
        }

        void cplRunToggle(String name, IDictionary<String, DriverEntityValue> value) 
        {
            // Inverts isOn as it stands at the moment the action runs.
            cplRunState(!_device.isOn, 0, false);
        }

        void runClose(String name, IDictionary<String, DriverEntityValue> value) 
        {
            cplRunState(false, 0, false);
        }

        void runOpen(String name, IDictionary<String, DriverEntityValue> value) 
        {
            cplRunState(true, 0, false);
        }

        /// <summary>
        /// The time is read from the parameter named after the current unit, so 2 with isMinutes
        /// set gives a 120-tick countdown in timeStart, and 0 switches on with no countdown.
        /// </summary>
        void setTimeRate(String name, IDictionary<String, DriverEntityValue> value) 
        {
            // Like runAuto with the given time: the device switches on and the countdown switches
            // it off again when the time runs out.
            cplRunState(true, SOLNOTECAction.getLong(value, _device.isMinutes ? "Minutes" : "Seconds"), false);
        }

        void clickRun(String name, IDictionary<String, DriverEntityValue> value) 
        {
            // Taps are ignored unless the device allows click toggling.
            if (!_device.hasClick) return;

            cplRunState(!_device.isOn, 0, false);
        }

        /// <summary>
        /// The feedback handlers are the only ones passing true, so on feedback-only devices they
        /// alone reach events, countdown, save and refresh.
        /// </summary>
        void feedClose(String name, IDictionary<String, DriverEntityValue> value) 
        {
            cplRunState(false, 0, true);
        }

        void feedOpen(String name, IDictionary<String, DriverEntityValue> value) 
        {
            cplRunState(true, 0, true);
        }

        /// <summary>
        /// Uses the stored autoUpdate; with 0 the device switches on without a countdown.
        /// </summary>
        void runAuto(String name, IDictionary<String, DriverEntityValue> value) 
        {
            cplRunState(true, autoUpdate, false);
        }

        void setAutoClose(String name, IDictionary<String, DriverEntityValue> value) 
        {
            // Stores a new auto time without touching a running countdown, so it applies from the
            // next runAuto.
            autoUpdate = SOLNOTECAction.getLong(value, SOLNOTECReg.P_AutoCloseValue);

            ((SOLNOTECProperty<Int64>)ext.Properties[SOLNOTECReg.P_SetAutoClose]).Value = autoUpdate;

            // The new time is shown on the property above and saved through nd.
            ext.nd.updateSaveAutoClose(autoUpdate);

            ext.Base.timerStart();
        }
    }
}
