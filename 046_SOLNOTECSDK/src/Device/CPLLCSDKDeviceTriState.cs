/*
 * Adapts a tri-state cover device (open, moving, closed) to the driver owner, which holds the
 * configuration data, properties, actions and events. The expected order is establishAttributes to
 * declare the configuration fields, establishProperties, establishActions and establishEvents to
 * register entity members, handleInitialization to restore saved values and start polling, then
 * Link to fill the UI. Actions and UI prompts all go through executeOpenClose or executeEnable,
 * which change Device.isOn and Device.isMoving. A single movingTimer is shared by the transition
 * delay and the auto-close countdown, and updateUI turns the resulting state into feedback
 * properties and edge-triggered events.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using static Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Implements an ICPLLCDevice interface using a SOLNOTEC.BaseClass.SOLNOTECTriStateDevice for SDK device Driver
    /// </summary>
    public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Console delegate
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Exception delegate
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="device"></param>
        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
        {
            try
            {
                // Only stores the two references; nothing is registered with the owner until the
                // establish methods run.
                Device = device;
                Owner = owner;
            }
            catch (Exception ex)
            {
                onException?.Invoke("Constructor - CPLLCSDKDeviceTriState" + Device.Name + " - Error", ex);
            }
        }

        /// <summary>
        /// Device
        /// </summary>
        internal SOLNOTECTriStateDevice Device
        {
            get { return device; }
            set { device = value; }
        }
        private SOLNOTECTriStateDevice device;

        /// <summary>
        /// Owner
        /// </summary>
        internal ICPLLCOwner Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        private ICPLLCOwner owner;

        /// <summary>
        /// Linker
        /// </summary>
        public void Link()
        {
            // Fills the static labels and icons first, so the feedback written by updateUI lands
            // on a fully initialized set of properties.
            updateUIInitialize();
            updateUI();
        }

        /// <summary>
        /// Disposable
        /// </summary>
        public void Dispose()
        {
            // close down threads
            Owner.stopPolling(Device);
        }

        /// <summary>
        /// On licensed state changed
        /// </summary>
        /// <param name="state"></param>
        public void licenseStateChanged(bool state)
        {
        }

        /// <summary>
        /// On establish attributes
        /// </summary>
        /// <param name="func"></param>
        public void establishAttributes(ApplyConfigurationItemValuesFunc func)
        {

            // Every declaration below sits between beginExtension and endExtension; func reaches
            // only endExtension, after all fields and defaults are added.
            try
            {
                // Logs the testing flag, model and ID so each device instance can be told apart in
                // the console.
                onConsole?.Invoke(String.Format("[{0}] - establishAttributes - {1} [Testing: {2}, Model: {3}, ID: {4}] - {5}", "DEVICE", Device.Name, Owner.isTesting, Device.Model, Device.ID, Owner));

                Owner.beginExtension(Device);

                // Fields added below with the section name "Cover" are grouped under this step.
                Owner.nd.addStep("Cover");

                // The shared UI and polling fields are added before the cover-specific ones, so
                // they come first within the extension.
                Owner.uiExtension(Device);
                Owner.pollingExtension(Device);

                // Both transition fields default to 5; handleInitialization reads them back only
                // under this same hasTransition condition, otherwise the transition times stay 0
                // and no moving timer is started.
                if (Device.hasTransition)
                {
                    Owner.nd.addNumber("Open Transition Seconds", "seconds", "Cover", 5, true, false);
                    Owner.nd.addNumber("Close Transition Seconds", "seconds", "Cover", 5, true, false);
                }

                // "Show Controls" exists only for auto-capable devices; handleHasAuto reads it
                // back into Device.hasAuto.
                if (Device.hasAuto)
                {
                    Owner.nd.addBoolean("Show Controls", "Show Controls", "Cover", false, true, false);
                }

                // "Has Stop" is declared only when promptStop is set, which is the same condition
                // handleHasStop uses before reading it.
                if (Device.promptStop)
                {
                    Owner.nd.addBoolean("Has Stop", "Has Stop", "Cover", false, true, false);
                }

                // Stored defaults read back in handleInitialization: an auto time of 5 and
                // mid-travel positions of 50 for both position and tilt.
                Owner.nd.addData<long>("Action Default Auto", 5);
                Owner.nd.addData<long>("Current Position", 50);
                Owner.nd.addData<long>("Current Tilt Position", 50);

                // Must follow all the additions above, since endExtension receives the apply
                // function that commits the extension.
                Owner.savedExtension(Device);
                Owner.endExtension(Device, func);

            }
            catch (Exception e)
            {
                onException?.Invoke("establishAttributes - CPLLCSDKDeviceTriState" + Device.Name + " - Error", e);
            }
        }

        /// <summary>
        /// On establish properties
        /// </summary>
        public void establishProperties()
        {

            try
            {
                onConsole?.Invoke(String.Format("[{0}] - establishProperties - {1} - {2}", "DEVICE", Device.Name, Owner));

                // Registers the shared main and pincode properties before the cover-specific ones
                // below.
                Owner.Base.establishPropertiesMain();
                Owner.Base.establishPropertiesPincode();

                // A range property holding Device.min, Device.max and Device.step, set right after
                // creation by casting back to the concrete type.
                Owner.Properties["Action Default Range"] = new SOLNOTECProperty<DriverEntityValueRange>(Owner.Entity, "Action Default Range", null, null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)Owner.Properties["Action Default Range"]).Value = new DriverEntityValueRange(Device.min, Device.max, Device.step);

                // The third argument names the range property registered just above.
                Owner.Properties["Action Default Auto"] = new SOLNOTECProperty<long>(Owner.Entity, "Action Default Auto", "Action Default Range", null, null, null, false, true, false);

                // Fixed range of 0 to 100 in steps of 1, named as the third argument of both
                // position properties that follow.
                Owner.Properties["Position To Open"] = new SOLNOTECProperty<DriverEntityValueRange>(Owner.Entity, "Position To Open", null, null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)Owner.Properties["Position To Open"]).Value = new DriverEntityValueRange(0, 100, 1);

                // Initial values come from the stored configuration in handleInitialization and
                // change in setPosition and setTiltPosition.
                Owner.Properties["Current Position"] = new SOLNOTECProperty<long>(Owner.Entity, "Current Position", "Position To Open", null, null, null, false, true, false);
                Owner.Properties["Current Tilt Position"] = new SOLNOTECProperty<long>(Owner.Entity, "Current Tilt Position", "Position To Open", null, null, null, false, true, false);

                // Written in updateUIInitialize as "Minutes" or "Seconds" depending on
                // Device.isMinutes.
                Owner.Properties["Second Or Minutes"] = new SOLNOTECProperty<string>(Owner.Entity, "Second Or Minutes", null, null, null, null, false, true, false);

                // Visibility flags for the open, close and toggle prompts; updateUI recomputes
                // them from isOn and isMoving on every pass.
                Owner.Properties["Prompt Open"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Open", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Close"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Close", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Stop"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Stop", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Toggle"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Toggle", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Auto Menu"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Auto Menu", null, null, null, null, false, true, false);

                // Icon and label text properties that are set once in updateUIInitialize from the
                // Device values.
                Owner.Properties["Icon Prompt Open"] = new SOLNOTECProperty<string>(Owner.Entity, "Icon Prompt Open", null, null, null, null, false, true, false);
                Owner.Properties["Icon Prompt Stop"] = new SOLNOTECProperty<string>(Owner.Entity, "Icon Prompt Stop", null, null, null, null, false, true, false);
                Owner.Properties["Icon Prompt Close"] = new SOLNOTECProperty<string>(Owner.Entity, "Icon Prompt Close", null, null, null, null, false, true, false);
                Owner.Properties["Prompt UI Auto Menu"] = new SOLNOTECProperty<string>(Owner.Entity, "Prompt UI Auto Menu", null, null, null, null, false, true, false);
                Owner.Properties["UI Prompt Close"] = new SOLNOTECProperty<string>(Owner.Entity, "UI Prompt Close", null, null, null, null, false, true, false);
                Owner.Properties["UI Prompt Stop"] = new SOLNOTECProperty<string>(Owner.Entity, "UI Prompt Stop", null, null, null, null, false, true, false);
                Owner.Properties["UI Prompt Open"] = new SOLNOTECProperty<string>(Owner.Entity, "UI Prompt Open", null, null, null, null, false, true, false);

                // Menu visibility flags; updateUI sets each to its Device capability combined with
                // Owner.Base.showControls.
                Owner.Properties["Prompt Open Menu"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Open Menu", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Close Menu"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Close Menu", null, null, null, null, false, true, false);
                Owner.Properties["Has Stop"] = new SOLNOTECProperty<bool>(Owner.Entity, "Has Stop", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Set Position"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Set Position", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Open Tilt"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Open Tilt", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Close Tilt"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Close Tilt", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Stop Tilt"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Stop Tilt", null, null, null, null, false, true, false);
                Owner.Properties["Prompt Set Tilt Position"] = new SOLNOTECProperty<bool>(Owner.Entity, "Prompt Set Tilt Position", null, null, null, null, false, true, false);

            }
            catch (Exception ex)
            {
                onException?.Invoke("establishProperties - CPLLCSDKDeviceTriState" + Device.Name + " - Error", ex);
            }
        }

        /// <summary>
        /// Seconds left on the auto timer
        /// </summary>
        private long timeLeft
        {
            get { return _timeLeft; }
            set { _timeLeft = value; }
        }
        /// <summary>
        /// Seconds remaining on the auto-close countdown; checkAuto sets it and Timer counts it
        /// down by one each tick.
        /// </summary>
        private long _timeLeft = 0;

        /// <summary>
        /// Current auto time
        /// </summary>
        private long currentAutoTime
        {
            get { return _currentAutoTime; }
            set { _currentAutoTime = value; }
        }
        /// <summary>
        /// Auto time of the current open command, in minutes or seconds depending on
        /// Device.isMinutes; 0 means no countdown.
        /// </summary>
        private long _currentAutoTime = 0;

        /// <summary>
        /// Default auto time
        /// </summary>
        private long defaultAutoTime
        {
            get { return _defaultAutoTime; }
            set { _defaultAutoTime = value; }
        }
        /// <summary>
        /// Stored default auto time used by the auto menu prompt; loaded in handleInitialization
        /// and replaced by onActionDefault.
        /// </summary>
        private long _defaultAutoTime = 0;

        /// <summary>
        /// On current position
        /// </summary>
        private long currentPosition
        {
            get { return _currentPosition; }
            set { _currentPosition = value; }
        }
        /// <summary>
        /// Last requested positions, mirrored into the matching properties and saved to
        /// configuration on every set.
        /// </summary>
        private long _currentPosition = 0;

        /// <summary>
        /// On current tilt position
        /// </summary>
        private long currentTiltPosition
        {
            get { return _currentTiltPosition; }
            set { _currentTiltPosition = value; }
        }
        private long _currentTiltPosition = 0;

        /// <summary>
        /// On open transition time
        /// </summary>
        private long openTransitionTime
        {
            get { return _openTransitionTime; }
            set { _openTransitionTime = value; }
        }
        /// <summary>
        /// Transition durations read from configuration only when Device.hasTransition; a value of
        /// 0 skips the moving phase.
        /// </summary>
        private long _openTransitionTime = 0;

        /// <summary>
        /// On close transition time
        /// </summary>
        private long closeTransitionTime
        {
            get { return _closeTransitionTime; }
            set { _closeTransitionTime = value; }
        }
        private long _closeTransitionTime = 0;

        /// <summary>
        /// On moving timer
        /// </summary>
        private SOLNOTECTimer movingTimer
        {
            get { return _movingTimer; }
            set { _movingTimer = value;  }
        }
        /// <summary>
        /// Holds either the transition delay timer or the one-tick auto countdown, never both;
        /// every replacement disposes the previous timer first.
        /// </summary>
        private SOLNOTECTimer _movingTimer;

        /// <summary>
        /// On establish actions
        /// </summary>
        public void establishActions()
        {
            onConsole?.Invoke(String.Format("[{0}] - establishActions - {1} - {2} [hasActions: {3}]", "DEVICE", Device.Name, Owner, Device.hasActions));

            // The enable/disable and pincode actions are registered even when the device has no
            // actions of its own.
            Owner.Base.establishActionsEnableDisable("Default");
            Owner.Base.establishActionsPinCode();

            // Without actions none of the cover actions or prompts below are registered, so every
            // handler further down stays unreachable.
            if (!Device.hasActions)
                return;

            // Open and Close are created once; the ContainsKey check keeps repeated calls from
            // attaching a second handler.
            if (!Owner.Actions.ContainsKey("Action Open"))
            {
                SOLNOTECAction.SQ(Owner.Entity, Owner.Actions, "Action Open", Device.coverType + " - " + Device.textOpen).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((string hint, IDictionary<string, DriverEntityValue> parameters) => { onActionOpen(hint, parameters); });
                SOLNOTECAction.SQ(Owner.Entity, Owner.Actions, "Action Close", Device.coverType + " - " + Device.textClose).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>((string hint, IDictionary<string, DriverEntityValue> parameters) => { onActionClose(hint, parameters); });
            }

            // Stop is removed and then re-added only when Device.hasStop, so calling this again
            // after hasStop changes brings the action list in line.
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Action Stop");
            if (Device.hasStop)
            {
                SOLNOTECAction.SQ(Owner.Entity, Owner.Actions, "Action Stop", Device.coverType + " - " + Device.textStop).onExecuted += (hint, parameters) => { onActionStop(hint, parameters); };
            }

            // The setter's "Value" parameter is read in onActionDefault as the new default auto
            // time.
            SOLNOTECAction.set<long>(Owner.Entity, Owner.Actions, "Action Default").onExecuted += (hint, parameters) => { onActionDefault(hint, parameters); };

            // Recreated on every call so its parameter label follows Device.isMinutes;
            // onActionAuto reads the parameter by that same name.
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Action Auto");
            SOLNOTECAction.get<long>(Owner.Entity, Owner.Actions, "Action Auto", Device.coverType + " - " + Device.textOpen + " | " + Device.textClose, Device.isMinutes ? "Minutes" : "Seconds", Device.isMinutes ? "Minutes" : "Seconds", null).onExecuted += (hint, parameters) => { onActionAuto(hint, parameters); };

            // Open, Close and Toggle Menu prompts are added once, under the same guard pattern as
            // the Open and Close actions.
            if (!Owner.Actions.ContainsKey("Prompt Open"))
            {
                SOLNOTECAction.UI(Owner.Entity, Owner.Actions, "Prompt Open").onExecuted += (hint, parameters) => { UIPromptOpen(hint, parameters); };
                SOLNOTECAction.UI(Owner.Entity, Owner.Actions, "Prompt Close").onExecuted += (hint, parameters) => { UIPromptClose(hint, parameters); };
                SOLNOTECAction.UI(Owner.Entity, Owner.Actions, "Prompt Toggle Menu").onExecuted += (hint, parameters) => { UIPromptToggleMenu(hint, parameters); };
            }

            // Like the Stop action, the Stop prompt exists only while Device.hasStop.
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Prompt Stop");
            if (Device.hasStop)
            {
                SOLNOTECAction.UI(Owner.Entity, Owner.Actions, "Prompt Stop").onExecuted += (hint, parameters) => { UIPromptStop(hint, parameters); };
            }

            // Auto Menu and Action Default are both removed and recreated, so each ends up with
            // exactly one handler after repeated calls.
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Prompt Auto Menu");
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Action Default");
            SOLNOTECAction.UI(Owner.Entity, Owner.Actions, "Prompt Auto Menu").onExecuted += (hint, parameters) => { UIPromptAutoMenu(hint, parameters); };
            SOLNOTECAction.set<long>(Owner.Entity, Owner.Actions, "Action Default").onExecuted += (hint, parameters) => { onActionDefault(hint, parameters); };

            // Position setters are recreated only for devices that support them; each reads the
            // "Value" parameter.
            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Set Position");
            if (Device.hasSetPosition)
            {
                SOLNOTECAction.set<long>(Owner.Entity, Owner.Actions, "Set Position").onExecuted += (hint, parameters) => { setPosition(hint, parameters); };
            }

            SOLNOTECAction.Remove(Owner.Entity, Owner.Actions, "Set Tilt Position");
            if (Device.hasSetTiltPosition)
            {
                SOLNOTECAction.set<long>(Owner.Entity, Owner.Actions, "Set Tilt Position").onExecuted += (hint, parameters) => { setTiltPosition(hint, parameters); };
            }

        }

        /// <summary>
        /// Execute enable
        /// </summary>
        private void executeEnable()
        {
            onConsole?.Invoke(String.Format("[{0}] - executeEnable [isOn: {1}, Owner.isLicensed: {2}, Device.isMoving: {3}]", "DEVICE", Device.isOn, Owner.isLicensed, Device.isMoving));

            // Stopping is ignored while unlicensed, with no event, timer or state change.
            if (!Owner.isLicensed)
                return;

            // This event is created in establishEvents only when Device.hasStop; every caller of
            // this method also requires hasStop.
            Owner.Events["Event Actual Enabled"].Trigger();

            // Disposing the shared timer cancels both a pending transition end and a running
            // auto-close countdown.
            if (movingTimer != null) { movingTimer.Dispose(); }
            // A stop leaves the cover reported as open and not moving, so after a stop the Close
            // prompt shows and the Open prompt hides.
            Device.isOn = false;
            Device.isMoving = false;
            Owner.Base.onUpdate();
        }

        /// <summary>
        /// Device.Execute
        /// </summary>
        /// <param name="isOn"></param>
        /// <param name="autoTime"></param>
        private void executeOpenClose(bool isOn, long autoTime)
        {

            try
            {
                onConsole?.Invoke(String.Format("[{0}] - executeOpenClose - {1} [isOn: {2}, autoTime: {3}, Owner.isEnabled: {4}, Owner.isLicensed: {5}, Device.isOn: {6}]", "DEVICE", Device.Name, isOn, autoTime, Owner.isEnabled, Owner.isLicensed, Device.isOn));

                // Commands are dropped while disabled, unlicensed or still moving, so a second
                // command during a transition has no effect.
                if (!Owner.isEnabled || Device.isMoving || !Owner.isLicensed)
                    return;


                // isOn true means closed: executeOpenClose(true, ...) closes and
                // executeOpenClose(false, ...) opens.
                Device.isOn = isOn;

                // Only real hardware gets the open or close call; otherwise the state change is
                // just tracked and shown.
                if (Device.isDevice)
                {
                    onConsole?.Invoke(String.Format("[{0}] - executeOpenClose Operate - {1} [isOn: {2}]", "DEVICE", Device.Name, Device.isOn));
                    if (Device.isOn)
                    {
                        Device.setClose();
                    }
                    else
                    {
                        Device.setOpen();
                    }
                }

                // The auto time is stored before the timers start because checkAuto reads
                // currentAutoTime.
                Owner.Base.timerStart();
                currentAutoTime = autoTime;

                // Opening starts the open transition and then tries the auto countdown; when a
                // transition timer is running, checkAuto returns because isMoving is set, and
                // executeMoved calls it again once the move ends.
                if (!Device.isOn)
                {
                    executeInitiateTimer(true);
                    checkAuto();
                }
                else
                {
                    // Closing never starts a countdown directly; executeMoved still calls
                    // checkAuto, and since auto time 0 is what Timer passes when it closes, that
                    // call returns at once.
                    executeInitiateTimer(false);
                }

                // Passes the new state so it can be restored at startup when Device.useSaveState
                // is set.
                Owner.nd.updateSaveState(isOn);
                Owner.Base.onUpdate();

            }
            catch (Exception e)
            {
                onException?.Invoke("handleRun - Error", e);
            }
        }

        /// <summary>
        /// Determine if controller moving
        /// </summary>
        /// <param name="isOpen"></param>
        /// <returns></returns>
        private bool executeInitiateTimer(bool isOpen)
        {
            onConsole?.Invoke(String.Format("[{0}] - executeInitiateTimer - {1} [{2} Device.hasTransition: {3}, Device.hasMultiState: {4}]", "DEVICE", Device.Name, isOpen, Device.hasTransition, Device.hasMultiState));

            // Multi-state devices skip the timer branch entirely and are only marked as moving.
            if (!Device.hasMultiState)
            {
                // Any previous timer, including a running auto countdown, is disposed before a new
                // transition is set up.
                movingTimer?.Dispose();

                // Returning false leaves isMoving unchanged (false, since executeOpenClose returns
                // early while moving), so the state settles at once.
                if (!Device.hasTransition)
                {
                    return false;
                }

                // With the default of 5 configured for opening, executeMoved runs once after that
                // interval; a configured 0 means no moving phase.
                if (isOpen)
                {
                    if (openTransitionTime == 0) { return false; }
                    movingTimer = new SOLNOTECTimer(executeMoved, (int)openTransitionTime, false, false);
                }
                else
                {
                    if (closeTransitionTime == 0) { return false; }
                    movingTimer = new SOLNOTECTimer(executeMoved, (int)closeTransitionTime, false, false);
                }
            }

            // Reached for multi-state devices and for a started transition timer; executeMoved or
            // executeEnable clears the flag.
            Device.isMoving = true;

            return true;
        }

        /// <summary>
        /// On check active
        /// </summary>
        private void checkAuto()
        {
            onConsole?.Invoke(String.Format("[{0}] - checkAuto - {1} [hasAuto: {2}, currentAutoTime: {3}, isMinutes: {4}, isOn: {5}]", "DEVICE", Device.Name, Device.hasAuto, currentAutoTime, Device.isMinutes, Device.isOn));

            // No countdown for devices without auto, for an auto time of 0, or while a transition
            // is still running.
            if (!Device.hasAuto || currentAutoTime == 0 || Device.isMoving) { return; }
            // Converts to seconds; for example an auto time of 2 in minutes gives 120, and 45 in
            // seconds stays 45.
            timeLeft = Device.isMinutes ? currentAutoTime * 60 : currentAutoTime;
            movingTimer?.Dispose();
            // Replaces the shared timer with one that calls Timer every interval of 1, which is
            // counted as one second.
            movingTimer = new SOLNOTECTimer(Timer, 1, true, false);
        }

        /// <summary>
        /// Timer
        /// </summary>
        private void Timer()
        {
            // Decrements before testing, so a start of 120 runs 120 ticks; the 120th reaches 0 and
            // closes the cover.
            long current = timeLeft;
            timeLeft = current - 1;

            // hit zero and set to open or close
            if (timeLeft == 0)
            {
                movingTimer?.Dispose();
                // Auto time 0 stops the close from starting a new countdown when executeMoved
                // later calls checkAuto.
                executeOpenClose(true, 0);
                return;
            }

            // get the remaining timespan
            TimeSpan ts = TimeSpan.FromSeconds(timeLeft);
            // The default TimeSpan format gives hh:mm:ss, so 119 remaining seconds shows as
            // "00:01:59"; these two properties are the ones updateUI also writes feedback text
            // into.
            string timeRemaining = String.Format("{0}", ts); // Friendly readable format

            // Prompt movement timer
            ((ICPLLCProperty<string>)Owner.Properties["Prompt UI Text"]).Value = timeRemaining;

            // full movement timer
            ((ICPLLCProperty<string>)Owner.Properties["Timer"]).Value = timeRemaining;
        }

        /// <summary>
        /// Executed when moving is complete
        /// </summary>
        private void executeMoved()
        {
            // Clears the moving flag before checkAuto, which would otherwise return early and
            // never start the countdown after an open.
            Device.isMoving = false;
            Owner.Base.onUpdate();
            // After an open with a positive auto time this starts the countdown; after a close it
            // returns because the auto time is 0.
            checkAuto();
        }

        /// <summary>
        /// On establish events
        /// </summary>
        public void establishEvents()
        {
            onConsole?.Invoke(String.Format("[{0}] - establishEvents - {1} - {2} [hasEvents: {3}]", "DEVICE", Device.Name, Owner, Device.hasEvents));

            // The shared enable/disable events come first, regardless of Device.hasEvents.
            Owner.Base.establishEventsEnableDisable("Default");

            // The four position events are created together, once, and only for devices with
            // events; updateUI and handleInitialization test for one of them before triggering
            // any.
            if (!Owner.Events.ContainsKey("Event Actual Open") && Device.hasEvents)
            {
                Owner.Events["Event Actual Open"] = new SOLNOTECEvent(Owner.Entity, "Event Actual Open", Device.coverType + " - Actual Open", true);
                Owner.Events["Event Actual Opening"] = new SOLNOTECEvent(Owner.Entity, "Event Actual Opening", Device.coverType + " - Actual Opening", true);
                Owner.Events["Event Actual Closing"] = new SOLNOTECEvent(Owner.Entity, "Event Actual Closing", Device.coverType + " - Actual Closing", true);
                Owner.Events["Event Actual Closed"] = new SOLNOTECEvent(Owner.Entity, "Event Actual Closed", Device.coverType + " - Actual Closed", true);
            }

            // Rebuilt on each call so "Event Actual Enabled" exists exactly when Device.hasStop,
            // which executeEnable depends on.
            SOLNOTECEvent.Remove(Owner.Entity, Owner.Events, "Event Actual Enabled");
            if (Device.hasStop)
            {
                Owner.Events["Event Actual Enabled"] = new SOLNOTECEvent(Owner.Entity, "Event Actual Enabled", Device.coverType + " - Actual Enabled", true);
            }

        }

        /// <summary>
        /// On handle has auto
        /// </summary>
        /// <returns></returns>
        public bool handleHasAuto()
        {
            // Overwrites the device's own capability with the "Show Controls" setting declared in
            // establishAttributes.
            Device.hasAuto = Owner.nd.getBool("Show Controls");
            return Device.hasAuto;
        }

        /// <summary>
        /// On handle has stop
        /// </summary>
        public bool handleHasStop()
        {
            // Without promptStop, hasStop keeps its device value and the "Has Stop" field is not
            // read, matching establishAttributes where the field is only declared with promptStop.
            if (Device.promptStop)
            {
                Device.hasStop = Owner.nd.getBool("Has Stop");
            }
            return Device.hasStop;
        }

        /// <summary>
        /// On handle innitialization
        /// </summary>
        public void handleInitialization()
        {
            try
            {

                onConsole?.Invoke("handleInitialization - CPLLCSDKDeviceTriState " + Device.Name + " - driver post innitialization");

                // Each stored value is copied into its field and mirrored into the matching
                // property so the UI matches the configuration.
                defaultAutoTime = Owner.nd.getLong("Action Default Auto");
                ((SOLNOTECProperty<long>)Owner.Properties["Action Default Auto"]).Value = defaultAutoTime;

                currentPosition = Owner.nd.getLong("Current Position");
                ((SOLNOTECProperty<long>)Owner.Properties["Current Position"]).Value = currentPosition;

                currentTiltPosition = Owner.nd.getLong("Current Tilt Position");
                ((SOLNOTECProperty<long>)Owner.Properties["Current Tilt Position"]).Value = currentTiltPosition;

                // The enable state is restored before any event fires or polling begins.
                Owner.Base.establishEnableDisableState();

                // Without transitions both times stay 0, so executeInitiateTimer never starts a
                // moving phase.
                if (Device.hasTransition) 
                {
                    openTransitionTime = Owner.nd.getLong("Open Transition Seconds");
                    closeTransitionTime = Owner.nd.getLong("Close Transition Seconds");
                }

                // Restores the last state passed to updateSaveState; otherwise Device.isOn keeps
                // its current value.
                if (Device.useSaveState) { Device.isOn = Owner.nd.getBool("SG: Device.isOn"); }

                // On startup the event for the restored direction is fired so listeners learn the
                // current state; polling starts with or without events.
                if (Owner.Events.ContainsKey("Event Actual Closing") && Device.hasEvents)
                {
                    if (Device.isOn)
                    {
                        Owner.Events["Event Actual Closing"].Trigger();
                    }
                    else
                    {
                        Owner.Events["Event Actual Opening"].Trigger();
                    }
                }

                // Polling starts only after the saved state is in place; Dispose stops it.
                Owner.startPolling(Device);

            }
            catch (Exception e)
            {
                onException?.Invoke("handleInitialization - CPLLCSDKDeviceTriState " + Device.Name + " - driver post innitialization", e);
            }

        }

        /// <summary>
        /// On update UI Innitialization
        /// </summary>
        public void updateUIInitialize()
        {

            onConsole?.Invoke(String.Format("[{0}] - updateUIInitialize - {1} [hasStop: {2}] - driver initializing", "DEVICE", Device.Name, Device.hasStop));

            // The label and icon writes are grouped into one batched update.
            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {

                ((SOLNOTECProperty<string>)Owner.Properties["Icon Prompt Close"]).Value = Device.iconClose;
                ((SOLNOTECProperty<string>)Owner.Properties["UI Prompt Close"]).Value = Device.uiClose;

                ((SOLNOTECProperty<string>)Owner.Properties["Icon Prompt Stop"]).Value = Device.iconStop;
                ((SOLNOTECProperty<string>)Owner.Properties["UI Prompt Stop"]).Value = Device.uiStop;

                ((SOLNOTECProperty<string>)Owner.Properties["Icon Prompt Open"]).Value = Device.iconOpen;
                ((SOLNOTECProperty<string>)Owner.Properties["UI Prompt Open"]).Value = Device.uiOpen;

                ((SOLNOTECProperty<string>)Owner.Properties["Prompt UI Title"]).Value = Device.uiTitle;
                ((SOLNOTECProperty<string>)Owner.Properties["Second Or Minutes"]).Value = Device.isMinutes ? "Minutes" : "Seconds";
                ((SOLNOTECProperty<string>)Owner.Properties["Prompt UI Auto Menu"]).Value = Device.isMinutes ? Device.uiAutoMinutes : Device.uiAutoSeconds;
            }

            // Marks the static labels as written so updateUI does not call this again.
            Owner.isInitialized = true;

        }

        /// <summary>
        /// On update UI
        /// </summary>
        public void updateUI()
        {

            onConsole?.Invoke(String.Format("[{0}] - updateUI - {1} - {2} [Owner.Base.hasError: {3}, Owner.initializing: {4}, Owner.isLicensed: {5}, Owner.isEnabled: {6}]", "DEVICE", Device.Name, Owner.Base._hasError, Owner.initializing, Owner.isLicensed, Owner.isEnabled));

            // dont do anything if driver is in error and initializing
            if (Owner.Base._hasError || Owner.initializing || !Owner.isLicensed)
            {
                return;
            }

            // Covers the case where updateUI runs before Link has filled the static labels.
            if (!Owner.isInitialized)
            {
                updateUIInitialize();
            }

            string iconFeedback = string.Empty;
            string uiFeedback = string.Empty;

            // While moving the icon is the busy spinner and the text reads opening or closing by
            // target state; at rest the icon and text reflect open or closed.
            if (Device.isMoving)
            {
                iconFeedback = "Spinner_1_Busy";
                uiFeedback = Device.isOn == false ? Device.uiOpening : Device.uiClosing;

            }
            else
            {
                iconFeedback = Device.isOn == false ? Device.iconOpen : Device.iconClose;
                uiFeedback = Device.isOn == false ? Device.uiOpenFeedback : Device.uiCloseFeedback;
            }

            // A disabled driver replaces the feedback text and fills the feedback field with the
            // same "Driver disabled" message; when enabled that field is cleared.
            uiFeedback = Owner.isEnabled == false ? "Driver disabled" : uiFeedback;
            string timer = Owner.isEnabled == false ? "Driver disabled" : string.Empty;

            onConsole?.Invoke(String.Format("[{0}] - updateUI - Set Open/Stop/Close - {1} [Open: {2}, Stop: {3}, Close: {4}]", "DEVICE", Device.Name, Device.hasOpen, Device.hasStop, Device.hasClose));
            onConsole?.Invoke(String.Format("[{0}] - updateUI - Set Open/Stop/Close Tilt - {1} [Open: {2}, Stop: {3}, Close: {4}]", "DEVICE", Device.Name, Device.hasOpenTilt, Device.hasStopTilt, Device.hasCloseTilt));
            onConsole?.Invoke(String.Format("[{0}] - updateUI - Set Position - {1} [Position: {2}, Tilt Position: {3}]", "DEVICE", Device.Name, Device.hasSetPosition, Device.hasSetTiltPosition));

            onConsole?.Invoke(String.Format("[{0}] - updateUI - {1} - Set Auto [{2}]", "DEVICE", Device.Name, Device.hasAuto));

            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {


                // Keys written here that establishProperties does not create, such as "Prompt UI
                // Feedback", "Prompt UI Text" and "Timer", must already exist in Owner.Properties.
                Owner.Base.setSections();


                ((SOLNOTECProperty<string>)Owner.Properties["Icon Prompt Feedback"]).Value = iconFeedback;
                ((SOLNOTECProperty<string>)Owner.Properties["Prompt UI Feedback"]).Value = timer;
                ((SOLNOTECProperty<string>)Owner.Properties["Prompt UI Text"]).Value = uiFeedback;
                ((SOLNOTECProperty<string>)Owner.Properties["Timer"]).Value = uiFeedback;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Open"]).Value = Device.isOn == true && !Device.isMoving; 
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Close"]).Value = Device.isOn == false && !Device.isMoving;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Toggle"]).Value = Device.isOn == true && !Device.isMoving;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Auto Menu"]).Value = Device.hasAuto && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Open Menu"]).Value = Device.hasOpen && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Close Menu"]).Value = Device.hasClose && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Has Stop"]).Value = Device.hasStop && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Set Position"]).Value = Device.hasSetPosition && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Open Tilt"]).Value = Device.hasOpenTilt && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Close Tilt"]).Value = Device.hasCloseTilt && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Stop Tilt"]).Value = Device.hasStopTilt && Owner.Base.showControls;
                ((SOLNOTECProperty<bool>)Owner.Properties["Prompt Set Tilt Position"]).Value = Device.hasSetTiltPosition && Owner.Base.showControls;

            }

            // events
            onConsole?.Invoke(String.Format("[{0}] - updateUI - {1} - Event [hasEvents: {2}, Device.isMoving: {3}, Device.isOn: {4}, Device.lastTrigger: {5}]", "DEVICE", Device.Name, Device.hasEvents, Device.isMoving, Device.isOn, Device.lastTrigger));

            // Events fire only when they were created and the device has events, so this return
            // skips them otherwise.
            if (!Owner.Events.ContainsKey("Event Actual Closed") || !Device.hasEvents)
                return;

            // lastTrigger records the last event sent: 1 Closing, 2 Opening, 3 Closed, 4 Open;
            // each event fires only when that code changes, so repeated updates in the same state
            // send nothing.
            if (Device.isMoving)
            {
                if (Device.isOn)
                {
                    // For example, a close with a transition goes from code 4 to 1 and fires
                    // Closing; when the move ends the next update goes to 3 and fires Closed.
                    if (Device.lastTrigger != 1)
                    {
                        Owner.Events["Event Actual Closing"].Trigger();
                    }
                    Device.lastTrigger = 1;
                    return;
                }

                if (Device.lastTrigger != 2)
                {
                    Owner.Events["Event Actual Opening"].Trigger();
                }
                Device.lastTrigger = 2;
                return;
            }

            // At rest isOn true reports Closed and false reports Open.
            if (Device.isOn)
            {
                if (Device.lastTrigger != 3)
                {
                    Owner.Events["Event Actual Closed"].Trigger();
                }
                Device.lastTrigger = 3;
                return;
            }
            if (Device.lastTrigger != 4)
            {
                Owner.Events["Event Actual Open"].Trigger();
            }
            Device.lastTrigger = 4;

        }

        /// <summary>
        /// On Action Open
        /// </summary>
        private void onActionOpen(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            executeOpenClose(false, 0);
        }

        /// <summary>
        /// On Action Close
        /// </summary>
        private void onActionClose(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            executeOpenClose(true, 0);
        }

        /// <summary>
        /// On Action Stop
        /// </summary>
        private void onActionStop(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            executeEnable();
        }

        /// <summary>
        /// On Action Default
        /// </summary>
        private void onActionDefault(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            // The new default is mirrored into its property and saved under the same key
            // handleInitialization reads at startup.
            defaultAutoTime = SOLNOTECAction.getLong(parameters, "Value");
            ((SOLNOTECProperty<long>)Owner.Properties["Action Default Auto"]).Value = defaultAutoTime;
            // Stored as decimal text, for example 10 is saved as "10".
            CPLLCIO.SaveValue(Owner.ConfigurationController, "Action Default Auto", string.Format("{0}", defaultAutoTime));
        }

        /// <summary>
        /// On Action Timer
        /// </summary>
        private void onActionAuto(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            // The parameter name follows Device.isMinutes, as in the "Action Auto" registration;
            // the result opens the cover and later closes it automatically.
            long autoTime = SOLNOTECAction.getLong(parameters, Device.isMinutes ? "Minutes" : "Seconds");
            executeOpenClose(false, autoTime);
        }

        /// <summary>
        /// On UI Prompt Close
        /// </summary>
        private void UIPromptClose(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            executeOpenClose(true, 0);
        }

        /// <summary>
        /// On UI Prompt Open
        /// </summary>
        private void UIPromptOpen(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            executeOpenClose(false, 0);
        }

        /// <summary>
        /// On UI Prompt Toggle Menu
        /// </summary>
        private void UIPromptToggleMenu(string hint, IDictionary<string, DriverEntityValue> parameters)
        {

            // With a stop available, toggling while moving stops the cover; without one,
            // executeOpenClose ignores the command while moving.
            if (Device.hasStop && Device.isMoving)
            {
                executeEnable();
                return;
            }
            // Sends the opposite of the current state: closed (isOn true) opens and open closes.
            executeOpenClose(!Device.isOn, 0);

        }

        /// <summary>
        /// On UI Prompt Stop
        /// </summary>
        private void UIPromptStop(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            executeEnable();
        }

        /// <summary>
        /// On UI Prompt Auto Menu
        /// </summary>
        private void UIPromptAutoMenu(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            // Opens using the stored default; with a default of 0 the cover opens and no countdown
            // starts.
            executeOpenClose(false, defaultAutoTime);
        }

        /// <summary>
        /// On Set Position
        /// </summary>
        private void setPosition(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            // The value is saved and mirrored before it reaches the device, and it is cast to int
            // for the device call.
            currentPosition = SOLNOTECAction.getLong(parameters, "Value");
            ((SOLNOTECProperty<long>)Owner.Properties["Current Position"]).Value = currentPosition;
            CPLLCIO.SaveValue(Owner.ConfigurationController, "Current Position", string.Format("{0}", currentPosition));
            // Sent to the device even when isDevice is false; no range check is made here.
            Device.setPosition((int)currentPosition);
        }

        /// <summary>
        /// On Set Tilt Position
        /// </summary>
        private void setTiltPosition(string hint, IDictionary<string, DriverEntityValue> parameters)
        {
            // Same flow as setPosition, using the tilt field, property, configuration key and
            // device call.
            currentTiltPosition = SOLNOTECAction.getLong(parameters, "Value");
            ((SOLNOTECProperty<long>)Owner.Properties["Current Tilt Position"]).Value = currentTiltPosition;
            CPLLCIO.SaveValue(Owner.ConfigurationController, "Current Tilt Position", string.Format("{0}", currentTiltPosition));
            Device.setTiltPosition((int)currentTiltPosition);
        }
    }

}
