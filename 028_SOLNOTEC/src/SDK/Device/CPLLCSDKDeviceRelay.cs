/*
 * Runs one relay device inside a Crestron SDK driver. It declares the entity's configuration
 * attributes, properties, actions and events through the owner, and turns action calls into open
 * and close changes. Every open, close, toggle and delayed action goes through setRecallValue.
 * That method checks enabled and licensed state, flips device.isOn, drives the hardware, fires the
 * matching event and starts or stops the auto countdown. An open with a non-zero length starts a
 * timer whose ticks close the relay when the count runs out. Throughout, isOn true means closed
 * and false means open. establishProperties and establishEvents must run before
 * handleInitialization and updateUI, which cast or look up the entries they create.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Keeps per-device state for the countdown and the stored delay. The owner supplies the
    /// configuration, property, action and event collections that every method shares.
    /// </summary>
    public class CPLLCSDKDeviceRelay : ICPLLCDevice, ICPLLCDeviceExtension
    {
        #region Dependencies
        /// <summary>
        /// Optional sink for diagnostic text. Each call site checks it for null, so leaving it
        /// unset silences logging.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Optional receiver for exceptions caught in the try blocks. When it is unset, those
        /// exceptions are dropped without any output.
        /// </summary>
        public Action<string, Exception> onException;
        #endregion


        #region ICPLLCDevice Implementation

        /// <summary>
        /// Hook that establishAttributes invokes after the UI attributes and before the auto
        /// option, so a caller can add its own attributes at that point.
        /// </summary>
        public Action addAttributes;

        SOLNOTECRelayDevice _device;
        internal SOLNOTECRelayDevice device { get { return _device; } set { _device = value; } }

        ICPLLCOwner _owner;
        internal ICPLLCOwner owner { get { return _owner; } set { _owner = value; } }


        /// <summary>
        /// Stores the owner and device that every later call reaches through the owner and device
        /// properties.
        /// </summary>
        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device)
        {
            try
            {
                this.device = device;
                this.owner = owner;
            }
            catch (Exception ex)
            { if (onException != null) onException(MultiLanguage.Primary["lang9"] + this.device.Name + MultiLanguage.Primary["lang70"], ex); }

        }

        /// <summary>
        /// Link and licenseStateChanged do nothing for this device. License state is read from
        /// owner.isLicensed at each setRecallValue and updateUI call instead.
        /// </summary>
        public void Link()
        {
        }

        public void licenseStateChanged(bool state)
        {
        }


        /// <summary>
        /// Builds the configuration form in a fixed order between owner.beginExtension and
        /// owner.endExtension, and passes func on to endExtension.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                if (onConsole != null)
        onConsole(string.Format(MultiLanguage.Primary["lang72"], 
                    device.Name, 
                    owner.isTesting, 
                    device.Model, 
                    device.ID,
                    owner));

                owner.beginExtension(device);


                owner.nd.addStep(MultiLanguage.Primary["lang82"]);


                // Each flag on the device adds one optional block, and an unset flag leaves that
                // block out.
                if (device.isExtension)
                {
                    owner.nd.addLM(device.URL);
                }
                if (device.hasScreen)
                {
                    owner.nd.addScreen();
                }

                if (device.hasClick)
                {
                    owner.nd.addClick();
                }

                if (device.hasTileOnly)
                {
                    owner.nd.addTileOnly();
                }

                if (device.hasPin)
                {
                    owner.nd.addPinCode();
                }

                owner.nd.addMissingUI(device.defHome, device.defRoom, device.defClick, device.defFeedback, device.defTileOnly);


                if (addAttributes != null)
                    addAttributes();

                // The auto option is a boolean keyed by the localized text lang83. handleHasAuto
                // reads it back with that same key.
                if (device.hasAuto)
                {
                    owner.nd.addBoolean(MultiLanguage.Primary["lang83"],
                        MultiLanguage.Primary["lang84"],
                        MultiLanguage.Primary["lang97"]
                        );
                }



                // Registers numberRecallValue with 5. handleInitialization loads it into
                // recallValueDelay, and setDelay saves over it.
                owner.nd.addData<long>("numberRecallValue", 5L);
                owner.nd.addSaveEnabled();
                owner.nd.addSaveState();
                owner.nd.addSavePinCode();



                owner.endExtension(device, func);
            }
            catch (Exception ex)
            { if (onException != null) onException(MultiLanguage.Primary["lang9"] + this.device.Name + MultiLanguage.Primary["lang106"], ex); }
        }

        public void establishProperties()
        {
            try
            {
                if (onConsole != null) onConsole(string.Format(MultiLanguage.Primary["lang109"], device.Name, owner));

                owner.Base.establishPropertiesMain();
                owner.Base.establishPropertiesPincode();


                // numberDelay holds the device's min, max and step as a range. numberRecallValue
                // is created with "numberDelay" as an extra argument.
                owner.Properties["numberDelay"] = new SOLNOTECProperty<DriverEntityValueRange>(owner.Entity, "numberDelay");
                ((SOLNOTECProperty<DriverEntityValueRange>)owner.Properties["numberDelay"]).Value = new DriverEntityValueRange(device.min, device.max, device.step);

                owner.Properties["numberRecallValue"]   = new SOLNOTECProperty<long>(owner.Entity, "numberRecallValue",
                                                                            "numberDelay");

                owner.Properties["textRecallValue"]     = new SOLNOTECProperty<string>(owner.Entity, "textRecallValue");


                // updateUI refreshes these flags from device.isOn. isPulsing follows isPowerOn.
                owner.Properties["isPowerOn"]           = new SOLNOTECProperty<bool>(owner.Entity, "isPowerOn");
                owner.Properties["isPowerOff"]          = new SOLNOTECProperty<bool>(owner.Entity, "isPowerOff");
                owner.Properties["isAuto"]              = new SOLNOTECProperty<bool>(owner.Entity, "isAuto");
                owner.Properties["isPulsing"]           = new SOLNOTECProperty<bool>(owner.Entity, "isPulsing");
                owner.Properties["RecallValueDelayed"]  = new SOLNOTECProperty<bool>(owner.Entity, "RecallValueDelayed");

                // updateUIInitialize fills these text and icon properties from the device
                // settings.
                owner.Properties["iconOpen"]            = new SOLNOTECProperty<string>(owner.Entity, "iconOpen");
                owner.Properties["uiButton2"]           = new SOLNOTECProperty<string>(owner.Entity, "uiButton2");
                owner.Properties["iconClose"]           = new SOLNOTECProperty<string>(owner.Entity, "iconClose");
                owner.Properties["uiAutoMinutes"]       = new SOLNOTECProperty<string>(owner.Entity, "uiAutoMinutes");
                owner.Properties["uiClose"]             = new SOLNOTECProperty<string>(owner.Entity, "uiClose");
                owner.Properties["uiOpen"]              = new SOLNOTECProperty<string>(owner.Entity, "uiOpen");

            }
            catch (Exception ex)
            { if (onException != null) onException(MultiLanguage.Primary["lang9"] + this.device.Name + MultiLanguage.Primary["lang192"], ex); }
        }

        /// <summary>
        /// Seconds left in the running countdown. autoTimerCountdown lowers it by one per tick.
        /// </summary>
        private long _autoTime;
        private long autoTime { get { return _autoTime; } set { _autoTime = value; } }

        /// <summary>
        /// Countdown length from the last setRecallValue call, in minutes or seconds depending on
        /// device.isMinutes.
        /// </summary>
        private long _autoCount;
        private long autoCount { get { return _autoCount; } set { _autoCount = value; } }

        /// <summary>
        /// Delay used by the RecallValueDelayed action. It is loaded at initialization and replaced
        /// by setDelay.
        /// </summary>
        private long _recallValueDelay;
        private long recallValueDelay { get { return _recallValueDelay; } set { _recallValueDelay = value; } }


        /// <summary>
        /// Current countdown timer. It is disposed when the relay closes or the count ends, and
        /// SetTimer assigns a new one.
        /// </summary>
        SOLNOTECTimer autoTimer;

        /// <summary>
        /// Builds actions only when device.hasActions is set. The ContainsKey checks keep handlers
        /// from being attached twice on repeated calls, while RecallValueThree and
        /// RecallValueDelayed are rebuilt on every call.
        /// </summary>
        public void establishActions()
        {
            if (onConsole != null) onConsole(string.Format("{0}.establishActions(owner: {1})", this.device.Name, owner));

            owner.Base.establishActionsEnableDisable("relay");
            owner.Base.establishActionsPinCode();

            if (device.hasActions)
            {
                if (!owner.Actions.ContainsKey("RecallValueOne"))
                {
                    // RecallValueOne opens and RecallValueTwo closes. The check on RecallValueOne
                    // alone guards both.
                    SOLNOTECAction.SQ(owner.Entity, owner.Actions, "RecallValueOne", device.coverType + MultiLanguage.Primary["lang79"] + device.textOpen).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(SetOpen);
                    SOLNOTECAction.SQ(owner.Entity, owner.Actions, "RecallValueTwo", device.coverType + MultiLanguage.Primary["lang79"] + device.textClose).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(SetClose);
                }

                // Removed first, so the action is gone after auto has been turned off and rebuilt
                // with current labels when auto is on.
                SOLNOTECAction.Remove(owner.Entity, owner.Actions, "RecallValueThree");
                if (device.hasAuto)
                {
                    // The parameter is named with the localized minutes or seconds text, and
                    // SetTimer(string, ...) reads it back under the same name.
                    SOLNOTECAction.@get<Int64>(owner.Entity, owner.Actions, "RecallValueThree", device.coverType + MultiLanguage.Primary["lang79"] + device.textOpen + MultiLanguage.Primary["lang87"] + device.textClose,
                        device.isMinutes ? MultiLanguage.Primary["lang88"] : MultiLanguage.Primary["lang89"],
                        device.isMinutes ? MultiLanguage.Primary["lang88"] : MultiLanguage.Primary["lang89"],
                        null).onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(SetTimer);

                }

                // The UI open, close and toggle actions are added once, guarded by uiRecallOpen.
                if (!owner.Actions.ContainsKey("uiRecallOpen"))
                {
                    SOLNOTECAction.UI(owner.Entity, owner.Actions, "uiRecallOpen").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(SetUIOpen);
                    SOLNOTECAction.UI(owner.Entity, owner.Actions, "uiRecallClose").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(SetUIClose);
                    SOLNOTECAction.UI(owner.Entity, owner.Actions, "uiRecallToggle").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(SetUIToggle);

                }

                if (owner.Actions.ContainsKey("RecallValueDelayed"))
                {
                    SOLNOTECAction.Remove(owner.Entity, owner.Actions, "RecallValueDelayed");
                }

                SOLNOTECAction.UI(owner.Entity, owner.Actions, "RecallValueDelayed").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(SetUITimer);
                // setNumberRecallValue stores the delay that SetUITimer later passes as the
                // countdown length.
                SOLNOTECAction.@set<long>(owner.Entity, owner.Actions, "setNumberRecallValue").onExecuted += new Action<string, IDictionary<string, DriverEntityValue>>(setDelay);

            }

        }

        /// <summary>
        /// Passing false opens the relay, and 0 means no countdown.
        /// </summary>
        private void SetOpen(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            setRecallValue(false, 0);
        }

        /// <summary>
        /// Passing true closes the relay, and setRecallValue disposes any running countdown.
        /// </summary>
        private void SetClose(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            setRecallValue(true, 0);
        }

        /// <summary>
        /// Opens with a countdown of the given length. For example, 10 in minute mode becomes an
        /// autoTime of 600 seconds in SetTimer().
        /// </summary>
        private void SetTimer(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            Int64 value = SOLNOTECAction.getLong(arg2, device.isMinutes ? MultiLanguage.Primary["lang88"] : MultiLanguage.Primary["lang89"]);
            setRecallValue(false, value);
        }

        private void SetUIOpen(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            setRecallValue(false, 0);
        }

        private void SetUIClose(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            setRecallValue(true, 0);
        }

        /// <summary>
        /// Passes the inverse of the current state, so the equal-state check in setRecallValue
        /// never blocks a toggle.
        /// </summary>
        private void SetUIToggle(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            setRecallValue(!device.isOn, 0);
        }

        /// <summary>
        /// The delayed UI action opens the relay. It passes the delay that setDelay stored most
        /// recently as the countdown length.
        /// </summary>
        private void SetUITimer(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            setRecallValue(false, recallValueDelay);
        }

        /// <summary>
        /// Reads the RecallValueDelay parameter, shows it on the property, and saves it as text
        /// under numberRecallValue, the key handleInitialization reads.
        /// </summary>
        private void setDelay(string arg1, IDictionary<string, DriverEntityValue> arg2)
        {
            recallValueDelay = SOLNOTECAction.getLong(arg2, "RecallValueDelay");

            ((SOLNOTECProperty<long>)owner.Properties["numberRecallValue"]).Value = recallValueDelay;
            CPLLCIO.SaveValue(owner.ConfigurationController, "numberRecallValue", string.Format("{0}", recallValueDelay));
        }

        /// <summary>
        /// value true closes and false opens. TimeValue is the countdown length, where 0 means
        /// none.
        /// </summary>
        void setRecallValue(bool value, Int64 TimeValue)
        {
            try
            {
                if (onConsole != null) onConsole(string.Format("{0}.setRecallValue(value: {1}, TimeValue {2}, isEnabled {3}, isLicensed {4}, isOn {5}", this.device.Name, value, TimeValue, owner.isEnabled, owner.isLicensed, device.isOn));

                // A disabled or unlicensed device ignores the request. A request for the state
                // already held also returns early, so events and hardware calls happen only on a
                // real change.
                if (!owner.isEnabled)
                    return;

                if (!owner.isLicensed)
                    return;

                if (device.isOn == value)
                    return;

                // The state flips before the hardware call, so device.isOn already holds the new
                // value when setClose or setOpen runs.
                device.isOn = value;

                // Only a device flagged isDevice gets setClose or setOpen. Otherwise only the
                // state, events and UI change.
                if (device.isDevice)
                {
                    if (onConsole != null) onConsole(string.Format("{0} isDevice {1}", this.device.Name, device.isOn));

                    if (device.isOn)
                        device.setClose();
                    else
                        device.setOpen();
                }

                owner.Base.timerStart();

                // The length is stored before SetTimer runs, since SetTimer reads autoCount
                // and not the argument.
                autoCount = TimeValue;


                // Opening fires recallValueOne and may start the countdown. Closing fires
                // recallValueTwo and disposes a running timer. Each event fires only if
                // establishEvents registered it.
                if (device.isOn == false)
                {
                    if (owner.Events.ContainsKey("recallValueOne")) owner.Events["recallValueOne"].Trigger();
                    SetTimer();


                }
                else
                {
                    if (owner.Events.ContainsKey("recallValueTwo")) owner.Events["recallValueTwo"].Trigger();

                    if (autoTimer != null) autoTimer.Dispose();

                }

                // The saved state and the UI refresh follow every change that passes the checks
                // above.
                owner.nd.updateSaveState(device.isOn);
                owner.Base.onUpdate();
            }
            catch (Exception ex)
            { if (onException != null) onException(MultiLanguage.Primary["lang9"] + this.device.Name + ".setRecallValue", ex); }

        }

        /// <summary>
        /// Starts the countdown for the open state. It only starts when auto is configured and the
        /// requested length is not zero. In minute mode the length becomes seconds, so 5 minutes
        /// gives an autoTime of 300.
        /// </summary>
        void SetTimer()
        {
            if (onConsole != null) onConsole(string.Format("{0}.SetTimer() hasAuto {1} value {2} isMinutes {3} isOn {4}", this.device.Name, device.hasAuto, autoCount, device.isMinutes, device.isOn));

            if (!device.hasAuto)
                return;

            if (autoCount == 0)
                return;

            autoTime = device.isMinutes ? (autoCount * 60) : autoCount;
            // The new timer calls autoTimerCountdown on each tick.
            autoTimer = new SOLNOTECTimer(autoTimerCountdown, 1, true);


        }

        /// <summary>
        /// Each tick takes one off the remaining seconds. When the count reaches zero, or the relay
        /// is no longer open, the timer is disposed before setRecallValue runs, so that call starts
        /// from a timer that is already stopped.
        /// </summary>
        void autoTimerCountdown()
        {

            var _time = autoTime;
            _time--;

            autoTime = _time;

            // With autoTime 3, the ticks give 2, 1 and then 0, and the tick that reaches 0 closes
            // the relay. If the relay was closed another way, the next tick also ends the
            // countdown, and setRecallValue(true, 0) returns early because the state already
            // matches.
            if (autoTime == 0 || device.isOn == true)
            {

                if (autoTimer != null) autoTimer.Dispose();

                setRecallValue(true, 0);

                return;
            }

            // Remaining seconds are shown as a TimeSpan, so 125 formats as 00:02:05.
            TimeSpan t = TimeSpan.FromSeconds(autoTime);
            string textValue = string.Format("{0}", t);

            ((ICPLLCProperty<string>)owner.Properties["uiButton"]).Value = textValue;
            ((ICPLLCProperty<string>)owner.Properties["uiText"]).Value = textValue;

        }

        /// <summary>
        /// Enable and disable events are always set up. The relay events are added only when
        /// hasEvents is set, and only if recallValueOne does not already exist.
        /// </summary>
        public void establishEvents()
        {
            if (onConsole != null) onConsole(string.Format("{0}.establishEvents(owner: {1})", this.device.Name, owner));

            owner.Base.establishEventsEnableDisable("relay");

            if (owner.Events.ContainsKey("recallValueOne"))
                return;

            if (!device.hasEvents) return;

            owner.Events["recallValueOne"] = new SOLNOTECEvent(owner.Entity, "recallValueOne", device.coverType + MultiLanguage.Primary["lang214"] + device.textOpen, true);
            owner.Events["recallValueTwo"] = new SOLNOTECEvent(owner.Entity, "recallValueTwo", device.coverType + MultiLanguage.Primary["lang214"] + device.textClose, true);



        }

        /// <summary>
        /// Reads the auto option with the same lang83 key that establishAttributes used, stores it
        /// on the device and returns it.
        /// </summary>
        public bool handleHasAuto()
        {
            device.hasAuto = owner.nd.getBool(MultiLanguage.Primary["lang83"]);
            return device.hasAuto;
        }


        /// <summary>
        /// Restores the stored delay and the relay state from configuration, then fires the event
        /// that matches the restored state.
        /// </summary>
        public void handleInitialization()
        {

            try
            {

                if (onConsole != null) onConsole(MultiLanguage.Primary["lang9"] + this.device.Name + MultiLanguage.Primary["lang218"]);

                recallValueDelay = owner.nd.getLong("numberRecallValue");

                ((SOLNOTECProperty<long>)owner.Properties["numberRecallValue"]).Value = recallValueDelay;


                owner.Base.establishEnableDisableState();

                // device.isOn is set directly rather than through setRecallValue, so startup makes
                // no hardware call and starts no countdown.
                device.isOn = owner.nd.getBool(MultiLanguage.Primary["lang57"]);

                if (device.isOn)
                {

                    // These lookups need establishEvents to have created both events. Without
                    // them, the lookup throws and the catch below reports it.
                    owner.Events["recallValueTwo"].Trigger();
                }
                else
                {
                    owner.Events["recallValueOne"].Trigger();
                }




            }
            catch (Exception ex)
            { if (onException != null) onException(MultiLanguage.Primary["lang9"] + this.device.Name + MultiLanguage.Primary["lang218"], ex); }

        }

        /// <summary>
        /// Writes the static icon and text settings in one batched update, then marks the owner
        /// initialized so that updateUI skips this step afterwards.
        /// </summary>
        public void updateUIInitialize()
        {
            if (onConsole != null) onConsole(MultiLanguage.Primary["lang9"] + this.device.Name + MultiLanguage.Primary["lang48"]);


            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {

                ((SOLNOTECProperty<string>)owner.Properties["iconClose"]).Value = device.iconClose;
                ((SOLNOTECProperty<string>)owner.Properties["iconOpen"]).Value = device.iconOpen;
                ((SOLNOTECProperty<string>)owner.Properties["uiTitle"]).Value = device.uiTitle;
                ((SOLNOTECProperty<string>)owner.Properties["uiClose"]).Value = device.uiClose;
                ((SOLNOTECProperty<string>)owner.Properties["uiOpen"]).Value = device.uiOpen;

                // The unit label and the auto text follow isMinutes. Without auto, both are left
                // unset.
                if (device.hasAuto)
                {
                    ((SOLNOTECProperty<string>)owner.Properties["textRecallValue"]).Value = device.isMinutes ? MultiLanguage.Primary["lang88"] : MultiLanguage.Primary["lang89"];
                    ((SOLNOTECProperty<string>)owner.Properties["uiAutoMinutes"]).Value = device.isMinutes ? device.uiAutoMinutes : device.uiAutoSeconds;


                }


            }

            owner.isInitialized = true;
        }

        public void updateUI()
        {
            if (onConsole != null) onConsole(string.Format(MultiLanguage.Primary["lang212"], device.Name, owner.Base._hasError, owner.initializing, owner.isLicensed, owner.isEnabled, device.isOn));

            // The UI does not update while in error, while initializing or while unlicensed.
            if (owner.Base._hasError)
            {
                return;
            }


            if (owner.initializing || !owner.isLicensed)
                return;

            if (!owner.isInitialized)
                updateUIInitialize();


            string uiButton = String.Empty;
            string styleText = String.Empty;

            // Open (isOn false) uses iconOpen and uiOpen, and closed uses iconClose and uiClose.
            if (!device.isOn)
            {
                uiButton = device.iconOpen;
            }
            else
            {
                uiButton = device.iconClose;
            }


            if (!device.isOn)
            {
                styleText = device.uiOpen;
            }
            else
            {
                styleText = device.uiClose;
            }

            // When disabled, uiDisabled replaces the text style and iconDisabled sets the icon
            // color. When enabled, the icon color is left empty.
            string uiTextStyle = !owner.isEnabled ? device.uiDisabled : styleText;

            string uiIconColor = !owner.isEnabled ? device.iconDisabled : string.Empty;



            // autoTimerCountdown also writes countdown text into uiButton and uiText. Each
            // updateUI call replaces that text with the style text until the next tick.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                owner.Base.setSections();

                ((SOLNOTECProperty<string>)owner.Properties["textEnabled"]).Value = uiButton;
                ((SOLNOTECProperty<string>)owner.Properties["uiIconColor"]).Value = uiIconColor;

                ((SOLNOTECProperty<string>)owner.Properties["uiButton"]).Value = uiTextStyle;
                ((SOLNOTECProperty<string>)owner.Properties["uiText"]).Value = uiTextStyle;

                ((SOLNOTECProperty<long>)owner.Properties["numberRecallValue"]).Value = recallValueDelay;


                ((SOLNOTECProperty<bool>)owner.Properties["isPowerOn"]).Value = device.isOn;
                ((SOLNOTECProperty<bool>)owner.Properties["isPowerOff"]).Value = !device.isOn;
                ((SOLNOTECProperty<bool>)owner.Properties["isPulsing"]).Value = device.isOn;


                ((SOLNOTECProperty<bool>)owner.Properties["RecallValueDelayed"]).Value = device.hasAuto && owner.Base.showControls;


            };

            // lastTrigger records the event this method last fired, 1 for closed and 2 for open.
            // An event fires here only when the state differs from that record.
            if (!device.hasEvents) return;

            if (device.isOn)
            {
                if (device.lastTrigger != 1)
                {
                    owner.Events["recallValueTwo"].Trigger();
                }

                device.lastTrigger = 1;
            }
            else
            {
                if (device.lastTrigger != 2)
                {
                    owner.Events["recallValueOne"].Trigger();
                }

                device.lastTrigger = 2;
            }

        }


        #endregion

    }
}
