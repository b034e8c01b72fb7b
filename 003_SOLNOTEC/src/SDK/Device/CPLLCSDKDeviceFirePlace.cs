/*
 * Adapts a fireplace device to the owner's UI framework by building control extensions from the
 * device's capability flags and wiring them in both directions. The constructor creates the
 * extensions and leaves a field null when its capability is absent, which is why later calls use
 * ?.; Link then attaches callbacks, seeds each control from device state and loads the UI. The
 * establish methods register attributes, properties, actions and events with the owner between its
 * begin and end calls. update and updateUI push device state into the controls inside batched
 * property updates, and the event handlers turn control changes into device set commands.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// FirePlace Device Base Class
    /// </summary>
    public class CPLLCSDKDeviceFirePlace : ICPLLCDevice, ICPLLCDeviceExtension
    {
        /// <summary>
        /// Diagnostic text sink. Link forwards it into an extension only when the relevant testing
        /// flag is set. Because += copies the delegate held at that moment, a value assigned after
        /// Link reaches only this class's own messages, not the extensions.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Receives a context string naming the device and method, plus the caught exception. Most
        /// public methods here catch and route to it instead of throwing. Link copies the current
        /// value into every extension it links, so assign it before calling Link.
        /// </summary>
        public Action<string, Exception> onException;
        /// <summary>
        /// Invoked inside establishAttributes after the extensions have added their attributes and
        /// before owner.endExtension. A handler can therefore append extra attributes to the same
        /// batch before it is written.
        /// </summary>
        public Action addAttributes;

        /// <summary>
        /// Created only when device.hasEnableDisable is set. When it is null, Link writes the
        /// enabled UI once, instead of waiting for a state change from this extension.
        /// </summary>
        private CPLLCSDKExtensionUIEnableDisable sdkEnableDisable;
        /// <summary>
        /// The screen, pin code and power extensions are created without any capability check.
        /// Several methods below call sdkPower and sdkCode without a null check and depend on that.
        /// </summary>
        private CPLLCSDKExtensionUIScreen sdkScreen;
        private CPLLCSDKExtensionUIPinCode sdkCode;
        private CPLLCSDKExtensionUIToggle sdkPower;
        /// <summary>
        /// Present only when device.hasSetFlame is set. Its slider value goes to
        /// device.setFirePlaceFlame through SDKFlame_onSliderChanged.
        /// </summary>
        private CPLLCSDKExtensionUISlider<long> sdkFlame;
        /// <summary>
        /// Relay extension built around a separate relay device descriptor created in the
        /// constructor, not around the fireplace device. Its title and labels therefore come from
        /// the fan text fields.
        /// </summary>
        private CPLLCSDKExtensionUIRelay     sdkFan;
        /// <summary>
        /// Exists only when both hasFan and hasSetFan are set, because its creation is nested
        /// inside the hasFan block.
        /// </summary>
        private CPLLCSDKExtensionUISlider<long> sdkFanSpeed;
        /// <summary>
        /// Each light channel (main, up, down) uses a pair of fields. When the channel's level flag
        /// is set, the ToggleSlider is created; otherwise the ToggleSwitch (Alt) is. The other
        /// field of the pair stays null, so at most one control per channel appears in the UI.
        /// </summary>
        private CPLLCSDKExtensionUIToggleSlider<long> sdkLight;
        private CPLLCSDKExtensionUIToggleSwitch sdkLightAlt;
        private CPLLCSDKExtensionUIToggleSlider<long> sdkLightUp;
        private CPLLCSDKExtensionUIToggleSwitch sdkLightUpAlt;
        private CPLLCSDKExtensionUIToggleSlider<long> sdkLightDown;
        private CPLLCSDKExtensionUIToggleSwitch sdkLightDownAlt;

        /// <summary>
        /// Source of the capability flags, icons and texts used at construction, and of the current
        /// state read by Link and update. The event handlers call its set methods to send commands.
        /// </summary>
        private SOLNOTECFirePlaceDevice device;
        /// <summary>
        /// Provides the property table, the batched change tracker and the flags (initialized,
        /// initializing, licensed, error, testing) that gate updateUI and console forwarding.
        /// </summary>
        private ICPLLCOwner owner;

        /// <summary>
        /// Initialize new FirePlace Device Extension
        /// </summary>
        /// <param name="device">SOLNOTEC Device</param>
        public CPLLCSDKDeviceFirePlace(ICPLLCOwner owner, SOLNOTECFirePlaceDevice device)
        {
            // An exception from any extension constructor stops the steps after it. The fields
            // assigned later then stay null, and later methods skip them through their ?. calls.
            try
            {
                // Both fields are set before any extension is built, because every extension below
                // receives owner and most also receive device.
                this.device = device;

                this.owner = owner;

                //Control Group Enabled (Parent Group)
                //----------------------------------------------------------
                if (this.device.hasEnableDisable)
                    this.sdkEnableDisable = new CPLLCSDKExtensionUIEnableDisable(owner);
                //----------------------------------------------------------

                //Control Group Main
                //----------------------------------------------------------
                // Power Screen Swith
                // Copy in use from base
                this.sdkScreen = new CPLLCSDKExtensionUIScreen(
                    owner,
                    this.device,
                    10);

                // Power Pin Swith
                // Copy in use from base
                this.sdkCode = new CPLLCSDKExtensionUIPinCode(
                    this.owner,
                    this.device,
                    20);

                // Power Toggle
                // Open / Close Switch
                this.sdkPower = new CPLLCSDKExtensionUIToggle(
                    owner,
                    this.device,
                    CPLLCSDKUIX.closeButton(this.device),
                    CPLLCSDKUIX.openButton(this.device),
                    30,
                    false);

                // The flame slider is built with the device's flame icon and an empty label.
                // Unlike the light sliders, it shows no switch text.
                if (this.device.hasSetFlame)
                    this.sdkFlame = new CPLLCSDKExtensionUISlider<long>(
                        this.owner,
                        this.device.iconFlame,
                        String.Empty,
                        35);

                // The standard close and open buttons are fetched for the device, then their icon,
                // text, uiText and action flags are overwritten with fan values. The relay
                // therefore shows fan off and fan on instead of close and open.
                if (this.device.hasFan)
                {
                    // The close side represents the fan-off state and uses iconFanOff with
                    // uiSwitchFan1 as both its text and its UI text.
                    CPLLCSDKUIXButton closeButton= CPLLCSDKUIX.closeButton(this.device);
                    closeButton.icon = this.device.iconFanOff;
                    closeButton.text = this.device.uiSwitchFan1;
                    closeButton.uiText = this.device.uiSwitchFan1;
                    closeButton.active = true;
                    closeButton.hasAction = true;

                    // The open side represents the fan-on state and uses iconFanOn with
                    // uiSwitchFan2 for both text fields.
                    CPLLCSDKUIXButton openButton= CPLLCSDKUIX.openButton(this.device);
                    openButton.icon = this.device.iconFanOn;
                    openButton.text = this.device.uiSwitchFan2;
                    openButton.active = true;
                    openButton.hasAction = true;
                    openButton.uiText = this.device.uiSwitchFan2;

                    // A standalone relay descriptor carries only the fan title, used as both
                    // coverType and uiTitle, with actions enabled and promptFields off. It stands
                    // in for the device argument of the relay extension, so the relay reads these
                    // values rather than the fireplace's.
                    SOLNOTECRelayDevice fanDevice = new SOLNOTECRelayDevice()
                    {
                        coverType = this.device.uiFan,
                        uiTitle = this.device.uiFan,
                        hasActions = true,
                        promptFields = false
                    };

                    // The fan relay receives the descriptor above and the two re-labelled buttons
                    // in close-then-open order.
                    this.sdkFan = new CPLLCSDKExtensionUIRelay(
                        this.owner,
                        fanDevice,
                        closeButton,
                        openButton,
                        40,
                        false,
                        false);

                    // Checked only inside the hasFan block, so a device with hasSetFan but without
                    // hasFan gets no speed slider.
                    if (this.device.hasSetFan)
                        this.sdkFanSpeed = new CPLLCSDKExtensionUISlider<long>(
                            this.owner,
                            this.device.iconFanSpeed,
                            String.Empty,
                            45);
                }

                // For the main light, a level-capable device gets a slider labelled uiSwitchLight,
                // and any other device gets an on/off switch using iconLightOff and iconLightOn.
                // Here device and this.device refer to the same object.
                if (this.device.hasLight)
                {
                    // The branch decides which field of the main-light pair is filled; exactly one
                    // of sdkLight and sdkLightAlt is created when hasLight is set.
                    if (this.device.hasLightLevel)
                        this.sdkLight = new CPLLCSDKExtensionUIToggleSlider<long>(
                            this.owner,
                            this.device.iconLight,
                            this.device.uiSwitchLight,
                            70);
                    else
                        this.sdkLightAlt = new CPLLCSDKExtensionUIToggleSwitch(
                            this.owner,
                            this.device.iconLight,
                            device.iconLightOff,
                            device.iconLightOn,
                            75);
                }

                // The up light follows the same slider-or-switch rule, keyed on hasUpLightLevel.
                // It reuses the main light's uiSwitchLight label and off/on icons and differs only
                // in iconUpLight.
                if (this.device.hasUpLight)
                {
                    if (this.device.hasUpLightLevel)
                        this.sdkLightUp = new CPLLCSDKExtensionUIToggleSlider<long>(
                            this.owner,
                            this.device.iconUpLight,
                            this.device.uiSwitchLight,
                            80);
                    else
                        this.sdkLightUpAlt = new CPLLCSDKExtensionUIToggleSwitch(
                            this.owner,
                            this.device.iconUpLight,
                            device.iconLightOff,
                            device.iconLightOn,
                            85);
                }

                // The down light follows the same rule, keyed on hasDownLightLevel. It also reuses
                // uiSwitchLight and the shared off/on icons, with iconDownLight as its main icon.
                if (this.device.hasDownLight)
                {
                    if (this.device.hasDownLightLevel)
                        this.sdkLightDown = new CPLLCSDKExtensionUIToggleSlider<long>(
                            this.owner,
                            this.device.iconDownLight,
                            this.device.uiSwitchLight,
                            90);
                    else
                        this.sdkLightDownAlt = new CPLLCSDKExtensionUIToggleSwitch(
                            this.owner,
                            this.device.iconDownLight,
                            device.iconLightOff,
                            device.iconLightOn,
                            95);
                }
                //----------------------------------------------------------
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-Construct", ex);
            }
        }

        /// <summary>
        /// Disposes the extensions, skipping through ?. any that were never created for this
        /// device.
        /// </summary>
        public void Dispose()
        {
            this.sdkEnableDisable?.Dispose();
            this.sdkScreen?.Dispose();
            this.sdkCode?.Dispose();
            this.sdkPower?.Dispose();
            this.sdkFan?.Dispose();
            this.sdkFanSpeed?.Dispose();
            this.sdkLight?.Dispose();
            this.sdkLightAlt?.Dispose();
            this.sdkLightUp?.Dispose();
            this.sdkLightUpAlt?.Dispose();
            this.sdkLightDown?.Dispose();
            this.sdkLightDownAlt?.Dispose();
        }

        /// <summary>
        /// Link Extension with Extension
        /// </summary>
        public void Link()
        {
            // Link subscribes handlers, seeds each control from device state, and finally loads
            // the UI. An exception part-way leaves the later extensions unlinked and skips the UI
            // load, then reports through onException.
            try
            {
                this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-Link");

                //Enable / Disable
                //----------------------------------------------------------
                if (this.sdkEnableDisable != null)
                {
                    // Console forwarding for this extension depends on device.isTesting.
                    // Exceptions are forwarded in every case.
                    if (this.device.isTesting) this.sdkEnableDisable.onConsole += this.onConsole;
                    this.sdkEnableDisable.onException += this.onException;
                    // Every enable/disable state change is turned into a full rewrite of the UI
                    // properties by enableDisableUI.
                    this.sdkEnableDisable.onStateChanged += this.SDKEnableDisableOnonStateChanged;
                }
                else
                {
                    // Without an enable/disable extension, the device counts as enabled. The full
                    // device UI and power feedback are written once here, before the other
                    // extensions are linked.
                    this.enableDisableUI(true);
                }
                //----------------------------------------------------------

                //Extensions
                //----------------------------------------------------------
                // Link UI Screen Swith
                if (this.device.isTesting) this.sdkScreen.onConsole += this.onConsole;
                // The screen extension gets only console and exception forwarding. It has no Link
                // call and no state handlers here.
                this.sdkScreen.onException += this.onException;

                // Link UI Code Swith
                if (this.device.isTesting) this.sdkCode.onConsole += this.onConsole;
                this.sdkCode.onException += this.onException;
                // The pin-code extension is linked before its lock and unlock handlers are
                // attached. Any lock event raised during its own Link therefore does not reach
                // this class.
                this.sdkCode.Link(this.device.isTesting);
                // Lock and unlock both copy the pin flag to the device and reset the power
                // control's UI. See SDKCode_onPinLocked and SDKCode_onPinUnLocked.
                this.sdkCode.onPinLocked += this.SDKCode_onPinLocked;
                this.sdkCode.onPinUnLocked += this.SDKCode_onPinUnLocked;

                // Link UI Open/Close Global Switch
                if (this.device.isTesting) this.sdkPower.onConsole += this.onConsole;
                this.sdkPower.onException += this.onException;
                // The handlers are attached before Link and setValue. Any event those two calls
                // raise already reaches SDKPower_onStateChanged, which can update feedback
                // properties and send a power command.
                this.sdkPower.onButtonPressed += this.SDKPower_onButtonPressed;
                this.sdkPower.onStateChanged += this.SDKPower_onStateChanged;
                this.sdkPower.Link(this.device.isTesting);
                // Seeds the power toggle with the device's current on state.
                this.sdkPower.setValue(this.device.isOn);

                // Link UI Slider
                if (this.device.hasSetFlame)
                {
                    if (this.owner.isTesting) this.sdkFlame.onConsole += this.onConsole;
                    this.sdkFlame.onException += this.onException;
                    this.sdkFlame.onSliderChanged += this.SDKFlame_onSliderChanged;
                    // Seeds the flame slider with device.currentFlame. Its change handler is
                    // already attached at this point.
                    this.sdkFlame.setValue(this.device.currentFlame);
                }

                // Fan wiring mirrors the power toggle: handlers first, then Link, then the current
                // fanIsOn value. The speed slider follows only when hasSetFan is set.
                if (this.device.hasFan)
                {
                    // Link UI Relay Open/Close Fan
                    if (this.owner.isTesting) this.sdkFan.onConsole += this.onConsole;
                    this.sdkFan.onException += this.onException;
                    this.sdkFan.onStateChanged += this.SDKFan_onStateChanged;
                    this.sdkFan.Link(this.owner.isTesting);
                    this.sdkFan.setValue(this.device.fanIsOn);


                    // Link UI Slider for Speed
                    if (this.device.hasSetFan)
                    {
                        if (this.owner.isTesting) this.sdkFanSpeed.onConsole += this.onConsole;
                        this.sdkFanSpeed.onException += this.onException;
                        this.sdkFanSpeed.onSliderChanged += this.SDKFanSpeed_onSliderChanged;
                        // Seeds the speed slider from currentFanSpeed after its handler is
                        // attached.
                        this.sdkFanSpeed.setValue(this.device.currentFanSpeed);
                    }
                }

                // For a level-capable main light, the slider is set to 100 only when lightIsOn is
                // true; when the light is off, no value is set here. For example, a light that is
                // on at brightness 40 shows 100 until update() writes lightBrightness.
                if (this.device.hasLight)
                {
                    if (this.device.hasLightLevel)
                    {
                        // Link UI Slider Toggle
                        if (this.owner.isTesting) this.sdkLight.onConsole += this.onConsole;
                        this.sdkLight.onException += this.onException;
                        this.sdkLight.onSliderChanged += this.SDKLight_onSliderChanged;

                        if (this.device.lightIsOn)
                            this.sdkLight.setValue(100);
                    }
                    else
                    {
                        // Link UI Toggle
                        if (this.owner.isTesting) this.sdkLightAlt.onConsole += this.onConsole;
                        this.sdkLightAlt.onException += this.onException;
                        this.sdkLightAlt.onStateChanged += this.SDKLightAlt_onStateChanged; ;
                        // For a switch-only main light, the toggle is seeded directly from
                        // lightIsOn.
                        this.sdkLightAlt.setValue(this.device.lightIsOn);
                    }
                }

                if (this.device.hasUpLight)
                {
                    if (this.device.hasUpLightLevel)
                    {
                        // Link UI Slider Toggle
                        if (this.owner.isTesting) this.sdkLightUp.onConsole += this.onConsole;
                        this.sdkLightUp.onException += this.onException;
                        this.sdkLightUp.onSliderChanged += this.SDKLightUp_onSliderChanged;
                        // Unlike the main and down lights, the up-light slider is seeded with the
                        // actual upLightBrightness value.
                        this.sdkLightUp.setValue(this.device.upLightBrightness);
                    }
                    else
                    {
                        // Link UI Toggle
                        if (this.owner.isTesting) this.sdkLightUpAlt.onConsole += this.onConsole;
                        this.sdkLightUpAlt.onException += this.onException;
                        this.sdkLightUpAlt.onStateChanged += this.SDKLightUpAlt_onStateChanged; ;
                        // For a switch-only up light, the toggle is seeded from upLightIsOn.
                        this.sdkLightUpAlt.setValue(this.device.upLightIsOn);
                    }
                }

                if (this.device.hasDownLight)
                {
                    if (this.device.hasDownLightLevel)
                    {
                        // Link UI Slider Toggle
                        if (this.owner.isTesting) this.sdkLightDown.onConsole += this.onConsole;
                        this.sdkLightDown.onException += this.onException;
                        this.sdkLightDown.onSliderChanged += this.SDKLightDown_onSliderChanged;

                        // The down-light slider follows the main light's rule: it is set to 100
                        // when downLightIsOn is true and left unset otherwise.
                        if (this.device.downLightIsOn)
                            this.sdkLightDown.setValue(100);
                    }
                    else
                    {
                        // Link UI Toggle
                        if (this.owner.isTesting) this.sdkLightDownAlt.onConsole += this.onConsole;
                        this.sdkLightDownAlt.onException += this.onException;
                        this.sdkLightDownAlt.onStateChanged += this.SDKLightDownAlt_onStateChanged; ;
                        // For a switch-only down light, the toggle is seeded from downLightIsOn.
                        this.sdkLightDownAlt.setValue(this.device.downLightIsOn);
                    }
                }
                //----------------------------------------------------------

                // Load UI.
                //----------------------------------------------------------
                this.updateUIInitialize();
                // updateUIInitialize runs first and sets owner.isInitialized, so updateUI does not
                // initialize a second time. updateUI still returns without writing when the owner
                // reports an error, is initializing, or is unlicensed.
                this.updateUI();
                //----------------------------------------------------------
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-Link", ex);
            }
        }
        
        /// <summary>
        /// License State Changed
        /// </summary>
        /// <param name="state">Boolean</param>
        public void licenseStateChanged(bool state)
        {

        }

        /// <summary>
        /// Establish EISC Attributes
        /// </summary>
        /// <param name="func">Subscriber Value</param>
        public void establishAttributes(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            // Registration is bracketed by owner.beginExtension and owner.endExtension(func). If
            // an extension throws, endExtension is skipped and func is not called with the
            // attributes.
            try
            {
                this.onConsole?.Invoke(
                    String.Format(
                    "Entity(Device) '{0}' -> Device: {1}-'{2}' ModelID: {3} -> ID: {4}",
                    "CPLLCSDKDeviceFirePlace." +
                    "establishAttributes(func)",
                    this.device.Name,
                    this.owner.isTesting,
                    this.device.Model,
                    this.device.ID,
                    this.owner));

                // Prepare Attribute for extension
                this.owner.beginExtension(
                    true,
                    false);

                //Extension
                //----------------------------------------------------------
                // Power
                this.sdkScreen?.establishAttributes();
                // The pin-code and power extensions register next. The enable/disable extension
                // registers after them, with an empty name argument.
                this.sdkCode?.establishAttributes();
                this.sdkPower?.establishAttributes();

                //Enable / Disable
                this.sdkEnableDisable?.establishAttributes(String.Empty);

                // The flame and fan-speed sliders receive the device's configured minimum,
                // flameMin and fanMin, as their argument. The other extensions take no argument
                // here.
                this.sdkFlame?.establishAttributes(device.flameMin);
                this.sdkFan?.establishAttributes();
                this.sdkFanSpeed?.establishAttributes(this.device.fanMin);

                // Light
                this.sdkLight?.establishAttributes();
                // The light controls register last, and the null half of each slider-or-switch
                // pair is skipped.
                this.sdkLightAlt?.establishAttributes();
                this.sdkLightUp?.establishAttributes();
                this.sdkLightUpAlt?.establishAttributes();
                this.sdkLightDown?.establishAttributes();
                this.sdkLightDownAlt?.establishAttributes();
                //----------------------------------------------------------

                this.addAttributes?.Invoke();

                // Write Attributes for extension
                this.owner.endExtension(func);
            }
            catch (Exception ex)
            {
                // Failures during attribute registration are reported with the method name in the
                // context string.
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-establishAttributes", ex);
            }
        }

        /// <summary>
        /// Attributes has been updated. Ready to retrieve data.
        /// </summary>
        public void RetrieveAttributes()
        {
            // This method has no try/catch, so an exception from an extension reaches the caller
            // and stops the extensions after it.
            this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-RetrieveAttributes");

            //Extension
            //----------------------------------------------------------
            // Power
            this.sdkCode?.retrieveAttributes();
            this.sdkScreen?.retrieveAttributes();
            // Called without ?., so this step depends on the constructor having created sdkPower.
            this.sdkPower.retrieveAttributes();
            // The remaining extensions read back their values in turn; absent ones are skipped.
            this.sdkFlame?.retrieveAttributes();
            this.sdkFan?.retrieveAttributes();
            this.sdkFanSpeed?.retrieveAttributes();


            // Light
            this.sdkEnableDisable?.retrieveAttributes();
            // The enable/disable extension reads its attributes before the light controls.
            this.sdkLight?.retrieveAttributes();
            this.sdkLightAlt?.retrieveAttributes();
            this.sdkLightUp?.retrieveAttributes();
            this.sdkLightUpAlt?.retrieveAttributes();
            this.sdkLightDown?.retrieveAttributes();
            this.sdkLightDownAlt?.retrieveAttributes();
            //Extension
            //----------------------------------------------------------
        }

        /// <summary>
        /// Establish Properties
        /// </summary>
        public void establishProperties()
        {
            // The owner's default UI, main-screen and auto-close properties are added before any
            // extension properties.
            try
            {
                this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-establishProperties");

                // Add Default Properties:
                // CoverType / Class, Enabled, and Connected
                this.owner.Base.establishPropertiesUI();

                // Add Main Screen
                this.owner.Base.establishPropertiesMain();

                // Adding Auto Close Screen
                this.owner.Base.establishPropertiesAutoClose();

                //Enable / Disable
                //----------------------------------------------------------
                this.sdkEnableDisable?.establishProperties();
                //----------------------------------------------------------

                //Extension
                //----------------------------------------------------------
                // Power
                this.sdkCode?.establishProperties();
                // The power and pin-code extensions add their properties with no range arguments.
                this.sdkPower?.establishProperties();
                // The flame slider's range and step come from the device, as flameMin, flameMax
                // and flameStep.
                this.sdkFlame?.establishProperties(
                    device.flameMin,
                    device.flameMax,
                    device.flameStep);

                // The fan relay adds its properties; the speed slider then takes its range from
                // fanMin, fanMax and fanStep.
                this.sdkFan?.establishProperties();
                // For example, with a fan minimum of 1, a maximum of 5 and a step of 1, the slider
                // offers the values 1 through 5.
                this.sdkFanSpeed?.establishProperties(
                    device.fanMin,
                    device.fanMax,
                    device.fanStep);

                // Light
                this.sdkLight?.establishProperties(
                    0L,
                    100L,
                    1L);
                // Every light slider uses a fixed 0 to 100 range with step 1, the same scale as
                // the 100 that Link writes for a lit light. The switch variants take no range.
                this.sdkLightAlt?.establishProperties();

                this.sdkLightUp?.establishProperties(
                    0L,
                    100L,
                    1L);
                // The up-light switch adds its properties without a range.
                this.sdkLightUpAlt?.establishProperties();

                this.sdkLightDown?.establishProperties(
                    0L,
                    100L,
                    1L);
                // The down-light switch adds its properties without a range.
                this.sdkLightDownAlt?.establishProperties();
                //Extension
                //----------------------------------------------------------
            }
            catch (Exception ex)
            {
                // Failures during property registration are reported here.
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-establishProperties", ex);
            }
        }

        /// <summary>
        /// Establish Actions
        /// </summary>
        public void establishActions()
        {
            try
            {
                // Action registration starts with owner.beginActions and an empty method name. The
                // extensions then add their own actions after it.
                this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-establishActions");

                // Use Default Starting Method Name
                this.owner.beginActions(
                    String.Empty);

                //Enable / Disable
                //----------------------------------------------------------
                this.sdkEnableDisable?.establishActions(String.Empty);
                //----------------------------------------------------------

                //Extension
                //----------------------------------------------------------
                // Power
                this.sdkCode?.establishActions();
                // The power and pin-code extensions register their actions without arguments,
                // followed by the slider and switch extensions with true.
                this.sdkPower?.establishActions();
                this.sdkFlame?.establishActions(
                    true);

                // The fan relay registers without arguments, and the speed slider with true.
                this.sdkFan?.establishActions();
                this.sdkFanSpeed?.establishActions(
                    true);

                // Light
                this.sdkLight?.establishActions(
                    true);
                // All light variants register with true; the null half of each pair is skipped.
                this.sdkLightAlt?.establishActions(
                    true);

                this.sdkLightUp?.establishActions(
                    true);
                this.sdkLightUpAlt?.establishActions(
                    true);

                this.sdkLightDown?.establishActions(
                    true);
                this.sdkLightDownAlt?.establishActions(
                    true);

                this.sdkLight?.establishActions(
                    true);
                this.sdkLightAlt?.establishActions(
                    true);
                //Extension
                //----------------------------------------------------------
            }
            catch (Exception ex)
            {
                // Failures during action registration are reported here.
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-establishActions", ex);
            }
        }

        /// <summary>
        /// Establish Events
        /// </summary>
        public void establishEvents()
        {
            try
            {
                // Event registration is bracketed by owner.beginEvents with an empty name, like
                // the actions.
                this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-establishEvents");

                // Use Default Starting Method Name
                this.owner.beginEvents(
                    String.Empty);

                //Enable / Disable
                //----------------------------------------------------------
                this.sdkEnableDisable?.establishEvents(String.Empty);
                //----------------------------------------------------------


                //Extension
                //----------------------------------------------------------
                // Power
                this.sdkCode?.establishEvents(String.Empty);
                // Called without ?., so this step depends on sdkPower existing. The other
                // extensions are optional.
                this.sdkPower.establishEvents();
                this.sdkFlame?.establishEvents();

                // The fan relay and speed slider register their events when present.
                this.sdkFan?.establishEvents();
                this.sdkFanSpeed?.establishEvents();

                // Light
                this.sdkLight?.establishEvents();
                // Each light pair contributes events only from its non-null half.
                this.sdkLightAlt?.establishEvents();

                this.sdkLightUp?.establishEvents();
                this.sdkLightUpAlt?.establishEvents();

                this.sdkLightDown?.establishEvents();
                this.sdkLightDownAlt?.establishEvents();
                //Extension
                //----------------------------------------------------------
            }
            catch (Exception ex)
            {
                // Failures during event registration are reported here.
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-establishEvents", ex);
            }
        }

        /// <summary>
        /// Device Initialization
        /// </summary>
        public void handleInitialization()
        {
            try
            {
                // The owner's state is refreshed before polling starts, so polling begins from the
                // updated state.
                this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-handleInitialization");

                //Initialize Device
                this.owner.updateState();

                //Run Polling for Extension
                this.owner.startPolling();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-handleInitialization", ex);
            }
        }

        /// <summary>
        /// Run Enable/Disable over UI
        /// </summary>
        /// <param name="state"></param>
        public void enableDisableUI(bool state)
        {
            // For state true, the full control markup is written with an empty cover status, and
            // the power extension's feedback is used for both CoverCurFeedback and CoverType. For
            // state false, the disabled markup, uiClosed and uiDisabledType are written instead.
            this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-enableDisableUI");

            // Builds the full markup when enabled and the empty-page markup when disabled.
            string updateUI = state ? this.uiDevice() : this.uiDisabled();

            string coverStatus = state ? String.Empty : this.device.uiClosed;

            // Reads the power feedback only on the enabled path, so a disabled device does not
            // touch sdkPower here.
            string fb = state ? this.sdkPower.getFB() : this.device.uiDisabledType;

            // The four property writes share one batch, so they are applied together.
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {

                this.owner.Properties[this.owner.Base.PropertyNames.UpdateUI].Value = updateUI;
                this.owner.Properties[this.owner.Base.PropertyNames.CoverStatus].Value = coverStatus;
                this.owner.Properties[this.owner.Base.PropertyNames.CoverCurFeedback].Value = fb;
                this.owner.Properties[this.owner.Base.PropertyNames.CoverType].Value = fb;
            }

            // Logged after the batch is disposed, with the property name in brackets.
            this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace-enableDisableUI-Device-Set Data (UpdateUI): " + updateUI + "-[" + this.owner.Base.PropertyNames.UpdateUI + "]");
        }
        
        #region Update UI
        /// <summary>
        /// UI than represent Online / Enable
        /// </summary>
        /// <returns>String</returns>
        private String uiDevice()
        {
            // Logs the header flags passed to uiHeader below.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> " +
                    "Device: '{1}' " +
                    "'HasHome': {2} " +
                    "'HasRoom': {3} " +
                    "'HasClick': {4} " +
                    "'HasTileOnly': {5} " +
                    "'HasPin': {6} ",
                    "uiDevice()",
                    this.device.Name,
                    this.device.hasHome,
                    this.device.hasRoom,
                    this.device.hasClick,
                    this.device.hasTileOnly,
                    this.device.hasPin));

            // Concatenates header, page, pin-code section, main control group and footer into one
            // markup string. An absent extension's ?. call yields null, which string concatenation
            // treats as empty. A device without a fan therefore adds nothing for sdkFan or
            // sdkFanSpeed, and the remaining controls stay in their fixed order.
            return CPLLCSDKUIX.uiHeader(
                this.device.hasHome,
                this.device.hasRoom,
                this.device.hasClick,
                this.device.hasTileOnly,
                this.device.hasPin) +

                CPLLCSDKUIX.uiPageBegin(
                    this.device.uiOverview,
                    true) +

                    // Pin Code
                    this.sdkCode?.createUI() +

                    // Ctrl: Main
                    CPLLCSDKUIX.uiControlGroupBegin(
                        this.device.uiGroupMain,
                        12) +

                    this.sdkPower?.createUI(
                        15) +
                    this.sdkFlame?.createUI(
                        12,
                        true,
                        false) +
                    this.sdkFan?.createUI(
                        15) +
                    this.sdkFanSpeed?.createUI(
                        12,
                        false,
                        false) +
                    this.sdkLight?.createUI(
                        12) +
                    this.sdkLightAlt?.createUI(
                        12) +
                    this.sdkLightUp?.createUI(
                        12) +
                    this.sdkLightUpAlt?.createUI(
                        12) +
                    this.sdkLightDown?.createUI(
                        12) +
                    this.sdkLightDownAlt?.createUI(
                        12) +

                    CPLLCSDKUIX.uiControlGroupEnd(
                        12) +

                CPLLCSDKUIX.uiPageEnd() +
                CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// UI than represent Offline / Disable
        /// </summary>
        /// <returns>String</returns>
        private String uiDisabled()
        {
            // The disabled layout passes only the home and room flags to the header and contains
            // an empty overview page with no controls.
            this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-uiDisabled");

            return CPLLCSDKUIX.uiHeader(
                     this.device.hasHome,
                     this.device.hasRoom) +

                   CPLLCSDKUIX.uiPageBegin(this.device.uiOverview,
                       true) +

                   CPLLCSDKUIX.uiPageEnd() +

                   CPLLCSDKUIX.uiFooter();
        }

        /// <summary>
        /// Device has been Initialize
        /// Reload all UI!
        /// </summary>
        public void update()
        {
            try
            {
                // update is the device-state path. It copies the current values into every
                // existing control and then rewrites the UI properties.
                this.onConsole?.Invoke(
                    String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' isOn: {2}",
                    "CPLLCSDKDeviceFirePlace.update()",
                    this.device.Name,
                    this.device.isOn));

                // Each setValue uses ?., so absent controls are skipped.
                this.sdkPower?.setValue(this.device.isOn);

                // Set Current Flame
                this.sdkFlame?.setValue(this.device.currentFlame);

                // Set Current Fan
                this.sdkFan?.setValue(this.device.fanIsOn);
                // The fan relay is set from fanIsOn and the speed slider from currentFanSpeed.
                this.sdkFanSpeed?.setValue(this.device.currentFanSpeed);

                // Set Current Light
                this.sdkLight?.setValue(this.device.lightBrightness);
                // Here the main-light slider receives lightBrightness, not the 100 used in Link,
                // so the shown level follows the device.
                this.sdkLightAlt?.setValue(this.device.lightIsOn);

                // Set Current Light Up
                this.sdkLightUp?.setValue(this.device.upLightBrightness);
                // The up light receives upLightBrightness or upLightIsOn, depending on which
                // control exists.
                this.sdkLightUpAlt?.setValue(this.device.upLightIsOn);

                // Set Current Light Down
                this.sdkLightDown?.setValue(this.device.downLightBrightness);
                // The down light receives downLightBrightness or downLightIsOn, depending on which
                // control exists.
                this.sdkLightDownAlt?.setValue(this.device.downLightIsOn);

                // updateUI writes the properties only when the owner's gating flags allow it.
                this.updateUI();
            }
            catch (Exception ex)
            {
                // Failures while copying state or writing the UI are reported here.
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-update", ex);
            }
        }

        /// <summary>
        /// Initialize UI Data
        /// </summary>
        public void updateUIInitialize()
        {
            // Logs the close and open icons and texts used by the power control.
            this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-updateUInitialize-setup: '" + this.device.iconClose + "' '" + this.device.uiClose);
            this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-updateUInitialize-setup: '" + this.device.iconOpen + "' '" + this.device.uiOpen);

            // The device type and every extension's initial UI are written in one batch.
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                //Update Device Cover Type
                this.owner.Properties[this.owner.Base.PropertyNames.Type].Value = this.device.coverType;

                //Update UI Enable / Disable
                this.sdkEnableDisable?.initializeUI();

                // Update UI Code
                this.sdkCode?.initializeUI();

                //Update UI Power
                this.sdkPower?.initializeUI();

                // The flame slider is initialized with the same icon it was constructed with.
                this.sdkFlame?.initializeUI(
                    this.device.iconFlame);

                // The fan relay initializes without arguments; the speed slider takes
                // iconFanSpeed.
                this.sdkFan?.initializeUI();
                this.sdkFanSpeed?.initializeUI(
                    this.device.iconFanSpeed);

                // Main-light controls use iconLight in both variants.
                this.sdkLight?.initializeUI(
                    this.device.iconLight);

                // The switch variant of the main light also uses iconLight.
                this.sdkLightAlt?.initializeUI(
                    this.device.iconLight);

                // Up-light controls use iconUpLight in both variants.
                this.sdkLightUp?.initializeUI(
                    this.device.iconUpLight);

                // The switch variant of the up light also uses iconUpLight.
                this.sdkLightUpAlt?.initializeUI(
                    this.device.iconUpLight);

                // Down-light controls use iconDownLight in both variants.
                this.sdkLightDown?.initializeUI(
                    this.device.iconDownLight);
                // The switch variant of the down light also uses iconDownLight.
                this.sdkLightDownAlt?.initializeUI(
                    this.device.iconDownLight);
            }

            // Device UI is Update
            this.owner.isInitialized = true;
        }

        /// <summary>
        /// Update all UI element.
        /// </summary>
        public void updateUI()
        {
            // updateUI writes nothing when the owner reports an error, is initializing, or is
            // unlicensed. Otherwise it initializes the UI if needed and then refreshes every
            // existing control in one batch.
            try
            {
                this.onConsole?.Invoke(
                    String.Format(
                    "Entity(Device) '{0}' -> " +
                    "Device: '{1}' " +
                    "_hasError: {2} " +
                    "initializing: {3} " +
                    "isLicensed: {4} " +
                    "isEnabled: {5} " +
                    "isOn: {6} ",
                    "CPLLCSDKDeviceFirePlace.updateUI()",
                    this.device.Name,
                    this.owner.Base._hasError,
                    this.owner.initializing,
                    this.owner.isLicensed,
                    this.owner.isEnabled,
                    this.device.isOn));

                // Do not load UI if has Error, is Initializing or not Licensed!
                if (this.owner.Base._hasError ||
                    this.owner.initializing ||
                   !this.owner.isLicensed)
                    return;

                // Do not load UI if not Initialize!
                if (!this.owner.isInitialized)
                    this.updateUIInitialize();

                // Logs the close and open feedback texts before the refresh.
                this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-updateUI-setup feedback: '" + this.device.uiCloseFeedback + "' '" + this.device.uiOpenFeedback);

                // Every update call passes true, true; absent controls are skipped through ?..
                using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    //Update UI Fields
                    this.sdkCode?.updateUI(true, true);

                    // The power control refreshes after the pin-code control.
                    this.sdkPower?.updateUI(true, true);

                    // The flame slider refreshes next.
                    this.sdkFlame?.updateUI(true, true);

                    // The fan relay and speed slider refresh next.
                    this.sdkFan?.updateUI(true, true);
                    this.sdkFanSpeed?.updateUI(true, true);

                    // The main-light pair refreshes; only the non-null half writes anything.
                    this.sdkLight?.updateUI(true, true);
                    this.sdkLightAlt?.updateUI(true, true);

                    // The up-light pair refreshes.
                    this.sdkLightUp?.updateUI(true, true);
                    this.sdkLightUpAlt?.updateUI(true, true);

                    // The down-light slider refreshes.
                    this.sdkLightDown?.updateUI(true, true);

                    // The down-light switch refreshes last.
                    this.sdkLightDownAlt?.updateUI(true, true);
                }
            }
            catch (Exception ex)
            {
                // Failures during the refresh are reported here.
                this.onException?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-updateUI", ex);
            }
        }
        #endregion

        #region Eventos
        /// <summary>
        /// SDKEnableDisable State Changed
        /// </summary>
        /// <param name="state">Action</param>
        private void SDKEnableDisableOnonStateChanged(bool state)
        {
            // Logs the new enable state before the UI rewrite.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "state: {2} ",
                    "CPLLCSDKDeviceFirePlace.SDKEnableDisableOnonStateChanged()",
                    this.device.Name,
                    state));

            // Passes the enable state straight through; see enableDisableUI for what each value
            // writes.
            this.enableDisableUI(
                state);
        }

        /// <summary>
        /// SDKScreen On PIN Locked
        /// </summary>
        private void SDKCode_onPinLocked()
        {
            // Logs the pin-lock event under the SDKScreen name.
            this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-SDKScreen_onPinLocked");

            // Copies the pin extension's current flag to the device. uiDevice passes it to the
            // header on the next markup build.
            this.device.hasPin = this.sdkCode.hasPinCode;

            // Only when the device has neither hasClose nor hasOpen is the power value forced:
            // true on lock here, false on unlock below.
            if (!this.device.hasClose && !this.device.hasOpen)
            {
                this.sdkPower.Value = true;
            }

            // The power control's UI is reset after every lock, whether or not its value was
            // changed.
            this.sdkPower?.resetUi();
        }

        /// <summary>
        /// SDKScreen On PIN Unlocked
        /// </summary>
        private void SDKCode_onPinUnLocked()
        {
            // Logs the pin-unlock event under the SDKScreen name.
            this.onConsole?.Invoke("Device '" + this.device.Name + "': CPLLCSDKDeviceFirePlace-SDKScreen_onPinUnLocked");

            // Dynamic
            this.owner.Properties[
                this.owner.Base.PropertyNames.CoverType
                ].Value = this.sdkPower.getLabel();

            // Copies the pin extension's flag to the device, as on lock.
            this.device.hasPin = this.sdkCode.hasPinCode;

            // Applies the same neither-close-nor-open rule as on lock, here setting the power
            // value to false.
            if (!this.device.hasClose && !this.device.hasOpen)
            {
                this.sdkPower.Value = false;
            }

            // Resets the power control's UI after unlocking.
            this.sdkPower.resetUi();
        }

        /// <summary>
        /// SDKPower On Button Pressed
        /// </summary>
        private void SDKPower_onButtonPressed()
        {
            // Each press of the power control calls timerExtend on the pin-code extension, if one
            // exists.
            this.sdkCode?.timerExtend();
        }

        /// <summary>
        /// SDKPower On Open/Close Changed
        /// </summary>
        /// <param name="shadeFeedback">String</param>
        /// <param name="coverFeedback">String</param>
        private void SDKPower_onStateChanged(String shadeFeedback, String coverFeedback)
        {
            // Logs device.isDevice and the power toggle's current value.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "cover: {2} " +
                    "state: {3} ",
                    "CPLLCSDKDeviceFirePlace.SDKPower_onStateChanged()",
                    this.device.Name,
                    this.device.isDevice,
                    this.sdkPower.Value));

            // Update Fake Current Position!
            using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                // shadeFeedback goes to the shade feedback. coverFeedback is written to both the
                // cover feedback and the cover type.
                this.owner.Properties[
                    this.owner.Base.PropertyNames.ShadeCurFeedback
                    ].Value = shadeFeedback;

                // Dynamic (Update UI Feedback)
                this.owner.Properties[
                    this.owner.Base.PropertyNames.CoverCurFeedback
                    ].Value = coverFeedback;

                // Dynamic (Update UI Feedback)
                this.owner.Properties[
                    this.owner.Base.PropertyNames.CoverType
                    ].Value = coverFeedback;
            }

            // The feedback properties above are written even when device.isDevice is false; only
            // the device command below is skipped.
            if (!this.device.isDevice) return;

            // Send Open or Close
            if (this.sdkPower.Value)
                this.device.setFirePlaceOn();
            else
                this.device.setFirePlaceOff();
        }

        /// <summary>
        /// SDKFlame on Slider Change
        /// </summary>
        /// <param name="state">Long</param>
        private void SDKFlame_onSliderChanged(long state)
        {
            // Logs the slider value and device.isDevice.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} " +
                    "cover: {3} ",
                    "CPLLCSDKDeviceFirePlace.SDKFlame_onSliderChanged()",
                    this.device.Name,
                    state,
                    this.device.isDevice));

            // The slider value is passed unchanged to setFirePlaceFlame.
            this.device.setFirePlaceFlame(state);


        }

        /// <summary>
        /// SDKFan on Relay Open / Close Change!
        /// </summary>
        private void SDKFan_onStateChanged()
        {
            // Logs the relay's Value and device.isDevice.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "state: {2} " +
                    "cover: {3} ",
                    "CPLLCSDKDeviceFirePlace.SDKFan_onStateChanged",
                    this.device.Name,
                    this.sdkFan.Value,
                    this.device.isDevice));

            // Without a device, the relay change is only logged.
            if (!this.device.isDevice) return;
            // The event carries no value, so the relay's current Value selects setFanOn or
            // setFanOff.
            if (this.sdkFan.Value)
            {
                // Send ON
                this.device.setFanOn();

            }
            else
            {
                // Send Off
                this.device.setFanOff();
            }
        }

        /// <summary>
        /// SDKFanSpeed on Slider Change
        /// </summary>
        /// <param name="state">Long</param>
        private void SDKFanSpeed_onSliderChanged(long state)
        {
            // Logs the slider value and device.isDevice.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} " +
                    "cover: {3} ",
                    "CPLLCSDKDeviceFirePlace.SDKFanSpeed_onSliderChanged()",
                    this.device.Name,
                    state,
                    this.device.isDevice));

            // Without a device, the speed change is only logged; otherwise the slider value is
            // sent unchanged.
            if (!this.device.isDevice) return;
            this.device.setFanSpeed(state);
        }

        /// <summary>
        /// SDKLight on Slider Change
        /// </summary>
        /// <param name="state">Long</param>
        private void SDKLight_onSliderChanged(long state)
        {
            // Logs the slider value for the main light.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} ",
                    "CPLLCSDKDeviceFirePlace.SDKLight_onSliderChanged()",
                    this.device.Name,
                    state));

            // Without a device, the slider change is only logged.
            if (!this.device.isDevice) return;

            // Any non-zero level switches the light on and zero switches it off. The level is sent
            // afterwards in both cases. For example, 60 sends setLightOn then setLightLevel(60),
            // and 0 sends setLightOff then setLightLevel(0).
            if (state != 0)
            {
                this.device.setLightOn();
            }
            else
            {
                this.device.setLightOff();
            }

            // The level is sent after the on/off command, whatever its value.
            this.device.setLightLevel(state);
        }

        /// <summary>
        /// SDKLightAlt on Toggle State Change
        /// </summary>
        /// <param name="state">Boolean</param>
        private void SDKLightAlt_onStateChanged(bool state)
        {
            // Logs the switch state for the main light.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} ",
                    "CPLLCSDKDeviceFirePlace.SDKLightAlt_onStateChanged",
                    this.device.Name,
                    state));

            // The switch variant sends only on or off and never a level.
            if (!this.device.isDevice) return;

            // true sends setLightOn and false sends setLightOff.
            if (state)
            {
                this.device.setLightOn();
            }
            else
            {
                this.device.setLightOff();
            }
        }

        /// <summary>
        /// SDKLightUp on Slider Change
        /// </summary>
        /// <param name="state">Long</param>
        private void SDKLightUp_onSliderChanged(long state)
        {
            // Logs the slider value for the up light.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} ",
                    "CPLLCSDKDeviceFirePlace.SDKLightUp_onSliderChanged()",
                    this.device.Name,
                    state));

            // Without a device, the up-light change is only logged.
            if (!this.device.isDevice) return;

            // As for the main light, a non-zero value switches the up light on before its level is
            // sent. For example, 25 sends setLightUpOn then setLightUpLevel(25).
            if (state != 0)
            {
                this.device.setLightUpOn();
            }
            else
            {
                this.device.setLightUpOff();
            }

            // The up-light level is sent after the on/off command.
            this.device.setLightUpLevel(state);
        }

        /// <summary>
        /// SDKLightUpAlt on Toggle  State Change
        /// </summary>
        /// <param name="state">Boolean</param>
        private void SDKLightUpAlt_onStateChanged(bool state)
        {
            // Logs the switch state for the up light.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} ",
                    "CPLLCSDKDeviceFirePlace.SDKLightUpAlt_onStateChanged",
                    this.device.Name,
                    state));

            // Without a device, the up-light switch change is only logged.
            if (!this.device.isDevice) return;

            // true sends setLightUpOn and false sends setLightUpOff; no level is sent.
            if (state)
            {
                this.device.setLightUpOn();
            }
            else
            {
                this.device.setLightUpOff();
            }
        }

        /// <summary>
        /// SDKLightDown on Slider Change
        /// </summary>
        /// <param name="state">Long</param>
        private void SDKLightDown_onSliderChanged(long state)
        {
            // Logs the slider value for the down light.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} ",
                    "CPLLCSDKDeviceFirePlace.SDKLightDown_onSliderChanged()",
                    this.device.Name,
                    state));

            // Without a device, the down-light change is only logged.
            if (!this.device.isDevice) return;

            // Zero sends setLightDownOff and any other value setLightDownOn. For example, 0 sends
            // setLightDownOff followed by setLightDownLevel(0).
            if (state != 0)
            {
                this.device.setLightDownOn();
            }
            else
            {
                this.device.setLightDownOff();
            }

            // The down-light level is sent after the on/off command.
            this.device.setLightDownLevel(state);
        }

        /// <summary>
        /// SDKLightDownAlt on Toggle State Changed
        /// </summary>
        /// <param name="state">Boolean</param>
        private void SDKLightDownAlt_onStateChanged(bool state)
        {
            // Logs the switch state for the down light.
            this.onConsole?.Invoke(
                String.Format(
                    "Entity(Device) '{0}' -> Device: '{1}' " +
                    "sendValue: {2} ",
                    "CPLLCSDKDeviceFirePlace.SDKLightDownAlt_onStateChanged",
                    this.device.Name,
                    state));

            // Without a device, the down-light switch change is only logged.
            if (!this.device.isDevice) return;

            // true sends setLightDownOn and false sends setLightDownOff; no level is sent.
            if (state)
            {
                this.device.setLightDownOn();
            }
            else
            {
                this.device.setLightDownOff();
            }
        }
        #endregion
    }
}
