/*
 * Exposes a fan device model through an owner object as a toggle relay, a breeze switch and speed
 * sliders, and keeps the owner's UI properties in step with the fan's on state. The constructor
 * creates the four extensions and subscribes process to the owner's receive queue, so each
 * dequeued toggle either drives the fan or records feedback from it. The establish methods
 * register each extension's attributes, properties, actions and events with the owner, each after
 * the owner's matching begin call. Link then attaches logging to the extensions and renders the
 * UI; updateUIInitialize and updateUI look up owner.Properties entries by key, so those entries
 * must exist by then. Device and owner are set once in the constructor and read by every method,
 * and owner.isInitialized records whether the one-time UI setup has run.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using System;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    // Custom device class for managing Fan devices within the SDK.
    // Wraps a SOLNOTECFanDevice model and provides additional functionality.
    /// </summary>
    public class CPLLCSDKDeviceFan : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Log sink; Link forwards it to the extensions only when the owner is in testing mode.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Error sink that every catch block reports to, tagged with the class, the device name and
        /// the method; Link forwards it to the extensions in all modes.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Optional caller hook, run inside establishAttributes before endExtension receives func.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// All four extensions are created in the constructor regardless of the device's feature
        /// flags; the has* flags decide in Link which of them receive handlers.
        /// </summary>
        CPLLCSDKExtensionSwitch breezeSwitch;
        CPLLCSDKExtensionUISlider<long> speedSlider;
        CPLLCSDKExtensionUISlider<long> breezeSpeedSlider;
        CPLLCSDKExtensionUIRelay relay;

        /// <summary>
        // Initializes a new instance of the CPLLCSDKDeviceFan class.
        /// </summary>
        /// <param name="owner">Owner Device.</param>
        /// <param name="device">Fan device model.</param>
        public CPLLCSDKDeviceFan(ICPLLCOwner owner, SOLNOTECFanDevice device)
        {
            try
            {
                // Device and owner are stored first because every later step, including the catch
                // block, reads them through the getters.
                setDevice(device);
                setOwner(owner);

                // Every toggle the owner's receive queue dequeues is routed to process for as long
                // as this subscription stays in place.
                getOwner().Rx.onDequeued += this.process;
                // The relay gets the device's close and open button markup from CPLLCSDKUIX.
                setRelay(new CPLLCSDKExtensionUIRelay(
                    getOwner(),
                    getDevice(),
                    CPLLCSDKUIX.closeButton(getDevice()),
                    CPLLCSDKUIX.openButton(getDevice()),
                    10,
                    false,
                    false));
                // The switch receives the device's breeze flags and setBreeze as its callback, so
                // changes made through the switch reach the device via setBreeze.
                setBreezeSwitch(new CPLLCSDKExtensionSwitch(
                    getOwner(),
                    "breeze",
                    getDevice().hasBreeze,
                    getDevice().breeze,
                    setBreeze));
                // The slider keys name their entries; the same "setSpeed" key is passed again to
                // initializeUI in updateUIInitialize.
                setSpeedSlider(new CPLLCSDKExtensionUISlider<long>(
                    getOwner(),
                    "setSpeed",
                    string.Empty,
                    20));
                setBreezeSpeedSlider(new CPLLCSDKExtensionUISlider<long>(
                    getOwner(),
                    "breezeSpeed",
                    string.Empty,
                    30));


            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][constructor] ", e);
            }
        }

        CPLLCSDKExtensionSwitch getBreezeSwitch() { return breezeSwitch; }
        void setBreezeSwitch(CPLLCSDKExtensionSwitch b) { breezeSwitch = b; }

        CPLLCSDKExtensionUISlider<long> getSpeedSlider() { return speedSlider; }
        void setSpeedSlider(CPLLCSDKExtensionUISlider<long> b) { speedSlider = b; }

        CPLLCSDKExtensionUISlider<long> getBreezeSpeedSlider() { return breezeSpeedSlider; }
        void setBreezeSpeedSlider(CPLLCSDKExtensionUISlider<long> b) { breezeSpeedSlider = b; }

        CPLLCSDKExtensionUIRelay getRelay() { return relay; }
        void setRelay(CPLLCSDKExtensionUIRelay b) { relay = b; }

        SOLNOTECFanDevice device;
        SOLNOTECFanDevice getDevice()
        {
            return device;
        }
        void setDevice(SOLNOTECFanDevice b)
        {
            device = b;
        }
        ICPLLCOwner owner;
        ICPLLCOwner getOwner()
        {
            return owner;
        }
        void setOwner(ICPLLCOwner b)
        {
            owner = b;
        }

        /// <summary>
        // Links the device with system resources.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][DeviceLink] ");

                // Console output is forwarded only in testing mode, while exceptions are always
                // forwarded, here and for each optional extension below.
                if (getOwner().isTesting)
                {
                    getRelay().onConsole += onConsole;
                }
                getRelay().onException += onException;

                // The breeze switch and both sliders are wired only when the device reports the
                // matching feature; the relay is always wired.
                if (getDevice().hasBreeze)
                {
                    if (getOwner().isTesting)
                    {
                        getBreezeSwitch().onConsole += onConsole;
                    }
                    getBreezeSwitch().onException += onException;
                }
                if (getDevice().hasSetSpeed)
                {
                    if (getOwner().isTesting)
                    {
                        getSpeedSlider().onConsole += onConsole;
                    }
                    getSpeedSlider().onException += onException;
                }
                if (getDevice().hasBreezeSpeed)
                {
                    if (getOwner().isTesting)
                    {
                        getBreezeSpeedSlider().onConsole += onConsole;
                    }
                    getBreezeSpeedSlider().onException += onException;
                }

                    // updateUIInitialize sets owner.isInitialized, so the updateUI call that
                    // follows does not repeat the one-time setup.
                    updateUIInitialize();
                    updateUI();
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][DeviceLink] ", e);
            }
        }

        /// <summary>
        /// Only logs; nothing is read back for the fan.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][retrieveAttributes] ");
        }

        /// <summary>
        // Called when the licensing state is changed.
        /// </summary>
        /// <param name="state">Current licensing state.</param>
        public void licenseStateChanged(bool state)
        {
        }

        /// <summary>
        // Defines attributes related to the fan device.
        /// </summary>
        /// <param name="func">Function to apply configuration item values.</param>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke(string.Format(@"[{0}][{1}] Testing: {2}, Model: {3}, ID: {4}, Owner: {5}",
                    "CPLLCSDKDeviceFan",
                    getDevice().Name,
                    getOwner().isTesting,
                    getDevice().Model,
                    getDevice().ID,
                    getOwner()));

                // The steps below run between beginExtension and endExtension, and endExtension is
                // the only place func is used, so anything addAttributes registers comes before
                // func is applied.
                getOwner().beginExtension(false);

                getOwner().nd.addStep("establishAttributes");


                getOwner().standardPromptsExtension();
                addAttributes?.Invoke();

                getOwner().endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][establishAttributes] ", e);
            }
        }

        /// <summary>
        // Defines properties related to the fan device.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                // Properties are set up after beginProperties: auto-close properties from the
                // owner's base first, then the relay, the breeze switch and the speed slider.
                getOwner().beginProperties(string.Empty);

                getOwner().Base.establishPropertiesAutoClose();

                getRelay().establishProperties();

                getBreezeSwitch().establishSwitchProperties();
                // The device's min, max and step are passed to the slider unchanged.
                getSpeedSlider().establishProperties(
                    getDevice().min,
                    getDevice().max,
                    getDevice().step);
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][establishProperties] ", e);
            }
        }

        long lastValue = 0;
        long getLastValue()
        {
            return lastValue;
        }
        void setLastValue(long b)
        {
            lastValue = b;
        }
        /// <summary>
        /// Holds the units of the last toggle that passed the enabled and licensed check in
        /// process.
        /// </summary>
        long lastUnits = 0;
        long getLastUnits()
        {
            return lastUnits;
        }
        void setLastUnits(long b)
        {
            lastUnits = b;
        }

        SOLNOTECTimer timer;
        SOLNOTECTimer getTimer()
        {
            return timer;
        }
        void setTimer(SOLNOTECTimer b)
        {
            timer = b;
        }
        /// <summary>
        /// Defines actions related to the fan device.
        /// </summary>
        public void establishActions()
        {
            try
            {
                // Actions are registered after beginActions, with the owner's auto-close actions
                // last.
                getOwner().beginActions(string.Empty);

                getRelay().establishActions();

                getOwner().establishActionsFeedback();

                getBreezeSwitch().establishSwitchActions();
                getSpeedSlider().establishActions(true);

                getOwner().establishActionsAutoClose(true);
            }
            catch (Exception e)
            {
                onException?.Invoke("[" + "CPLLCSDKDeviceFan" + "][" + getDevice().Name + "][establishActions] ", e);
            }
        }

        /// <summary>
        // Sets breeze mode for the fan.
        /// </summary>
        /// <param name="boolValue">Breeze mode value.</param>
        /// <returns>Set breeze mode value.</returns>
        bool setBreeze(bool boolValue)
        {
            onConsole?.Invoke($"[CPLLCSDKDeviceFan.setbreeze] boolValue: {boolValue} ");

            // Order: device state first, then the owner's onUpdate, then the switch's on or off
            // event; the value is returned unchanged as the callback's result.
            getDevice().setFanBreeze(boolValue);

            getOwner().Base.onUpdate();
            if (boolValue)
            {
                getBreezeSwitch().switchEventOn();
            }
            else
            {
                getBreezeSwitch().switchEventOff();
            }

            return boolValue;
        }

        /// <summary>
        // Sets fan speed.
        /// </summary>
        /// <param name="speed">Value for speed.</param>
        /// <returns>Set Speed value.</returns>
        long setSpeed(long speed)
        {
            onConsole?.Invoke($"[CPLLCSDKDeviceFan.setSpeed] int16Value: {speed}");

            // The device takes the new speed first, then the speed slider is refreshed and shown
            // only if the device has the set-speed feature.
            getDevice().setFanSpeed(speed);

            getSpeedSlider().updateUI(getDevice().hasSetSpeed, true);

            return speed;
        }

        /// <summary>
        // Sets breeze speed for the fan.
        /// </summary>
        /// <param name="speed">Value for breeze speed.</param>
        /// <returns>Set breeze speed value.</returns>
        long setBreezeSpeed(long speed)
        {
            onConsole?.Invoke($"[CPLLCSDKDeviceFan.breezeSpeed] int16Value: {speed}");

            // The value goes to the device, then the speed slider is refreshed with the same
            // visibility rule as setSpeed.
            getDevice().setFanBreezeSpeed(speed);

            getSpeedSlider().updateUI(getDevice().hasSetSpeed, true);

            return speed;
        }

        /// <summary>
        // Internal method for process.
        /// </summary>
        /// <param name="press">Toggle press model.</param>
        void process(toggle press)
        {
            // The toggle's fields are copied before the try block so the log line and every branch
            // below use one consistent snapshot.
            bool state = press.state;
            long units = press.units;
            bool feedback = press.feedback;

            try
            {
                onConsole?.Invoke(string.Format(@"[{0}][{1}] b: {2}, units: {3}, feedback: {4}, isEnabled: {5}, isLicensed: {6}, isOn: {7}, isDevice: {8}",
                    "CPLLCSDKDeviceFan",
                    getDevice().Name,
                    state,
                    units,
                    feedback,
                    getOwner().isEnabled,
                    getOwner().isLicensed,
                    getDevice().isOn,
                    getDevice().isDevice));

                // Commands are dropped while the owner is disabled or unlicensed, and lastUnits is
                // then left unchanged.
                if (!getOwner().isEnabled || !getOwner().isLicensed)
                {
                    return;
                }

                setLastUnits(units);

                // feedback false means a command to carry out; feedback true means a report of the
                // device's actual state, which the else branch stores directly.
                if (!feedback)
                {
                    // Only a real device (isDevice) is switched on or off; otherwise the command
                    // still starts the timer, may fire events and may update isOn.
                    if (getDevice().isDevice)
                    {
                        onConsole?.Invoke($"[CPLLCSDKDeviceFan.process] Device: {getDevice().Name}, isOn: {getDevice().isOn}");

                        if (state)
                        {
                            getDevice().setFanOn();
                        }
                        else
                        {
                            getDevice().setFanOff();
                        }
                    }

                    // The owner's base timer is started on every accepted command, whether or not
                    // a device was switched.
                    getOwner().Base.timerStart();

                    // Events fire only when the owner has a "feedback" event and the device has
                    // events: a true state triggers "feedback" and then checks auto-close, a false
                    // state triggers "fbackClose".
                    if (getOwner().Events.ContainsKey("feedback") && getDevice().hasEvents)
                    {
                        if (!state)
                        {
                            onConsole?.Invoke($"[CPLLCSDKDeviceFan.process] Device: {getDevice().Name}, isOn: {getDevice().isOn} - Event Opening");
                            getOwner().Events["fbackClose"].Trigger();
                        }
                        else
                        {
                            onConsole?.Invoke($"[CPLLCSDKDeviceFan.process] Device: {getDevice().Name}, isOn: {getDevice().isOn} - Event Closing");
                            getOwner().Events["feedback"].Trigger();
                            getOwner().checkForAutoClose();
                        }
                    }
                    // With useOnlyFeedback set, isOn waits for a later feedback toggle. Example:
                    // state true, feedback false, isDevice true and useOnlyFeedback true call
                    // setFanOn and start the timer, but isOn keeps its old value until a toggle
                    // with feedback true and state true arrives; with useOnlyFeedback false, isOn
                    // becomes true at once.
                    if (!getDevice().useOnlyFeedback)
                    {
                        getDevice().isOn = state;
                        // The new state is saved through owner.nd, then the owner's base is
                        // notified via onUpdate.
                        getOwner().nd.updateSaveState(getDevice().isOn);
                        getOwner().Base.onUpdate();
                    }
                }
                else
                {
                    // A feedback report always sets isOn, saves it and notifies the base, with no
                    // device call, timer or event.
                    getDevice().isOn = state;
                    getOwner().nd.updateSaveState(getDevice().isOn);
                    getOwner().Base.onUpdate();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][process] ", e);
            }
        }


        /// <summary>
        // Defines events related to the fan device.
        /// </summary>
        public void establishEvents()
        {
            try
            {
                // Events are registered after beginEvents for the relay, the breeze switch and the
                // speed slider.
                getOwner().beginEvents(string.Empty);

                getRelay().establishEvents();

                getBreezeSwitch().establishSwitchEvents();

                getSpeedSlider().establishEvents();
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][establishEvents] ", e);
            }
        }

        /// <summary>
        // Handles initialization process.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][handleInitialization] ");

                // The owner's state is updated before polling is started.
                getOwner().updateState();
                getOwner().startPolling();
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][handleInitialization] ", e);
            }
        }

        /// <summary>
        // Initializes the user interface state information.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke(
                "[CPLLCSDKDeviceFan][" + getDevice().Name + "][updateUIInitialize] iconOpen: " + getDevice().iconClose + ", uiOpen: " + getDevice().uiClose);

            onConsole?.Invoke(
                "[CPLLCSDKDeviceFan][" + getDevice().Name + "][updateUIInitialize] iconOpen: " + getDevice().iconOpen + ", uiOpen: " + getDevice().uiOpen);

            // Writes inside the using block are grouped into one batch that ends when the block
            // exits.
            using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)getOwner().Properties["iconClose"]).Value = getDevice().iconClose;
                ((SOLNOTECProperty<string>)getOwner().Properties["iconOpen"]).Value = getDevice().iconOpen;
                ((SOLNOTECProperty<string>)getOwner().Properties["uiTitle"]).Value = getDevice().uiTitle;

                getRelay().initializeUI();
                getBreezeSwitch().initializeUI();
                getSpeedSlider().initializeUI("setSpeed");

                // When the device has auto-close, isMinutes chooses "visible" or "auto" for
                // autoMinutes and the minute or second label for autoClose; without hasAuto
                // neither property is touched.
                if (getDevice().hasAuto)
                {
                    ((SOLNOTECProperty<string>)getOwner().Properties["autoMinutes"]).Value = getDevice().isMinutes ? "visible" : "auto";
                    ((SOLNOTECProperty<string>)getOwner().Properties["autoClose"]).Value = getDevice().isMinutes ? getDevice().uiAutoMinutes : getDevice().uiAutoSeconds;
                }
            }
            // Set after the batch; updateUI checks this flag to decide whether to run this method
            // first.
            getOwner().isInitialized = true;
        }

        /// <summary>
        // Updates the user interface state information.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(string.Format(@"[{0}][{1}] Base_hasError: {2}, initializing: {3}, isLicensed: {4}, isEnabled: {5}, isOn: {6}",
                    "CPLLCSDKDeviceFan",
                    getDevice().Name,
                    getOwner().Base._hasError,
                    getOwner().initializing,
                    getOwner().isLicensed,
                    getOwner().isEnabled,
                    getDevice().isOn));

                // Nothing is rendered while the base reports an error, the owner is initializing
                // or the owner is unlicensed; a disabled owner still renders, only with different
                // text.
                if (getOwner().Base._hasError || getOwner().initializing || !getOwner().isLicensed)
                {
                    return;
                }

                // Runs the one-time setup here if Link has not already done so.
                if (!getOwner().isInitialized)
                {
                    updateUIInitialize();
                }

                onConsole?.Invoke(
                    "[CPLLCSDKDeviceFan][" + getDevice().Name + "][updateUI] uiOpen: " + getDevice().uiCloseFeedback + ", uiOpen: " + getDevice().uiOpenFeedback);

                string iconValue = string.Empty;
                string uiValue = string.Empty;

                // isOn false shows the open icon and open feedback text; isOn true shows the close
                // ones.
                iconValue = !getDevice().isOn ? getDevice().iconOpen : getDevice().iconClose;
                uiValue = !getDevice().isOn ? getDevice().uiOpenFeedback : getDevice().uiCloseFeedback;

                // A disabled owner replaces the description and uiText with CPLLCSDKUIX.disabled
                // and sets isEnabled to the same marker; an enabled owner leaves isEnabled empty.
                // Example: isOn true and isEnabled false give icon iconClose, while
                // publicDescription and uiText both hold the disabled marker.
                string useFeedback = !getOwner().isEnabled ? CPLLCSDKUIX.disabled : uiValue;
                string isEnabled = !getOwner().isEnabled ? CPLLCSDKUIX.disabled : string.Empty;

                using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    getOwner().Base.setSections();
                    ((SOLNOTECProperty<string>)getOwner().Properties["icon"]).Value = iconValue;
                    ((SOLNOTECProperty<string>)getOwner().Properties["isEnabled"]).Value = isEnabled;
                    ((SOLNOTECProperty<string>)getOwner().Properties["publicDescription"]).Value = useFeedback;

                    ((SOLNOTECProperty<string>)getOwner().Properties["uiText"]).Value = useFeedback;

                    getRelay().updateUI(true, true);
                    getBreezeSwitch().updateUI();
                    // The speed slider is shown only when the device has set-speed and the base's
                    // showControls is true.
                    getSpeedSlider().updateUI(getDevice().hasSetSpeed && getOwner().Base.showControls, true);

                    // autoTime is written only when promptAuto is set, while the promptAuto
                    // property is always written: true only when hasAuto and showControls are both
                    // true.
                    if (getDevice().promptAuto)
                    {
                        ((SOLNOTECProperty<long>)getOwner().Properties["autoTime"]).Value = getDevice().autoClose;
                    }
                    ((SOLNOTECProperty<bool>)getOwner().Properties["promptAuto"]).Value = getDevice().hasAuto && getOwner().Base.showControls;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceFan][" + getDevice().Name + "][updateUI] ", e);
            }
        }
    }
}
