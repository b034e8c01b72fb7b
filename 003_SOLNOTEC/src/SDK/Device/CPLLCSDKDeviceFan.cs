/*
 * Builds and runs the control-system UI for a fan device. The constructor creates one UI extension
 * for each capability the device reports: speed, direction, breeze, and the main, up and down
 * lights. The other methods pass each lifecycle step on to whichever extensions exist. Link
 * connects extension events to handlers that turn user input into device commands, and
 * update/updateUI push device state back into the extensions. Shared values live in the owner's
 * Properties and are written inside batched updates so related values change together. Extensions
 * that were not created stay null, so most calls go through the null-conditional operator.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.Extension.Json;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Works by composition: it keeps no controls of its own and hands each step to the extension
    /// objects below. The device's has* flags decide which of those objects exist.
    /// </summary>
    public class CPLLCSDKDeviceFan : ICPLLCDevice, ICPLLCDeviceExtension
    {
        #region Public Members

        /// <summary>
        /// Sink for diagnostic text. Link adds it to an extension's onConsole only when the
        /// relevant testing flag is set. Adding a delegate copies its current invocation list, so
        /// subscribers must be attached to this field before Link to reach the extensions.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Receives a context string and the caught exception from every try/catch here. Link also
        /// adds it to each extension, so the same copy-at-Link rule as onConsole applies.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Optional hook invoked inside establishAttributes after the built-in extensions and
        /// before owner.endExtension, so anything it adds falls inside the same extension block.
        /// </summary>
        public Action addAttributes;

        #endregion

        #region Private Accessors

        /// <summary>
        /// Stays null when the device has no enable/disable capability; in that case Link shows the
        /// full online UI once and it never switches to the offline page.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable EnableDisable { get; set; }
        private CPLLCSDKExtensionUIScreen Screen { get; set; }
        private CPLLCSDKExtensionUIPinCode PinCode { get; set; }
        /// <summary>
        /// Created only when hasSetSpeed is set. Its range comes from Device.min, max and step in
        /// establishProperties, and Device.min is also passed when its attributes are established.
        /// </summary>
        private CPLLCSDKExtensionUISlider<Int64> SliderSpeed { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ToggleSwitchDirection { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ToggleSwitchBreeze { get; set; }
        private CPLLCSDKExtensionUISlider<Int64> SliderBreezeSpeed { get; set; }
        private CPLLCSDKExtensionUIToggle Toggle { get; set; }
        /// <summary>
        /// For each light group (main, up, down) at most one of the level slider or the on/off
        /// switch is created, chosen by the matching has*Level flag; the other stays null. Both
        /// members of a pair share the same string ID and integer.
        /// </summary>
        private CPLLCSDKExtensionUIToggleSlider<Int64> ToggleSliderLightLevel { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ToggleSwitchLightState { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<Int64> ToggleSliderUpLightLevel { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ToggleSwitchUpLightState { get; set; }
        private CPLLCSDKExtensionUIToggleSlider<Int64> ToggleSliderDownLightLevel { get; set; }
        private CPLLCSDKExtensionUIToggleSwitch ToggleSwitchDownLightState { get; set; }
        /// <summary>
        /// Supplies the capability flags that shape the UI, the state values pushed into the
        /// controls, and the set* methods the event handlers call.
        /// </summary>
        private SOLNOTECFanDevice Device { get; set; }
        /// <summary>
        /// Holds the shared Properties dictionary, the batching tracker and the flags (isTesting,
        /// initializing, isLicensed, isInitialized) that gate the UI methods.
        /// </summary>
        private ICPLLCOwner owner { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Screen, PinCode and Toggle are created whenever no earlier step throws; every other
        /// extension depends on a device flag. The trailing integer differs per control (10 through
        /// 90, with 45 for direction).
        /// </summary>
        public CPLLCSDKDeviceFan(ICPLLCOwner owner, SOLNOTECFanDevice device)
        {
            // If a step throws, the extensions after it are never created. Later calls that use
            // the null-conditional operator then skip them.
            try
            {
                // Get IP Device
                this.Device = device;

                // Get IP Parent
                this.owner = owner;

                // Enable Disable
                if (this.Device.hasEnableDisable) this.EnableDisable = new CPLLCSDKExtensionUIEnableDisable(this.owner);

                // Create Screen
                this.Screen = new CPLLCSDKExtensionUIScreen(this.owner, this.Device, 10);

                // Create Pin Code
                this.PinCode = new CPLLCSDKExtensionUIPinCode(this.owner, this.Device, 20);

                // Create Button Switch
                this.Toggle = new CPLLCSDKExtensionUIToggle(this.owner, this.Device, CPLLCSDKUIX.closeButton(this.Device), CPLLCSDKUIX.openButton(this.Device), 30, false);

                // Create Speed
                if (this.Device.hasSetSpeed) this.SliderSpeed = new CPLLCSDKExtensionUISlider<Int64>(this.owner, SOLNOTECJsonStringIDs.IDsfw, String.Empty, 40);

                // Create Direction
                if (this.Device.hasDirection) this.ToggleSwitchDirection = new CPLLCSDKExtensionUIToggleSwitch(this.owner, SOLNOTECJsonStringIDs.IDsfa, SOLNOTECJsonStringIDs.IDsez, SOLNOTECJsonStringIDs.IDsev, 45);

                // Create Breeze
                if (this.Device.hasBreeze) this.ToggleSwitchBreeze = new CPLLCSDKExtensionUIToggleSwitch(this.owner, SOLNOTECJsonStringIDs.IDsgl, SOLNOTECJsonStringIDs.IDda1, SOLNOTECJsonStringIDs.IDdVD, 50);

                // Create Breeze Speed
                if (device.hasBreezeSpeed) this.SliderBreezeSpeed = new CPLLCSDKExtensionUISlider<Int64>(this.owner, SOLNOTECJsonStringIDs.IDsgj, String.Empty, 60);

                // Create Light
                if (this.Device.hasLight)
                {
                    if (this.Device.hasLightLevel)
                    {
                        // The main, up and down level sliders all pass IDsgh as their second ID.
                        // Only the first ID and the integer tell them apart.
                        this.ToggleSliderLightLevel = new CPLLCSDKExtensionUIToggleSlider<Int64>(this.owner, SOLNOTECJsonStringIDs.IDmyo, SOLNOTECJsonStringIDs.IDsgh, 70);
                    }
                    else
                    {
                        this.ToggleSwitchLightState = new CPLLCSDKExtensionUIToggleSwitch(this.owner, SOLNOTECJsonStringIDs.IDmyo, SOLNOTECJsonStringIDs.IDda1, SOLNOTECJsonStringIDs.IDdVD, 70);
                    }
                }

                // Create UpLight
                if (this.Device.hasUpLight)
                {
                    if (this.Device.hasUpLightLevel)
                    {
                        this.ToggleSliderUpLightLevel = new CPLLCSDKExtensionUIToggleSlider<Int64>(this.owner, SOLNOTECJsonStringIDs.IDsfv, SOLNOTECJsonStringIDs.IDsgh, 80);
                    }
                    else
                    {
                        this.ToggleSwitchUpLightState = new CPLLCSDKExtensionUIToggleSwitch(this.owner, SOLNOTECJsonStringIDs.IDsfv, SOLNOTECJsonStringIDs.IDda1, SOLNOTECJsonStringIDs.IDdVD, 80);
                    }
                }

                // Create DownLight
                if (this.Device.hasDownLight)
                {
                    if (this.Device.hasDownLightLevel)
                    {
                        this.ToggleSliderDownLightLevel = new CPLLCSDKExtensionUIToggleSlider<Int64>(this.owner, SOLNOTECJsonStringIDs.IDsfe, SOLNOTECJsonStringIDs.IDsgh, 90);
                    }
                    else
                    {
                        this.ToggleSwitchDownLightState = new CPLLCSDKExtensionUIToggleSwitch(this.owner, SOLNOTECJsonStringIDs.IDsfe, SOLNOTECJsonStringIDs.IDda1, SOLNOTECJsonStringIDs.IDdVD, 90);
                    }
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.Constructors()", e);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Each call is null-conditional because optional extensions were never created when
            // their capability flag is false.
            this.EnableDisable?.Dispose();
            this.Screen?.Dispose();
            this.PinCode?.Dispose();
            this.Toggle?.Dispose();
            this.ToggleSwitchDirection?.Dispose();
            this.ToggleSwitchBreeze?.Dispose();
            this.SliderSpeed?.Dispose();
            this.SliderBreezeSpeed?.Dispose();
            this.ToggleSliderLightLevel?.Dispose();
            this.ToggleSwitchLightState?.Dispose();
            this.ToggleSliderUpLightLevel?.Dispose();
            this.ToggleSwitchUpLightState?.Dispose();
            this.ToggleSliderDownLightLevel?.Dispose();
            this.ToggleSwitchDownLightState?.Dispose();
        }

        /// <summary>
        /// Link UI
        /// </summary>
        public void Link()
        {
            // Subscribes handlers before seeding values and ends with updateUIInitialize followed
            // by updateUI. By the time updateUI runs, owner.isInitialized is already true, so
            // updateUI does not initialize a second time.
            try
            {
                // Link Event Handlers
                this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()}.{this.Device.Name}.IsDevice - {this.Device.isTesting}");

                // EnableDisable
                if (this.EnableDisable != null)
                {
                    // Console output is forwarded to the enable/disable extension only in testing
                    // mode. Exception reporting is attached either way.
                    if (this.Device.isTesting)
                    {
                        this.EnableDisable.onConsole += this.onConsole;
                    }

                    this.EnableDisable.onException += this.onException;
                    // With an enable/disable extension present, the UI is rebuilt each time that
                    // extension raises onStateChanged, via EnableDisable_onStateEvent and
                    // enableDisableUI.
                    this.EnableDisable.onStateChanged += this.EnableDisable_onStateEvent;
                }
                else
                {
                    // Enable/Disable UI
                    this.enableDisableUI(true);
                }

                // Screen
                if (this.Device.isTesting)
                {
                    this.Screen.onConsole += this.onConsole;
                }

                this.Screen.onException += this.onException;

                // PinCode
                if (this.Device.isTesting)
                {
                    this.PinCode.onConsole += this.onConsole;
                }

                this.PinCode.onException += this.onException;
                // The PIN extension is linked before its lock and unlock events are subscribed.
                // The handlers then keep Device.hasPin and the toggle in step with the PIN state.
                this.PinCode.Link(this.Device.isTesting);
                this.PinCode.onPinLocked += this.PinCode_onPinLocked;
                this.PinCode.onPinUnLocked += this.PinCode_onPinUnlocked;

                // Toggle
                if (this.Device.isTesting)
                {
                    this.Toggle.onConsole += this.onConsole;
                }

                this.Toggle.onException += this.onException;
                this.Toggle.onButtonPressed += this.Toggle_onButtonPressed;
                this.Toggle.onStateChanged += this.Toggle_onValueChanged;
                // The toggle is linked after its handlers are attached and is then seeded with
                // Device.isOn.
                this.Toggle?.Link(this.Device.isTesting);
                this.Toggle?.setValue(this.Device.isOn);

                // Speed
                if (this.Device.hasSetSpeed)
                {
                    // From this block on, console forwarding checks owner.isTesting. The Screen,
                    // PinCode and Toggle blocks above check Device.isTesting instead.
                    if (this.owner.isTesting)
                    {
                        this.SliderSpeed.onConsole += this.onConsole;
                    }
                    this.SliderSpeed.onException += this.onException;
                    this.SliderSpeed.onSliderChanged += this.SliderSpeed_onValueChanged;
                    // Seeds the speed slider with the device's current speed. The direction,
                    // breeze and breeze-speed blocks below seed their controls the same way from
                    // Device.
                    this.SliderSpeed?.setValue(this.Device.speedCurrent);
                }

                // Direction
                if (this.Device.hasDirection)
                {
                    if (this.owner.isTesting)
                    {
                        this.ToggleSwitchDirection.onConsole += this.onConsole;
                    }
                    this.ToggleSwitchDirection.onException += this.onException;
                    this.ToggleSwitchDirection.onStateChanged += this.ToggleSwitchDirection_onValueChanged;
                    this.ToggleSwitchDirection?.setValue(this.Device.speedDirection);
                }

                // Breeze
                if (this.Device.hasBreeze)
                {
                    if (this.owner.isTesting)
                    {
                        this.ToggleSwitchBreeze.onConsole += this.onConsole;
                    }
                    this.ToggleSwitchBreeze.onException += this.onException;
                    this.ToggleSwitchBreeze.onStateChanged += this.ToggleSwitchBreeze_onValueChanged;
                    this.ToggleSwitchBreeze?.setValue(this.Device.breeze);
                }

                // Breeze Speed
                if (Device.hasBreezeSpeed)
                {
                    if (this.owner.isTesting)
                    {
                        this.SliderBreezeSpeed.onConsole += this.onConsole;
                    }
                    this.SliderBreezeSpeed.onException += this.onException;
                    this.SliderBreezeSpeed.onSliderChanged += this.SliderBreezeSpeed_onValueChanged;
                    this.SliderBreezeSpeed?.setValue(this.Device.breezeSpeed);
                }

                // Light
                if (this.Device.hasLight)
                {
                    if (this.Device.hasLightLevel)
                    {
                        // ToggleSliderLight
                        if (this.owner.isTesting)
                        {
                            this.ToggleSliderLightLevel.onConsole += this.onConsole;
                        }
                        this.ToggleSliderLightLevel.onException += this.onException;
                        this.ToggleSliderLightLevel.onSliderChanged += this.ToggleSliderLightLevel_onValueChanged;
                        // The main light slider is set to 100 only when lightIsOn is true;
                        // otherwise Link sets no value. The actual lightBrightness reaches the
                        // slider only through update().
                        if (this.Device.lightIsOn)
                        {
                            this.ToggleSliderLightLevel.setValue(100);
                        }
                    }
                    else
                    {
                        // ToggleSwitchLight
                        if (this.owner.isTesting)
                        {
                            this.ToggleSwitchLightState.onConsole += this.onConsole;
                        }
                        this.ToggleSwitchLightState.onException += this.onException;
                        this.ToggleSwitchLightState.onStateChanged += this.ToggleSwitchLightState_onValueChanged;
                        this.ToggleSwitchLightState.setValue(this.Device.lightIsOn);
                    }
                }

                // UpLight
                if (Device.hasUpLight)
                {
                    if (Device.hasUpLightLevel)
                    {
                        // UpLight
                        if (this.owner.isTesting)
                        {
                            this.ToggleSliderUpLightLevel.onConsole += this.onConsole;
                        }
                        this.ToggleSliderUpLightLevel.onException += this.onException;
                        this.ToggleSliderUpLightLevel.onSliderChanged += this.ToggleSliderUpLightLevel_onValueChanged;
                        // Unlike the main and down sliders, the up-light slider is seeded directly
                        // from upLightBrightness, whatever the on state.
                        this.ToggleSliderUpLightLevel.setValue(Device.upLightBrightness);
                    }
                    else
                    {
                        // UpLight
                        if (this.owner.isTesting)
                        {
                            this.ToggleSwitchUpLightState.onConsole += this.onConsole;
                        }
                        this.ToggleSwitchUpLightState.onException += this.onException;
                        this.ToggleSwitchUpLightState.onStateChanged += this.ToggleSwitchUpLightState_onValueChanged;
                        this.ToggleSwitchUpLightState.setValue(Device.upLightIsOn);
                    }
                }

                // DownLight
                if (Device.hasDownLight)
                {
                    if (Device.hasDownLightLevel)
                    {
                        // DownLight
                        if (this.owner.isTesting)
                        {
                            this.ToggleSliderDownLightLevel.onConsole += this.onConsole;
                        }
                        this.ToggleSliderDownLightLevel.onException += this.onException;
                        this.ToggleSliderDownLightLevel.onSliderChanged += this.ToggleSliderDownLightLevel_onValueChanged;
                        if (this.Device.downLightIsOn)
                        {
                            // Same rule as the main light: 100 when downLightIsOn, no value
                            // otherwise. downLightBrightness is pushed later by update().
                            this.ToggleSliderDownLightLevel.setValue(100);
                        }
                    }
                    else
                    {
                        // DownLight
                        if (this.owner.isTesting)
                        {
                            this.ToggleSwitchDownLightState.onConsole += this.onConsole;
                        }
                        this.ToggleSwitchDownLightState.onException += this.onException;
                        this.ToggleSwitchDownLightState.onStateChanged += this.ToggleSwitchDownLightState_onValueChanged;
                        this.ToggleSwitchDownLightState.setValue(Device.downLightIsOn);
                    }
                }

                // Update UI
                this.updateUIInitialize();
                // Goes through the same guards as any other refresh, so nothing is published while
                // the owner has an error, is initializing or is unlicensed.
                this.updateUI();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.Link()", e);
            }
        }

        /// <summary>
        /// License State Changed
        /// </summary>
        /// <param name="state"></param>
        public void licenseStateChanged(Boolean state)
        {            
        }

        /// <summary>
        /// establish Attributes
        /// </summary>
        /// <param name="func"></param>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                // owner.beginExtension(true) and owner.endExtension(func) bracket the whole
                // method. Every extension attribute and the addAttributes hook must run between
                // them so they are applied to the configuration together.
                this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {this.owner.isTesting} Model: {this.Device.Model.ToString()} ID: {this.Device.ID} {this.owner}");

                // Extensions
                this.owner.beginExtension(true);

                // Create Attributes
                this.Screen?.establishAttributes();
                this.PinCode?.establishAttributes();
                this.Toggle?.establishAttributes();
                this.ToggleSwitchDirection?.establishAttributes();

                // Offline String
                this.EnableDisable?.establishAttributes($"{SOLNOTECJsonStringIDs.IDvmi}");

                // Sliders and Switches
                this.ToggleSwitchBreeze?.establishAttributes();
                // The speed sliders receive their minimum here (Device.min and Device.breezeMin).
                // The toggles and light controls take no argument.
                this.SliderSpeed?.establishAttributes(this.Device.min);
                this.SliderBreezeSpeed?.establishAttributes(Device.breezeMin);
                this.ToggleSliderLightLevel?.establishAttributes();
                this.ToggleSwitchLightState?.establishAttributes();
                this.ToggleSliderUpLightLevel?.establishAttributes();
                this.ToggleSwitchUpLightState?.establishAttributes();
                this.ToggleSliderDownLightLevel?.establishAttributes();
                this.ToggleSwitchDownLightState?.establishAttributes();

                // Additional New Attributes
                this.addAttributes?.Invoke();

                // Extensions
                this.owner.endExtension(func);
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDevicePresence.establishAttributes()", e);
            }
        }

        /// <summary>
        /// Retrieve Attributes
        /// </summary>
        public void RetrieveAttributes()
        {
            // This method has no try/catch, so an exception from any extension goes straight back
            // to the caller.
            this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.RetrieveAttributes()");
            this.PinCode?.retrieveAttributes();
            this.Screen?.retrieveAttributes();
            this.Toggle.retrieveAttributes();
            this.ToggleSwitchDirection?.retrieveAttributes();
            this.SliderSpeed?.retrieveAttributes();
            this.ToggleSwitchBreeze?.retrieveAttributes();
            this.SliderBreezeSpeed?.retrieveAttributes();
            this.EnableDisable?.retrieveAttributes();
            this.ToggleSliderLightLevel?.retrieveAttributes();
            this.ToggleSwitchLightState?.retrieveAttributes();
            this.ToggleSliderUpLightLevel?.retrieveAttributes();
            this.ToggleSwitchUpLightState?.retrieveAttributes();
            this.ToggleSliderDownLightLevel?.retrieveAttributes();
            this.ToggleSwitchDownLightState?.retrieveAttributes();
        }

        /// <summary>
        /// establish Properties
        /// </summary>
        public void establishProperties()
        {
            try
            {
                this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.establishProperties()");

                // UI Properties
                this.owner.Base.establishPropertiesUI();
                // The owner's base UI, main and auto-close properties are set up before any
                // per-extension properties.
                this.owner.Base.establishPropertiesMain();
                this.owner.Base.establishPropertiesAutoClose();
                this.EnableDisable?.establishProperties();
                this.PinCode?.establishProperties();
                this.Toggle?.establishProperties();
                this.ToggleSwitchDirection?.establishProperties();
                this.ToggleSwitchBreeze?.establishProperties();
                // Speed ranges come from the device. For example, min 1, max 4 and step 1 give a
                // slider with the positions 1, 2, 3 and 4.
                this.SliderSpeed?.establishProperties(this.Device.min, this.Device.max, this.Device.step);
                this.SliderBreezeSpeed?.establishProperties(this.Device.breezeMin, this.Device.breezeMax, this.Device.breezeStep);
                // The three light-level sliders always use a fixed 0–100 range in steps of 1,
                // matching the 0 that the level handlers treat as off.
                this.ToggleSliderLightLevel?.establishProperties(0, 100, 1);
                this.ToggleSwitchLightState?.establishProperties();
                this.ToggleSliderUpLightLevel?.establishProperties(0, 100, 1);
                this.ToggleSwitchUpLightState?.establishProperties();
                this.ToggleSliderDownLightLevel?.establishProperties(0, 100, 1);
                this.ToggleSwitchDownLightState?.establishProperties();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.establishProperties()", e);
            }
        }

        /// <summary>
        /// Establish Actions
        /// </summary>
        public void establishActions()
        {
            try
            {
                this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.establishActions()");
                // owner.beginActions must come before the per-extension actions. The
                // enable/disable extension gets its action string ID here, and most sliders and
                // switches are passed true.
                owner.beginActions();
                this.EnableDisable?.establishActions($"{SOLNOTECJsonStringIDs.IDvmj}");
                this.PinCode?.establishActions();
                this.Toggle?.establishActions();
                this.SliderSpeed?.establishActions(true);
                this.ToggleSwitchDirection?.establishActions(true);
                this.ToggleSwitchBreeze?.establishActions();
                this.SliderBreezeSpeed?.establishActions(true);
                this.ToggleSliderLightLevel?.establishActions(true);
                this.ToggleSwitchLightState?.establishActions(true);
                this.ToggleSliderUpLightLevel?.establishActions(true);
                this.ToggleSwitchUpLightState?.establishActions(true);
                this.ToggleSliderDownLightLevel?.establishActions(true);
                this.ToggleSwitchDownLightState?.establishActions(true);
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.establishActions()", e);
            }
        }

        /// <summary>
        /// Establish Events
        /// </summary>
        public void establishEvents()
        {
            try
            {
                this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.establishEvents()");
                // owner.beginEvents opens the events step. The enable/disable and PIN extensions
                // receive string IDs, the rest take no arguments.
                owner.beginEvents();
                this.EnableDisable?.establishEvents($"{SOLNOTECJsonStringIDs.IDvmj}");
                this.PinCode?.establishEvents($"{SOLNOTECJsonStringIDs.IDsja}");
                this.Toggle.establishEvents();
                this.SliderSpeed?.establishEvents();
                this.ToggleSwitchDirection?.establishEvents();
                this.ToggleSwitchBreeze?.establishEvents();
                this.SliderBreezeSpeed?.establishEvents();
                this.ToggleSliderLightLevel?.establishEvents();
                this.ToggleSwitchLightState?.establishEvents();
                this.ToggleSliderUpLightLevel?.establishEvents();
                this.ToggleSwitchUpLightState?.establishEvents();
                this.ToggleSliderDownLightLevel?.establishEvents();
                this.ToggleSwitchDownLightState?.establishEvents();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.establishEvents()", e);
            }
        }

        /// <summary>
        /// Link SignalHandler
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.handleInitialization()");
                // Asks the owner to refresh its state and then start polling, in that order, so
                // the first state is requested before the polling loop begins.
                this.owner.updateState();
                this.owner.startPolling();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.handleInitialization()", e);
            }
        }

        /// <summary>
        /// Enable/Disable UI
        /// </summary>
        /// <param name="state"></param>
        public void enableDisableUI(Boolean state)
        {
            // true builds the full control page, empties the Pages property and takes feedback
            // from the toggle. false builds the empty offline page, sets Pages to the Offline
            // string and sets feedback to Off. No try/catch here, so exceptions return to the
            // caller.
            this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.enableDisableUI()");

            // Create UI
            string ui = state ? this.createUI() : this.createOfflineUI();
            // For example, state false gives ui = createOfflineUI(), offlineString =
            // SOLNOTECJsonPropertyString.Offline and fb = SOLNOTECJsonPropertyString.Off.
            string offlineString = state ? String.Empty : SOLNOTECJsonPropertyString.Offline;

            // Create feedback
            var fb = state ? this.Toggle.getFB() : SOLNOTECJsonPropertyString.Off;

            // Batch Update
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                (owner.Properties[SOLNOTECJsonPropertyString.Ui] as SOLNOTECProperty<String>).Value = ui;
                (owner.Properties[SOLNOTECJsonPropertyString.Pages] as SOLNOTECProperty<String>).Value = offlineString;
                (owner.Properties[SOLNOTECJsonPropertyString.OpenFeedback] as SOLNOTECProperty<String>).Value = fb;
                (owner.Properties[SOLNOTECJsonPropertyString.CloseFeedback] as SOLNOTECProperty<String>).Value = fb;
            }

            this.onConsole?.Invoke($"CPLLCSDKDeviceFan.enableDisableUI(): {ui} {SOLNOTECJsonObjectIDs.IDEvT}");
        }

        /// <summary>
        /// Create the UI
        /// </summary>
        /// <returns></returns>
        private string createUI()
        {
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name} hasHome: {this.Device.hasHome} hasRoom: {this.Device.hasRoom} hasClick: {this.Device.hasClick} isTileOnly: {this.Device.hasTileOnly} hasPin: {this.Device.hasPin}");

            // Concatenating a null string in C# adds nothing, so controls left null by the
            // constructor simply drop out of the page. The breeze toggle and breeze slider are not
            // placed on this page. The toggle is rendered with 15 and every other control with 12.
            return (CPLLCSDKUIX.uiHeader(this.Device.hasHome, this.Device.hasRoom, this.Device.hasClick, this.Device.hasTileOnly, this.Device.hasPin)
                    + CPLLCSDKUIX.uiPageBegin($"{SOLNOTECJsonStringIDs.IDsic}", true)
                        + this.PinCode?.createUI()
                        + CPLLCSDKUIX.uiControlGroupBegin($"{SOLNOTECJsonStringIDs.IDsfc}", 12)
                        + this.Toggle?.createUI(15)
                        + this.SliderSpeed?.createUI(12)
                        + this.ToggleSwitchDirection?.createUI(12)
                        + this.ToggleSliderLightLevel?.createUI(12)
                        + this.ToggleSwitchLightState?.createUI(12)
                        + this.ToggleSliderUpLightLevel?.createUI(12)
                        + this.ToggleSwitchUpLightState?.createUI(12)
                        + this.ToggleSliderDownLightLevel?.createUI(12)
                        + this.ToggleSwitchDownLightState?.createUI(12)
                        + CPLLCSDKUIX.uiControlGroupEnd(12)
                    + CPLLCSDKUIX.uiPageEnd()
                    + CPLLCSDKUIX.uiFooter());
        }

        /// <summary>
        /// Create the Offline UI
        /// </summary>
        /// <returns></returns>
        private string createOfflineUI()
        {
            // The offline page passes only hasHome and hasRoom to the header and holds an empty
            // page body between uiPageBegin and uiPageEnd.
            this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.createOfflineUI()");

            return (CPLLCSDKUIX.uiHeader(this.Device.hasHome, this.Device.hasRoom)
                    + CPLLCSDKUIX.uiPageBegin($"{SOLNOTECJsonStringIDs.IDsic}", true)
                       + CPLLCSDKUIX.uiPageEnd()
                   + CPLLCSDKUIX.uiFooter());
        }

        /// <summary>
        /// Update
        /// </summary>
        public void update()
        {
            try
            {
                // Pushes current device state into each existing control, then runs the guarded
                // updateUI. The breeze toggle and breeze slider are seeded only in Link, not
                // refreshed here.
                this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.update()");
                this.Toggle?.setValue(Device.isOn);
                this.SliderSpeed?.setValue(Device.speedCurrent);
                this.ToggleSwitchDirection?.setValue(this.Device.speedDirection);
                // Here the main light slider receives the real lightBrightness, unlike the 100
                // that Link seeds.
                this.ToggleSliderLightLevel?.setValue(Device.lightBrightness);
                this.ToggleSwitchLightState?.setValue(Device.lightIsOn);
                this.ToggleSliderUpLightLevel?.setValue(Device.upLightBrightness);
                this.ToggleSwitchUpLightState?.setValue(Device.upLightIsOn);
                this.ToggleSliderDownLightLevel?.setValue(Device.downLightBrightness);
                this.ToggleSwitchDownLightState?.setValue(Device.downLightIsOn);
                this.updateUI();
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.update()", e);
            }
        }

        /// <summary>
        /// updateUIInitialize
        /// </summary>
        public void updateUIInitialize()
        {
            // Writes the T18 property and initializes every existing extension in one batch, then
            // marks the owner initialized. The speed, direction and light controls get their
            // string IDs again; the rest take no arguments.
            this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.updateUIInitialize(): {this.Device.iconClose} - {Device.uiClose}");
            this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.updateUIInitialize(): {this.Device.iconOpen} - {Device.uiOpen}");

            // Batch Update
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                (owner.Properties[SOLNOTECJsonPropertyString.T18] as SOLNOTECProperty<String>).Value = Device.coverType;
                this.EnableDisable?.initializeUI();
                this.PinCode?.initializeUI();
                this.Toggle?.initializeUI();
                this.SliderSpeed?.initializeUI($"{SOLNOTECJsonStringIDs.IDsfw}");
                this.ToggleSwitchDirection?.initializeUI($"{SOLNOTECJsonStringIDs.IDsfa}");
                this.ToggleSwitchBreeze?.initializeUI();
                this.SliderBreezeSpeed?.initializeUI($"{SOLNOTECJsonStringIDs.IDsgj}");
                this.ToggleSliderLightLevel?.initializeUI($"{SOLNOTECJsonStringIDs.IDmyo}");
                this.ToggleSwitchLightState?.initializeUI($"{SOLNOTECJsonStringIDs.IDmyo}");
                this.ToggleSliderUpLightLevel?.initializeUI($"{SOLNOTECJsonStringIDs.IDsfv}");
                this.ToggleSwitchUpLightState?.initializeUI($"{SOLNOTECJsonStringIDs.IDsfv}");
                this.ToggleSliderDownLightLevel?.initializeUI($"{SOLNOTECJsonStringIDs.IDsfe}");
                this.ToggleSwitchDownLightState?.initializeUI($"{SOLNOTECJsonStringIDs.IDsfe}");
            }

            // Initialized
            this.owner.isInitialized = true;
        }

        /// <summary>
        /// updateUI
        /// </summary>
        public void updateUI()
        {
            try
            {
                this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}._hasError: {this.owner.Base._hasError} initializing: {this.owner.initializing} isLicensed: {this.owner.isLicensed} isEnabled: {this.owner.isEnabled} isOn: {this.Device.isOn}");

                // Nothing is published while the base reports an error, while the owner is
                // initializing or while it is unlicensed. Calls in that window are dropped rather
                // than queued.
                if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed)
                {
                    return;
                }

                if (!this.owner.isInitialized)
                {
                    // Runs the one-time initialization on demand if updateUI is reached before
                    // Link has done it.
                    updateUIInitialize();
                }

                this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.updateUi() {this.Device.uiCloseFeedback} - {Device.uiOpenFeedback}");

                // Batch Update
                using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    // All control refreshes share one batched update, so their property changes
                    // are published together when the using block ends.
                    this.PinCode?.updateUI();
                    this.Toggle?.updateUI();
                    this.SliderSpeed?.updateUI();
                    this.ToggleSwitchDirection?.updateUI();
                    this.ToggleSwitchBreeze?.updateUI();
                    this.SliderBreezeSpeed?.updateUI();
                    this.ToggleSliderLightLevel?.updateUI();
                    this.ToggleSwitchLightState?.updateUI();
                    this.ToggleSliderUpLightLevel?.updateUI();
                    this.ToggleSwitchUpLightState?.updateUI();
                    this.ToggleSliderDownLightLevel?.updateUI();
                    this.ToggleSwitchDownLightState?.updateUI();
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.updateUi()", e);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// OnlineState Change Event Handler
        /// </summary>
        /// <param name="state"></param>
        private void EnableDisable_onStateEvent(Boolean state)
        {
            // Rebuilds the UI as online or offline to match the reported state. There is no
            // try/catch, so an exception goes back to the enable/disable extension that raised the
            // event.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {state}");
            this.enableDisableUI(state);
        }

        /// <summary>
        /// PinCode_onPinLocked
        /// </summary>
        private void PinCode_onPinLocked()
        {
            // On lock, Device.hasPin is copied from the PIN extension. Only a device without open
            // and close actions has its toggle forced to true before the toggle UI is reset.
            this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.PinCode_onPinLocked()");
            
            // PinCode
            Device.hasPin = PinCode.hasPinCode;

            // Set Value unless Open/Close
            if (!Device.hasClose && !Device.hasOpen) Toggle.Value = true;

            // Resets the toggle's UI after any value change above, so the reset reflects the
            // updated value.
            Toggle?.resetUi();
        }

        /// <summary>
        /// PinCode_onPinUnlocked
        /// </summary>
        private void PinCode_onPinUnlocked()
        {
            // On unlock, CloseFeedback is first set to the toggle's label. The PIN flag is then
            // copied, a device without open and close actions has its toggle forced to false, and
            // the toggle UI is reset.
            this.onConsole?.Invoke($"{this.Device.Name}.CPLLCSDKDeviceFan.PinCode_onPinUnlocked()");

            (owner.Properties[SOLNOTECJsonPropertyString.CloseFeedback] as SOLNOTECProperty<String>).Value = this.Toggle.getLabel();

            // PinCode
            Device.hasPin = PinCode.hasPinCode;

            // Set Value unless Open/Close
            if (!Device.hasClose && !Device.hasOpen) Toggle.Value = false;

            // Reset UI
            Toggle.resetUi();            
        }

        /// <summary>
        /// Toggle_onPressed
        /// </summary>
        private void Toggle_onButtonPressed()
        {
            // Timer Extend
            PinCode?.timerExtend();
        }

        /// <summary>
        /// Toggle_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        /// <param name="label"></param>
        private void Toggle_onValueChanged(String value, String label)
        {            
            // Writes Feedback, OpenFeedback and CloseFeedback in one batch first. The fan is
            // commanded only when Device.isDevice is true, so otherwise only the UI changes.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {this.Device.isDevice}");

            // Batch Update
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                (owner.Properties[SOLNOTECJsonPropertyString.Feedback] as SOLNOTECProperty<String>).Value = value;
                (owner.Properties[SOLNOTECJsonPropertyString.OpenFeedback] as SOLNOTECProperty<String>).Value = label;
                (owner.Properties[SOLNOTECJsonPropertyString.CloseFeedback] as SOLNOTECProperty<String>).Value = label;
            }

            if (Device.isDevice)
            {
                // The on/off choice is read from Toggle.Value, not from the value string passed
                // in. For example, Toggle.Value true leads to setFanOn and false to setFanOff.
                if (Toggle.Value)
                {
                    Device.setFanOn();
                }
                else
                {
                    Device.setFanOff();
                }
            }
        }

        /// <summary>
        /// SliderSpeed_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void SliderSpeed_onValueChanged(Int64 value)
        {            
            // Passes the slider value straight to setFanSpeed. Unlike the direction and light
            // handlers, there is no isDevice check.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value} {this.Device.isDevice}");

            Device.setFanSpeed(value);
        }

        /// <summary>
        /// ToggleSwitchDirection_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSwitchDirection_onValueChanged(Boolean value)
        {
            // The direction command is sent only when Device.isDevice is true. The boolean from
            // the switch is passed through unchanged.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {this.Device.isDevice} {value}");

            if (Device.isDevice)
            {
                Device.setFanDirection(value);
            }
        }

        /// <summary>
        /// ToggleSwitchBreeze_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSwitchBreeze_onValueChanged(Boolean value)
        {
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {this.Device.isDevice}");
        }

        /// <summary>
        /// SliderBreezeSpeed_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void SliderBreezeSpeed_onValueChanged(Int64 value)
        {
            // Passes the breeze-speed slider value directly to setFanBreezeSpeed, with no isDevice
            // check.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value} {this.Device.isDevice}");

            Device.setFanBreezeSpeed(value);
        }

        /// <summary>
        /// ToggleSliderLight_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSliderLightLevel_onValueChanged(Int64 value)
        {
            // A nonzero level turns the light on and 0 turns it off, and the level is sent
            // afterwards in either case. For example, 40 gives setLightOn then setLightLevel(40),
            // and 0 gives setLightOff then setLightLevel(0).
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value}");

            if (Device.isDevice)
            {
                if (value != 0)
                {
                    Device.setLightOn();
                }
                else
                {
                    Device.setLightOff();
                }

                Device.setLightLevel(value);
            }
        }

        /// <summary>
        /// ToggleSwitchLightState_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSwitchLightState_onValueChanged(Boolean value)
        {
            // Switch variant of the main light: true calls setLightOn and false calls setLightOff,
            // with no level sent. It only runs when Device.isDevice is true.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value}");
            
            if (Device.isDevice)
            {
                if (value)
                {
                    Device.setLightOn();
                }
                else
                {
                    Device.setLightOff();
                }
            }
        }

        /// <summary>
        /// ToggleSliderUpLight_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSliderUpLightLevel_onValueChanged(Int64 value)
        {
            // Same rule as the main light slider applied to the up light. For example, 25 gives
            // setLightUpOn then setLightUpLevel(25).
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value}");

            if (Device.isDevice)
            {
                if (value != 0)
                {
                    Device.setLightUpOn();
                }
                else
                {
                    Device.setLightUpOff();
                }

                Device.setLightUpLevel(value);
            }
        }
        /// <summary>
        /// ToggleSwitchUpLightState_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSwitchUpLightState_onValueChanged(Boolean value)
        {
            // Switch variant of the up light: the boolean picks setLightUpOn or setLightUpOff, and
            // only when Device.isDevice is true.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value}");

            if (Device.isDevice)
            {
                if (value)
                {
                    Device.setLightUpOn();
                }
                else
                {
                    Device.setLightUpOff();
                }
            }
        }

        /// <summary>
        /// ToggleSliderDownLight_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSliderDownLightLevel_onValueChanged(Int64 value)
        {
            // Same rule for the down light. For example, 0 gives setLightDownOff followed by
            // setLightDownLevel(0).
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value}");

            if (Device.isDevice)
            {
                if (value != 0)
                {
                    Device.setLightDownOn();
                }
                else
                {
                    Device.setLightDownOff();
                }

                Device.setLightDownLevel(value);
            }
        }

        /// <summary>
        /// ToggleSwitchDownLightState_onValueChanged Event Handler
        /// </summary>
        /// <param name="value"></param>
        private void ToggleSwitchDownLightState_onValueChanged(Boolean value)
        {
            // Switch variant of the down light: the boolean picks setLightDownOn or
            // setLightDownOff, and only when Device.isDevice is true.
            this.onConsole?.Invoke($"{CSPM.ClassName()}.{CSPM.ClassMethod()} {this.Device.Name}.IsDevice - {value}");

            if (Device.isDevice)
            {
                if (value)
                {
                    Device.setLightDownOn();
                }
                else
                {
                    Device.setLightDownOff();
                }
            }
        }
        #endregion
    }
}
