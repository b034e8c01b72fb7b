/*
 * Presents an HVAC device model through an owner object as a generated UI page combining a PIN
 * code extension and an HVAC control extension, alongside a screen extension and an optional
 * enable/disable extension. The constructor creates the extensions, creating the enable/disable
 * one only when the device has that feature, and most later calls use ?. so an absent extension is
 * skipped. The establish methods register each extension's attributes, properties, actions and
 * events with the owner, and Link attaches logging, links the PIN and HVAC extensions and
 * subscribes to their events. Enable/disable changes rebuild the "ui" property markup through
 * enableDisableUI, while HVAC state changes, PIN lock changes and button presses update the icon,
 * the description and the PIN timer. Dispose releases every extension that exists.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using System;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    // Custom device class for managing HVAC devices within the SDK.
    // Wraps a CPLLCHVACDevice model and provides additional functionality.
    /// </summary>
    public class CPLLCSDKDeviceHVAC : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Console sink; Link passes it to the extensions only while device.isTesting is true.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Error sink that every catch block reports to, tagged with the class, the device name and
        /// the method; Link passes it to the extensions in all modes.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Optional caller hook, run in establishAttributes before endExtension(func).
        /// </summary>
        public Action addAttributes;

        /// <summary>
        // Initializes a new instance of the CPLLCSDKDeviceHVAC class.
        /// </summary>
        /// <param name="owner">Owner Device.</param>
        /// <param name="device">HVAC device model.</param>
        public CPLLCSDKDeviceHVAC(ICPLLCOwner owner, CPLLCHVACDevice device)
        {
            try
            {
                setDevice(device);
                setOwner(owner);

                // Only devices with hasEnableDisable get this extension; when it is absent, Link
                // renders the full UI directly and the ?. calls elsewhere skip it.
                if (getDevice().hasEnableDisable)
                {
                    setEnableDisable(new CPLLCSDKExtensionUIEnableDisable(getOwner()));
                }
                setScreen(new CPLLCSDKExtensionUIScreen(getOwner(), getDevice(), 10));
                setPinCode(new CPLLCSDKExtensionUIPinCode(getOwner(), getDevice(), 20));
                setHvac(new CPLLCSDKExtensionUIHVAC(getOwner(), getDevice(), 100, false));
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][constructor] ", e);
            }
        }

        CPLLCHVACDevice device;
        CPLLCHVACDevice getDevice()
        {
            return device;
        }
        void setDevice(CPLLCHVACDevice b)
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

        CPLLCSDKExtensionUIScreen screen;
        CPLLCSDKExtensionUIScreen getScreen()
        {
            return screen;
        }
        void setScreen(CPLLCSDKExtensionUIScreen b)
        {
            screen = b;
        }

        CPLLCSDKExtensionUIPrompts prompts;
        CPLLCSDKExtensionUIPrompts getPrompts()
        {
            return prompts;
        }
        void setPrompts(CPLLCSDKExtensionUIPrompts b)
        {
            prompts = b;
        }

        CPLLCSDKExtensionUIEnableDisable enableDisable;
        CPLLCSDKExtensionUIEnableDisable getEnableDisable()
        {
            return enableDisable;
        }
        void setEnableDisable(CPLLCSDKExtensionUIEnableDisable b)
        {
            enableDisable = b;
        }


        CPLLCSDKExtensionUIPinCode pinCode;
        CPLLCSDKExtensionUIPinCode getPinCode()
        {
            return pinCode;
        }
        void setPinCode(CPLLCSDKExtensionUIPinCode b)
        {
            pinCode = b;
        }
        CPLLCSDKExtensionUIHVAC hvac;
        CPLLCSDKExtensionUIHVAC getHvac()
        {
            return hvac;
        }
        void setHvac(CPLLCSDKExtensionUIHVAC b)
        {
            hvac = b;
        }
        /// <summary>
        // Clean up resources used by the device upon disposal.
        /// </summary>
        public void Dispose()
        {
            // Each ?. skips an extension that was never created, such as enableDisable when the
            // device lacks that feature.
            getEnableDisable()?.Dispose();
            getScreen()?.Dispose();
            getPrompts()?.Dispose();
            getPinCode()?.Dispose();
            getHvac()?.Dispose();
        }

        bool stateFlag;
        bool getStateFlag()
        {
            return stateFlag;
        }
        void setStateFlag(bool b)
        {
            stateFlag = b;
        }

        /// <summary>
        // Links the device with system resources and initializes properties.
        /// </summary>
        public void Link()
        {
            try
            {
                onConsole?.Invoke(
                    $"[CPLLCSDKDeviceHVAC][{getDevice().Name}][DeviceLink] HVACDevice.Link, Testing: {getDevice().isTesting}, isEnableDisableEnabled: {getEnableDisable()}");

                // With the extension present, the UI is rebuilt only when it raises
                // onStateChanged; without it, the UI is built once here as enabled.
                // enableDisableUI writes "ui", "isEnabled", "publicDescription" and "uiText", so
                // these owner properties must exist before Link runs.
                if (getEnableDisable() != null)
                {
                    if (getDevice().isTesting)
                    {
                        getEnableDisable().onConsole += onConsole;
                    }
                    getEnableDisable().onException += onException;

                    getEnableDisable().onStateChanged += this.enableDisableStateChanged;
                }
                else
                {
                    enableDisableUI(true);
                }

                if (getDevice().isTesting)
                {
                    getScreen().onConsole += onConsole;
                }
                getScreen().onException += onException;

                if (getDevice().isTesting)
                {
                    getPinCode().onConsole += onConsole;
                }
                getPinCode().onException += onException;
                // The PIN extension is linked after its log and error handlers are attached, and
                // its lock and unlock events are subscribed right after.
                getPinCode().Link(getDevice().isTesting);
                getPinCode().onPinLocked += this.pinLocked;
                getPinCode().onPinUnLocked += this.pinUnlocked;

                if (getDevice().isTesting)
                {
                    getHvac().onConsole += onConsole;
                }
                getHvac().onException += onException;
                // Each HVAC button press extends the PIN timer through buttonPressed, and each
                // HVAC state change rewrites the icon and description through hvacStateChanged.
                getHvac().onButtonPressed += this.buttonPressed;
                getHvac().onStateChanged += this.hvacStateChanged;
                getHvac().Link(getDevice().isTesting);
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][DeviceLink] ", e);
            }
        }

        /// <summary>
        // Called when the licensing state is changed.
        /// </summary>
        /// <param name="state">Current licensing state.</param>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)getOwner().Properties["isLicensed"]).Value = state;
        }

        /// <summary>
        // Defines attributes required for the HVAC device.
        /// </summary>
        /// <param name="func">Function to apply configuration item values.</param>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"[CPLLCSDKDeviceHVAC][{getDevice().Name}][establishAttributes] testing: {getOwner().isTesting}, hasAdvPrompts: {getDevice().hasUi}");

                // Registration runs between beginExtension(true) and endExtension(func), and
                // endExtension is the only place func is used.
                getOwner().beginExtension(true);

                getScreen().establishAttributes();

                getPinCode().establishAttributes();

                getHvac().establishAttributes();

                // Enable/disable attributes are keyed "advPrompts" and are registered only when
                // that extension exists.
                getEnableDisable()?.establishAttributes($"advPrompts");

                addAttributes?.Invoke();

                getOwner().endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][establishAttributes] ", e);
            }
        }

        /// <summary>
        // Retrieves attribute information from the system.
        /// </summary>
        public void RetrieveAttributes()
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][retrieveAttributes] ");

            // Each extension reads back its own attribute values; the PIN, screen and
            // enable/disable extensions are skipped when null.
            getPinCode()?.retrieveAttributes();
            getScreen()?.retrieveAttributes();
            getHvac().retrieveAttributes();
            getEnableDisable()?.retrieveAttributes();
        }

        /// <summary>
        // Defines properties related to the HVAC device.
        /// </summary>
        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][establishProperties] ");

                // The base's main properties are set up before the entries added below.
                getOwner().Base.establishPropertiesMain();

                // Creates the "isLicensed" property with Value true; licenseStateChanged later
                // casts and writes this entry, so it must exist before any license change is
                // reported.
                getOwner().Properties["isLicensed"
                    ] = new SOLNOTECProperty<bool>(getOwner().Entity, "isLicensed", null,
                        null, null, null, false, true, false)
                    { Value = true };

                getEnableDisable()?.establishProperties();

                getPinCode()?.establishProperties();

                getHvac()?.establishProperties();
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][establishProperties] ", e);
            }
        }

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
        // Defines actions related to the HVAC device.
        /// </summary>
        public void establishActions()
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][establishActions] ");

            // Enable/disable actions and events use the "enableDisable" key, and the PIN events
            // use "pinCode".
            getEnableDisable()?.establishActions($"enableDisable");
            getPinCode()?.establishActions();
            getHvac()?.establishActions();
        }

        /// <summary>
        // Defines events related to the HVAC device.
        /// </summary>
        public void establishEvents()
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][establishEvents] ");

            getEnableDisable()?.establishEvents($"enableDisable");
            getPinCode()?.establishEvents($"pinCode");
            // HVAC events are registered only when the device has events, while enable/disable and
            // PIN events are registered in every case.
            if (!getDevice().hasEvents)
            {
                return;
            }
            getHvac()?.establishEvents();
        }

        /// <summary>
        // Handles initialization process.
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                // Only logs; no state update or polling is started here.
                onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][handleInitialization] ");
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][handleInitialization] ", e);
            }
        }

        /// <summary>
        // Method for enabling/disabling the device.
        /// </summary>
        /// <param name="state">State boolean.</param>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][enableDisableUI] ");

            // state true gives the full UI, an empty isEnabled value and the HVAC feedback text
            // from getFB(); state false gives an empty page and puts the disabled marker in
            // isEnabled, publicDescription and uiText. Example: enableDisableUI(false) leaves "ui"
            // as a header, an empty "hvac" page and a footer, and all three text properties read
            // CPLLCSDKUIX.disabled.
            string uiValue = state ? uiCreate() : uiEmpty();

            string isEnabled = state ? string.Empty : CPLLCSDKUIX.disabled;
            string useFeedback = state ? getHvac().getFB() : CPLLCSDKUIX.disabled;

            using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)getOwner().Properties["ui"]).Value = uiValue;
                ((SOLNOTECProperty<string>)getOwner().Properties["isEnabled"]).Value = isEnabled;
                ((SOLNOTECProperty<string>)getOwner().Properties["publicDescription"]).Value = useFeedback;
                ((SOLNOTECProperty<string>)getOwner().Properties["uiText"]).Value = useFeedback;
            }
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][ui] value:" + uiValue + "");
        }


        /// <summary>
        // Retrieves UI for the HVAC device.
        /// </summary>
        /// <returns>UI for tp.</returns>
        string uiCreate()
        {
            onConsole?.Invoke(
                $"[CPLLCSDKDeviceHVAC][{getDevice().Name}][uiCreate] isTouchPanel: {getDevice().hasHome}, hasRoom: {getDevice().hasRoom}, hasClick: {getDevice().hasClick}, hasTileOnly: {getDevice().hasTileOnly}, hasPinCode: {getDevice().hasPin}");

            // Markup is built in a fixed order: header, "hvac" page, PIN UI, "controls" group
            // holding the HVAC UI, group end, page end and footer. A null extension's ?. result is
            // null, which string concatenation treats as empty, so its part is left out. The
            // header flags include device.hasPin, which pinLocked and pinUnlocked keep in step
            // with the PIN extension.
            return CPLLCSDKUIX.uiHeader(getDevice().hasHome, getDevice().hasRoom, getDevice().hasClick, getDevice().hasTileOnly, getDevice().hasPin)

                   + CPLLCSDKUIX.uiPageBegin("hvac", true)

                   + getPinCode()?.createUI()
                   + CPLLCSDKUIX.uiControlGroupBegin("controls", 12)

                   + getHvac()?.createUI(15)

                   + CPLLCSDKUIX.uiControlGroupEnd(12)

                   + CPLLCSDKUIX.uiPageEnd()

                   + CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        // Retrieves UI for unavailable state.
        /// </summary>
        /// <returns>UI for tp.</returns>
        string uiEmpty()
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][uiEmpty] ");

            // The header gets only the home and room flags, and the page holds no controls.
            return CPLLCSDKUIX.uiHeader(getDevice().hasHome, getDevice().hasRoom)

                   + CPLLCSDKUIX.uiPageBegin("hvac", true)

                   + CPLLCSDKUIX.uiPageEnd()

                   + CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        // Updates UI on initialization.
        /// </summary>
        public void updateUIInitialize()
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][updateUIInitialize] ");

            using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)getOwner().Properties["uiTitle"]).Value = getDevice().coverType;

                getEnableDisable()?.initializeUI();
                getPinCode()?.initializeUI();

                getHvac()?.initializeUI();
            }
            // Set after the batch; updateUI checks this flag to decide whether to run this method
            // first.
            getOwner().isInitialized = true;
        }

        /// <summary>
        // Updates UI.
        /// </summary>
        public void updateUI()
        {
            try
            {
                onConsole?.Invoke(string.Format(@"[{0}][{1}] Base_hasError: {2}, initializing: {3}, isLicensed: {4}, isEnabled: {5}, isOn: {6}",
                    "CPLLCSDKDeviceHVAC",
                    getDevice().Name,
                    getOwner().Base._hasError,
                    getOwner().initializing,
                    getOwner().isLicensed,
                    getOwner().isEnabled,
                    getDevice().isOn));

                // Nothing is rendered while the base reports an error, the owner is initializing
                // or the owner is unlicensed.
                if (getOwner().Base._hasError || getOwner().initializing || !getOwner().isLicensed)
                {
                    return;
                }

                if (!getOwner().isInitialized)
                {
                    updateUIInitialize();
                }

                onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][updateUI] ");

                // updateDeviceValues runs before the batched refresh, and only for a real device
                // (isDevice).
                if (getDevice().isDevice)
                {
                    getHvac()?.updateDeviceValues();
                }

                using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    getPinCode()?.updateUI(true, true);
                    getHvac()?.updateUI(true, true);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][updateUI] ", e);
            }
        }

        /// <summary>
        // Handles a change of the enable/disable state and refreshes the UI accordingly.
        /// </summary>
        /// <param name="enabled">Enabled state.</param>
        void enableDisableStateChanged(bool enabled)
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][sender] enabled: " + enabled);
            // The state is not stored here; the UI is rebuilt for the new state each time.
            enableDisableUI(enabled);
        }

        /// <summary>
        // Updates the device's PIN state when the PIN is locked.
        /// </summary>
        void pinLocked()
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][sender] Locked");
            // Copies the PIN extension's hasPinCode into device.hasPin, which uiCreate passes to
            // uiHeader.
            getDevice().hasPin = getPinCode().hasPinCode;
        }

        /// <summary>
        // Updates the UI text and the device's PIN state when the PIN is unlocked.
        /// </summary>
        void pinUnlocked()
        {
            // On unlock, uiText is set to the HVAC extension's label, then hasPinCode is copied
            // into device.hasPin as in pinLocked.
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][sender] Unlocked");
            ((SOLNOTECProperty<string>)getOwner().Properties["uiText"]).Value = getHvac().getLabel();
            getDevice().hasPin = getPinCode().hasPinCode;
        }

        /// <summary>
        // Extend timer event when a button is pressed.
        /// </summary>
        void buttonPressed()
        {
            // Each HVAC button press extends the PIN timer; nothing happens when there is no PIN
            // extension.
            getPinCode()?.timerExtend();
        }

        /// <summary>
        // State changed event for the HVAC extension.
        /// </summary>
        /// <param name="icon">Icon value.</param>
        /// <param name="description">Description text.</param>
        void hvacStateChanged(string icon, string description)
        {
            onConsole?.Invoke("[CPLLCSDKDeviceHVAC][" + getDevice().Name + "][sender], isDevice: " + getDevice().isDevice );
            // The three writes share one batch, and publicDescription and uiText both receive the
            // same description.
            using (getOwner().Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)getOwner().Properties["icon"]).Value = icon;
                ((SOLNOTECProperty<string>)getOwner().Properties["publicDescription"]).Value = description;
                ((SOLNOTECProperty<string>)getOwner().Properties["uiText"]).Value = description;
            }
        }
    }
}
