/*
 * Drives a relay or cover device, such as a garage door, as a two-state (closed or open) driver
 * inside an owner that supplies attributes, properties, actions, events and saved values. The
 * owner calls establishAttributes, establishProperties, establishActions and establishEvents to
 * register everything, then handleInitialization to restore the saved state and auto-close time,
 * and then updateUI to push state to the interface. Actions go through doOpen, doClose and the
 * other handlers into soCloseMove, which is the single place that changes device.isOn. When the
 * device opens with a non-zero time, soCloseMove starts a one-second countdown timer that ends in
 * a close. device.isOn true means closed throughout.
 */
namespace SOLNOTEC.SDK.Device
{
    using Crestron.DeviceDrivers.Core;
    using Crestron.DeviceDrivers.EntityModel;
    using Crestron.DeviceDrivers.EntityModel.CustomSettings;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.Interface;
    using SOLNOTEC.Support;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    /// <summary>
    /// A dynamic relay tile or simple driver
    /// </summary>
    public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension
    {
        #region Delegates

        /// <summary>
        /// Logging hook set by the caller; every use goes through a null-conditional call, so
        /// leaving it unassigned only silences the output.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Receives each exception caught in this class, with a message naming the device and the
        /// step that failed.
        /// </summary>
        public Action<string, Exception> onException;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the relay driver for the given owner and device
        /// </summary>
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device) : base()
        {
            // The device and owner assigned here are the shared state that every later method
            // reads without null checks.
            try
            {

                this.device = device;
                this.owner = owner;

            }
            catch (Exception ex) { onException?.Invoke("Error in constructor for " + device.Name + ".", ex); }

        }

        #endregion

        #region Local Variables

        /// <summary>
        /// Holds the flags, texts, icons and the current isOn state that all methods read and
        /// write.
        /// </summary>
        SOLNOTECRelayDevice device;
        ICPLLCOwner owner;
        /// <summary>
        /// Auto-close length for the current open, in minutes when device.isMinutes is set and in
        /// seconds otherwise; 0 means no countdown.
        /// </summary>
        private long autoSeconds;
        /// <summary>
        /// Stored auto-close time restored from "saveAuto" and changed by doAutoUpdate;
        /// doOpenCloseAuto opens with this value.
        /// </summary>
        private long autoOldValue;
        /// <summary>
        /// The running countdown timer, if any; it is disposed before it is replaced and when the
        /// device closes.
        /// </summary>
        private SOLNOTECTimer autoTimer;

        #endregion

        #region Voids (Actions)

        /// <summary>
        /// Adds additional attributes
        /// </summary>
        public Action addAttributes;

        #endregion

        /// <summary>
        /// Executed every time we need to start the communication.
        /// </summary>
        public void Link() { }

        /// <summary>
        /// Executed when the state of license changes.
        /// </summary>
        /// <param name="state"></param>
        public void licenseStateChanged(bool state) { }

        /// <summary>
        /// Adds Selectable Attributes to the driver.
        /// </summary>
        /// <param name="func">Represents the method that updates a Configuration Item.</param>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                // The "GarageDoor" text in these log lines is only a fixed prefix; it does not
                // affect behaviour.
                onConsole?.Invoke(String.Format("SOLNOTEC.SDK.UITile.GarageDoor > establishAttributes > SDKDevice: {0} > isTesting: {1}, Model: {2}, ID: {3}, owner: {4}", device.Name, owner.isTesting, device.Model, device.ID, owner));

                // beginExtension and the endExtension call at the bottom bracket every attribute
                // added through owner.nd, so nothing may be added after endExtension.
                owner.beginExtension(device);

                owner.nd.addStep("");

                // Each block below adds an attribute only when the matching device flag is set, so
                // a device can show any mix of screen, click, tile-only and PIN settings.
                if (device.isExtension)
                {

                    owner.nd.addLM(device.URL);

                }
                if (device.hasScreen)
                {

                    owner.nd.addScreen(device.defHome, device.defRoom, false);

                }
                if (device.hasClick)
                {

                    owner.nd.addClick(device.defClick);
                }
                if (device.hasTileOnly)
                {

                    owner.nd.addTileOnly(device.defTileOnly);

                }
                if (device.hasPin)
                {

                    owner.nd.addPinCode(String.Empty, false);

                }

