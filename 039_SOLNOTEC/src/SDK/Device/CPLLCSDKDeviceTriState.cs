using System;
using Crestron;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using System.Collections.Generic;
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

/// <summary>
/// VIRTUAL/DEVICE TYPE - A device that opens and closes the physical garage door
/// 
/// Tile and Dialog have the Open, Close and Auto buttons
/// With Auto, it closes the door after some time from Open state
/// </summary>

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Presents one garage door as a tile and dialog: open and close buttons, optional stop, and an
    /// optional auto-close countdown. Device.isOn true means closed and false means open, as the
    /// setClose/setOpen branch in toggleStateAction shows.
    /// </summary>
    public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        internal SOLNOTECTriStateDevice Device { get; set; }
        internal ICPLLCOwner owner { get; set; }
        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
        {
            // Only assignments run here, so the catch never sees Device set to anything but the
            // argument. If device is null, Device.Name in the handler would throw again.
            try
            {
                Device = device;
                this.owner = owner;
            }
            catch (Exception e)
            {
                // onException is still null inside the constructor because callers can only
                // subscribe afterwards, so this report never reaches anyone.
                onException?.Invoke(App.ERROR_WHEN_INITIALIZING + Device.Name + App.COLON, e);
            }
        }
        public void Link()
        {
        }
        public void licenseStateChanged(bool state)
        {
        }
        /// <summary>
        /// This section is the settings required by the extension for this device 
        /// than can be set by the user when creating the extension in the app
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                // The format string receives five values: name, testing flag, model, ID and owner.
                onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_ESTABLISH_ATTRIBUTES, Device.Name, owner.isTesting, Device.Model, Device.ID, owner));
                // beginExtension must come first and endExtension last. Every nd.add call between
                // them adds a setting to the step opened below.
                owner.beginExtension(Device);
                owner.nd.addStep(App.SETTINGS);
                if (Device.isExtension)
                {
                    //if extension add url
                    owner.nd.addLM(Device.URL);
                }
                //add all selectable option for user, all return false unless defined true in class 
                if (Device.hasScreen)
                {
                    // The false appears to be the initial value of the third argument to
                    // addScreen. The code does not show what it controls.
                    owner.nd.addScreen(Device.defHome, Device.defRoom, false);
                }
                if (Device.hasClick)
                {
                    owner.nd.addClick(Device.defClick);
                }
                if (Device.hasTileOnly)
                {
                    owner.nd.addTileOnly(Device.defTileOnly);
                }
                if (Device.hasPin)
                {
                    owner.nd.addPinCode(string.Empty);
                }
                // This runs whatever the has* flags are, so it can fill in any UI settings the
                // flags above skipped, using the same defaults.
                owner.nd.addMissingUI(Device.defHome, Device.defRoom, Device.defClick, Device.defFeedback, Device.defTileOnly);
                if (Device.hasTransition)
                {
                    //opening and closing time
                    owner.nd.addNumber("timeOpen", App.GARAGE_DOOR_OPENING_TIME, "garageDoorOpenTime", 5, true);
                    // Both numbers use the same "garageDoorOpenTime" key in this position, while
                    // their own keys differ ("timeOpen" and "timeClose"). handleInitialization
                    // reads them back by those own keys.
                    owner.nd.addNumber("timeClose", App.GARAGE_DOOR_CLOSING_TIME, "garageDoorOpenTime", 5, true);
                }
                if (Device.hasAuto)
                {
                    owner.nd.addBoolean(App.AUTO_CLOSE, App.AUTO_CLOSE_DESCRIPTION, App.GARAGE_DOOR_AUTO_CLOSE, false);
                }
                if (Device.hasStop)
                {
                    owner.nd.addBoolean(App.STOP, App.HAS_STOP, App.GARAGE_DOOR_HAS_STOP, false);
                }
                //internals, not seen by user
                owner.nd.addData<long>("autoTime", 5); //time for auto close

                // These three register persisted values. updateSaveState later writes to the state
                // slot, and handleInitialization reads it back as "state".
                owner.nd.addSaveEnabled();
                owner.nd.addSaveState();
                owner.nd.addSavePinCode();

                // The func passed in is handed on here, which lets the controller apply the values
                // the user entered in the step.
                owner.endExtension(Device, func);
            }
            catch (Exception e)
            {
                onException?.Invoke(App.ERROR_WHEN_INITIALIZING + Device.Name + App.EXCLAMATION, e);
            }
        }
        /// <summary>
        /// This section is for ch7 unique properties than will be added
        /// with their default values
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_ESTABLISH_PROPERTIES, Device.Name, owner));
                owner.Base.establishPropertiesMain();
                owner.Base.establishPropertiesPincode();
                // The range object is built separately and assigned next, because the constructor
                // receives null for its value arguments.
                owner.Properties[App.GARAGE_DOOR_OPENING_TIME] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, App.GARAGE_DOOR_OPENING_TIME, null, null, null, null, false, true, false);
                (owner.Properties[App.GARAGE_DOOR_OPENING_TIME] as SOLNOTECProperty<DriverEntityValueRange>).Value = new DriverEntityValueRange(Device.min, Device.max, Device.step);
                // The third argument links this property to GARAGE_DOOR_OPENING_TIME, the range
                // property above. The range must therefore exist before this line runs.
                owner.Properties[App.AUTO_CLOSE_TIME] = new SOLNOTECProperty<long>(owner.Entity, App.AUTO_CLOSE_TIME, App.GARAGE_DOOR_OPENING_TIME, null, null, null, false, true, false);
                owner.Properties[App.SOLNOTEC_SUB_MINUTES_HOURS] = new SOLNOTECProperty<string>(owner.Entity, App.SOLNOTEC_SUB_MINUTES_HOURS, null, null, null, null, false, true, false);

                owner.Properties[App.SOLNOTEC_SUB_OPEN] = new SOLNOTECProperty<bool>(owner.Entity, App.SOLNOTEC_SUB_OPEN, null, null, null, null, false, true, false);
                owner.Properties[App.SOLNOTEC_SUB_CLOSED] = new SOLNOTECProperty<bool>(owner.Entity, App.SOLNOTEC_SUB_CLOSED, null, null, null, null, false, true, false);
                owner.Properties[App.SOLNOTEC_SUB_STOP] = new SOLNOTECProperty<bool>(owner.Entity, App.SOLNOTEC_SUB_STOP, null, null, null, null, false, true, false);
                owner.Properties[App.SOLNOTEC_SUB_OPENING] = new SOLNOTECProperty<bool>(owner.Entity, App.SOLNOTEC_SUB_OPENING, null, null, null, null, false, true, false);
                owner.Properties[App.SOLNOTEC_SUB_AUTO] = new SOLNOTECProperty<bool>(owner.Entity, App.SOLNOTEC_SUB_AUTO, null, null, null, null, false, true, false);

                owner.Properties[App.ICON_BUTTON1] = new SOLNOTECProperty<string>(owner.Entity, App.ICON_BUTTON1, null, null, null, null, false, true, false);
                owner.Properties[App.ICON_BUTTON2] = new SOLNOTECProperty<string>(owner.Entity, App.ICON_BUTTON2, null, null, null, null, false, true, false);
                owner.Properties[App.ICON_BUTTON3] = new SOLNOTECProperty<string>(owner.Entity, App.ICON_BUTTON3, null, null, null, null, false, true, false);

                owner.Properties[App.SOLNOTEC_SUB_MINUTES_SECONDS] = new SOLNOTECProperty<string>(owner.Entity, App.SOLNOTEC_SUB_MINUTES_SECONDS, null, null, null, null, false, true, false);

                owner.Properties[App.SOLNOTEC_SUB_CLOSE_TITLE] = new SOLNOTECProperty<string>(owner.Entity, App.SOLNOTEC_SUB_CLOSE_TITLE, null, null, null, null, false, true, false);
                owner.Properties[App.SOLNOTEC_SUB_STOP_TITLE] = new SOLNOTECProperty<string>(owner.Entity, App.SOLNOTEC_SUB_STOP_TITLE, null, null, null, null, false, true, false);
                owner.Properties[App.SOLNOTEC_SUB_OPEN_TITLE] = new SOLNOTECProperty<string>(owner.Entity, App.SOLNOTEC_SUB_OPEN_TITLE, null, null, null, null, false, true, false);

            }
            catch (Exception e)
            {
                onException?.Invoke(App.ERROR_WHEN_INITIALIZING + Device.Name + App.EXCLAMATION, e);
            }
        }
        //timers used
        long useTimer { get; set; }
        /// <summary>
        /// Travel times in seconds, read from "timeOpen" and "timeClose". A value of 0 means no
        /// transition timer for that direction.
        /// </summary>
        long useTimerOpen { get; set; }
        long useTimerClose { get; set; }
        /// <summary>
        /// Seconds left in the auto-close countdown. The tick handler lowers it by 1 each second.
        /// </summary>
        long useTimerTime { get; set; }
        /// <summary>
        /// Auto-close delay in the unit chosen by isMinutes. A value of 0 disables auto-close for
        /// the current move.
        /// </summary>
        long useAutoTime { get; set; }
        /// <summary>
        /// One timer slot shared by the travel timer and the countdown. Creating either one
        /// replaces the reference held here.
        /// </summary>
        SOLNOTECTimer activeTimer { get; set; }
        /// <summary>
        /// Here the actions that the user select to show in device tile or dialog, duplicated actions could be ok
        /// </summary>
        public void establishActions()
        {
            onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_ESTABLISH_ACTIONS, Device.Name, owner));
            owner.Base.establishActionsEnableDisable(App.SOLNOTEC_SUB_ICON);
            owner.Base.establishActionsPinCode();
            // Without actions the device still gets enable/disable and PIN actions, but no door
            // controls.
            if (!Device.hasActions)
            {
                return;
            }
            //open and close are initial buttons (need reserved name in case of extension is used with this device)
            if (!owner.Actions.ContainsKey(App.OPEN))
            {
                // The ContainsKey guard keeps open and close from being added twice when this
                // method runs more than once.
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, App.OPEN, Device.coverType + App.SPACE + Device.textOpen).onExecuted += SDKDevice_onExecutedOpen;
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, App.CLOSE, Device.coverType + App.SPACE + Device.textClose).onExecuted += SDKDevice_onExecutedClose;
            }
            //stop depends on whether the device has stop
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, App.STOP);
            if (Device.hasStop)
            {
                SOLNOTECAction.SQ(owner.Entity, owner.Actions, App.STOP, Device.coverType + App.SPACE + Device.textStop).onExecuted += SDKDevice_onExecutedStop;
            }
            //time to auto close cover when open
            SOLNOTECAction.@set<long>(owner.Entity, owner.Actions, App.AUTO_CLOSE_TIME).onExecuted += SDKDevice_onSetAutoTime;
            //get for the setstate, when pressed we dont have the new value y the state is directly readed with get
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, App.STATE);
            if (Device.hasAuto)
            {
                // The argument name depends on isMinutes. SDKDevice_onSetState reads it back under
                // that same name, so the two must stay in step.
                SOLNOTECAction.@get<long>(owner.Entity, owner.Actions, App.STATE, Device.coverType + App.SPACE + Device.textOpen
                    + App.SPACE_COLON_SPACE + Device.textClose, Device.isMinutes ? App.GARAGE_DOOR_MINUTES1 : App.GARAGE_DOOR_SECONDS1,
                    Device.isMinutes ? App.GARAGE_DOOR_MINUTES1 : App.GARAGE_DOOR_SECONDS1, null).onExecuted += SDKDevice_onSetState;
            }
            //ui actions, from buttons in dialog or tile
            if (!owner.Actions.ContainsKey(App.SOLNOTEC_SUB_ICON_OPEN))
            {
                SOLNOTECAction.UI(owner.Entity, owner.Actions, App.SOLNOTEC_SUB_ICON_OPEN).onExecuted += SDKDevice_onExecutedOpenUI;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, App.SOLNOTEC_SUB_ICON_AUTO).onExecuted += SDKDevice_onExecutedAutoUI;
                SOLNOTECAction.UI(owner.Entity, owner.Actions, App.SOLNOTEC_SUB_ICON_CLOSE).onExecuted += SDKDevice_onExecutedCloseUI;
            }
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, App.SOLNOTEC_SUB_STOP);
            if (Device.hasStop)
            {
                SOLNOTECAction.UI(owner.Entity, owner.Actions, App.SOLNOTEC_SUB_STOP).onExecuted += SDKDevice_onExecutedStopUI;
            }
            SOLNOTECAction.Remove(owner.Entity, owner.Actions, App.SOLNOTEC_SUB_AUTO);
            if (Device.hasAuto)
            {
                SOLNOTECAction.UI(owner.Entity, owner.Actions, App.SOLNOTEC_SUB_AUTO).onExecuted += SDKDevice_onExecutedAutoCloseUI;
                SOLNOTECAction.@set<long>(owner.Entity, owner.Actions, App.AUTO_CLOSE_TIME).onExecuted += SDKDevice_onSetAutoTimeUI;
            }
        }
        /// <summary>
        /// Function called from buttons in tile or dialog or by feedback
        /// </summary>
        void toggleStop()
        {
            // The format arguments are isOn, isLicensed and isMoving.
            onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_TOGGLE_STOP, Device.isOn, owner.isLicensed, Device.isMoving));
            if (!owner.isLicensed)
            {
                return;
            }
            // The stop event exists only when hasStop is true. Stop can be triggered only through
            // the hasStop-gated actions, or through the close UI when hasStop is true.
            owner.Events[App.TRI_STATE_EVENT_STOP].Trigger();
            // Disposing the timer cancels either a travel in progress or an auto-close countdown,
            // whichever is running.
            activeTimer?.Dispose();
            // After a stop the door counts as open (isOn false) and not moving.
            Device.isOn = false;
            Device.isMoving = false;
            owner.Base.onUpdate();
        }
        /// <summary>
        /// Toggle with the actions using the values passed in the args (values from buttons or feedback)
        /// </summary>
        /// <param name="valState"></param>
        /// <param name="valTime"></param>
        void toggleStateAction(bool valState, long valTime) //toggle from action or feedback
        {
            try
            {
                onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_TOGGLE_STATE_ACTION, Device.Name, valState, valTime, owner.isEnabled, owner.isLicensed, Device.isOn));

                // A command given while the door is moving is dropped without any action. Only
                // stop can interrupt travel.
                if (!owner.isEnabled || Device.isMoving || !owner.isLicensed)
                {
                    return;
                }

                // isOn true means closed. The device branch below calls setClose for true and
                // setOpen for false.
                Device.isOn = valState;

                if (Device.isDevice)
                {
                    onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_SET_VALUE_CLOSE, Device.Name, Device.isOn));
                    if (Device.isOn)
                    {
                        Device.setClose();
                    }
                    else
                    {
                        Device.setOpen();
                    }
                }

                owner.Base.timerStart();

                // This is stored before the transition starts, because autoCloseStart reads it
                // here or when the travel timer finishes.
                useAutoTime = valTime;

                // Opening (isOn false) uses the open travel time, and closing uses the close
                // travel time.
                if (!Device.isOn)
                {
                    startTransition(true);
                }
                else
                {
                    startTransition(false);
                }

                // If startTransition set isMoving, this returns at once. onTransitionElapsed calls it again
                // when travel ends.
                autoCloseStart();
                // This saves the requested state and not whether travel has finished, so a restart
                // while the door is moving restores the target state.
                owner.nd.updateSaveState(valState);
                owner.Base.onUpdate();
            }
            catch (Exception e)
            {
                onException?.Invoke(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_EXC_TOGGLE_STATE_ACTION, e);
            }
        }
        /// <summary>
        /// Function to transition, stop between open and close states
        /// </summary>
        /// <param name="tOpen"></param>
        /// <returns></returns>
        bool startTransition(bool tOpen) //transition or just change from open to close, use as seconds
        {
            onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_ESTABLISH_DEVICE_TRANSITION, Device.Name, tOpen, Device.hasTransition, Device.hasMultiState));

            // Multi-state devices skip the timers completely but are still marked as moving. They
            // stay moving until a stop, because onTransitionElapsed is never scheduled for them.
            if (!Device.hasMultiState)
            {
                activeTimer?.Dispose();
                if (!Device.hasTransition)
                {
                    // Without a transition the state changes at once, and isMoving stays false.
                    return false;
                }
                if (tOpen)
                {
                    if (useTimerOpen == 0)
                    {
                        // A travel time of 0 is treated as instant. The earlier timer has already
                        // been disposed at this point.
                        return false;
                    }
                    // The int cast truncates any long travel time beyond the int range.
                    activeTimer = new SOLNOTECTimer(onTransitionElapsed, (int)useTimerOpen);
                }
                else
                {
                    if (useTimerClose == 0)
                    {
                        return false;
                    }
                    activeTimer = new SOLNOTECTimer(onTransitionElapsed, (int)useTimerClose);
                }
            }
            Device.isMoving = true;
            return true;
        }
        /// <summary>
        /// Set the time to auto close start counting again from this point
        /// </summary>
        void autoCloseStart()
        {
            // The countdown starts only after the door has stopped moving, and only when an auto
            // time was given with this command.
            if (!Device.hasAuto || useAutoTime == 0 || Device.isMoving)
            {
                return;
            }
            // The countdown always runs in seconds. For example, 5 minutes gives 300 ticks, and 5
            // seconds gives 5 ticks.
            useTimerTime = Device.isMinutes ? useAutoTime * 60 : useAutoTime;
            // The third argument appears to make the timer repeat every 1 second. The previous
            // activeTimer is disposed before it is replaced.
            activeTimer?.Dispose();
            activeTimer = new SOLNOTECTimer(onAutoCloseTick, 1, true);
        }
        /// <summary>
        /// Each time time elapsed, if it finish reset state and go to initial state
        /// </summary>
        void onAutoCloseTick()
        {
            long val = useTimerTime;
            // The count is decremented before the check. If a 0 ever reached this point, the value
            // would go negative and never equal 0.
            useTimerTime = val - 1;
            if (useTimerTime == 0)
            {
                activeTimer?.Dispose();
                // At zero this issues a close command (true) with no auto time, so the countdown
                // does not start again.
                toggleStateAction(true, 0);
                return;
            }
            // The remaining seconds are shown as a TimeSpan. For example, 90 formats as 00:01:30.
            TimeSpan time = TimeSpan.FromSeconds(useTimerTime);
            string s = string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_TIME_LEFT, time);
            (owner.Properties[App.SOLNOTEC_SUB_AUTO_CLOSING_TIME] as ICPLLCProperty<string>).Value = s;
            (owner.Properties[App.SOLNOTEC_SUB_AUTO_CLOSING_TIME_TITLE] as ICPLLCProperty<string>).Value = s;
        }
        /// <summary>
        /// After transition changes to false, time elapsed, reset to false, update ui
        /// </summary>
        void onTransitionElapsed()
        {
            // Travel has finished. Clearing isMoving before autoCloseStart lets its moving guard
            // pass.
            Device.isMoving = false;
            owner.Base.onUpdate();
            autoCloseStart();
        }
        /// <summary>
        /// Events used to trigger in logic
        /// </summary>
        public void establishEvents()
        {
            onConsole?.Invoke(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_ESTABLISH_EVENTS);

            owner.Base.establishEventsEnableDisable(App.SOLNOTEC_SUB_ICON);

            //all change value events are reserverd trigger names because are from predefined values, always use them with reserved customizable names
            if (!owner.Events.ContainsKey(App.TRI_STATE_EVENT_OPEN) && Device.hasEvents)
            {
                // These four are created together, guarded by the open key, and
                // handleInitialization triggers CLOSING and OPENING unconditionally. With
                // hasEvents false those lookups fail, and the exception is caught there.
                owner.Events[App.TRI_STATE_EVENT_OPEN] = new SOLNOTECEvent(owner.Entity, App.TRI_STATE_EVENT_OPEN, Device.coverType + App.SPACE + App.OPEN, true);
                owner.Events[App.TRI_STATE_EVENT_OPENING] = new SOLNOTECEvent(owner.Entity, App.TRI_STATE_EVENT_OPENING, Device.coverType + App.SPACE + App.OPENING, true);
                owner.Events[App.TRI_STATE_EVENT_CLOSING] = new SOLNOTECEvent(owner.Entity, App.TRI_STATE_EVENT_CLOSING, Device.coverType + App.SPACE + App.CLOSING, true);
                owner.Events[App.TRI_STATE_EVENT_CLOSED] = new SOLNOTECEvent(owner.Entity, App.TRI_STATE_EVENT_CLOSED, Device.coverType + App.SPACE + App.CLOSED, true);
            }
            // Stop is removed and created again, so it follows the current hasStop.
            SOLNOTECEvent.Remove(owner.Entity, owner.Events, App.TRI_STATE_EVENT_STOP);
            if (Device.hasStop)
            {
                owner.Events[App.TRI_STATE_EVENT_STOP] = new SOLNOTECEvent(owner.Entity, App.TRI_STATE_EVENT_STOP, Device.coverType + App.SPACE + App.TRIGGER_STOP, true);
            }
        }
        public bool handleHasAuto()
        {
            // This rereads the setting and overwrites the device flag, so later establishActions
            // and establishEvents runs follow it.
            Device.hasAuto = owner.nd.getBool(App.AUTO_CLOSE);

            return Device.hasAuto;
        }
        public bool handleHasStop()
        {
            Device.hasStop = owner.nd.getBool(App.STOP);
            return Device.hasStop;
        }
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_HANDLE_INITIALIZATION + Device.Name + App.EXCLAMATION);

                // The last saved auto-close time is restored here. The set handlers write it back
                // on each change.
                useTimer = owner.nd.getLong(App.AUTO_CLOSE_TIME);
                (owner.Properties[App.AUTO_CLOSE_TIME] as SOLNOTECProperty<long>).Value = useTimer;

                owner.Base.establishEnableDisableState();

                if (Device.hasTransition)
                {
                    // These are read only when hasTransition is true. Otherwise both stay 0, so
                    // startTransition would not time a move.
                    useTimerOpen = owner.nd.getLong("timeOpen");
                    useTimerClose = owner.nd.getLong("timeClose");
                }
                // "state" is the value updateSaveState writes. Restoring it fires CLOSING for true
                // and OPENING for false.
                Device.isOn = owner.nd.getBool("state");
                if (Device.isOn)
                {
                    owner.Events[App.TRI_STATE_EVENT_CLOSING].Trigger();
                }
                else
                {
                    owner.Events[App.TRI_STATE_EVENT_OPENING].Trigger();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_HANDLE_INITIALIZATION + Device.Name + App.EXCLAMATION, e);
            }
        }
        public void updateUIInitialize()
        {
            onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_UPDATE_UI_INITIALIZE, Device.Name, Device.hasStop));
            // The batch groups all these property writes into a single change notification.
            using ((owner.Base as BaseDriverEntity).PropertyChangeTracker.StartBatchedUpdate())
            {
                //sections, button1 open, 2 stop, 3 close
                (owner.Properties[App.ICON_BUTTON3] as SOLNOTECProperty<string>).Value = Device.iconClose;
                (owner.Properties[App.SOLNOTEC_SUB_CLOSE_TITLE] as SOLNOTECProperty<string>).Value = Device.uiClose;
                (owner.Properties[App.ICON_BUTTON2] as SOLNOTECProperty<string>).Value = Device.iconStop;
                (owner.Properties[App.SOLNOTEC_SUB_STOP_TITLE] as SOLNOTECProperty<string>).Value = Device.uiStop;
                (owner.Properties[App.SOLNOTEC_SUB_STOP] as SOLNOTECProperty<bool>).Value = Device.hasStop;
                (owner.Properties[App.ICON_BUTTON1] as SOLNOTECProperty<string>).Value = Device.iconOpen;
                (owner.Properties[App.SOLNOTEC_SUB_OPEN_TITLE] as SOLNOTECProperty<string>).Value = Device.uiOpen;
                (owner.Properties[App.TITLE] as SOLNOTECProperty<string>).Value = Device.uiTitle;
                //minutes or seconds used in the auto close
                (owner.Properties[App.SOLNOTEC_SUB_MINUTES_HOURS] as SOLNOTECProperty<string>).Value = Device.isMinutes ? App.MINUTES : App.SECONDS;
                //text for the minuts or seconds selection in slider 
                (owner.Properties[App.SOLNOTEC_SUB_MINUTES_SECONDS] as SOLNOTECProperty<string>).Value = Device.isMinutes ? Device.uiAutoMinutes : Device.uiAutoSeconds;
            }
            // This is set after the batch so updateUI runs the initializer only once.
            owner.isInitialized = true;
        }
        public void updateUI()
        {
            onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_UPDATE_UI1, Device.Name, owner.Base._hasError, owner.initializing, owner.isLicensed, owner.isEnabled));

            // Nothing is drawn while an error is pending, during initialization, or without a
            // license.
            if (owner.Base._hasError || owner.initializing || !owner.isLicensed)
            {
                return;
            }

            if (!owner.isInitialized)
            {
                updateUIInitialize();
            }

            //first ui thing, the icon used in dialog and tile
            string iconButton = string.Empty;

            //title label to use
            string title = string.Empty;

            //second thing is to select the label or icon showed in dialog and in tile. When moving show the transitional state when opening or closing
            if (Device.isMoving)
            {
                iconButton = App.CLOCK_DIAL;  //icon for when moving
                // Because isOn holds the target, the moving label is chosen from the target: false
                // shows opening and true shows closing.
                title = (!Device.isOn ? Device.uiOpening : Device.uiClosing);
            }
            else
            {
                iconButton = (!Device.isOn ? Device.iconOpen : Device.iconClose);
                title = (!Device.isOn ? Device.uiOpen : Device.uiClose);
            }

            //unless device is disabled, then show it with disabled text and icon
            string labelButton = (!owner.isEnabled ? App.DISABLED : title);
            // The disabled icon text replaces the label only while the device is disabled.
            // Otherwise it is empty.
            string labelIcon = (!owner.isEnabled ? App.DEVICE_DISABLED : string.Empty);

            using ((owner.Base as BaseDriverEntity).PropertyChangeTracker.StartBatchedUpdate())
            {
                // visibility depending on actions available for device
                owner.Base.setSections();

                //tile label and dialog label
                (owner.Properties[App.ICON_BUTTON1] as SOLNOTECProperty<string>).Value = iconButton;
                (owner.Properties[App.SOLNOTEC_ICON] as SOLNOTECProperty<string>).Value = labelIcon;
                (owner.Properties[App.SOLNOTEC_SUB_AUTO_CLOSING_TIME] as SOLNOTECProperty<string>).Value = labelButton;
                (owner.Properties[App.SOLNOTEC_SUB_AUTO_CLOSING_TIME_TITLE] as SOLNOTECProperty<string>).Value = labelButton;
                //button visibility for the current state
                (owner.Properties[App.SOLNOTEC_SUB_OPEN] as SOLNOTECProperty<bool>).Value = Device.isOn && !Device.isMoving;
                (owner.Properties[App.SOLNOTEC_SUB_CLOSED] as SOLNOTECProperty<bool>).Value = !Device.isOn && !Device.isMoving;
                (owner.Properties[App.SOLNOTEC_SUB_OPENING] as SOLNOTECProperty<bool>).Value = Device.isOn && !Device.isMoving;
                (owner.Properties[App.SOLNOTEC_SUB_AUTO] as SOLNOTECProperty<bool>).Value = Device.hasAuto && owner.Base.showControls;
            }
            //logic to trigger a event every time the state change
            onConsole?.Invoke(string.Format(App.SOLNOTEC_SDK_DEVICE_TRI_STATE_UPDATE_UI2, Device.Name, Device.hasEvents, Device.isMoving, Device.isOn, Device.lastTrigger));
            // lastTrigger records the last event fired (1 closing, 2 opening, 3 closed, 4 open).
            // Each event fires only when the state differs from the previous update, which stops
            // repeats from every UI refresh.
            if (Device.hasEvents)
            {
                if (Device.isMoving)
                {
                    if (Device.isOn)
                    {
                        if (Device.lastTrigger != 1) { owner.Events[App.TRI_STATE_EVENT_CLOSING].Trigger(); }
                        Device.lastTrigger = 1;
                    }
                    else
                    {
                        if (Device.lastTrigger != 2) { owner.Events[App.TRI_STATE_EVENT_OPENING].Trigger(); }
                        Device.lastTrigger = 2;
                    }
                }
                else
                {
                    if (Device.isOn)
                    {
                        if (Device.lastTrigger != 3) { owner.Events[App.TRI_STATE_EVENT_CLOSED].Trigger(); }
                        Device.lastTrigger = 3;
                    }
                    else
                    {
                        if (Device.lastTrigger != 4) { owner.Events[App.TRI_STATE_EVENT_OPEN].Trigger(); }
                        Device.lastTrigger = 4;
                    }
                }
            }
        }

        //pressed via execute, normal button
        void SDKDevice_onExecutedOpen(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            // The plain open action passes false, and close passes true. The UI handlers below use
            // the same mapping.
            toggleStateAction(false, 0);
        }
        void SDKDevice_onExecutedClose(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            toggleStateAction(true, 0);
        }
        void SDKDevice_onExecutedStop(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            toggleStop();
        }
        void SDKDevice_onSetAutoTime(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            // The new time is shown, and also saved to configuration so it survives a restart.
            useTimer = SOLNOTECAction.getLong(arguments, App.VALUE);
            (owner.Properties[App.AUTO_CLOSE_TIME] as SOLNOTECProperty<long>).Value = useTimer;
            CPLLCIO.SaveValue(owner.ConfigurationController, App.AUTO_CLOSE_TIME, string.Format(App.FORMAT_ONE_STRING, useTimer));
        }
        void SDKDevice_onSetState(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            long time = SOLNOTECAction.getLong(arguments, Device.isMinutes ? App.GARAGE_DOOR_MINUTES1 : App.GARAGE_DOOR_SECONDS1);
            // The minutes or seconds from the request become the auto time for this command.
            toggleStateAction(false, time);
        }

        //in dialog, to show open, close and stop button and get the trigger action, if stop pressed while moving then stop
        void SDKDevice_onExecutedOpenUI(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            // The UI open button passes false, which drives setOpen and the open travel time.
            toggleStateAction(false, 0);
        }
        void SDKDevice_onExecutedAutoUI(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            toggleStateAction(true, 0);
        }
        void SDKDevice_onExecutedCloseUI(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            // While the door is moving and stop exists, this button acts as stop. Otherwise it
            // toggles to the state opposite the current one.
            if (Device.hasStop && Device.isMoving)
            {
                toggleStop();
                return;
            }
            toggleStateAction(!Device.isOn, 0);
        }
        void SDKDevice_onExecutedStopUI(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            toggleStop();
        }
        void SDKDevice_onExecutedAutoCloseUI(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            // This is the only UI path that starts a countdown. It uses the saved auto-close time.
            toggleStateAction(false, useTimer);
        }
        void SDKDevice_onSetAutoTimeUI(string name, IDictionary<string, DriverEntityValue> arguments)
        {
            useTimer = SOLNOTECAction.getLong(arguments, App.VALUE);
            (owner.Properties[App.AUTO_CLOSE_TIME] as SOLNOTECProperty<long>).Value = useTimer;
            CPLLCIO.SaveValue(owner.ConfigurationController, App.AUTO_CLOSE_TIME, string.Format(App.FORMAT_ONE_STRING, useTimer));
        }
    }
}
