/*
 * Builds the shared base for a Crestron driver entity that links a SOLNOTEC device to the driver
 * SDK. It creates the configuration layer `nd` and the configuration controller, and registers the
 * UI, PIN, enable/disable, auto-close, speed, stop and open/close properties, actions and events
 * in the Properties, Actions and Events dictionaries. Calls must follow a fixed order: the
 * constructor, then beginExtension, then the prompts, then endExtension. ApplyConfigurationItems
 * then reads the values back into the device on each configuration apply. Action handlers route
 * user commands through handleToggle into the Rx queue. Timers drive polling, PIN relocking,
 * transitions and the auto-close countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
    public partial class CPLLCSDKExtensionBase : ReflectedAttributeDriverEntity, ICPLLCOwner {

        /************************************************************************
         * Note that we inherit from ReflectedAttributeDriverEntity so that we
         * can take advantage of the Attribute and Decorator methods for creating
         * device Commands, Events and Properties.
         */

        public bool isTesting { get; set; } = false;
        /// <summary>
        /// Gates most handlers: while false, PIN keypresses, speed actions and enable/disable are
        /// ignored, and doNotUpdate reports true.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        /// <summary>
        /// Set by the enable/disable actions and by establishEnableDisableState from the saved
        /// value; the speed-level actions do nothing while it is false.
        /// </summary>
        public bool isEnabled { get; set; } = false;
        /// <summary>
        /// Cleared after each apply and by onEnd, so the next onUpdate outside initialisation calls
        /// onInitialize.
        /// </summary>
        public bool isInitialized { get; set; } = false;
        /// <summary>
        /// Raised by onBegin and at the start of ApplyConfigurationItems and cleared only by onEnd;
        /// while true, onUpdate returns at once and doNotUpdate reports true.
        /// </summary>
        public bool initializing { get; set; } = false;

        /************************************************************************
         * Base Constructor variables 
         */
        public CPLLCIO nd { get; set; }
        /// <summary>
        /// Kept from the constructor; updateUiDefinition uses its DriverDataDirectoryPath to find
        /// the UI definition XML.
        /// </summary>
        public DriverControllerCreationArgs Args { get; set; }
        /// <summary>
        /// Kept from the constructor; its Logger is passed to the two extension command executors.
        /// </summary>
        public DriverImplementationResources Resources { get; set; }
        /// <summary>
        /// Built by endExtension and handed to nd; CPLLCIO.SaveValue writes persisted values
        /// through it, so saving before endExtension has run has no controller.
        /// </summary>
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        /// <summary>
        /// Built in the constructor from the creation args; beginExtension passes it to CPLLCIO
        /// only for extension devices.
        /// </summary>
        public DataDrivenConfigurationControllerArgs cfgArgs { get; set; }
        /// <summary>
        /// Passed to CPLLCIO in beginExtension for devices that are not extensions.
        /// </summary>
        public IComponentLogger Logger { get; set; }
        /// <summary>
        /// Created only for serial devices in endExtension, whose set/unset callbacks are passed to
        /// the configuration controller.
        /// </summary>
        public DriverEntityTransportTxChannel Transport { get; set; }
        /// <summary>
        /// Owner used for most device-level properties, actions and events; the PIN, enable/disable
        /// and main UI items are registered on this object instead.
        /// </summary>
        public ReflectedAttributeDriverEntity Entity { get; set; }

        //link to the base extension class itself
        public CPLLCSDKExtensionBase Base { get; set; }

        //link the the last loaded device driver
        public SOLNOTECBaseDevice Device { get; set; }

        /************************************************************************
         * Class Variables
         */

        //Dictionaries to track things we have created, will be checked at remove time to delete things
        public Dictionary<string, ICPLLCAttribute> Attributes { get; set; } = new Dictionary<string, ICPLLCAttribute> { };
        /// <summary>
        /// Keyed by property name; the key "extension:uiDefinition" acts as the switch that enables
        /// all UI-definition and error display work.
        /// </summary>
        public Dictionary<string, ICPLLCProperty> Properties { get; set; } = new Dictionary<string, ICPLLCProperty> { };
        /// <summary>
        /// Keyed by type definition name.
        /// </summary>
        public Dictionary<string, ICPLLCTypeDefinition> TypeDefinitions { get; set; } = new Dictionary<string, ICPLLCTypeDefinition>();
        /// <summary>
        /// Keyed by event name; the enable/disable, on/off, open/close and PIN builders check for
        /// an existing key so each set is created once.
        /// </summary>
        public Dictionary<string, SOLNOTECEvent> Events { get; set; } = new Dictionary<string, SOLNOTECEvent> { };
        /// <summary>
        /// Keyed by action name; some sets are guarded by ContainsKey and built once, others are
        /// removed and re-created on each call.
        /// </summary>
        public Dictionary<string, SOLNOTECAction> Actions { get; set; } = new Dictionary<string, SOLNOTECAction> { };

        //used for properties that may need to be reference in code on the config
        public Dictionary<string, string> eDict { get; set; }

        // for logging inside entity code
        public string _module { get; set; }
        /// <summary>
        /// Holds the license key for the extension.
        /// </summary>
        protected string _licenseKey { get; set; }
        /// <summary>
        /// Set from the pollingSeconds configuration value on every apply; startPolling uses it as
        /// the timer period.
        /// </summary>
        protected int _pollingSeconds { get; set; }
        /// <summary>
        /// True only when the last apply found a non-zero pollingSeconds value; startPolling does
        /// nothing while it is false.
        /// </summary>
        protected bool _hasPolling { get; set; }
        /// <summary>
        /// Holds the extension's name.
        /// </summary>
        protected string _name { get; set; }
        /// <summary>
        /// Transition timer started by checkForTransition and disposed by handleStop or the next
        /// transition check.
        /// </summary>
        protected SOLNOTECTimer _timer { get; set; }

        /* Which Extension
        * Extension      - enableThis disableThis
        * Dealer         - pinUnlocked pinLocked
        */

        //ui controls
        public bool enabledPin { get; set; }
        /// <summary>
        /// The four show flags record the last displaySection choice; setSections copies them onto
        /// the pinKeypad, pinPin, pinSave and controls properties.
        /// </summary>
        public bool showPin { get; set; }
        public bool showCheck { get; set; }
        public bool showSave { get; set; }
        public bool showControls { get; set; }

        //pin codes
        public string pinCode { get; set; } = "";
        /// <summary>
        /// The PIN a keypad entry must match; it comes from the saved or initial PIN in
        /// establishPinCodes and is replaced by pinSave.
        /// </summary>
        public string currentPin { get; set; } = "";
        /// <summary>
        /// The configured initial PIN; when it is empty, establishPinCodes clears the saved PIN and
        /// the keypad is disabled.
        /// </summary>
        public string initialPin { get; set; }
        /// <summary>
        /// One-shot PIN relock timer; timerStart replaces it and timerStop disposes it when it
        /// fires.
        /// </summary>
        protected SOLNOTECTimer _pinTimer { get; set; }

        /// <summary>
        /// Queue of toggle requests filled by handleToggle; every open, close, auto and feedback
        /// action goes through it instead of switching the device directly.
        /// </summary>
        public PCQueue<toggle> Rx { get; set; } = new PCQueue<toggle>("Rx", ThreadPriority.Normal, 100);

        /// <summary>
        /// Empty by default; only a subclass override gives this hook any behaviour.
        /// </summary>
        public virtual void licenseStateChanged(bool state) {

        }

        /// <summary>
        /// Empty by default; only a subclass override gives this hook any behaviour.
        /// </summary>
        public virtual void extensionLink() {

        }

        /************************************************************************
         * Utility Methods
         */
        public static double ConvertToDouble<T>(T value) {
            return Convert.ToDouble(value);
        }
        /************************************************************************
         * Constructor and destructor for the entity
         * */
        protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string id) : base(id) {
            // Any failure here is logged through onException and not rethrown, so the entity can
            // exist with only part of this setup done.
            try {
                Args = args;
                Resources = resources;

                onConsole(string.Format("CPLLCSDKExtensionBase Constructor isTesting:{0}", isTesting));

                // Must come before endExtension, because an extension device's CPLLCIO is built
                // from these args in beginExtension.
                cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId);
                // Both executors resolve incoming extension commands and property writes through
                // GetCommand, so actions added later are still found by name.
                ExtensionDoCommandExecutor doCommand = new ExtensionDoCommandExecutor(GetCommand, resources.Logger);
                AddCommand(this, "extension:doCommand", doCommand);
                ExtensionSetPropertyValueExecutor setPropertyValue = new ExtensionSetPropertyValueExecutor(GetCommand, resources.Logger);
                AddCommand(this, "extension:setPropertyValue", setPropertyValue);

                // Creates the "extension:uiDefinition" property early; its presence is what lets
                // onError, enableUIDefinition and the PIN setup act.
                establishPropertiesUI();
            } catch (Exception ex) {
                onException("CPLLCSDKExtensionBase Constructor", ex);
            }
        }

        /************************************************************************
         * handle toggle for the exntension
         */
        public void handleToggle(bool state, long units, bool feedback = false) {
            // Dereferences Device for the log line, so Device must be set before any action
            // handler fires.
            onConsole(string.Format("{0}[{1}] handleToggle {2}:{3}:{4} E:{5} L:{6} O:{7} ID:{8}",
                Device, Device.Name, state, units, feedback, isEnabled, isLicensed, Device.isOn, Device.isDevice));

            // The request is only queued here; state is true for close and false for open in the
            // actions below, units carries an auto-close duration and feedback marks a report from
            // the device instead of a command.
            Rx.Enqueue(new toggle { feedback = feedback, state = state, units = units });
        }


        /************************************************************************
         * Extension Stuff
         */
        public void beginExtension() {
            // Links the IO layer's console and exception events but does not add the main step or
            // license items.
            beginExtension(false);
        }

        /// <summary>
        /// As 036's tiles call it: link hooks the IO layer's console and exceptions, establishSOLNOTEC adds the main
        /// step and the licence items.
        /// </summary>
        public void beginExtension(bool establishSOLNOTEC, bool link = true) {
            // Device must be assigned first; each call replaces nd, so prompts added to an earlier
            // nd are lost.
            onConsole(string.Format("CPLLCSDKExtensionBase beginExtension E:{0}  T:{1}", Device.isExtension, isTesting));

            if (Device.isExtension) {
                // Extension devices build their configuration from the SDK args, while other
                // devices use the model, ID and logger.
                nd = new CPLLCIO(Attributes, cfgArgs);
            } else {
                nd = new CPLLCIO(Attributes, Device.Model, Device.ID, Logger);
            }

            // Without link the IO layer's console and exceptions stay unhooked; the main step is still added.
            if (link) {
                if (isTesting) {
                    // Console output from the IO layer is wired only in testing mode; exceptions
                    // are always wired while link is true.
                    nd.onConsole += onConsole;
                }

                nd.onException += onException;
            }

            if (!establishSOLNOTEC) return;

            nd.addStep("SOLNOTEC");
            // The license prompt is added only for extension devices and uses the device URL.
            if (Device.isExtension) nd.addLM(Device.URL);
        }

        /// <summary>The form the wildcard extensions (048, 050, 052) call, naming their device.</summary>
        public void beginExtension(SOLNOTECBaseDevice device) {
            // Sets Device before calling the parameterless overload, which reads
            // Device.isExtension straight away.
            Device = device;
            beginExtension();
        }

        public void endExtension(SOLNOTECBaseDevice device, DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) {
            // Sets Device before ending, since the other overload reads several Device flags.
            Device = device;
            endExtension(func);
        }

        public void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) {
            // Must run after beginExtension and after all prompts are added, because it finishes
            // nd's definition and hands nd.Args to the controller.
            onConsole(string.Format("CPLLCSDKExtensionBase endExtension  E:{0}  S:{1}", Device.isExtension, Device.isSerial));

            if (Device.promptIcons) {
                nd.addCrestronIcons();
            }

            if (Device.isExtension) {
                nd.establishLMRequired();

                // Fills in the definition items with data from this type's assembly, which for a
                // subclass is the subclass's own assembly.
                CPLLCIO.fillIn(nd.Args.Definition.Items, GetType().Assembly);
            }

            if (Device.isSerial) {
                // Serial devices get a transport channel whose set/unset methods the controller
                // calls when the transport is attached or removed.
                Transport = new DriverEntityTransportTxChannel();

                ConfigurationController = new DelegateDataDrivenConfigurationController(
                    nd.Args,
                    func,
                    Transport.SetTransportImplementation,
                    Transport.UnsetTransportImplementation
                );
            } else {
                ConfigurationController = new DelegateDataDrivenConfigurationController(
                    nd.Args,
                    func,
                    null,
                    null
                );
            }

            // nd keeps the same controller that CPLLCIO.SaveValue writes through.
            nd.ConfigurationController = ConfigurationController;
        }


        /************************************************************************
         * 
         */


        public void updateFieldsSettings() {
            // Returns for devices that are not open/close/stop types; otherwise copies the seven
            // configured text and icon fields onto the device.
            if (Device as SOLNOTECBaseDeviceOpenCloseStop is null) { return; }

            (Device as SOLNOTECBaseDeviceOpenCloseStop).coverType = nd.getString("uiControlsTitle");
            (Device as SOLNOTECBaseDeviceOpenCloseStop).iconClose = nd.getString("uiCloseIcon");
            (Device as SOLNOTECBaseDeviceOpenCloseStop).uiClose = nd.getString("uiCloseText");
            (Device as SOLNOTECBaseDeviceOpenCloseStop).uiCloseFeedback = nd.getString("uiCloseFeedback");
            (Device as SOLNOTECBaseDeviceOpenCloseStop).iconOpen = nd.getString("uiOpenIcon");
            (Device as SOLNOTECBaseDeviceOpenCloseStop).uiOpen = nd.getString("uiOpenText");
            (Device as SOLNOTECBaseDeviceOpenCloseStop).uiOpenFeedback = nd.getString("uiOpenFeedback");
        }

        /// <summary>
        /// Only devices with transitions take the configured opening and closing times;
        /// checkForTransition later reads them as timer lengths.
        /// </summary>
        public void updateTransition() {
            if (Device as ICPLLCTransition is null) { return; }

            (Device as ICPLLCTransition).transitionOpen = nd.getLong("uiTimeOpening");
            (Device as ICPLLCTransition).transitionClose = nd.getLong("uiTimeClosing");
        }

        public void standardPromptsExtension() {
            // Adds the standard prompts to nd in a fixed order, so it must run between
            // beginExtension and endExtension.
            onConsole(string.Format("CPLLCSDKExtensionBase standardPromptsExtension E:{0}  UI:{1}", Device.isExtension, Device.hasUi));

            if (Device.isExtension) {
                nd.addLM(Device.URL);
            }


            if (Device.hasUi) {
                if (Device.promptScreen) {
                    // The final false is passed on to addScreen together with the device's default
                    // home and room values.
                    nd.addScreen(Device.defHome, Device.defRoom, false);
                }

                if (Device.promptClick) {

                    nd.addClick(Device.defClick);
                }

                if (Device.promptTileOnly) {
                    nd.addTileOnly(Device.defTileOnly);
                }

                if (Device.promptAuto) {

                    // Assumes any device with promptAuto is a SOLNOTECBaseDeviceOpenCloseStop; for
                    // any other type the cast gives null and reading defAuto throws.
                    nd.addAuto((Device as SOLNOTECBaseDeviceOpenCloseStop).defAuto, false);
                }

                if (Device.promptStop) {

                    nd.addStop(Device.defStop);
                }

                if (Device.promptFeedback) {
                    nd.addFeedback(false);
                }

                if (Device.promptPin) {
                    nd.addPinCode(Device.forcePin);
                }
            }

            // Runs even when the device has no UI, with the device defaults for home, room, click,
            // feedback and tile-only.
            nd.addMissingUI(Device.defHome, Device.defRoom, Device.defClick, Device.defFeedback, Device.defTileOnly);

            if (Device.promptPolling) {
                nd.addPolling(Device.pollingSeconds);
            }

            if (Device.promptTransition) {
                // The transition prompt always starts with 5 for both opening and closing,
                // whatever the device type.
                nd.addTransition(5, 5);

            }

            if (Device.promptFields) {
                // Like the auto prompt, this requires an open/close/stop device; these defaults
                // later come back through initializeFields as the configured values.
                nd.addControlsTitle((Device as SOLNOTECBaseDeviceOpenCloseStop).uiTitle);
                nd.addControlsClose((Device as SOLNOTECBaseDeviceOpenCloseStop).iconClose, (Device as SOLNOTECBaseDeviceOpenCloseStop).textClose, (Device as SOLNOTECBaseDeviceOpenCloseStop).uiClose, (Device as SOLNOTECBaseDeviceOpenCloseStop).uiCloseFeedback);
                nd.addControlsOpen((Device as SOLNOTECBaseDeviceOpenCloseStop).iconOpen, (Device as SOLNOTECBaseDeviceOpenCloseStop).textOpen, (Device as SOLNOTECBaseDeviceOpenCloseStop).uiOpen, (Device as SOLNOTECBaseDeviceOpenCloseStop).uiOpenFeedback);
            }
        }


        /********************************************************************
        * * Is the extension enabled
        * */
        public virtual bool doNotUpdate() {
            // Reports true while an error is latched, while initialising, or when unlicensed; for
            // example, after onBegin it stays true until onEnd clears initializing.
            onConsole(string.Format("CPLLCSDKExtensionBase doNotUpdate E:[{0}] I:[{1}] LC:[{2}]", _hasError, initializing, isLicensed));
            return _hasError || initializing || !isLicensed;
        }

        public virtual void onConsole(string message) {
            //nothing to do here, default override will write to console if isTesting is true 
        }
        #region UI Display Section
        /// <summary>
        /// Only stores the four section flags and calls onUpdate; the properties change only when
        /// setSections runs, which a subclass's onUpdate can do.
        /// </summary>
        public virtual void displaySection(bool pin, bool check, bool save, bool controls) {
            onConsole(string.Format("CPLLCSDKExtensionBase displaySection P:{0} C:{1} S:{2} CTRLS:{3}", pin, check, save, controls));

            showPin = pin;
            showCheck = check;
            showSave = save;
            showControls = controls;
            onUpdate();
        }

        public void setSections() {
            onConsole(string.Format("CPLLCSDKExtensionBase setSection P:{0} C:{1} S:{2} CTRLS:{3}", showPin, showCheck, showSave, showControls));
            // Checks only pinKeypad; the other three keys are indexed directly, so
            // establishPropertiesPincode and establishPropertiesMain must both have run.
            if (!Properties.ContainsKey("pinKeypad")) { return; }

            ((SOLNOTECProperty<bool>)Properties["pinKeypad"]).Value = showPin;
            ((SOLNOTECProperty<bool>)Properties["pinPin"]).Value = showCheck;
            ((SOLNOTECProperty<bool>)Properties["pinSave"]).Value = showSave;
            ((SOLNOTECProperty<bool>)Properties["controls"]).Value = showControls;
        }

        public void clearSections() {
            // Has no guard, so all four keys must exist or indexing throws KeyNotFoundException.
            onConsole(string.Format("CPLLCSDKExtensionBase setSection P:{0} C:{1} S:{2} CTRLS:{3}", showPin, showCheck, showSave, showControls));

            ((SOLNOTECProperty<bool>)Properties["pinKeypad"]).Value = false;
            ((SOLNOTECProperty<bool>)Properties["pinPin"]).Value = false;
            ((SOLNOTECProperty<bool>)Properties["pinSave"]).Value = false;
            ((SOLNOTECProperty<bool>)Properties["controls"]).Value = false;
        }



        #endregion

        #region Ground Work

        public virtual void onBegin() {
            onConsole("onBegin");
            initializing = true;
            // Shows the spinner with hasError false, so this message does not latch and a later
            // real error can still replace it.
            onError("Initializing", "icSpinner", false);
        }

        public virtual void onEnd() {
            onEnd(false);
        }

        public virtual void onEnd(bool reset) {
            onConsole(string.Format("onEnd {0}", reset));
            // Only a reset clears the error latch; the plain onEnd keeps any latched error on
            // screen.
            if (reset) { _hasError = false; }

            initializing = false;
            // Clearing isInitialized makes the onUpdate below call onInitialize, since
            // initializing is now false.
            isInitialized = false;

            onUpdate();
        }

        public virtual void onException(string area, Exception ex) {
            // Writes the bracketed ErrorLog banner and then passes the full exception to
            // ErrorLog.Exception.
            onErrorLog(area + " " + ex.Message);
            ErrorLog.Exception(area, ex);
        }

        public virtual void onIsLicensed() {
            // Rebuilds the UI and PIN state, then ends with reset, which clears any latched error
            // such as an earlier license failure.
            enableUIDefinition();
            onEnd(true);
        }

        public virtual void onLicenseExpired() {
            // The four failure handlers latch an error with the alert icon; the message keys start
            // with ^, and the same string is shown as both status and PIN text.
            onError("^LicenseExpired", "icAlertRegular", true);
        }

        public virtual void onInvalidLogin() {
            onError("^InvalidLogin", "icAlertRegular", true);
        }

        public virtual void onInvalidURL() {
            onError("^InvalidURL", "icAlertRegular", true);
        }

        public virtual void onDuplicatePort() {
            onError("^DuplicatePort", "icAlertRegular", true);
        }

        #endregion

        #region Lighting Module
        /// <summary>
        /// Error latch: while true, onError ignores every further message, so the first error stays
        /// shown until onEnd(true) or an apply that calls onEnd with reset.
        /// </summary>
        public bool _hasError { get; set; }

        //show the user the error message
        public virtual void onError(string message, string icon = "icAlertRegular", bool hasError = true) {
            onConsole(string.Format("CPLLCSDKExtensionBase onError {0}:{1}:{2}  {3}", message, icon, hasError, Properties.ContainsKey("extension:uiDefinition")));

            // Returns before storing the new flag, so a latched error is never overwritten by a
            // later call.
            if (_hasError) { return; }
            _hasError = hasError;

            // Without the UI definition property the latch is still set, but nothing is shown.
            if (!Properties.ContainsKey("extension:uiDefinition")) { return; }

            // Batching sends the four property changes as one update, so the tile never shows a
            // new icon with an old status.
            using (PropertyChangeTracker.StartBatchedUpdate()) {
                ((SOLNOTECProperty<string>)Properties["mainIcon"]).Value = icon;
                ((SOLNOTECProperty<string>)Properties["secIcon"]).Value = "";
                ((SOLNOTECProperty<string>)Properties["mainStatus"]).Value = message;
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = message;
            }

            // Rebuilds the tile with click off and tile-only on, which strips the page navigation
            // while the error is shown.
            disableUIDefinition(message);
        }

        public void onErrorLog(string message) {
            ErrorLog.Error("SOLNOTEC " + _module + " ******************************");
            ErrorLog.Error("SOLNOTEC " + _module + " " + message);
            ErrorLog.Error("SOLNOTEC " + _module + " ******************************");

            // The console copy is written only in testing mode; ErrorLog always receives the three
            // lines.
            if (!isTesting) { return; }

            onConsole("SOLNOTEC " + _module + " ???????????????????????????????????????????????????????????????????????????????????????");
            onConsole("SOLNOTEC " + _module + " " + message);
            onConsole("SOLNOTEC " + _module + " ???????????????????????????????????????????????????????????????????????????????????????");
        }

        //clear a message from the user
        public virtual void onClear(string message) {
            //nothing to do here...
        }
        /// <summary>
        /// Called by onUpdate while isInitialized is false; empty by default.
        /// </summary>
        public virtual void onInitialize() {
            //nothing to do here...
        }

        //an item has been updated that might have changed the user interface
        public virtual void onUpdate() {
            onConsole(string.Format("CPLLCCSDKExtensionBase onUpdate {0} {1}", isInitialized, initializing));

            // Returns during initialisation, so updates made while applying configuration do not
            // reach onInitialize.
            if (initializing) { return; }
            if (!isInitialized) { onInitialize(); }

            //default method... do nothing...
        }


        #endregion

        #region Poll Stuff
        private SOLNOTECTimer _polling { get; set; }

        public void pollingExtension() {
            // Adds the polling prompt only for devices that poll; the default value is the
            // device's pollingSeconds.
            if (!Device.hasPolling) { return; }

            nd.addPolling(Device.pollingSeconds);
        }

        public void startPolling() {
            onConsole(string.Format("CPLLCSDKExtensionBase startPolling {0} S:[{1}]", _hasPolling, _pollingSeconds));
            if (!_hasPolling) { return; }

            // The polling timer runs every _pollingSeconds and calls the device's pollingUpdate.
            // Every apply starts polling again, so the previous timer is disposed first.
            stopPolling();
            // Each firing calls Device.pollingUpdate; with 30 configured pollingSeconds the device
            // is polled on every 30-unit tick of SOLNOTECTimer.
            _polling = new SOLNOTECTimer(_pollingSeconds, true, false);
            _polling.onTimedout += Device.pollingUpdate;
        }
        public void stopPolling() {
            onConsole("CPLLCSDKExtensionBase stopPolling");
            // Safe when no timer has been made yet, because of the null-conditional call.
            _polling?.Dispose();
        }
        #endregion

        #region Attribute Stuffs 

        /// <summary>
        /// Empty by default; only a subclass override gives this hook any behaviour.
        /// </summary>
        public virtual void insertAttributes() {

        }


        #endregion
        #region Properties
        public void beginProperties(string item = "") {
            // Device must be set, since its Name and promptPin are read for the log line.
            onConsole(string.Format("{0}[{1}] establishProperties PIN:{2}", item, Device.Name, Device.promptPin));

            // Main must come before the PIN properties; both create "pinCode", and the later one
            // is the entry that stays in Properties.
            establishPropertiesMain();
            establishPropertiesPincode();
        }


        public void establishPropertiesUI() {
            // Named extension:uiDefinition; updateUiDefinition writes the edited XML into it.
            Properties["extension:uiDefinition"] = new SOLNOTECProperty<string>(this, "extension:uiDefinition", null, null, null, null, false, true, false);
        }

        public void removePropertiesUI() {
            if (!Properties.ContainsKey("extension:uiDefinition")) { return; }

            // Removes the entity property before dropping the dictionary entry, so every other UI
            // method treats the UI as absent afterwards.
            Properties["extension:uiDefinition"].Remove();
            Properties.Remove("extension:uiDefinition");
        }


        public void establishPropertiesMain() {
            // Creates the main tile's status properties on this object; onError and the auto
            // countdown write mainIcon, secIcon, mainStatus and pinCode.
            Properties["mainIcon"] = new SOLNOTECProperty<string>(this, "mainIcon", null, null, null, null, false, true, false);
            Properties["secIcon"] = new SOLNOTECProperty<string>(this, "secIcon", null, null, null, null, false, true, false);
            Properties["mainTitle"] = new SOLNOTECProperty<string>(this, "mainTitle", null, null, null, null, false, true, false);
            Properties["mainStatus"] = new SOLNOTECProperty<string>(this, "mainStatus", null, null, null, null, false, true, false);
            Properties["pinCode"] = new SOLNOTECProperty<string>(this, "pinCode", null, null, null, null, false, true, false);
            Properties["controls"] = new SOLNOTECProperty<bool>(this, "controls", null, null, null, null, false, true, false);
        }

        #endregion 

        #region Action Generics
        public void beginActions(string item = "") {
            // Device must be set; the two builders are called through Base and guard themselves
            // against running twice.
            onConsole(string.Format("{0}[{1}] establishActions HA:{2}", item, Device.Name, Device.hasActions));

            // As 036's tiles have it: the enable/disable and PIN commands come with every tile's actions (each set
            // is made once).
            Base.establishActionsEnableDisable();
            Base.establishActionsPinCode();
        }

        #endregion

        #region Events

        public void beginEvents(string item = "") {
            // The enable/disable events are always requested; the PIN lock events only when the
            // device prompts for a PIN, and timerStart and timerStop need them.
            onConsole(string.Format("{0}[{1}] beginEvents HE:{2}", item, Device.Name, Device.hasEvents));

            Base.establishEventsEnableDisable();

            if (Device.promptPin) {
                Base.establishEventsPinUnlockedLocked();
            }

        }

        #endregion

        /************************************************************************
         * * Apply the prompts to the driver...
         * */

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
            // Runs for each step of a configuration apply; it reads the new values into nd and
            // then re-derives the device state from them.
            onConsole(string.Format("CPLLCSDKExtensionBase ApplyConfigurationItems [{0}]:[{1}]  ***0***", action, stepId));

            // A new error dictionary for each apply, so errors reported by an earlier apply do not
            // carry over.
            eDict = new Dictionary<string, string>();
            initializing = true;
            // These two flags are set before the early returns, so even a skipped step leaves
            // initializing true until onEnd clears it.
            isInitialized = false;

            // The LMRQ step is acknowledged with no errors and no processing.
            if (stepId == "LMRQ") { return null; }


            if (action == DataDrivenConfigurationController.ApplyConfigurationAction.Remove) {
                return null;
            }

            try {
                // Must come first: every nd.getX call below reads the values stored here.
                nd.Update(values);

                //reset user interface items
                if (Properties.ContainsKey("extension:uiDefinition")) {
                    // The UI prompts are reloaded only when one of them changed; a tile that
                    // prompts for none of them (036's) has its own.
                    Func<string, bool> changed = name => Attributes.ContainsKey(name) && Attributes[name].Changed;
                    if (changed("uiRoom") ||
                        changed("uiHome") ||
                        changed("uiClick") ||
                        changed("uiFeedback") ||
                        changed("uiTile")) {

                        initializeUISettings();
                    }

                    if (Attributes.ContainsKey("uiInitialPin")) {
                        // Assumes uiPinSeconds exists whenever uiInitialPin does, since it is
                        // indexed directly; hasPin follows whether an initial PIN is configured.
                        if (Attributes["uiInitialPin"].Changed || Attributes["uiPinSeconds"].Changed) {
                            Device.pinExpire = nd.getLong("uiPinSeconds");
                            Device.hasPin = !String.IsNullOrEmpty(nd.getString("uiInitialPin"));
                        }

                    }

                    //can go back and forth
                    if (Attributes.ContainsKey("uiFeedback") && Attributes["uiFeedback"].Changed) {
                        Device.useOnlyFeedback = nd.getBool("uiFeedback");
                    }
                }

                //reset polling: it follows the configured pollingSeconds on every apply
                _hasPolling = false;
                if (Attributes.ContainsKey("pollingSeconds")) {
                    // For example, a value of 0 leaves polling off and a value of 30 sets
                    // _pollingSeconds to 30 with _hasPolling true; without the attribute, polling
                    // stays off.
                    _pollingSeconds = (int)nd.getLong("pollingSeconds");
                    _hasPolling = _pollingSeconds != 0;
                }

                // The following steps run in order: auto state, feedback-only mode, custom fields,
                // transition times, and last the saved on/off state.
                initializeHasAuto();
                initializeFeedbackOnly();

                initializeFields();
                updateTransition();

                updateState();


                onConsole(string.Format("CPLLCSDKExtensionBase Enabled:[{0}]  PIN:[{1}] *** 0 ***", isEnabled, enabledPin));

                // On success and after a caught exception alike, the result is built from eDict.
                return handleApplyConfigurationItemsReturn();
            } catch (System.Exception ex) {
                onException("CPLLCSDKExtensionBase ApplyConfigurationItems", ex);
            }

            //if we've made it this far time to say what?
            return handleApplyConfigurationItemsReturn();
        }

        //process teh return and color in the prompts as needed
        public ConfigurationItemErrors handleApplyConfigurationItemsReturn() {
            onConsole(string.Format("CPLLCSDKExtensionBase Errors {0}", eDict.Count));
            if (eDict.Count > 0) {
                // Passes the whole dictionary plus its first value; for example, with one entry
                // the value of that entry is the second argument.
                return new ConfigurationItemErrors(eDict, eDict.Values.ToList()[0]);
            }

            // A null result tells the controller that no items failed.
            return null;
        }

        //enable the ui definition
        public virtual void enableUIDefinition() {
            // Rebuilds the tile from configuration; the PIN settings are recomputed first because
            // they can override the click settings.
            onConsole(string.Format("CPLLCSDKExtensionBase enableUIDefinition {0}", Properties.ContainsKey("extension:uiDefinition")));
            if (!Properties.ContainsKey("extension:uiDefinition")) { return; }

            // Click and tile-only start from the configured values, before the PIN check below.
            Device.hasClick = nd.getBool("uiClick");
            Device.hasTileOnly = nd.getBool("uiTile");

            // Sets enabledPin, which the next check reads.
            establishPinCodes();
            // While a PIN is set, click and tile-only are forced off so the keypad is not skipped.
            if (enabledPin) {
                Device.hasClick = false;
                Device.hasTileOnly = false;
            }

            updateUiDefinition();
        }

        /// <summary>
        /// The message parameter is not used; the defaults turn click off and tile-only on, which
        /// removes the page navigation from the tile.
        /// </summary>
        public virtual void disableUIDefinition(string message = "", bool click = false, bool tile = true) {
            onConsole(string.Format("CPLLCSDKExtensionBase disableUIDefinition ^^^^^^^^^^^^^ {0}", Properties.ContainsKey("extension:uiDefinition")));
            // Returns without touching Device when there is no UI definition property.
            if (!Properties.ContainsKey("extension:uiDefinition")) { return; }

            Device.hasClick = click;
            Device.hasTileOnly = tile;
            updateUiDefinition();
        }

        public virtual void updateUiDefinition() {
            try {
                onConsole("CPLLCSDKExtensionBase updateUiDefinition ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
                // The file is named after Device.ui under the driver data directory's
                // uidefinitions folder; if it is missing, the method returns and the property
                // keeps its old value.
                string fPath = Args.DriverDataDirectoryPath + "/uidefinitions/" + Device.ui + ".xml";

                onConsole(string.Format("CPLLCSDKExtensionBase updateUiDefinition C:{0}  OT:{1} H:{2} R:{3} F:{4}",
                    Device.hasClick, Device.hasTileOnly, Device.hasHome, Device.hasRoom, fPath));

                if (!System.IO.File.Exists(fPath)) { return; }

                string xml = System.IO.File.ReadAllText(fPath);

                // With tile-only on, the navigation to MainPage is removed, so tapping the tile
                // does not open the page.
                string sTile = Device.hasTileOnly ? xml.Replace("navigation=\"show:MainPage\"", "") : xml;  //remove the navigation from the tiles
                // The toggle command is removed only when neither click nor tile-only is on; for
                // example, click off with tile-only on keeps the toggle action on the tile.
                string sClick = (!Device.hasClick && !Device.hasTileOnly) ? sTile.Replace("action=\"command:toggle\"", "") : sTile;

                // The XML is shown on the home page only when hasHome is set, by turning its
                // #false flag into #true; the room page is handled the same way below.
                string sHome = Device.hasHome ? sClick.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"") : sClick;
                string sRoom = Device.hasRoom ? sHome.Replace("showinroompage=\"#false\"", "showinroompage=\"#true\"") : sHome;



                ((SOLNOTECProperty<string>)Properties["extension:uiDefinition"]).Value = sRoom;
            } catch (Exception ex) {
                onException("updateUiDefinition", ex);
            }
        }


        #region Auto

        public void establishPropertiesAutoClose() {
            onConsole("CPLLCSDKExtensionBase establishPropertiessAutoClose");
            if (Device as SOLNOTECBaseDeviceOpenCloseStop is null) { return; }

            SOLNOTECBaseDeviceOpenCloseStop c = (SOLNOTECBaseDeviceOpenCloseStop)Device;

            if (Device.promptAuto) {
                // The range is built from the device's min, max and step, and autoClose is created
                // linked to autoRange, which holds those limits.
                Properties["autoRange"] = new SOLNOTECProperty<DriverEntityValueRange>(this, "autoRange", null, null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties["autoRange"]).Value = new DriverEntityValueRange(c.min, c.max, c.step);
                Properties["autoClose"] = new SOLNOTECProperty<long>(this, "autoClose", "autoRange", null, null, null, false, true, false);

                Properties["units"] = new SOLNOTECProperty<string>(this, "units", null, null, null, null, false, true, false);
                Properties["autoOff"] = new SOLNOTECProperty<string>(this, "autoOff", null, null, null, null, false, true, false);
            }

            // The auto flag property is made for every open/close/stop device, while the range,
            // value, units and text properties are made only when auto is prompted.
            Properties["auto"] = new SOLNOTECProperty<bool>(this, "auto", null, null, null, null, false, true, false);
        }

        public void updatePropertiesAutoClose() {
            if (!Device.promptAuto) { return; }

            // Reads the persisted auto-close value that setAutoClose saves and shows it; this
            // requires establishPropertiesAutoClose to have created autoClose.
            Device.autoClose = nd.getLong("savedAutoClose");
            ((SOLNOTECProperty<long>)Properties["autoClose"]).Value = Device.autoClose;
        }

        private bool _isRelay { get; set; }
        public void establishActionsAutoClose(bool isRelay = true) {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsAutoClose {0}  isR:{1} ", Device.hasActions, isRelay));

            ICPLLCAutoOff a = Device as ICPLLCAutoOff;
            if (a is null) { return; }

            // The handlers below read this field when they run, so a later call with a different
            // isRelay changes the direction used by actions already registered.
            _isRelay = isRelay;

            // Removed and rebuilt on each call, so the action follows the current hasAuto and
            // hasActions flags.
            SOLNOTECAction.Remove(Entity, Actions, "closeAuto");
            if (Device.hasAuto && Device.hasActions) {
                // For example, with cover type Shade, close text Close and open text Open, a relay
                // gives "Shade Close w/Auto Open", and a non-relay gives "Shade Open w/Auto
                // Close".
                string btnTitle = isRelay ? a.coverType + " " + a.textClose + " w/Auto " + a.textOpen : a.coverType + " " + a.textOpen + " w/Auto " + a.textClose;

                SOLNOTECAction.get<long>(Entity, Actions, "closeAuto", btnTitle, a.isMinutes ? "Minutes" : "Seconds",
                    a.isMinutes ? "Minutes" : "Seconds").onExecuted += (_, v) => {
                        // The parameter is named Minutes or Seconds to match isMinutes, and the
                        // same name is used to read it back.
                        var sValue = SOLNOTECAction.getLong(v, a.isMinutes ? "Minutes" : "Seconds");

                        handleToggle(_isRelay, sValue);
                    };
            }

            SOLNOTECAction.Remove(Entity, Actions, "auto");
            if (Device.hasActions && Device.hasAuto) {
                SOLNOTECAction.UI(Entity, Actions, "auto").onExecuted += (_, v) => {
                    // Uses the device's current auto-close units as the duration.
                    handleToggle(_isRelay, a.units);

                };
                SOLNOTECAction.set<long>(Entity, Actions, "setAutoClose").onExecuted += (_, v) => {
                    // Stores the new duration on the device, shows it, saves it, and restarts the
                    // PIN unlock window so the keypad does not relock while it is being set.
                    a.units = SOLNOTECAction.getLong(v, "value");

                    ((SOLNOTECProperty<long>)Properties["autoClose"]).Value = a.units;
                    nd.updateSaveAutoClose(a.units);

                    Base.timerStart();
                };
            }
        }

        private long _seconds { get; set; }
        private SOLNOTECTimer _autoTimer { get; set; }

        //determine if auto close needs to kick in
        public void checkForAutoClose() {
            onConsole(string.Format("{0}[{1}] checkForAutoClose HA:{2} U:{3}:{4} O:{5}", Device, Device.Name, Device.hasAuto, Device.autoClose,
                Device.isMinutes, Device.isOn));

            // Does nothing when auto-close is off or the duration is 0.
            if (!Device.hasAuto || Device.autoClose == 0) { return; }

            // For example, 2 minutes gives a countdown of 120 and 45 seconds gives 45.
            _seconds = Device.isMinutes ? Device.autoClose * 60 : Device.autoClose;
            // Replaces the countdown timer; handleTransitionExpired cancels the previous one
            // before calling this method.
            _autoTimer = new SOLNOTECTimer(handleUITimer, 1, true);

            Device.autoRunning = true;

            Base.onUpdate();
        }

        //handle teh ui updates for auto timers
        private void handleUITimer() {
            // The countdown ends when the decrement reaches exactly 0.
            _seconds--;

            if (_seconds == 0) {
                _autoTimer?.Dispose();

                Device.autoRunning = false;

                // Toggles in the opposite direction to the one the closeAuto action used; for
                // example, a relay is closed with true and, when the countdown ends, is toggled
                // with false.
                handleToggle(!_isRelay, 0);

                return;
            }

            TimeSpan t = TimeSpan.FromSeconds(_seconds);
            // The c format gives hh:mm:ss; for example, 299 remaining shows "<defAuto> in
            // 00:04:59" in both the status and PIN text.
            string s = string.Format("{0} in {1:c}", Device.defAuto, t);

            using (Base.PropertyChangeTracker.StartBatchedUpdate()) {
                ((SOLNOTECProperty<string>)Properties["mainStatus"]).Value = s;
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = s;
            }
        }

        public void handleTransitionExpired() {
            onConsole("handleTransitionExpired");

            // Marks the movement as finished before the auto-close check, so a new countdown
            // starts from a stopped device.
            Device.isMoving = false;
            Base.onUpdate();

            cancelAutoTimer();
            checkForAutoClose();

        }

        public void cancelAutoTimer() {
            _autoTimer?.Dispose();

            Device.autoRunning = false;
        }

        /************************************************************************
         * * Extension state
         * */


        public bool initializeHasAuto() {
            // Devices without auto-off support return false and leave hasAuto unchanged.
            ICPLLCAutoOff a = Device as ICPLLCAutoOff;

            if (a is null) { return false; }

            Device.hasAuto = nd.getBool("uiAutoEnabled");
            // The saved duration becomes the default for the auto UI action.
            a.units = nd.getLong("savedAutoClose");

            return Device.hasAuto;
        }
        #endregion
        #region Speed 
        public void establishPropertiesBreezeSpeedRange() {
            onConsole("CPLLCSDKExtensionBase establishPropertiesBreezeSpeedRange ");
            // Only fan devices get speed properties; the range and level are made only when the
            // fan can set its speed.
            if (Device as SOLNOTECFanDevice is null) { return; }

            SOLNOTECFanDevice f = (SOLNOTECFanDevice)Device;

            if (f.hasSetSpeed) {
                Properties["breezeRange"] = new SOLNOTECProperty<DriverEntityValueRange>(this, "breezeRange", null, null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties["breezeRange"]).Value = new DriverEntityValueRange(f.breezeMin, f.breezeMax, f.breezeStep);
                Properties["breezeLevel"] = new SOLNOTECProperty<long>(this, "breezeLevel", "breezeRange", null, null, null, false, true, false);
            }

            Properties["speed"] = new SOLNOTECProperty<bool>(this, "speed", null, null, null, null, false, true, false);
        }

        public void establishActionsBreezeSpeed() {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsBreezeSpeed {0}", Device.hasActions));

            // Returns early for devices that are not fans or have no actions, so the hasActions
            // checks below always hold once reached.
            if (Device as SOLNOTECFanDevice is null || !Device.hasActions) { return; }

            SOLNOTECFanDevice f = (SOLNOTECFanDevice)Device;

            SOLNOTECAction.Remove(Entity, Actions, "levelBreeze");
            if (Device.hasActions && f.hasSetSpeed) {
                // The level action reads its Speed parameter and sets the fan speed; a failure is
                // logged and not passed on.
                SOLNOTECAction.get<long>(Entity, Actions, "levelBreeze", f.coverType + " Speed", "Speed", "Speed").onExecuted += (_, v) => {
                    try {
                        onConsole("CPLLCSDKExtensionBase establishActionsSpeed setSpeed");
                        long s = SOLNOTECAction.getLong(v, "Speed");
                        f.setFanSpeed(s);

                    } catch (System.Exception ex) {
                        onException("CPLLCSDKExtensionBase establishActionsSpeed setSpeed", ex);
                    }
                };
            }

            SOLNOTECAction.Remove(Entity, Actions, "setSpeedLevel");
            if (Device.hasActions && f.hasSetSpeed) {
                SOLNOTECAction.set<long>(Entity, Actions, "setSpeedLevel").onExecuted += (_, v) => {
                    // Ignored while the extension is disabled or unlicensed.
                    if (!isEnabled || !isLicensed) { return; }

                    long s = SOLNOTECAction.getLong(v, "value");
                    ((SOLNOTECProperty<long>)Properties["speedLevel"]).Value = s;

                    f.setFanSpeed(s);

                    Base.timerStart();
                };
            }
        }

        #endregion

        /************************************************************************
         * * Enable / Disable 
         * */
        public void establishActionsEnableDisable (string description = "Extension") {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsEnableDisable {0}", Device.hasEnableDisable));

            // Built once; devices without enable/disable support get neither action.
            if (!Device.hasEnableDisable || Actions.ContainsKey("enabled")) { return; }

            SOLNOTECAction.SQ(this, Actions, "enabled", description + " Enable").onExecuted += (_, v) => {
                onConsole(string.Format("CPLLCSDKExtensionBase enableExtension L:{0} E:{1}", isLicensed, isEnabled));

                // Enabling needs a license and does nothing when already enabled, so a repeated
                // press does not fire enableThis again.
                if (!isLicensed || isEnabled) { return; }

                isEnabled = true;
                // Needs establishEventsEnableDisable to have created the event, otherwise indexing
                // throws.
                Events["enableThis"].Trigger();

                nd.updateSaveEnabled(isEnabled);

                // The enabled state is saved through nd and also written through the configuration
                // controller as savedEnabled.
                CPLLCIO.SaveValue(ConfigurationController, "savedEnabled", string.Format("{0}", isEnabled));
                enableUIDefinition();

                onUpdate();

            };
            SOLNOTECAction.SQ(this, Actions, "disabled", description + " Disable").onExecuted += (_, v) => {
                onConsole(string.Format("CPLLCSDKExtensionBase disableExtension L:{0} E:{1}", isLicensed, isEnabled));

                // Disabling needs a license and does nothing when already disabled.
                if (!isLicensed || !isEnabled) { return; }

                isEnabled = false;
                Events["disableThis"].Trigger();

                nd.updateSaveEnabled(isEnabled);

                disableUIDefinition();

                onUpdate();
            };
        }

        public void establishEventsEnableDisable (string description = "Extension") {
            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsEnableDisable {0}", Device.hasEnableDisable));
            // Built once; the enable/disable actions and establishEnableDisableState depend on
            // these two events.
            if (!Device.hasEnableDisable || Events.ContainsKey("enableThis")) { return; }

            Events["enableThis"] = new SOLNOTECEvent(this, "enableThis", description + " Enabled");
            Events["disableThis"] = new SOLNOTECEvent(this, "disableThis", description + " Disabled");

        }

        public void establishEnableDisableState() {
            // The saved value is read even for devices without enable/disable support; only the UI
            // and events below depend on that support.
            isEnabled = nd.getBool("savedEnabled");

            onConsole(string.Format("CPLLCSDKExtensionBase establishEnableDisableState {0}:{1}", isEnabled, Device.hasEnableDisable));

            if (!Device.hasEnableDisable) { return; }

            // A saved enabled state rebuilds the full UI; a disabled one strips the tile back. The
            // matching event fires only if it exists.
            if (isEnabled) {
                enableUIDefinition();
                if (Events.ContainsKey("enableThis")) {
                    Events["enableThis"].Trigger();
                }
            } else {
                disableUIDefinition();
                if (Events.ContainsKey("disableThis")) {
                    Events["disableThis"].Trigger();
                }
            }
        }

        #region Speed 
        public void establishPropertiesSpeedRange() {
            onConsole("CPLLCSDKExtensionBase establishPropertiesSpeedRange ");
            if (Device as SOLNOTECFanDevice is null) { return; }

            SOLNOTECFanDevice f = (SOLNOTECFanDevice)Device;

            if (f.hasSetSpeed) {
                Properties["speedRange"] = new SOLNOTECProperty<DriverEntityValueRange>(this, "speedRange", null, null, null, null, false, true, false);
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties["speedRange"]).Value = new DriverEntityValueRange(f.min, f.max, f.step);
                Properties["speedLevel"] = new SOLNOTECProperty<long>(this, "speedLevel", "speedRange", null, null, null, false, true, false);
            }

            Properties["speed"] = new SOLNOTECProperty<bool>(this, "speed", null, null, null, null, false, true, false);
        }

        public void establishActionsSpeed() {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsSpeed {0}", Device.hasActions));

            // Same layout as the breeze actions, using the levelSpeed action name.
            if (Device as SOLNOTECFanDevice is null || !Device.hasActions) { return; }

            SOLNOTECFanDevice f = (SOLNOTECFanDevice)Device;

            SOLNOTECAction.Remove(Entity, Actions, "levelSpeed");
            if (Device.hasActions && f.hasSetSpeed) {
                // The action's title is the cover type followed by "Speed".
                SOLNOTECAction.get<long>(Entity, Actions, "levelSpeed", f.coverType + " Speed", "Speed", "Speed").onExecuted += (_, v) => {
                    try {
                        onConsole("CPLLCSDKExtensionBase establishActionsSpeed setSpeed");
                        long s = SOLNOTECAction.getLong(v, "Speed");
                        f.setFanSpeed(s);

                    } catch (System.Exception ex) {
                        onException("CPLLCSDKExtensionBase establishActionsSpeed setSpeed", ex);
                    }
                };
            }

            SOLNOTECAction.Remove(Entity, Actions, "setSpeedLevel");
            if (Device.hasActions && f.hasSetSpeed) {
                SOLNOTECAction.set<long>(Entity, Actions, "setSpeedLevel").onExecuted += (_, v) => {
                    // Ignored while disabled or unlicensed, like the breeze variant.
                    if (!isEnabled || !isLicensed) { return; }

                    long s = SOLNOTECAction.getLong(v, "value");
                    ((SOLNOTECProperty<long>)Properties["speedLevel"]).Value = s;

                    f.setFanSpeed(s);

                    Base.timerStart();
                };
            }
        }
        #endregion

        #region Feedback only
        public void establishActionsFeedback() {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsFeedback {0} ", Device.hasActions));


            // Only on/off devices get feedback actions.
            if (Device as ICPLLCOnOffToggle is null) { return; }

            ICPLLCOnOffToggle t = (ICPLLCOnOffToggle)Device;


            SOLNOTECAction.Remove(Entity, Actions, "feedbackOpened");
            SOLNOTECAction.Remove(Entity, Actions, "feedbackClosed");

            // The old actions are always removed; new ones are added when feedback-only mode is on
            // or the device has actions.
            if (!Device.useOnlyFeedback && !Device.hasActions) { return; }

            // Feedback actions pass feedback true; opened maps to state false and closed to true,
            // matching the direction of the open and close actions.
            SOLNOTECAction.SQ(Entity, Actions, "feedbackOpened", t.coverType + " Feedback " + t.textOpen).onExecuted += (_, v) => {
                handleToggle(false, 0, true);
            };
            SOLNOTECAction.SQ(Entity, Actions, "feedbackClosed", t.coverType + " Feedback " + t.textClose).onExecuted += (_, v) => {
                handleToggle(true, 0, true);
            };

        }


        public bool initializeFeedbackOnly() {
            // forceFeedback turns feedback-only mode on whatever the configuration says.
            Device.useOnlyFeedback = nd.getBool("uiFeedback") || Device.forceFeedback;

            return Device.useOnlyFeedback;
        }
        #endregion

        #region On / Off / Toggle

        public void establishPropertiesOnOffToggle() {
            // Creates the on/off display properties on Entity, not on this object.
            Properties["icOpen"] = new SOLNOTECProperty<string>(Entity, "icOpen", null, null, null, null, false, true, false);
            Properties["icClose"] = new SOLNOTECProperty<string>(Entity, "icClose", null, null, null, null, false, true, false);
            Properties["labelClose"] = new SOLNOTECProperty<string>(Entity, "labelClose", null, null, null, null, false, true, false);
            Properties["labelOpen"] = new SOLNOTECProperty<string>(Entity, "labelOpen", null, null, null, null, false, true, false);
            Properties["copen"] = new SOLNOTECProperty<bool>(Entity, "copen", null, null, null, null, false, true, false);
            Properties["cclose"] = new SOLNOTECProperty<bool>(Entity, "cclose", null, null, null, null, false, true, false);
            Properties["on"] = new SOLNOTECProperty<bool>(Entity, "on", null, null, null, null, false, true, false);
            Properties["off"] = new SOLNOTECProperty<bool>(Entity, "off", null, null, null, null, false, true, false);
        }

        private bool _toggleIsRelay { get; set; }

        public void establishActionsOnOffToggle(bool isRelay = true) {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsOnOffToggle {0} isR:{1} ", Device.hasActions, isRelay));

            // The handlers below read _toggleIsRelay when they run, so the last value passed in
            // applies to all of them.
            if (Device as ICPLLCOnOffToggle is null) { return; }   // check if the object impliments the interface

            ICPLLCOnOffToggle t = (ICPLLCOnOffToggle)Device;

            _toggleIsRelay = isRelay;

            // The device-level actions are created once, keyed on deviceOpen.
            if (!Actions.ContainsKey("deviceOpen") && Device.hasActions) {
                SOLNOTECAction.SQ(Entity, Actions, "deviceOpen", t.coverType + " " + t.textOpen).onExecuted += (_, v) => {
                    // Open sends the opposite of isRelay and close sends isRelay; for example, a
                    // relay opens with false and closes with true.
                    handleToggle(!_toggleIsRelay, 0);
                };
                SOLNOTECAction.SQ(Entity, Actions, "deviceClose", t.coverType + " " + t.textClose).onExecuted += (_, v) => {
                    handleToggle(_toggleIsRelay, 0);
                };
                SOLNOTECAction.SQ(Entity, Actions, "deviceToggle", t.coverType + " " + t.textToggle).onExecuted += (_, v) => {
                    // Toggle flips the current isOn state.
                    handleToggle(!Device.isOn, 0);
                };
            }

            // The tile's UI actions are created once, keyed on open, and always send false for
            // open and true for close whatever isRelay is.
            if (!Actions.ContainsKey("open") && Device.hasActions) {
                //straight toggle stuffs
                SOLNOTECAction.UI(Entity, Actions, "open").onExecuted += (_, v) => {
                    handleToggle(false, 0);
                };

                SOLNOTECAction.UI(Entity, Actions, "close").onExecuted += (_, v) => {
                    handleToggle(true, 0);
                };

                SOLNOTECAction.UI(Entity, Actions, "toggle").onExecuted += (_, v) => {
                    // A tap toggles only while click is enabled; enableUIDefinition turns click
                    // off when a PIN is set.
                    if (!Device.hasClick) { return; }
                    handleToggle(!Device.isOn, 0);
                };
            }
        }

        public void establishEventsOnOff() {
            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsOnOff {0} ", Device.hasActions));

            // Built once, and only for devices with events that implement on/off.
            if (Events.ContainsKey("opened") || !Device.hasEvents) { return; }

            ICPLLCOnOffToggle t = Device as ICPLLCOnOffToggle;
            if (t is null) { return; }

            Events["opened"] = new SOLNOTECEvent(Entity, "opened", t.coverType + " is " + t.textOpen);
            Events["closed"] = new SOLNOTECEvent(Entity, "closed", t.coverType + " is " + t.textClose);
        }

        public void toggleEvent() {
            onConsole(string.Format("{0}[{1}] triggerEvents {2}:{3}:{4}", Device, Device.Name, Events.ContainsKey("closed"), Device.hasEvents, Device.isOn));
            // Returns until establishEventsOnOff has created the events.
            if (!Events.ContainsKey("closed") || !Device.hasEvents) { return; }

            // An on device fires closed, and an off device fires opened.
            if (Device.isOn) {
                toggleEventClosed();
            } else {
                toggleEventOpened();
            }

        }
        /// <summary>
        /// Last on/off event fired, 1 for closed and 2 for opened; a repeated state does not fire
        /// its event again.
        /// </summary>
        private int _lastToggled { get; set; }
        public void toggleEventClosed() {
            onConsole(string.Format("{0}[{1}] Toggle Closed", Device, Device.Name));
            if (_lastToggled != 1) { Events["closed"].Trigger(); }
            _lastToggled = 1;
        }
        public void toggleEventOpened() {
            onConsole(string.Format("{0}[{1}] Toggle Opened", Device, Device.Name));
            if (_lastToggled != 2) { Events["opened"].Trigger(); }
            _lastToggled = 2;
        }

        //toggle base items 
        public void updateState() {
            // Only devices that keep their state take isOn from the persisted savedState value.
            if (Device.useSaveState) { Device.isOn = nd.getBool("savedState"); }
        }
        #endregion

        #region Stop
        public void establishPropertiesStop() {
            // Creates the stop display properties on Entity.
            Properties["icStop"] = new SOLNOTECProperty<string>(Entity, "icStop", null, null, null, null, false, true, false);
            Properties["labelStop"] = new SOLNOTECProperty<string>(Entity, "labelStop", null, null, null, null, false, true, false);
            Properties["cstop"] = new SOLNOTECProperty<bool>(Entity, "cstop", null, null, null, null, false, true, false);
            Properties["moving"] = new SOLNOTECProperty<bool>(Entity, "moving", null, null, null, null, false, true, false);
        }

        public void establishActionsStop() {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsOnOffToggle {0} ", Device.hasActions));

            if (Device as ICPLLCOpenCloseStopToggle is null) { return; }
            ICPLLCOpenCloseStopToggle t = (ICPLLCOpenCloseStopToggle)Device;

            // Removed and rebuilt, so both stop actions follow the current hasStop and hasActions
            // flags.
            SOLNOTECAction.Remove(Entity, Actions, "deviceStop");
            if (Device.hasStop && Device.hasActions) {
                SOLNOTECAction.SQ(Entity, Actions, "deviceStop", t.coverType + " " + t.textStop).onExecuted += (_, v) => {
                    handleStop();
                };
            }

            SOLNOTECAction.Remove(Entity, Actions, "stop");

            if (Device.hasStop && Device.hasActions) {
                SOLNOTECAction.UI(Entity, Actions, "stop").onExecuted += (_, v) => {
                    handleStop();
                };
            }
        }

        private void handleStop() {
            onConsole(string.Format("{0} handleStop O:{1} L:{2} M:{3}", Device, Device.isOn, isLicensed, Device.isMoving));

            // Returns only when unlicensed and not moving, so a moving device can still be stopped
            // without a license.
            if (!isLicensed && !Device.isMoving) { return; }

            // Needs the stopped event, which establishEventsOpenCloseStop creates only when the
            // device has stop.
            Events["stopped"].Trigger();
            // Cancels both the transition and auto-close timers, so neither can fire after the
            // stop.
            _timer?.Dispose();
            _autoTimer?.Dispose();

            Device.isOn = false;
            Device.isMoving = false;
            Base.onUpdate();
        }

        #endregion

        #region OpenCloseStop
        public void establishEventsOpenCloseStop() {
            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsOpenCloseStop HE:{0} ", Device.hasEvents));

            if (Device as ICPLLCOpenCloseStopToggle is null) { return; }

            ICPLLCOpenCloseStopToggle t = (ICPLLCOpenCloseStopToggle)Device;

            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsOpenCloseStop CEO:{0} ", Events.ContainsKey("opened")));
            // The four movement events are built once, only for devices with events.
            if (!Events.ContainsKey("opened") && Device.hasEvents) {
                Events["opened"] = new SOLNOTECEvent(Entity, "opened", t.coverType + " is Opened");
                Events["opening"] = new SOLNOTECEvent(Entity, "opening", t.coverType + " is Opening");
                Events["closing"] = new SOLNOTECEvent(Entity, "closing", t.coverType + " is Closing");
                Events["closed"] = new SOLNOTECEvent(Entity, "closed", t.coverType + " is Closed");
            }

            // The stopped event is rebuilt on each call to follow hasStop; handleStop relies on
            // it.
            SOLNOTECEvent.Remove(Entity, Events, "stopped");
            if (t.hasStop) {
                Events["stopped"] = new SOLNOTECEvent(Entity, "stopped", t.coverType + " is Stopped");
            }
        }


        /// <summary>
        /// Last movement state fired: 1 closed, 2 closing, 3 opening, 4 opened; repeating a state
        /// does not fire its event again.
        /// </summary>
        private int _lastState { get; set; }
        /// <summary>
        /// Empty; the four stateEvent methods below are called directly.
        /// </summary>
        public void stateEvent() {

        }

        public void stateEventClosed() {
            onConsole(string.Format("{0}[{1}] State Closed", Device, Device.Name));
            // The matching event must exist, so establishEventsOpenCloseStop must have run.
            if (_lastState != 1) { Events["closed"].Trigger(); }
            _lastState = 1;
        }
        public void stateEventClosing() {
            onConsole(string.Format("{0}[{1}] State Closing", Device, Device.Name));
            if (_lastState != 2) { Events["closing"].Trigger(); }
            _lastState = 2;
        }
        public void stateEventOpening() {
            onConsole(string.Format("{0}[{1}] State Opening", Device, Device.Name));
            if (_lastState != 3) { Events["opening"].Trigger(); }
            _lastState = 3;
        }
        public void stateEventOpened() {
            onConsole(string.Format("{0}[{1}] State Opened", Device, Device.Name));
            if (_lastState != 4) { Events["opened"].Trigger(); }
            _lastState = 4;
        }
        #endregion

        #region PIN Controls
        public void establishPropertiesPincode() {
            // Replaces any pinCode property made by establishPropertiesMain; the three flags show
            // the keypad, check and save sections.
            Properties["pinCode"] = new SOLNOTECProperty<string>(this, "pinCode", null, null, null, null, false, true, false);
            Properties["pinKeypad"] = new SOLNOTECProperty<bool>(this, "pinKeypad", null, null, null, null, false, true, false);
            Properties["pinPin"] = new SOLNOTECProperty<bool>(this, "pinPin", null, null, null, null, false, true, false);
            Properties["pinSave"] = new SOLNOTECProperty<bool>(this, "pinSave", null, null, null, null, false, true, false);
        }

        public void establishActionsPinCode() {
            onConsole("CPLLCSDKExtensionBase establishActionsPinCode");
            // Builds the PIN actions only once, keyed on pinChange.
            if (Actions.ContainsKey("pinChange")) { return; }

            SOLNOTECAction.UI(this, Actions, "pinChange").onExecuted += (_, v) => {
                onConsole("CPLLCSDKExtensionBase change");
                // Change clears the entry and shows the keypad with save, so the next saved entry
                // becomes the new PIN.
                pinCode = "";
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;

                displaySection(true, false, true, false);
                timerStart();
            };

            SOLNOTECAction.UI(this, Actions, "pinCheck").onExecuted += (_, v) => {
                onConsole("CPLLCSDKExtensionBase check");
                // A wrong code returns silently and leaves the entry in place; a match clears it
                // and shows the controls.
                if (!String.Equals(pinCode, currentPin, StringComparison.CurrentCultureIgnoreCase)) { return; }

                pinCode = "";
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;

                displaySection(false, false, false, true);
                timerStart();
            };

            SOLNOTECAction.UI(this, Actions, "pinCancel").onExecuted += (_, v) => {
                onConsole("CPLLCSDKExtensionBase cancel");
                pinCode = "";
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;

                // Cancel returns to the keypad and check view.
                displaySection(true, true, false, false);
                timerStart();
            };

            SOLNOTECAction.UI(this, Actions, "pinSave").onExecuted += (_, v) => {
                onConsole("CPLLCSDKExtensionBase save");
                // The new PIN is written through the controller as savedPincode and through nd,
                // and becomes the code that checks compare against.
                CPLLCIO.SaveValue(ConfigurationController, "savedPincode", pinCode);
                currentPin = pinCode;
                pinCode = "";

                nd.updateSavePinCode(currentPin);
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;

                displaySection(false, false, false, true);
                timerStart();
            };

            // The keypress action takes a single long argument named args.
            Actions["pinKeypress"] = new SOLNOTECAction(this, "pinKeypress", "pinKeypress");
            Actions["pinKeypress"].AddParameter<long>("args", null, null, null, false, false);
            Actions["pinKeypress"].Create(false, false);
            Actions["pinKeypress"].onExecuted += (_, v) => {
                try {
                    // A read that throws is caught below and logged, leaving the entered code unchanged.
                    var s = v["args"].GetValue<long>();

                    onConsole(string.Format("CPLLCSDKExtensionBase keypress {0}", isLicensed));

                    // Keypresses are ignored without a license.
                    if (!isLicensed) { return; }

                    switch (s) {
                        case 10: pinCode = ""; break; //C
                        // For example, pressing 1, 2, 3 and then 11 leaves "12"; 11 on an empty
                        // entry stays empty; any other value is appended as its digits.
                        case 11: pinCode = String.IsNullOrEmpty(pinCode) ? "" : pinCode.Substring(0, pinCode.Length - 1); break; //bkspace
                        default: pinCode += string.Format("{0}", s); break;
                    }

                    ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;

                } catch (System.Exception ex) {
                    onException("CPLLCSDKExtensionBase keypress", ex);
                }
            };
        }

        public void timerStart() {
            onConsole(string.Format("CPLLCSDKExtensionBase timerStart {0}", enabledPin));
            // Runs only while a PIN is enabled, and each call restarts the relock window from the
            // start.
            if (!enabledPin) { return; }

            // Needs the pinUnlocked event, which beginEvents creates only when the device prompts
            // for a PIN.
            Events["pinUnlocked"].Trigger();

            _pinTimer?.Dispose();
            // Not repeating: when it ends, timerStop relocks the keypad.
            _pinTimer = new SOLNOTECTimer(Device.pinExpire, false, false);
            _pinTimer.onTimedout += timerStop;

            if (!Device.onlyPin) { return; }

            // For devices that are PIN-only, unlocking sets isOn false and locking sets it back to
            // true.
            Device.isOn = false;

            onUpdate();
        }

        public void timerStop() {
            // Relocks by showing the keypad and check sections.
            Events["pinLocked"].Trigger();

            displaySection(true, true, false, false);
            _pinTimer?.Dispose();

            if (!Device.onlyPin) { return; }

            Device.isOn = true;
            onUpdate();
        }

        public void establishEventsPinUnlockedLocked(string description = "Pin") {
            onConsole("CPLLCSDKExtensionBase establishEventsPinUnlockedLocked");
            // Built once; timerStart and timerStop need both events.
            if (Events.ContainsKey("pinLocked")) { return; }


            Events["pinLocked"] = new SOLNOTECEvent(this, "pinLocked", description + " Locked");
            Events["pinUnlocked"] = new SOLNOTECEvent(this, "pinUnlocked", description + " UnLocked");

        }
        #endregion

        #region PIN Code Stuffs
        public void establishPinCodes() {
            onConsole("CPLLCSDKExtensionBase establishPinCodes");
            // Resets to no PIN first, so without the PIN prompt or UI property the controls
            // section alone is shown.
            enabledPin = false;
            currentPin = "";

            if (Attributes.ContainsKey("uiInitialPin") && Properties.ContainsKey("extension:uiDefinition")) {
                currentPin = nd.getString("savedPincode");
                initialPin = nd.getString("uiInitialPin");

                // An empty initial PIN clears the saved PIN, so the PIN is off; otherwise the
                // initial value is used only when no PIN is saved. For example, initial 1234 with
                // none saved gives 1234, and with 9999 saved keeps 9999.
                if (String.IsNullOrEmpty(initialPin)) {
                    nd.updateSavePinCode(initialPin);
                    currentPin = initialPin;
                } else if (string.IsNullOrEmpty(currentPin)) {
                    nd.updateSavePinCode(initialPin);
                    currentPin = initialPin;
                }

                enabledPin = !String.IsNullOrEmpty(currentPin);

                // Any running unlock window is dropped when the PIN settings are re-read.
                _pinTimer?.Dispose();

            }

            // With a PIN, the keypad and check are shown and the controls hidden; without one,
            // only the controls are shown.
            displaySection(enabledPin, enabledPin, false, !enabledPin);

        }
        #endregion

        /************************************************************************
         * * Transition Stuffs 
         * */
        public bool checkForTransition(bool direction) {
            // Returns true when the device is treated as moving; devices without transition
            // support return false and their timers are left alone.
            if (Device as ICPLLCTransition is null) { return false; }
            ICPLLCTransition t = (ICPLLCTransition)Device;

            onConsole(string.Format("{0}[{1}] checkForTransition  D:{2}  T:{3}  MS:{4}", Device, Device.Name, direction, t.hasTransition, t.hasMultiState));

            // Both timers are disposed before any checks, so every later path cancels the previous
            // transition and auto-close.
            _timer?.Dispose();
            _autoTimer?.Dispose();

            // Multi-state devices skip the timer but are still marked moving and return true.
            if (!t.hasMultiState) {
                if (!t.hasTransition) { return false; }

                // Feedback-only devices are marked moving with no timer; the opening or closing
                // timer starts only when the device is driven directly.
                if (!t.useOnlyFeedback) {
                    if (!direction) {
                        // Direction false means opening and uses transitionOpen; true means
                        // closing and uses transitionClose. A time of 0 returns false with no
                        // movement.
                        if (t.transitionOpen == 0) { return false; }

                        _timer = new SOLNOTECTimer(handleTransitionExpired, (int)t.transitionOpen);
                    } else {
                        if (t.transitionClose == 0) { return false; }


                        _timer = new SOLNOTECTimer(handleTransitionExpired, (int)t.transitionClose);
                    }

                }
            }

            // Moving stays true until handleTransitionExpired or handleStop clears it.
            t.isMoving = true;


            return true;
        }
        /************************************************************************
         * * Other base mwthods
         * */
        public void initializeUISettings() {

            // Reloads the UI flags from the just-applied configuration; hasStop can also be forced
            // on by the device.
            Device.hasHome = nd.getBool("uiHome");
            Device.hasRoom = nd.getBool("uiRoom");
            Device.hasClick = nd.getBool("uiClick");
            Device.useOnlyFeedback = nd.getBool("uiFeedback");
            Device.hasTileOnly = nd.getBool("uiTile");

            Device.hasAuto = nd.getBool("uiAutoEnabled");
            Device.hasStop = nd.getBool("uiStopEnabled") || Device.forceStop;

            Device.pinExpire = nd.getLong("uiPinSeconds");

            // Makes the next onUpdate outside initialisation call onInitialize.
            isInitialized = false;

        }

        public void initializeFields() {
            // Needs both the fields prompt and the on/off interface; it then copies the seven
            // configured texts and icons onto the device.
            if (!Device.promptFields) { return; }
            if (Device as ICPLLCOnOffToggle is null) { return; }
            ICPLLCOnOffToggle t = (ICPLLCOnOffToggle)Device;


            t.coverType = nd.getString("uiControlsTitle");
            t.iconClose = nd.getString("uiCloseIcon");
            t.uiClose = nd.getString("uiCloseText");
            t.uiCloseFeedback = nd.getString("uiCloseFeedback");
            t.iconOpen = nd.getString("uiOpenIcon");
            t.uiOpen = nd.getString("uiOpenText");
            t.uiOpenFeedback = nd.getString("uiOpenFeedback");

            isInitialized = false;
        }
    }
}