                // Called after the optional blocks, so it can add the UI attributes that the flags
                // above left out, using the device defaults.
                owner.nd.addMissingUI(device.defHome, device.defRoom, device.defClick, device.defFeedback, device.defTileOnly);

                // Lets a caller add its own attributes here, after the UI attributes and before
                // the auto-close option.
                addAttributes?.Invoke();

                if (device.hasAuto)
                {

                    // The user's choice here is read back later by handleHasAuto into
                    // device.hasAuto.
                    owner.nd.addBoolean("hasAuto", "Auto Close", "Should this device have an Auto Close feature?", false, true, false);

                }

                // Stored auto-close time, 5 by default; handleInitialization reads it back into
                // autoOldValue.
                owner.nd.addData<long>("saveAuto", 5);
                // These three store the enabled flag, the open or closed state and the PIN code,
                // so they can be restored after a restart.
                owner.nd.addSaveEnabled();
                owner.nd.addSaveState();
                owner.nd.addSavePinCode();

                owner.endExtension(device, func);

            }
            catch (Exception ex) { onException?.Invoke("Error creating attributes for the " + device.Name + ".", ex); }
        }

        /// <summary>
        /// Creates the properties for the driver 
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke(String.Format("SOLNOTEC.SDK.UITile.GarageDoor > establishProperties > SDKDevice: {0}, owner: {1}", device.Name, owner));

                // The base properties are created first; updateUI later writes properties such as
                // uiTitle, uiIconName and currentState that this method does not create.
                owner.Base.establishPropertiesMain();
                owner.Base.establishPropertiesPincode();

                // The range comes from device.min, device.max and device.step, and it has to exist
                // before saveAuto, whose constructor names "isMinutes" as its third argument.
                owner.Properties["isMinutes"] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, "isMinutes", null, null, null, null, false, true, false);
                (owner.Properties["isMinutes"] as SOLNOTECProperty<DriverEntityValueRange>).Value = new DriverEntityValueRange(device.min, device.max, device.step);
                owner.Properties["saveAuto"] = new SOLNOTECProperty<long>(owner.Entity, "saveAuto", "isMinutes", null, null, null, false, true, false);
                owner.Properties["uiAutoUnits"] = new SOLNOTECProperty<string>(owner.Entity, "uiAutoUnits", null, null, null, null, false, true, false);
                owner.Properties["uiHasCloseOnly"] = new SOLNOTECProperty<bool>(owner.Entity, "uiHasCloseOnly", null, null, null, null, false, true, false);
                owner.Properties["uiHasOpenOnly"] = new SOLNOTECProperty<bool>(owner.Entity, "uiHasOpenOnly", null, null, null, null, false, true, false);
                owner.Properties["uiShowControls"] = new SOLNOTECProperty<bool>(owner.Entity, "uiShowControls", null, null, null, null, false, true, false);
                owner.Properties["uiShowUI"] = new SOLNOTECProperty<bool>(owner.Entity, "uiShowUI", null, null, null, null, false, true, false);
                owner.Properties["uiShowAuto"] = new SOLNOTECProperty<bool>(owner.Entity, "uiShowAuto", null, null, null, null, false, true, false);
                owner.Properties["uiIconOpen"] = new SOLNOTECProperty<string>(owner.Entity, "uiIconOpen", null, null, null, null, false, true, false);
                owner.Properties["uiAutoSeconds"] = new SOLNOTECProperty<string>(owner.Entity, "uiAutoSeconds", null, null, null, null, false, true, false);
                owner.Properties["uiIconClose"] = new SOLNOTECProperty<string>(owner.Entity, "uiIconClose", null, null, null, null, false, true, false);
                owner.Properties["uiAutoMinutes"] = new SOLNOTECProperty<string>(owner.Entity, "uiAutoMinutes", null, null, null, null, false, true, false);
                owner.Properties["uiClose"] = new SOLNOTECProperty<string>(owner.Entity, "uiClose", null, null, null, null, false, true, false);
                owner.Properties["uiOpen"] = new SOLNOTECProperty<string>(owner.Entity, "uiOpen", null, null, null, null, false, true, false);

            }
            catch (Exception ex) { onException?.Invoke("Error creating properties for " + device.Name + ".", ex); }
        }


        #region Auto Close

        private long countdownSeconds;

        /// <summary>
        /// Starts the auto close process
        /// </summary>
        private void autoStart()
        {

            onConsole?.Invoke(String.Format("SOLNOTEC.SDK.UITile.GarageDoor > autoStart > {0}, hasAuto: {1}, autoSeconds: {2}, isMinutes: {3}, isOn: {4}", device.Name, device.hasAuto, autoSeconds, device.isMinutes, device.isOn));
            if (!(device.hasAuto) || (autoSeconds == 0)) { return; }

            // Turns the stored length into seconds, so autoSeconds 5 with isMinutes set gives 300
            // ticks and without it gives 5.
            countdownSeconds = device.isMinutes ? (autoSeconds * 60) : autoSeconds;
            // Disposing the old timer first keeps a new open from leaving a second countdown
            // running.
            autoTimer?.Dispose();
            autoTimer = new SOLNOTECTimer(autoElapsed, 1, true, false);

        }

        /// <summary>
        /// Executed every second while the auto close countdown runs
        /// </summary>
        protected void autoElapsed()
        {

            // Each tick subtracts one, so 300 reaches 0 after 300 ticks and the door is closed on
            // that tick.
            var oldCount = countdownSeconds;
            countdownSeconds = (oldCount - 1);

            // The countdown also ends on any tick where the door no longer reads as open, so a
            // manual change stops it within one second. Both exits stop the timer before calling
            // soCloseMove, so no further ticks arrive.
            if ((countdownSeconds == 0) || (device.isOn == true))
            {

                autoTimer?.Dispose();
                soCloseMove(true, 0);

                return;

            }
            else
            {

                // The remaining time is shown as hh:mm:ss; for example 299 seconds is shown as
                // 00:04:59.
                var ts = TimeSpan.FromSeconds(countdownSeconds);
                var outText = String.Format("{0:hh\\:mm\\:ss}", ts);

                (owner.Properties["uiCurrentState"] as ICPLLCProperty<String>).Value = outText;
                (owner.Properties["currentState"] as ICPLLCProperty<String>).Value = outText;


            }

        }

        /// <summary>
        /// Updates when the close time changes
        /// </summary>
        private void autoUpdate()
        {

            // The UI is refreshed before the countdown is restarted with the current autoSeconds.
            owner.Base.onUpdate();
            autoStart();

        }

        #endregion

        #region Open/Close

        /// <summary>
        /// Actions when opening or closing the door
        /// </summary>
        /// <param name="isClosed"></param>
        /// <param name="secondsIfOpen"></param>
        private void soCloseMove(bool isClosed, long secondsIfOpen)
        {
            try
            {
                onConsole?.Invoke(String.Format("SOLNOTEC.SDK.UITile.GarageDoor > soCloseMove > {0}, isOpen: {1}, secondsIfOpen: {2}, isEnabled: {3}, isLicensed: {4}, currentState: {5}", device.Name, isClosed, secondsIfOpen, owner.isEnabled, owner.isLicensed, device.isOn));

                // A disabled or unlicensed driver ignores every open and close, including those
                // from the countdown, and leaves state, events and the saved value unchanged.
                if ((owner.isEnabled != true) || (owner.isLicensed != true)) { return; }

                // The state is set before the relay is driven, so the checks below see the new
                // value.
                device.isOn = isClosed;

                // The physical setClose or setOpen call happens only for devices flagged isDevice;
                // other devices only change state and UI.
                if (device.isDevice)
                {

                    onConsole?.Invoke(String.Format("isDevice > {0}, isOn: {1}", device.Name, device.isOn));

                    if (device.isOn)
                    {

                        device.setClose();

                    }
                    else
                    {

                        device.setOpen();

                    }

                }

                owner.Base.timerStart();

                // Must be set before autoStart below, which reads it; a value of 0 makes autoStart
                // return without starting a countdown.
                autoSeconds = secondsIfOpen;

                if (!(device.isOn))
                {

                    if (owner.Events.ContainsKey("onOpen")) { owner.Events["onOpen"].Trigger(); }

                    autoStart();

                }
                else
                {

                    if (owner.Events.ContainsKey("onClose")) { owner.Events["onClose"].Trigger(); }
                    // Closing, by hand or by the countdown, stops any countdown that is still
                    // running.
                    autoTimer?.Dispose();


                }

                // The state is saved so that handleInitialization can restore it after a restart,
                // and the UI is then refreshed.
                owner.nd.updateSaveState(device.isOn);
                owner.Base.onUpdate();

            }
            catch (Exception ex) { onException?.Invoke("Error executing soCloseMove for " + device.Name + ".", ex); }
        }

        /// <summary>
        /// Opens the device
        /// </summary>
        /// <param name="key"></param>
        /// <param name="args"></param>
        private void doOpen(string key, IDictionary<string, DriverEntityValue> args)
        {

            soCloseMove(false, 0);

        }

        /// <summary>
        /// Closes the device
        /// </summary>
        /// <param name="key"></param>
        /// <param name="args"></param>
        private void doClose(string key, IDictionary<string, DriverEntityValue> args)
        {

            soCloseMove(true, 0);

        }

        /// <summary>
        /// Toggles the device
        /// </summary>
        /// <param name="key"></param>
        /// <param name="args"></param>
        private void doOpenClose(string key, IDictionary<string, DriverEntityValue> args)
        {

            // Inverts the current state: a closed device (isOn true) is opened, and an open one is
            // closed.
            soCloseMove(!(device.isOn), 0);

        }

        /// <summary>
        /// Opens the device with the saved auto close time
        /// </summary>
        /// <param name="key"></param>
        /// <param name="args"></param>
        private void doOpenCloseAuto(string key, IDictionary<string, DriverEntityValue> args)
        {

            // Opens with the stored time; if autoOldValue is 0, the device opens without a
            // countdown.
            soCloseMove(false, autoOldValue);

        }

        /// <summary>
        /// Opens the device with the given auto close time
        /// </summary>
        /// <param name="key"></param>
        /// <param name="args"></param>
        private void doOpenAuto(string key, IDictionary<string, DriverEntityValue> args)
        {

            // Reads the argument whose name matches the parameter registered for the "auto"
            // action, so the value is in the device's unit; autoStart multiplies minutes by 60.
            soCloseMove(false, SOLNOTECAction.getLong(args, device.isMinutes ? "minutes" : "seconds"));

        }

        /// <summary>
        /// Stores a new auto-close time in the field, the saveAuto property and the saved
        /// configuration, so it persists and is used by later doOpenCloseAuto calls.
        /// </summary>
        private void doAutoUpdate(string key, IDictionary<string, DriverEntityValue> args)
        {

            autoOldValue = SOLNOTECAction.getLong(args, "value");

            (owner.Properties["saveAuto"] as SOLNOTECProperty<long>).Value = autoOldValue;
            CPLLCIO.SaveValue(owner.ConfigurationController, "saveAuto", String.Format("{0}", autoOldValue));

        }

        #endregion

        #region Actions

        public void establishActions()
        {
            onConsole?.Invoke(String.Format("SOLNOTEC.SDK.UITile.GarageDoor > establishActions > SDKDevice: {0}, owner: {1}", device.Name, owner));

            // The enable, disable and PIN actions are registered even when the device has no
            // actions of its own.
            owner.Base.establishActionsEnableDisable("Garage Door Commands");
            owner.Base.establishActionsPinCode();

            if (device.hasActions != true) { return; }

            // The "open" key guards both the open and close actions, so calling this method again
            // does not register them twice.
            if (!(owner.Actions.ContainsKey("open")))
            {

                var actions = SOLNOTECAction.SQ(owner.Entity, owner.Actions, "open", String.Format("{0} {1}", device.coverType, device.textOpen));
                actions.onExecuted += doOpen;

                var actions2 = SOLNOTECAction.SQ(owner.Entity, owner.Actions, "close", String.Format("{0} {1}", device.coverType, device.textClose));
                actions2.onExecuted += doClose;

            }

            // "auto" is removed and, if hasAuto is set, added again, so its label and parameter
            // follow the current hasAuto and isMinutes values.
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, "auto");

            if (device.hasAuto == true)
            {


                var autoActions = SOLNOTECAction.get<long>(owner.Entity, owner.Actions, "auto", String.Format("{0} {1}/{2}", device.coverType, device.textOpen, device.textClose), device.isMinutes ? "minutes" : "seconds", device.isMinutes ? "minutes" : "seconds", null);
                autoActions.onExecuted += doOpenAuto;

            }

            if (!(owner.Actions.ContainsKey("open:UI")))
            {

                SOLNOTECAction.UI(owner.Entity, owner.Actions, "open:UI").onExecuted += doOpen;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, "close:UI").onExecuted += doClose;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, "openClose:UI").onExecuted += doOpenClose;

            }

            // Removing and adding "uiShowAuto" again each time makes sure only one doOpenCloseAuto
            // handler is attached.
            if (owner.Actions.ContainsKey("uiShowAuto"))
            {

                SOLNOTECAction.Remove(owner.Entity, owner.Actions, "uiShowAuto");

            }

            SOLNOTECAction.UI(owner.Entity, owner.Actions, "uiShowAuto").onExecuted += doOpenCloseAuto;
            SOLNOTECAction.set<long>(owner.Entity, owner.Actions, "doAutoUpdate2").onExecuted += doAutoUpdate;

        }

        #endregion

        #region Events

        public void establishEvents()
        {
            onConsole?.Invoke(String.Format("SOLNOTEC.SDK.UITile.GarageDoor > establishEvents > SDKDevice: {0}, owner: {1}", device.Name, owner));

            owner.Base.establishEventsEnableDisable("Garage Door Commands");

            // The events are created once; a later call returns here, and a device without
            // hasEvents gets no onOpen or onClose events.
            if (owner.Events.ContainsKey("onOpen")) { return; }
            if (!(device.hasEvents)) { return; }

            owner.Events["onOpen"] = new SOLNOTECEvent(owner.Entity, "onOpen", String.Format("{0} {1}", device.coverType, device.textOpen), true);
            owner.Events["onClose"] = new SOLNOTECEvent(owner.Entity, "onClose", String.Format("{0} {1}", device.coverType, device.textClose), true);

        }
        #endregion

        #region Feedbacks

        /// <summary>
        /// Method to evaluate and parse boolean feedback
        /// </summary>
        /// <returns></returns>
        public bool handleHasAuto()
        {

            // Copies the attribute into device.hasAuto, which autoStart, establishActions and the
            // UI methods read.
            device.hasAuto = owner.nd.getBool("hasAuto");
            return device.hasAuto;

        }

        #endregion

        #region Initialization

        /// <summary>
        /// Runs following loading of all devices
        /// </summary>
        public void handleInitialization()
        {
            try
            {

                onConsole?.Invoke("SOLNOTEC.SDK.UITile.GarageDoor > handleInitialization > " + device.Name + ".");

                // Restores the stored auto-close time, so the UI and doOpenCloseAuto use it from
                // the first update.
                autoOldValue = owner.nd.getLong("saveAuto");
                (owner.Properties["saveAuto"] as SOLNOTECProperty<long>).Value = autoOldValue;

                owner.Base.establishEnableDisableState();

                // Restores the last saved open or closed state and fires the matching event so
                // that listeners start out in step.
                device.isOn = owner.nd.getBool("saveState");

                if (device.isOn)
                {

                    owner.Events["onClose"].Trigger();

                }
                else
                {

                    owner.Events["onOpen"].Trigger();

                }

            }
            catch (Exception ex) { onException?.Invoke("Error updating driver for " + device.Name + ".", ex); }
        }

        /// <summary>
        /// Runs during the People at Location callback
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke("SOLNOTEC.SDK.UITile.GarageDoor > updateUIInitialize > " + device.Name + ".");

            // The property changes inside the batch are grouped into one update.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {

                (owner.Properties["uiIconClose"] as SOLNOTECProperty<String>).Value = device.iconClose;
                (owner.Properties["uiIconOpen"] as SOLNOTECProperty<String>).Value = device.iconOpen;

                (owner.Properties["uiTitle"] as SOLNOTECProperty<String>).Value = device.uiTitle;
                (owner.Properties["uiClose"] as SOLNOTECProperty<String>).Value = device.uiClose;
                (owner.Properties["uiOpen"] as SOLNOTECProperty<String>).Value = device.uiOpen;

                // The time text is taken from uiAutoMinutes or uiAutoSeconds depending on the
                // unit, and both go into the single uiAutoMinutes property.
                if (device.hasAuto == true)
                {

                    (owner.Properties["uiAutoUnits"] as SOLNOTECProperty<String>).Value = device.isMinutes ? "Minutes" : "Seconds";
                    (owner.Properties["uiAutoMinutes"] as SOLNOTECProperty<String>).Value = device.isMinutes ? device.uiAutoMinutes : device.uiAutoSeconds;

                }

            }

            // Marks initialization as done, so updateUI calls this method only on its first pass.
            owner.isInitialized = true;

        }

        /// <summary>
        /// Method to update the UI
        /// </summary>
        public void updateUI()
        {
            onConsole?.Invoke(String.Format("SOLNOTEC.SDK.UITile.GarageDoor > updateUI > SDKDevice: {0}, Base._hasError: {1}, initializing: {2}, isLicensed: {3}, isEnabled: {4}, currentState: {5}", device.Name, owner.Base._hasError, owner.initializing, owner.isLicensed, owner.isEnabled, device.isOn));

            // No UI update happens while the base has an error, during initialization or without a
            // licence.
            if ((owner.Base._hasError == true) || (owner.initializing == true) || (owner.isLicensed != true)) { return; }

            if (owner.isInitialized != true) { updateUIInitialize(); }

            var uiIconName = String.Empty;
            var uiCurrentState = String.Empty;
            var currentState = String.Empty;

            // Each value is taken from the closed texts when isOn is true and from the open texts
            // otherwise; when the driver is disabled the state shows "Disabled" and the extra text
            // explains why.
            uiIconName = device.isOn ? device.iconClose : device.iconOpen;
            uiCurrentState = device.isOn ? device.uiClose : device.uiOpen;
            currentState = (owner.isEnabled == true) ? uiCurrentState : "Disabled";
            var extraText = (owner.isEnabled == true) ? String.Empty : "\\xA; \\x0A; " + "Door status cannot be updated while disabled";

            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {

                // The sections are set inside the same batch as the values below, so they are
                // updated together.
                owner.Base.setSections();

                (owner.Properties["uiIconName"] as SOLNOTECProperty<String>).Value = uiIconName;
                (owner.Properties["uiExtraText"] as SOLNOTECProperty<String>).Value = extraText;
                (owner.Properties["uiCurrentState"] as SOLNOTECProperty<String>).Value = currentState;
                (owner.Properties["currentState"] as SOLNOTECProperty<String>).Value = currentState;
                (owner.Properties["saveAuto"] as SOLNOTECProperty<long>).Value = autoOldValue;
                (owner.Properties["uiHasCloseOnly"] as SOLNOTECProperty<bool>).Value = device.isOn;
                (owner.Properties["uiHasOpenOnly"] as SOLNOTECProperty<bool>).Value = !(device.isOn);
                (owner.Properties["uiShowUI"] as SOLNOTECProperty<bool>).Value = device.isOn;
                (owner.Properties["uiShowAuto"] as SOLNOTECProperty<bool>).Value = ((device.hasAuto == true) && (owner.Base.showControls == true));

            }

            // lastTrigger records the last event fired, 1 for close and 2 for open, so repeated
            // updateUI calls fire onClose or onOpen only when the state has changed since the last
            // one.
            if (device.hasEvents != true) { return; }

            if (device.isOn == true)
            {

                if (device.lastTrigger != 1)
                {
                    owner.Events["onClose"].Trigger();
                }

                device.lastTrigger = 1; return;

            }

            if (device.lastTrigger != 2)
            {

                owner.Events["onOpen"].Trigger();

            }

            device.lastTrigger = 2;

        }


        #endregion


    }
}
