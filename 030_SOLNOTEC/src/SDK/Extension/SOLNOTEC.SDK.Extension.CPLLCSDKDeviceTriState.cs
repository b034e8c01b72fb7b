/*
 * Drives a two-state cover or lock device, open (unlocked) or closed (locked), as an extension of
 * an owner that holds the configuration helper, properties, actions and events. The owner calls
 * establishAttributes, establishProperties, establishActions and establishEvents to register
 * everything. It then calls handleInitialization to load saved settings and the last state, and
 * updateUI to publish them. Open, close and timed-open actions go through _doAction, which may
 * start a transition timer and, once that ends, a countdown that closes the device again; stop
 * goes through _doExecuted. One timer field is shared by both phases, and starting a transition
 * disposes whatever timer was running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel.Actions;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Properties;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Keeps the open/closed flag and transition state for one device; _isCurrent true means open
    /// (unlocked) and false means closed (locked), as the labels in updateUI show.
    /// </summary>
    public class CPLLCSDKDeviceTriState : ICPLLCDevice, ICPLLCDeviceExtension
    {
        #region Constructor

        /// <summary>
        /// Optional logging callback; every call site uses ?.Invoke, so leaving it null only
        /// silences the trace messages.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Optional error callback that receives a context string and the caught exception; the
        /// try/catch blocks report through it instead of rethrowing, so when it is null a failure
        /// passes silently.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Device description: names, icons, labels, the duration range and the hasTransition,
        /// hasAuto, hasStop and isMinutes flags that decide what gets registered.
        /// </summary>
        SOLNOTECTriStateDevice _device;
        /// <summary>
        /// Owner holding nd, the Properties, Actions and Events dictionaries and the shared Base
        /// helpers; every method here works through it.
        /// </summary>
        ICPLLCOwner _owner;

        internal SOLNOTECTriStateDevice _Device
        {
            get { return this._device; }
            set { this._device = value; }
        }

        internal ICPLLCOwner _Owner
        {
            get { return this._owner; }
            set { this._owner = value; }
        }

        /// <summary>
        /// Only stores the two references; nothing is registered until the establish methods run.
        /// </summary>
        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device)
        {
            try
            {
                this._Device = device;
                this._Owner = owner;
            }
            catch (Exception e)
            {
                onException?.Invoke(@"(Extension) CPLLCSKDeviceTriState  " + this._Device.Name + @"  constructor()", e);
            }
        }
        #endregion

        #region Otherwise

        public void Link()
        {
        }

        /// <summary>
        /// Empty; license state is read from _Owner.isLicensed at each action, stop and UI update
        /// instead.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
        }

        #endregion

        #region Establish
        /// <summary>
        /// Declares the configuration items for this device; all nd calls sit between
        /// beginExtension and endExtension, and endExtension receives func.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  {this._Device.Name}  establishAttributes()  testing {this._Owner.isTesting}  model {this._Device.Model}  id {this._Device.ID}  owner {this._Owner}");

                this._Owner.beginExtension(this._Device);

                this._Owner.nd.addStep("Device");
                // The license item is added only for devices marked as extensions.
                if (this._Device.isExtension) { this._Owner.nd.addLM(this._Device.licenseURL); }
                this._Owner.nd.addScreen(false, true, false);
                this._Owner.nd.addClick(true);
                this._Owner.nd.addTileOnly(false);
                this._Owner.nd.addPinCode("", false);
                this._Owner.nd.addMissingUI(false, true, true, false, true);

                // Both transition times default to 5 and are read back in handleInitialization; a
                // value of 0 later disables the transition for that direction.
                if (this._Device.hasTransition)
                {
                    this._Owner.nd.addNumber("timeTransitionOpen", "Time to Unlock", "Time", 5.ToLong(), true, false);
                    this._Owner.nd.addNumber("timeTransitionClose", "Time to Lock" , "Time", 5.ToLong(), true, false);
                }
                // Offered only when the device supports auto closing; handleHasAuto reads it back
                // into hasAuto.
                if (this._Device.hasAuto)
                {
                    this._Owner.nd.addBoolean("hasDuration", "Duration button show", "auto close option", false, true, false);
                }
                // Offered only when the device supports stop; handleHasStop reads it back into
                // hasStop.
                if (this._Device.hasStop)
                {
                    this._Owner.nd.addBoolean("hasStop", "Stop option show", "show icon stop and title", false, true, false);
                }
                // Stored duration, default 5, in minutes or seconds depending on isMinutes; loaded
                // in handleInitialization and rewritten by the durationSet handlers.
                this._Owner.nd.addData<long>("timeDuration", 5.ToLong());
                this._Owner.nd.addSaveEnabled();
                this._Owner.nd.addSaveState();
                this._Owner.nd.addSavePinCode();

                this._Owner.endExtension(this._Device, func);
            }
            catch (Exception e) { onException?.Invoke(@"(Extension) CPLLCSKDeviceTriState  " + this._Device.Name + @"  establishAttributes()", e); }
        }

        /// <summary>
        /// Creates the properties that the UI and the handlers write; later code looks them up by
        /// name and casts with as, so the generic type chosen here must match those casts or they
        /// yield null.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  {this._Device.Name}  establishProperties()  owner {this._Owner}");

                this._Owner.Base.establishPropertiesMain();
                this._Owner.Base.establishPropertiesPincode();

                // Range property built from the device's min, max and step, bounding the duration
                // value.
                this._Owner.Properties["timeDurationEnum"] = new SOLNOTECProperty<DriverEntityValueRange>(this._Owner.Entity, "timeDurationEnum", null, null, null, null, false, true, false);
                (this._Owner.Properties["timeDurationEnum"] as SOLNOTECProperty<DriverEntityValueRange>).Value
                    = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange(this._Device.min, this._Device.max, this._Device.step);

                // timeDuration takes timeDurationEnum as its third argument, so the range property
                // is created before it.
                this._Owner.Properties["timeDuration"] = new SOLNOTECProperty<long>(this._Owner.Entity, "timeDuration", "timeDurationEnum", null, null, null, false, true, false);
                this._Owner.Properties["infoDuration"] = new SOLNOTECProperty<string>(this._Owner.Entity, "infoDuration", null, null, null, null, false, true, false);

                // Enable flags for the open, close and stop buttons, written by updateUIInitialize
                // and updateUI.
                this._Owner.Properties["isEnableOpen"] = new SOLNOTECProperty<bool>(this._Owner.Entity, "isEnableOpen", null, null, null, null, false, true, false);
                this._Owner.Properties["isEnableClose"] = new SOLNOTECProperty<bool>(this._Owner.Entity, "isEnableClose", null, null, null, null, false, true, false);
                this._Owner.Properties["isEnableStop"] = new SOLNOTECProperty<bool>(this._Owner.Entity, "isEnableStop", null, null, null, null, false, true, false);

                this._Owner.Properties["showClose"] = new SOLNOTECProperty<bool>(this._Owner.Entity, "showClose", null, null, null, null, false, true, false);
                this._Owner.Properties["showAuto"] = new SOLNOTECProperty<bool>(this._Owner.Entity, "showAuto", null, null, null, null, false, true, false);

                this._Owner.Properties["iconOpen"] = new SOLNOTECProperty<string>(this._Owner.Entity, "iconOpen", null, null, null, null, false, true, false);
                this._Owner.Properties["iconStop"] = new SOLNOTECProperty<string>(this._Owner.Entity, "iconStop", null, null, null, null, false, true, false);
                this._Owner.Properties["iconClose"] = new SOLNOTECProperty<string>(this._Owner.Entity, "iconClose", null, null, null, null, false, true, false);
                this._Owner.Properties["infoCloseDuration"] = new SOLNOTECProperty<string>(this._Owner.Entity, "infoCloseDuration", null, null, null, null, false, true, false);
                this._Owner.Properties["labelClose"] = new SOLNOTECProperty<string>(this._Owner.Entity, "labelClose", null, null, null, null, false, true, false);
                this._Owner.Properties["labelStop"] = new SOLNOTECProperty<string>(this._Owner.Entity, "labelStop", null, null, null, null, false, true, false);
                this._Owner.Properties["labelOpen"] = new SOLNOTECProperty<string>(this._Owner.Entity, "labelOpen", null, null, null, null, false, true, false);
            }
            catch (Exception e) { onException?.Invoke(@"(Extension) CPLLCSKDeviceTriState  " + this._Device.Name + @"  establishProperties()", e); }
        }

        /// <summary>
        /// Seconds left in the auto-close countdown; _startTimerDuration sets it and each tick
        /// lowers it by one.
        /// </summary>
        long current;
        private long _current
        {
            get { return this.current; }
            set { this.current = value; }
        }

        /// <summary>
        /// Requested auto-close time in the device unit, minutes or seconds; 0 means no countdown.
        /// </summary>
        long total;
        private long _total
        {
            get { return this.total; }
            set { this.total = value; }
        }

        /// <summary>
        /// Stored default duration used by the showAuto action; set at startup and by the
        /// durationSet handlers.
        /// </summary>
        long timeDuration;
        private long _timeDuration
        {
            get { return this.timeDuration; }
            set { this.timeDuration = value; }
        }

        /// <summary>
        /// True while a transition timer runs; _doAction drops new commands and _startTimerDuration
        /// waits until it is cleared.
        /// </summary>
        bool isExecuting;
        private bool _isExecuting
        {
            get { return this.isExecuting; }
            set { this.isExecuting = value; }
        }

        /// <summary>
        /// True means open; _doAction sets it to the target at its end, so during a transition it
        /// already holds the new state.
        /// </summary>
        bool isCurrent;
        private bool _isCurrent
        {
            get { return this.isCurrent; }
            set { this.isCurrent = value; }
        }

        /// <summary>
        /// Transition lengths read from configuration; 0 skips the transition for that direction,
        /// and the value is cast to int when the timer is built.
        /// </summary>
        long timeTransitionOpen;
        private long _timeTransitionOpen
        {
            get { return this.timeTransitionOpen; }
            set { this.timeTransitionOpen = value; }
        }

        long timeTransitionClose;
        private long _timeTransitionClose
        {
            get { return this.timeTransitionClose; }
            set { this.timeTransitionClose = value; }
        }

        /// <summary>
        /// Single timer reference shared by the transition and the countdown;
        /// _startOpenCloseTransition and _doExecuted dispose it before the next use.
        /// </summary>
        SOLNOTECTimer _timer;
        private SOLNOTECTimer _doTimerExecution
        {
            get { return this._timer; }
            set { this._timer = value; }
        }

        #endregion
        #region Actions, Events, UI, Handlers, Timer

        /// <summary>
        /// Open, close and the UI actions are added once, guarded by a key check. Stop, duration
        /// and the show actions are removed and added again, so a changed hasStop or hasAuto takes
        /// effect on each call.
        /// </summary>
        public void establishActions()
        {
            this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  {this._Device.Name}  establishActions()  owner {this._Owner}");

            // Shared enable/disable and pin-code actions, with isEnableMaster as the enable key.
            this._Owner.Base.establishActionsEnableDisable("isEnableMaster");
            this._Owner.Base.establishActionsPinCode();

            if (!this._Owner.Actions.ContainsKey("open"))
            {
                // Each label joins coverType and the device's open or close text with a space.
                SOLNOTECAction.SQ(this._Owner.Entity, this._Owner.Actions, "open", this._Device.coverType + " " + this._Device.textOpen).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionOpen);
                SOLNOTECAction.SQ(this._Owner.Entity, this._Owner.Actions, "close", this._Device.coverType + " " + this._Device.textClose).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionClose);
            }

            SOLNOTECAction.Remove(this._Owner.Entity, this._Owner.Actions, "stop");
            if (this._Device.hasStop)
            {
                SOLNOTECAction.SQ(this._Owner.Entity, this._Owner.Actions, "stop", this._Device.coverType + " " + this._Device.textStop).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionStop);
            }

            // durationSet is registered whatever hasAuto is, with onActionDurationSet storing the
            // new value.
            SOLNOTECAction.set<long>(this._Owner.Entity, this._Owner.Actions, "durationSet").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionDurationSet);

            SOLNOTECAction.Remove(this._Owner.Entity, this._Owner.Actions, "duration");
            if (this._Device.hasAuto)
            {
                // The parameter is named minutes or seconds according to isMinutes, and
                // onActionDuration reads the value back under the same key.
                SOLNOTECAction.get<long>(this._Owner.Entity, this._Owner.Actions, "duration", this._Device.coverType + " " + this._Device.textOpen + @" "+ this._Device.textClose,
                    (this._Device.isMinutes ? $"minutes" : $"seconds"), (this._Device.isMinutes ? $"minutes" : $"seconds"), null).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionDuration);
            }

            if (!this._Owner.Actions.ContainsKey("open.ui"))
            {
                SOLNOTECAction.UI(this._Owner.Entity, this._Owner.Actions, "open.ui").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionOpenUI);
                SOLNOTECAction.UI(this._Owner.Entity, this._Owner.Actions, "close.ui").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionCloseUI);
                SOLNOTECAction.UI(this._Owner.Entity, this._Owner.Actions, "stop.ui").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionStopUI);
            }

            SOLNOTECAction.Remove(this._Owner.Entity, this._Owner.Actions, "isEnableStop");
            if (this._Device.hasStop)
            {
                SOLNOTECAction.UI(this._Owner.Entity, this._Owner.Actions, "isEnableStop").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionShowStop);
            }

            SOLNOTECAction.Remove(this._Owner.Entity, this._Owner.Actions, "showAuto");
            if (this._Device.hasAuto)
            {
                SOLNOTECAction.UI(this._Owner.Entity, this._Owner.Actions, "showAuto").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionShowAuto);
                // durationSet is set up again here with onActionDurationSetUI, whose body matches
                // onActionDurationSet.
                SOLNOTECAction.set<long>(this._Owner.Entity, this._Owner.Actions, "durationSet").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(onActionDurationSetUI);
            }
        }

        /// <summary>
        /// Stop: ends any running transition or countdown and reports the device as open. After a
        /// stop during an opening transition the auto-close countdown never starts, because the
        /// timer is disposed and _isExecuting is cleared without calling _startTimerDuration.
        /// </summary>
        private void _doExecuted()
        {
            this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  _doExecuted()  isCurrent {this._isCurrent}  owner {this._Owner.isLicensed}  isExecuting {this._isExecuting}");

            // An unlicensed owner ignores stop entirely.
            if (!this._Owner.isLicensed) { return; }

            this._Owner.Events["executed"].Trigger();
            this._doTimerExecution?.Dispose();
            // Stopping always leaves the device marked open, whatever direction was running.
            this._isCurrent = true;
            this._isExecuting = false;
            this._Owner.Base.onUpdate();
        }

        /// <summary>
        /// Command true opens and false closes; time is the auto-close delay in the device unit, 0
        /// for none. Example: a timed open of 2 with isMinutes and a transition of 3 sets _total to
        /// 2 and starts the 3 transition. The countdown is skipped while _isExecuting is true; when
        /// the transition ends a 120-second countdown starts, which finally calls _doAction(false,
        /// 0).
        /// </summary>
        private void _doAction(bool command, long time)
        {
            try
            {
                this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  _doAction()  command {command}  time {time}  enabled {this._Owner.isEnabled}  unlocked {this._Owner.isLicensed}  lock {this._isCurrent}");

                    // Commands are dropped while disabled, unlicensed or mid-transition, so
                    // nothing is queued.
                    if (!this._Owner.isEnabled || this._isExecuting || !this._Owner.isLicensed) { return; }
                    // A command for the state already held does nothing, so a second timed open
                    // while open does not restart a running countdown.
                    if (this._isCurrent == command) { return; }

                this._Owner.Base.timerStart();
                // Stored before the transition starts because _doTransitionExecutionComplete reads
                // it to start the countdown later.
                this._total = time;

                    // _isCurrent still holds the old state here, so the event pairs are chosen
                    // from the command. true means the device is being opened.
                    if (command)
                    {
                        if (this._startOpenCloseTransition(true)) { this._Owner.Events["isCloseOpening"].Trigger(); }
                        else { this._Owner.Events["isOpenClosed"].Trigger(); }
                    }
                    else
                    {
                        if (this._startOpenCloseTransition(false)) { this._Owner.Events["isOpenClosing"].Trigger(); }
                        else { this._Owner.Events["isCloseOpened"].Trigger(); }
                    }

                // Returns at once if a transition has just started; otherwise the countdown starts
                // now.
                this._startTimerDuration();

                // Set last, so during a transition updateUI already shows the target state with
                // the in-progress text.
                this._isCurrent = command;
                // Saves the new state through nd.
                this._Owner.nd.updateSaveState(command);
                this._Owner.Base.onUpdate();
            }
            catch (Exception e) { onException?.Invoke(@"(Extension) CPLLCSKDeviceTriState _doAction()", e); }

        }

        /// <summary>
        /// Returns true only when a transition timer was started. Disposing comes first, so a
        /// manual close while the auto-close countdown runs cancels that countdown even when no
        /// transition follows.
        /// </summary>
        private bool _startOpenCloseTransition (bool cmd)
        {
            this._doTimerExecution?.Dispose();
            if (!this._Device.hasTransition) { return false; }

            // cmd true uses the open time; callers pass true when the device is being opened, so
            // the direction here follows the command. The long setting is cast to int for the timer.
            if (cmd) { if (this._timeTransitionOpen == 0) { return false; } this._doTimerExecution = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(this._doTransitionExecutionComplete), (int)this._timeTransitionOpen, false, false); }
            else { if (this._timeTransitionClose == 0) { return false; } this._doTimerExecution = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(this._doTransitionExecutionComplete), (int)this._timeTransitionClose, false, false); }
            // Marks the transition so _doAction rejects further commands until it completes.
            this._isExecuting = true;
            return this._isExecuting;
        }

        /// <summary>
        /// Starts the countdown only with hasAuto, a nonzero _total and no transition running.
        /// </summary>
        private void _startTimerDuration()
        {
            if (!(this._Device.hasAuto && this._total != 0 && !this._isExecuting)) { return; }

            // Converts to seconds: 2 minutes becomes 120, and 45 seconds stays 45.
            this._current = this._Device.isMinutes ? this._total * 60 : this._total;
            // Replaces the timer reference with the countdown timer, which calls
            // _doCountDownByOneSecond.
            this._doTimerExecution = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(this._doCountDownByOneSecond), 1, true, false);
        }

        /// <summary>
        /// Each tick takes one from _current; starting from 120, ticks 1 to 119 show the remaining
        /// time and the 120th tick closes the device.
        /// </summary>
        private void _doCountDownByOneSecond()
        {
            this._current = this._current - 1;

            if (this._current == 0)
            {
                this._doTimerExecution?.Dispose();
                // Closes through the normal path, so a close transition and the close events still
                // apply; time 0 sets _total to 0, so no new countdown follows.
                this._doAction(false, 0);
            }
            else
            {
                // Remaining seconds formatted as a TimeSpan, so 90 shows as 00:01:30.
                TimeSpan span = TimeSpan.FromSeconds(this._current);
                string info = $"Time is ticking left to after {span}";

                (this._Owner.Properties["labelTitle"] as SOLNOTECProperty<string>).Value = info;
                (this._Owner.Properties["infoTitle"] as SOLNOTECProperty<string>).Value = info;
            }
        }

        /// <summary>
        /// Transition timer callback: clears the busy flag, refreshes the UI, then starts the
        /// countdown if _total asked for one.
        /// </summary>
        private void _doTransitionExecutionComplete() 
        {
            this._isExecuting = false;
            this._Owner.Base.onUpdate();
            this._startTimerDuration();
        }


        /// <summary>
        /// The four state events are created once; executed is removed and recreated on each call,
        /// and it exists only with hasStop.
        /// </summary>
        public void establishEvents()
        {
            this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  establishEvents()");

            this._Owner.Base.establishEventsEnableDisable("isEnableMaster");

            if (!this._Owner.Events.ContainsKey("isOpenClosed"))
            {
                this._Owner.Events["isOpenClosed"] = new SOLNOTECEvent(this._Owner.Entity, "isOpenClosed", this._Device.coverType + " is open", true);
                this._Owner.Events["isCloseOpened"] = new SOLNOTECEvent(this._Owner.Entity, "isCloseOpened", this._Device.coverType + " is close", true);
                this._Owner.Events["isCloseOpening"] = new SOLNOTECEvent(this._Owner.Entity, "isCloseOpening", this._Device.coverType + " is opening", true);
                this._Owner.Events["isOpenClosing"] = new SOLNOTECEvent(this._Owner.Entity, "isOpenClosing", this._Device.coverType + " is closing", true);
            }

            SOLNOTECEvent.Remove(this._Owner.Entity, this._Owner.Events, "executed");

            if (this._Device.hasStop)
            {
                this._Owner.Events["executed"] = new SOLNOTECEvent(this._Owner.Entity, "executed", this._Device.coverType + " execution completed", true);
            }
        }

        /// <summary>
        /// Copies the configured hasDuration item into hasAuto and returns it; establishActions and
        /// updateUI read hasAuto, so the new value reaches them only if this runs before them.
        /// </summary>
        public bool handleHasAuto()
        {
            this._Device.hasAuto = this._Owner.nd.getBool("hasDuration");
            return _Device.hasAuto;
        }

        /// <summary>
        /// Copies the configured hasStop item into the device; establishActions, establishEvents,
        /// updateUIInitialize and onActionStopUI read the flag afterwards.
        /// </summary>
        public bool handleHasStop()
        {
            this._Device.hasStop = this._Owner.nd.getBool("hasStop");
            return _Device.hasStop;
        }

        /// <summary>
        /// Loads the saved settings and last state, then raises isOpenClosed when the saved state
        /// is open and isOpenClosing when it is closed.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  {this._Device.Name}  handleInitialization()");

                // Feeds the stored duration both to the field used by showAuto and to the
                // published property.
                this._timeDuration = this._Owner.nd.getLong("timeDuration");
                (this._Owner.Properties["timeDuration"] as SOLNOTECProperty<long>).Value = this._timeDuration;
                this._Owner.Base.establishEnableDisableState();

                // Without hasTransition the transition times stay 0, and _startOpenCloseTransition
                // also returns early on that flag.
                if (this._Device.hasTransition)
                {
                    this._timeTransitionOpen = this._Owner.nd.getLong("timeTransitionOpen");
                    this._timeTransitionClose = this._Owner.nd.getLong("timeTransitionClose");
                }

                // Restores only the saved state and starts no timer, so a countdown that was
                // running before is not resumed.
                this._isCurrent = this._Owner.nd.getBool("state");
                if (this._isCurrent) { this._Owner.Events["isOpenClosed"].Trigger(); } else { this._Owner.Events["isOpenClosing"].Trigger(); }
            }
            catch (Exception e) { onException?.Invoke(@"(Extension) CPLLCSKDeviceTriState  " + this._Device.Name + @"  handleInitialization()", e); }
        }

        #region UI

        /// <summary>
        /// Writes the static labels and icons in one batch, then marks the owner initialized so
        /// updateUI skips this on later calls.
        /// </summary>
        public void updateUIInitialize()
        {
            this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  {this._Device.Name}  updateUIInitialize()");

            using (var update = this._Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                (this._Owner.Properties["iconClose"] as SOLNOTECProperty<string>).Value = this._Device.iconClose;
                (this._Owner.Properties["labelClose"] as SOLNOTECProperty<string>).Value = this._Device.uiClose;
                (this._Owner.Properties["iconStop"] as SOLNOTECProperty<string>).Value = this._Device.iconStop;
                (this._Owner.Properties["labelStop"] as SOLNOTECProperty<string>).Value = this._Device.uiStop;
                (this._Owner.Properties["isEnableStop"] as SOLNOTECProperty<bool>).Value = this._Device.hasStop;
                (this._Owner.Properties["iconOpen"] as SOLNOTECProperty<string>).Value = this._Device.iconOpen;
                (this._Owner.Properties["labelOpen"] as SOLNOTECProperty<string>).Value = this._Device.uiOpen;

                (this._Owner.Properties["tile2Title"] as SOLNOTECProperty<string>).Value = this._Device.uiTitle;
                (this._Owner.Properties["infoDuration"] as SOLNOTECProperty<string>).Value = this._Device.isMinutes ? $"Set time in minutes" : $"Set time in seconds";
                (this._Owner.Properties["infoCloseDuration"] as SOLNOTECProperty<string>).Value = this._Device.isMinutes ? this._Device.uiAutoMinutes : this._Device.uiAutoSeconds;
            }
            this._Owner.isInitialized = true;
        }

        /// <summary>
        /// Publishes the current state; it returns without changes on an error, while initializing,
        /// or when unlicensed.
        /// </summary>
        public void updateUI()
        {
            this.onConsole?.Invoke($"(Extension) CPLLCSKDeviceTriState  {this._Device.Name}  updateUI()  hasError {this._Owner.Base._hasError}  isInitializing {this._Owner.initializing}  unlocked {this._Owner.isLicensed}  enabled {this._Owner.isEnabled}  title {this._isCurrent}");

            if (this._Owner.Base._hasError || this._Owner.initializing || !this._Owner.isLicensed) { return; }
            if (!this._Owner.isInitialized) { this.updateUIInitialize(); }

            string icon = String.Empty;
            string text = String.Empty;

            // During a transition the spinner icon shows, with text taken from the already stored
            // target: opening shows unlocking..., closing shows locking....
            if (this._isExecuting) { icon = "indeterminatejog"; text = this._isCurrent ? "unlocking..." : "locking..."; }
            else { icon = this._isCurrent ? this._Device.iconOpen : this._Device.iconClose; text = this._isCurrent ? "unlocked" : "locked"; }

            // When disabled, Disabled replaces the state text and a help line is added.
            string info = !this._Owner.isEnabled ? "Disabled" : text;
            string help = !this._Owner.isEnabled ? "Enable the device to operate it" : String.Empty;

            // isEnableOpen and showClose are true only when closed and idle, and isEnableClose
            // only when open and idle, so during a transition neither button is enabled.
            using (var update = this._Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this._Owner.Base.setSections();
                (this._Owner.Properties["labelCurrent"] as SOLNOTECProperty<string>).Value = icon;
                (this._Owner.Properties["infoTitleHelp"] as SOLNOTECProperty<string>).Value = help;
                (this._Owner.Properties["labelTitle"] as SOLNOTECProperty<string>).Value = info;
                (this._Owner.Properties["infoTitle"] as SOLNOTECProperty<string>).Value = info;
                (this._Owner.Properties["isEnableOpen"] as SOLNOTECProperty<bool>).Value = (!this._isCurrent) && !this._isExecuting;
                (this._Owner.Properties["isEnableClose"] as SOLNOTECProperty<bool>).Value = ( this._isCurrent) && !this._isExecuting;
                (this._Owner.Properties["showClose"] as SOLNOTECProperty<bool>).Value =  (!this._isCurrent) && !this._isExecuting;
                (this._Owner.Properties["showAuto"] as SOLNOTECProperty<bool>).Value = this._Device.hasAuto && _Owner.Base.showControls;
            }
        }
        #endregion

        #region Handlers

        /// <summary>
        /// Plain open with no countdown.
        /// </summary>
        private void onActionOpen(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._doAction(true, 0);
        }

        /// <summary>
        /// Plain close; through _doAction it also cancels any running countdown.
        /// </summary>
        private void onActionClose(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._doAction(false, 0);
        }

        /// <summary>
        /// Stops unconditionally, unlike onActionStopUI.
        /// </summary>
        private void onActionStop(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._doExecuted();
        }

        /// <summary>
        /// Reads the value parameter, publishes it and saves it as timeDuration in the
        /// configuration, so it is reloaded by handleInitialization.
        /// </summary>
        private void onActionDurationSet(string id, IDictionary<string,DriverEntityValue> value)
        {
            this._timeDuration = SOLNOTECAction.getLong(value, "value");
            (this._Owner.Properties["timeDuration"] as SOLNOTECProperty<long>).Value = this._timeDuration;
            CPLLCIO.SaveValue(this._Owner.ConfigurationController, "timeDuration", $"{this._timeDuration}");
        }

        /// <summary>
        /// Opens with an auto-close time read from the minutes or seconds parameter that matches
        /// isMinutes.
        /// </summary>
        private void onActionDuration(string id, IDictionary<string, DriverEntityValue> value)
        {
            long time = SOLNOTECAction.getLong(value, this._Device.isMinutes ? "minutes" : "seconds");
            this._doAction(true, time);
        }

        private void onActionOpenUI(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._doAction(true, 0);
        }

        private void onActionCloseUI(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._doAction(false,0);
        }

        /// <summary>
        /// With stop supported and a transition running, this stops; otherwise it toggles, so a
        /// closed, idle device opens.
        /// </summary>
        private void onActionStopUI(string id, IDictionary<string, DriverEntityValue> value)
        {
                if (this._Device.hasStop && this._isExecuting)
                    { this._doExecuted(); }
                else
                    { this._doAction(!this._isCurrent, 0); }
        }

        /// <summary>
        /// Bound to the isEnableStop action and behaves as a stop.
        /// </summary>
        private void onActionShowStop(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._doExecuted();
        }

        /// <summary>
        /// Opens with the stored timeDuration as the auto-close time.
        /// </summary>
        private void onActionShowAuto(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._doAction(true, this._timeDuration);
        }

        /// <summary>
        /// Same store, publish and save as onActionDurationSet; bound to durationSet when hasAuto
        /// is set.
        /// </summary>
        private void onActionDurationSetUI(string id, IDictionary<string, DriverEntityValue> value)
        {
            this._timeDuration = SOLNOTECAction.getLong(value, "value");
            (this._Owner.Properties["timeDuration"] as SOLNOTECProperty<long>).Value = this._timeDuration;
            CPLLCIO.SaveValue(this._Owner.ConfigurationController, "timeDuration", $"{this._timeDuration}");
        }

        #endregion

        #endregion
    }
}
