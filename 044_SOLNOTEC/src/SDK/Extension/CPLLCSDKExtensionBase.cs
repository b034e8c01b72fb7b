using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionBase : ReflectedAttributeDriverEntity, ICPLLCOwner
    {
        #region Standard Driver Extension Attributes
        public bool isTesting { get; set; }
        public virtual void licenseStateChanged(bool state) { }
        public bool _hasError { get; set; }    // does the driver have an error setup (legacy)
        public bool isLicensed { get; set; } = true;    // does the driver have a valid license (legacy)
        public bool isEnabled { get; set; }     // is the driver enabled or disabled (legacy)
        protected string _licenseKey { get; set; }      // default license setup
        protected int _pollingSeconds { get; set; } // default pollingSeconds entry
        protected bool _hasPolling { get; set; }    // does the driver have polling or not
        public bool isInitialized { get; set; } // has the driver finished the follow sequence (legacy)
        public bool initializing { get; set; }  // is the driver currently running through the following sequence (legacy)
        protected string _name { get; set; }  // standard driver name
        protected SOLNOTECTimer _timer { get; set; } // general timer placeholder
        public CPLLCIO nd { get; set; } // solnotec default config IO driver along with data

        /* properties from SDK */
        public DriverControllerCreationArgs Args { get; set; }
        public DriverImplementationResources Resources { get; set; }
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        public DataDrivenConfigurationControllerArgs cfgArgs { get; set; }
        public IComponentLogger Logger { get; set; }
        public DriverEntityTransportTxChannel Transport { get; set; }
        public ReflectedAttributeDriverEntity Entity { get; set; }
        public CPLLCSDKExtensionBase Base { get; set; }
        public SOLNOTECBaseDevice Device { get; set; }
        public Dictionary<string, ICPLLCAttribute> Attributes { get; set; } = new Dictionary<string, ICPLLCAttribute>();
        public Dictionary<string, ICPLLCProperty> Properties { get; set; } = new Dictionary<string, ICPLLCProperty>();
        public Dictionary<string, SOLNOTECEvent> Events { get; set; } = new Dictionary<string, SOLNOTECEvent>();
        public Dictionary<string, SOLNOTECAction> Actions { get; set; } = new Dictionary<string, SOLNOTECAction>();
        public Dictionary<string, string> eDict { get; set; }   // errors dictionary for main control entity
        public string _module { get; set; }

        /* generic queue system */
        public PCQueue<toggle> Rx { get; set; } = new PCQueue<toggle>(SOLNOTECPlus.cd(-469193889), ThreadPriority.Normal, 100);
        #endregion

        #region Variables

        #region Enable/Disable over PIN Code

            public bool enabledPin { get; set; } = false;
            public bool showPin { get; set; } = false;
            public bool showCheck { get; set; } = false;
            public bool showSave { get; set; } = false;
            public bool showControls { get; set; } = false;
            public string pinCode { get; set; } = string.Empty;
            public string currentPin { get; set; } = string.Empty;
            public string initialPin { get; set; }
            protected SOLNOTECTimer _pinTimer { get; set; } = null;

        #endregion Enable/Disable over PIN Code

        #endregion Variables

        #region Constructor
        /// <summary>
        /// Create the extension, register the command executors and the UI definition property
        /// </summary>
        /// <param name="args">driver creation arguments</param>
        /// <param name="resources">driver implementation resources</param>
        /// <param name="id">controller id</param>
        protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string id) : base(id)
        {
            try
            {
                Args = args;
                Resources = resources;
                // isTesting is still false here since the constructor has not set it, so this line
                // always logs false.
                onConsole(string.Format(SOLNOTECPlus.cd(-469194588), isTesting));
                cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId);
                // Both command executors use GetCommand to route the commands by name.
                var doCommand = new ExtensionDoCommandExecutor(GetCommand, resources.Logger);
                AddCommand(this, SOLNOTECPlus.cd(-469194594), doCommand);
                var setPropertyValue = new ExtensionSetPropertyValueExecutor(GetCommand, resources.Logger);
                AddCommand(this, SOLNOTECPlus.cd(-469194508), setPropertyValue);
                // The UI definition property is created at construction so error and status
                // updates can reach it before setup finishes.
                establishPropertiesUI();
            }
            catch (Exception ex) { onException(SOLNOTECPlus.cd(-469194539), ex); }
        }
        #endregion Constructor

        #region File Level Functions

        public static double ConvertToDouble<T>(T value) { return Convert.ToDouble(value); }

        /// <summary>
        /// Define a virtual function that can be overridden in child classes
        ///     used to register data / variables to cloud for bi / extension level
        ///     certain variables / filters can be registered in child class driver
        /// </summary>
        public virtual void extensionLink() { }

        /// <summary>
        /// Handle toggle change to the OpenCloseStopToggle class
        /// </summary>
        /// <param name="state">boolean state for toggle</param>
        /// <param name="units">define if the units is auto only</param>
        /// <param name="feedback">define if the units is feedback only</param>
        public void handleToggle(bool state, long units, bool feedback = false)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469194398), Device, Device.Name, state, units, feedback, isEnabled, isLicensed, Device.isOn, Device.isDevice));
            // Every command is queued rather than run here, so actions from any thread are handled
            // one at a time in order.
            Rx.Enqueue(new toggle { feedback = feedback, state = state, units = units });
        }

        /// <summary>
        /// Support SOLNOTEC Data IO driver at Extension level without
        /// duplicate writing properties code across Extension classes
        /// Begin the extension by instantiating two objects depending
        /// on where its called from
        /// </summary>
        public void beginExtension()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195101), Device.isExtension, isTesting));
            // Extension modules build the IO driver from the configuration arguments, other
            // drivers from model, ID and logger.
            if (Device.isExtension)
                nd = new CPLLCIO(Attributes, cfgArgs);
            else
                nd = new CPLLCIO(Attributes, Device.Model, Device.ID, Logger);

            // Console output is forwarded only while testing; exceptions are always forwarded.
            if (isTesting) nd.onConsole += onConsole;
            nd.onException += onException;
        }

        /// <summary>
        /// Finish the extension's instantiation by defining
        /// the configuration controller.  Also to include
        /// pre-building all save action logic.  Can be overloaded
        /// in the child class with additional resources.
        /// </summary>
        /// <param name="func">delegate for the extensions configuration controller</param>
        public void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            onConsole($"endExtension | isExtension [{Device.isExtension}] isSerial [{Device.isSerial}]");
            if (Device.promptIcons) nd.addCrestronIcons();      // add icons listing if defined
            nd.addSaveEnabled();        // add save enabled for actions
            nd.addSaveState();          // add save on/off state for actions
            nd.addSavePinCode();        // add save pincode for main embedded ui

            /* for extension level modules */
            if (Device.isExtension)
            {
                nd.establishLMRequired();
                // The required settings are added before the definition items are filled in.
                CPLLCIO.fillIn(nd.Args.Definition.Items);
            }

            // Serial drivers wire the transport into the configuration controller; other drivers
            // pass no transport functions.
            if (Device.isSerial)
            {
                Transport = new DriverEntityTransportTxChannel();
                ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func,
                    new DelegateDataDrivenConfigurationController.SetTransportImplementationFunc(Transport.SetTransportImplementation), Transport.UnsetTransportImplementation);
            }
            else
                ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, null, null);
            
            // The IO driver needs the controller before SaveValue calls made through it can store
            // values.
            nd.ConfigurationController = ConfigurationController;   // assign the configuration controller back to the SOLNOTEC IO Driver               
        }

        /// <summary>
        /// update fields for this driver
        /// </summary>
        public void updateFieldsSettings()
        {
            /* verify this is type open close stop static buffer controller or use a different method */
            var toggle = Device as SOLNOTECBaseDeviceOpenCloseStop;
            // Only open, close, stop devices carry these fields; other devices keep their values.
            if (toggle == null) return;

            toggle.coverType = nd.getString(SOLNOTECPlus.cd(-469203275));
            toggle.iconClose = nd.getString(SOLNOTECPlus.cd(-469202970));
            toggle.uiClose = nd.getString(SOLNOTECPlus.cd(-469202956));
            toggle.uiCloseFeedback = nd.getString(SOLNOTECPlus.cd(-469203006));
            toggle.iconOpen = nd.getString(SOLNOTECPlus.cd(-469203264));
            toggle.uiOpen = nd.getString(SOLNOTECPlus.cd(-469203455));
            toggle.uiOpenFeedback = nd.getString(SOLNOTECPlus.cd(-469203371));
        }

        /// <summary>
        /// update transition
        /// </summary>
        public void updateTransition()
        {
            var toggle = Device as ICPLLCTransition;
            if (toggle == null) return;
            toggle.transitionOpen = nd.getLong(SOLNOTECPlus.cd(-469202523));
            toggle.transitionClose = nd.getLong(SOLNOTECPlus.cd(-469202650));
        }


        /// <summary>
        /// call the standard prompts to drive the solnotec data io configuration
        /// </summary>
        public void standardPromptsExtension()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195054), Device.isExtension, Device.hasUi));
            if (Device.isExtension) nd.addLM(Device.URL);       // if domain setting is there

            if (Device.hasUi)
            {
                if (Device.promptScreen) nd.addScreen(Device.defHome, Device.defRoom, false);
                if (Device.promptClick) nd.addClick(Device.defClick);
                if (Device.promptTileOnly) nd.addTileOnly(Device.defTileOnly);
                if (Device.promptAuto)
                {
                    // A direct cast, so promptAuto on a device of another type throws here.
                    var toggle = (SOLNOTECBaseDeviceOpenCloseStop)Device;
                    nd.addAuto(toggle.defAuto, false);
                }
                if (Device.promptStop) nd.addStop(Device.defStop);
                if (Device.promptFeedback) nd.addFeedback(false);
                if (Device.promptPin) nd.addPinCode(Device.forcePin);
            }
            nd.addMissingUI(Device.defHome, Device.defRoom, Device.defClick, Device.defFeedback, Device.defTileOnly);
            if (Device.promptPolling) nd.addPolling(Device.pollingSeconds);
            // Both travel times default to 5.
            if (Device.promptTransition) nd.addTransition(5, 5);
            if (Device.promptFields)
            {
                // A direct cast as above; promptFields requires an open, close, stop device.
                var devType = (SOLNOTECBaseDeviceOpenCloseStop)Device;
                nd.addControlsTitle(devType.uiTitle);
                nd.addControlsClose(devType.iconClose, devType.textClose, devType.uiClose, devType.uiCloseFeedback);
                nd.addControlsOpen(devType.iconOpen, devType.textOpen, devType.uiOpen, devType.uiOpenFeedback);
            }
        }

        /// <summary>
        /// Define polling seconds / update rate for driver
        /// </summary>
        public void pollingExtension()
        {
            if (!Device.hasPolling) return;
            nd.addPolling(Device.pollingSeconds);
        }

        /// <summary>
        /// start the polling timer that serves the override update rate for a driver
        /// </summary>
        private SOLNOTECTimer pollingTimer { get; set; }
        public void startPolling()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195247), _hasPolling, _pollingSeconds));
            if (!_hasPolling) return;
            // A repeating timer at the polling interval; it runs only when polling was turned on
            // during the configuration apply. Every apply starts polling again, so the previous
            // timer is disposed first.
            pollingTimer?.Dispose();
            pollingTimer = new SOLNOTECTimer(_pollingSeconds, true, false);
            pollingTimer.onTimedout += Device.pollingUpdate;

        }

        /// <summary>
        /// stop the polling update rate
        /// </summary>
        public void stopPolling()
        {
            onConsole(SOLNOTECPlus.cd(-469195190));
            // The timer is disposed but not cleared, so a repeat stop calls Dispose again.
            pollingTimer?.Dispose();
        }
        #endregion File Level Functions

        #region Attributes

        /// <summary>
        /// This function is overridden by child classes mainly
        /// for setting up outbound attributes from an extension module
        /// so that LM Configuration wizard can point the variables
        /// to the extension module outputs
        /// </summary>
        public virtual void insertAttributes() { }

        #endregion Attributes

        #region Properties
        public void beginProperties(string item = "")
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469194830), item, Device.Name, Device.promptPin));
            establishPropertiesMain();
            establishPropertiesPincode();
        }

        /* UI DEFINITION SHELL */

            /// <summary>
            /// establish properties UI definition
            /// </summary>
            public void establishPropertiesUI()
            {
                Properties[SOLNOTECPlus.cd(-469194855)] = new SOLNOTECProperty<string>(this, SOLNOTECPlus.cd(-469194855));
            }

            /// <summary>
            /// remove properties for this element
            /// </summary>
            public void removePropertiesUI()
            {
                // Removing twice is allowed; the second call finds no key and returns.
                if (!Properties.ContainsKey(SOLNOTECPlus.cd(-469194855))) return;
                Properties[SOLNOTECPlus.cd(-469194855)].Remove();
                Properties.Remove(SOLNOTECPlus.cd(-469194855));
            }

        /* STANDARD PROPERTIES */

            /// <summary>
            /// establish the main properties for this control entity
            /// </summary>
            public void establishPropertiesMain()
            {
                Properties[SOLNOTECPlus.cd(-469188771)] = new SOLNOTECProperty<string>(this, SOLNOTECPlus.cd(-469188771));
                Properties[SOLNOTECPlus.cd(-469189460)] = new SOLNOTECProperty<string>(this, SOLNOTECPlus.cd(-469189460));
                Properties[SOLNOTECPlus.cd(-469190558)] = new SOLNOTECProperty<string>(this, SOLNOTECPlus.cd(-469190558));
                Properties[SOLNOTECPlus.cd(-469189442)] = new SOLNOTECProperty<string>(this, SOLNOTECPlus.cd(-469189442));
                Properties[SOLNOTECPlus.cd(-469194758)] = new SOLNOTECProperty<bool>(this, SOLNOTECPlus.cd(-469194758));
            }
        #endregion Properties

        #region Actions
        public void beginActions(string item = "")
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469194803), item, Device.Name, Device.hasActions));
            Base.establishActionsEnableDisable(description: SOLNOTECPlus.cd(-469193227));    // establish driver actions for driver level enable and disable
            Base.establishActionsPinCode();      // establish driver pin code and unlocking functionality
        }
        #endregion Actions

        #region Events
        /// <summary>
        /// begin the event establishment at the extension level
        /// </summary>
        public void beginEvents(string item = "")
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469194956), item, Device.Name, Device.hasEvents));
            Base.establishEventsEnableDisable(description: SOLNOTECPlus.cd(-469193227));     // establish main driver event to drud
            if (Device.promptPin) Base.establishEventsPinUnlockedLocked(description: SOLNOTECPlus.cd(-469194978)); // estblish driver level events
        }

        #endregion Events
         
        #region Executors
        #region Main Extension Level Executors

        #region Initialize Extension Level Attributes
        /// <summary>
        /// Extension configuration item change event
        /// </summary>
        /// <param name="action">Is testing or administrator setting up the extension</param>
        /// <param name="stepId">configuraiton step index</param>
        /// <param name="values">cloud settings values</param>
        /// <returns>errors if applicable</returns>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469194908), action, stepId));
            // A fresh dictionary on every apply, so errors from an earlier step never carry over.
            eDict = new Dictionary<string, string>();   // dictionary of configuration errors if there are any
            initializing = true;
            isInitialized = false;

            // This step id is left before any flags are restored, so initializing stays true and
            // isInitialized stays false after it, which makes doNotUpdate report true until onEnd
            // runs.
            if (stepId == SOLNOTECPlus.cd(-469204365)) return null;       // if the step id is button or commit or 'submit the configuration' just leave

            // The Initialize action returns here with no errors and reads no values, leaving the
            // initializing flags set as above.
            if (action == DataDrivenConfigurationController.ApplyConfigurationAction.Initialize) return null;

            try
            {
                /* Update the local SOLNOTEC IO driver CFG */
                nd.Update(values);
                
                if (Properties.ContainsKey(SOLNOTECPlus.cd(-469194855)))
                {
                    // changes that require refreshing the HTML
                    if (Attributes[SOLNOTECPlus.cd(-469201414)].Changed ||
                        Attributes[SOLNOTECPlus.cd(-469201482)].Changed ||
                        Attributes[SOLNOTECPlus.cd(-469201650)].Changed ||
                        Attributes[SOLNOTECPlus.cd(-469202147)].Changed ||
                        Attributes[SOLNOTECPlus.cd(-469202374)].Changed)
                    {
                        // Settings are read before the definition is rebuilt because
                        // updateUiDefinition strips tags based on hasTileOnly, hasClick, hasHome
                        // and hasRoom.
                        initializeUISettings();     // initialize new UI Settings
                        updateUiDefinition();       // refresh user interface definition
                    }

                    // Runs on every apply, not only when the UI attributes changed, so the enable
                    // or disable event fires again each time the configuration is applied.
                    establishEnableDisableState();      // establish the enable / disable state
                }

                // Reset before the check below so that a polling value of zero or a missing
                // attribute leave polling off.
                _hasPolling = false;

                if (Attributes.ContainsKey(SOLNOTECPlus.cd(-469203177)))
                {
                    // _pollingSeconds is reread on every apply, so a reapply without a polling
                    // change keeps the configured polling interval.
                    _pollingSeconds = (int)nd.getLong(SOLNOTECPlus.cd(-469203177));
                    _hasPolling = (_pollingSeconds == 0) ? false : true;
                }

                // Order matters: hasAuto and the feedback flag are set before
                // updatePropertiesAutoClose and updateState, which depend on the device settings
                // read here.
                initializeHasAuto();        // establish auto close units on or off
                initializeFeedbackOnly();   // update feedback only settings 
                initializeFields();         // feedback only icons and ui settings
                updatePropertiesAutoClose();          // update autoclose textbox settings for controls
                updateTransition();         // update transition for cover 
                updateState();              // update save on/off state
                onConsole(string.Format(SOLNOTECPlus.cd(-469195612), isEnabled, enabledPin, maskPin(currentPin)));
                // Both the success path and the exception path return through the same helper, so
                // errors put in eDict before an exception are still reported.
                return handleApplyConfigurationItemsReturn();       // handle the return correctly
            }
            catch (Exception ex) { onException(SOLNOTECPlus.cd(-469195619), ex); }

            return handleApplyConfigurationItemsReturn();       // handle the return correctly
        }

        /// <summary>
        /// Handle return value for return method for apply configuration items
        /// </summary>
        public ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195575), eDict.Count));
            // Only the first error message becomes the summary text, while the whole dictionary is
            // passed along; with no entries the method returns null, meaning success.
            if (eDict.Count > 0) return new ConfigurationItemErrors(eDict, eDict.Values.ToList()[0]);
            return null;
        }
        #endregion Initialize Extension Level Attributes

        #region Enable / Disable / UI / Active State
        /// <summary>
        /// Enable the driver
        /// </summary>
        public void enableUIDefinition()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195721), Properties.ContainsKey(SOLNOTECPlus.cd(-469194855))));
            // Without the UI definition property nothing is changed, including the click and tile
            // flags.
            if (!Properties.ContainsKey(SOLNOTECPlus.cd(-469194855))) return;    // ignore attempts to find this item in the dictionary
            // Click and tile options are read again from the configuration each time, replacing
            // values left by disableUIDefinition.
            Device.hasClick = nd.getBool(SOLNOTECPlus.cd(-469201650));
            Device.hasTileOnly = nd.getBool(SOLNOTECPlus.cd(-469202374));
            establishPinCodes();
            // A set pin overrides the configured click and tile options so the controls can only
            // be reached through the pin screen.
            if (enabledPin)
            {
                Device.hasClick = false;
                Device.hasTileOnly = false;
            }
            updateUiDefinition();
        }

        /// <summary>
        /// Disable the ui definition according tothe rules defiend and updated
        /// </summary>
        /// <param name="click"></param>
        public void disableUIDefinition(bool click = false, bool tile = true)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195751), Properties.ContainsKey(SOLNOTECPlus.cd(-469194855))));
            if (!Properties.ContainsKey(SOLNOTECPlus.cd(-469194855))) return;    // ignore attempts to find this item in the dictionary
            Device.hasClick = click;
            Device.hasTileOnly = tile;
            updateUiDefinition();
        }
        /// <summary>
        /// update the user interface definition
        /// </summary>
        public void updateUiDefinition()
        {
            try
            {
                var uiPath = Args.DriverDataDirectoryPath + SOLNOTECPlus.cd(-469195704) + Device.ui + SOLNOTECPlus.cd(-469195358);
                onConsole(string.Format(SOLNOTECPlus.cd(-469195351), Device.hasClick, Device.hasTileOnly, Device.hasHome, Device.hasRoom, uiPath));
                // A missing definition file leaves the current definition as it is, with no error
                // raised.
                if (!File.Exists(uiPath)) return;     // if the file doesn't exist just leave
                var tileKey = SOLNOTECPlus.cd(-469195272);                     // define the has tile key tag
                var clickKey = SOLNOTECPlus.cd(-469195303);                    // define the has click state key tag
                var iHomeKey = SOLNOTECPlus.cd(-469195461);                    // define the has home key tag
                var iRoomKey = SOLNOTECPlus.cd(-469195394);                    // define the has room key tag

                var readText = File.ReadAllText(uiPath);                    // read definition from path
                // Each replacement takes the output of the one before, so the order of tile,
                // click, home and room matters; click tags are removed only when both click and
                // tile are off.
                var nText = (Device.hasTileOnly) ? readText.Replace(tileKey, string.Empty) : readText;  // if no tile strip it out.
                var cText = (!Device.hasClick && !Device.hasTileOnly) ? nText.Replace(clickKey, string.Empty) : nText;
                var hText = (Device.hasHome) ? cText.Replace(iHomeKey, SOLNOTECPlus.cd(-469195491)) : cText;
                var rText = (Device.hasRoom) ? hText.Replace(iRoomKey, SOLNOTECPlus.cd(-469195440)) : hText;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469194855)]).Value = rText;    // set the ui definition string to definition
            }
            catch (Exception ex) { onException(SOLNOTECPlus.cd(-469196107), ex); }
        }

        public virtual bool doNotUpdate()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196150), _hasError, initializing, isLicensed));
            // Updates are held while errored, during configuration, or when unlicensed.
            if (_hasError == true || initializing == true || isLicensed != true) return true;
            return false;
        }
        #endregion Enable / Disable / UI / Active State

        #region Callback Functions
        public virtual void onConsole(string message) { }
        public virtual void displaySection(bool pin, bool check, bool save, bool controls)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196085), pin, check, save, controls));
            showPin = pin;
            showCheck = check;
            showSave = save;
            showControls = controls;
            onUpdate();
        }
        public void setSections()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196270), showPin, showCheck, showSave, showControls));
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469196207)]).Value = showPin;
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469195870)]).Value = showCheck;
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469195864)]).Value = showSave;
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469194758)]).Value = showControls;
        }
        public void clearSections()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196270), showPin, showCheck, showSave, showControls));
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469196207)]).Value = false;
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469195870)]).Value = false;
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469195864)]).Value = false;
            ((SOLNOTECProperty<bool>)Properties[SOLNOTECPlus.cd(-469194758)]).Value = false;
        }
        public virtual void onBegin()
        {
            onConsole(SOLNOTECPlus.cd(-469195841));
            initializing = true;
            // The begin message goes through onError with hasError false, so it shows in the
            // status without blocking later errors.
            onError(SOLNOTECPlus.cd(-469195903), SOLNOTECPlus.cd(-469192936), false);
        }

        public virtual void onEnd() { onEnd(false); }
        public virtual void onEnd(bool reset)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195876), reset));
            // Without reset an error flag set earlier stays, and doNotUpdate keeps reporting true.
            if (reset) _hasError = false;
            initializing = false;
            isInitialized = false;
            onUpdate();
        }
        public virtual void onException(string area, Exception ex)
        {
            onErrorLog(area + SOLNOTECPlus.cd(-469198473) + ex.Message);
            ErrorLog.Exception(area, ex);
        }

        public virtual void onIsLicensed()
        {
            enableUIDefinition();   // activate the enableDisable state
            // Resetting here clears any error from before licensing and ends initializing.
            onEnd(reset: true);      // set on was successful from licensed function
        }
        public virtual void onLicenseExpired()
        {
            onError(message: SOLNOTECPlus.cd(-469193732), icon: SOLNOTECPlus.cd(-469193770), hasError: true);                // enter error into status window
        }
        public virtual void onInvalidLogin()
        {
            onError(SOLNOTECPlus.cd(-469195796), SOLNOTECPlus.cd(-469193770), true);                // enter error into status window
        }
        public virtual void onInvalidURL()
        {
            onError(SOLNOTECPlus.cd(-469195784), SOLNOTECPlus.cd(-469193770), true);                // enter error into status window
        }
        public virtual void onDuplicatePort()
        {
            onError(SOLNOTECPlus.cd(-469195818), SOLNOTECPlus.cd(-469193770), true);                // enter error into status window
        }
        public virtual void onError(string message, string icon = "icAlertRegular", bool hasError = true)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195997), message, icon, hasError, Properties.ContainsKey(SOLNOTECPlus.cd(-469194855))));
            // Only the first error is shown; later errors are dropped until _hasError is cleared
            // by onEnd with reset.
            if (_hasError == true) return;
            _hasError = hasError;
            if (!Properties.ContainsKey(SOLNOTECPlus.cd(-469194855))) return;    // ignore attempts to find this item in the dictionary
            // Icon, cleared text and message change in one batch so the status area updates once.
            using (PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469188771)]).Value = icon;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189460)]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189442)]).Value = message;
            }
            /* establish defaults */
            disableUIDefinition(click: false, tile: true);  // disable the buttons
        }

        public void onErrorLog(string message)
        {
            ErrorLog.Error(SOLNOTECPlus.cd(-469196030) + _module + SOLNOTECPlus.cd(-469196009));
            ErrorLog.Error(SOLNOTECPlus.cd(-469196030) + _module + SOLNOTECPlus.cd(-469198473) + message);
            ErrorLog.Error(SOLNOTECPlus.cd(-469196030) + _module + SOLNOTECPlus.cd(-469196009));

            if (!isTesting) return;

            onConsole(SOLNOTECPlus.cd(-469196030) + _module + SOLNOTECPlus.cd(-469195919));
            onConsole(SOLNOTECPlus.cd(-469196030) + _module + SOLNOTECPlus.cd(-469198473) + message);
            onConsole(SOLNOTECPlus.cd(-469196030) + _module + SOLNOTECPlus.cd(-469195919));
        }

        public virtual void onClear(string message) { }
        public virtual void onInitialize() { }
        public virtual void onUpdate()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469195941), isInitialized));
            // Every update while not initialized runs onInitialize again; initializeUISettings and
            // initializeFields clear the flag to force this.
            if (!isInitialized) onInitialize();     // call this to make sure the driver is initialized
        }

        /// <summary>
        /// hide the characters of a pin code before it is written to a log
        /// </summary>
        private static string maskPin(string pin)
        {
            // The mask keeps the length, for example a four-digit pin is logged as four stars;
            // empty or null gives an empty string.
            return string.IsNullOrEmpty(pin) ? string.Empty : new string('*', pin.Length);
        }
        #endregion Callback Functions

        #region Enable / Disable
        /// <summary>
        /// Establish Enable / Disable Extension action
        /// </summary>
        /// <param name="description"></param>
        public void establishActionsEnableDisable(string description = "Extension")
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196671), Device.hasEnableDisable));
            if (!Device.hasEnableDisable) return;
            // Enable and disable actions are built once per extension; later calls keep the first
            // description.
            if (Actions.ContainsKey(SOLNOTECPlus.cd(-469196605))) return;     // only build this action once at the extension level
            SOLNOTECAction.SQ(@this: this, actions: Actions, action: SOLNOTECPlus.cd(-469196605),
                description: description + SOLNOTECPlus.cd(-469196587)).onExecuted += enable;
            SOLNOTECAction.SQ(@this: this, actions: Actions, action: SOLNOTECPlus.cd(-469196761),
                description: description + SOLNOTECPlus.cd(-469196746)).onExecuted += disable;
        }

        /// <summary>
        /// Establish Extension Level Driver events
        /// </summary>
        /// <param name="description"></param>
        public void establishEventsEnableDisable(string description = "Extension")
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196743), Device.hasEnableDisable));
            if (!Device.hasEnableDisable) return;
            if (Events.ContainsKey(SOLNOTECPlus.cd(-469196678))) return;     // only build this property once at the extension level
            // Both events reset, and enable and disable trigger them on each change.
            Events[SOLNOTECPlus.cd(-469196678)] = new SOLNOTECEvent(@this: this, name: SOLNOTECPlus.cd(-469196678), description: description + SOLNOTECPlus.cd(-469196725), reset: true);
            Events[SOLNOTECPlus.cd(-469196710)] = new SOLNOTECEvent(@this: this, name: SOLNOTECPlus.cd(-469196710), description: description + SOLNOTECPlus.cd(-469196376), reset: true);
        }

        /// <summary>
        /// establish enable disable state for the cover interface
        /// </summary>
        public void establishEnableDisableState()
        {
            // isEnabled is read before the hasEnableDisable check, so it is set even when the
            // driver has no enable or disable support.
            isEnabled = nd.getBool(SOLNOTECPlus.cd(-469204264));
            onConsole(string.Format(SOLNOTECPlus.cd(-469196360), isEnabled, Device.hasEnableDisable));
            if (!Device.hasEnableDisable) return;

            if (isEnabled)
            {
                // enableUIDefinition reads the pin state again, so a set pin turns off click and
                // tile even when enabled.
                enableUIDefinition();
                if (Events.ContainsKey(SOLNOTECPlus.cd(-469196678))) Events[SOLNOTECPlus.cd(-469196678)].Trigger();
            }
            else
            {
                disableUIDefinition(click: false, tile: true);
                if (Events.ContainsKey(SOLNOTECPlus.cd(-469196710))) Events[SOLNOTECPlus.cd(-469196710)].Trigger();
            }
        }
        #endregion Enable / Disable

        #region Feedback / Toggle
        /// <summary>
        /// establish feedback actions
        /// </summary>
        public void establishActionsFeedback()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196296), Device.hasActions));
            var toggle = Device as ICPLLCOnOffToggle;
            if (toggle == null) return;

            // Both feedback actions are removed first so a change in settings never leaves a stale
            // action registered.
            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469196482));     // remove the action
            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469196533));
            // Feedback open and close actions are registered when either feedback-only mode or
            // actions are on.
            if (!Device.useOnlyFeedback && !Device.hasActions) return;
            SOLNOTECAction.SQ(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469196482), description: toggle.coverType + SOLNOTECPlus.cd(-469196444) + toggle.textOpen)
                .onExecuted += (actionName, parameters) => { doOpen(actionName, parameters); };
            SOLNOTECAction.SQ(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469196533), description: toggle.coverType + SOLNOTECPlus.cd(-469196444) + toggle.textClose)
                .onExecuted += (actionName, parameters) => { doClose(actionName, parameters); };
        }

        /// <summary>
        /// read the feedback only setting, forced on when the device requires it
        /// </summary>
        /// <returns>whether the device uses feedback only</returns>
        public bool initializeFeedbackOnly()
        {
            // The device force flag wins over the configured value, so feedback-only cannot be
            // turned off when forced.
            Device.useOnlyFeedback = (nd.getBool(SOLNOTECPlus.cd(-469202147)) || Device.forceFeedback) ? true : false;
            return Device.useOnlyFeedback;

        }
        #endregion Feedback / Toggle

        #region OnOffToggle
        public void establishPropertiesOnOffToggle()
        {
            Properties[SOLNOTECPlus.cd(-469190639)] = new SOLNOTECProperty<string>(Entity, SOLNOTECPlus.cd(-469190639));
            Properties[SOLNOTECPlus.cd(-469190641)] = new SOLNOTECProperty<string>(Entity, SOLNOTECPlus.cd(-469190641));
            Properties[SOLNOTECPlus.cd(-469192719)] = new SOLNOTECProperty<string>(Entity, SOLNOTECPlus.cd(-469192719));
            Properties[SOLNOTECPlus.cd(-469192738)] = new SOLNOTECProperty<string>(Entity, SOLNOTECPlus.cd(-469192738));
            /* booleans */
            Properties[SOLNOTECPlus.cd(-469193637)] = new SOLNOTECProperty<bool>(Entity, SOLNOTECPlus.cd(-469193637));
            Properties[SOLNOTECPlus.cd(-469193642)] = new SOLNOTECProperty<bool>(Entity, SOLNOTECPlus.cd(-469193642));
            Properties[SOLNOTECPlus.cd(-469193604)] = new SOLNOTECProperty<bool>(Entity, SOLNOTECPlus.cd(-469193604));
            Properties[SOLNOTECPlus.cd(-469193610)] = new SOLNOTECProperty<bool>(Entity, SOLNOTECPlus.cd(-469193610));
        }
        private bool isRelay { get; set; } = false;
        public void establishActionsOnOffToggle(bool isRelay = true)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469196427), Device.hasActions, isRelay));
            var devType = Device as ICPLLCOnOffToggle;
            if (devType == null) return;

            this.isRelay = isRelay;
            // The on, off and toggle actions are built once; the relay flag is still stored on
            // every call, so the lambdas use the latest value.
            if (!Actions.ContainsKey(SOLNOTECPlus.cd(-469189310)) && Device.hasActions)
            {
                SOLNOTECAction.SQ(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469189310), description: devType.coverType + SOLNOTECPlus.cd(-469198473) + devType.textOpen)
                    .onExecuted += (actionName, parameters) => { doOn(actionName, parameters); };
                SOLNOTECAction.SQ(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469189293), description: devType.coverType + SOLNOTECPlus.cd(-469198473) + devType.textClose)
                    .onExecuted += (actionName, parameters) => { doOff(actionName, parameters); };
                SOLNOTECAction.SQ(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469180738), description: devType.coverType + SOLNOTECPlus.cd(-469198473) + devType.textToggle)
                    .onExecuted += (actionName, parameters) => { doToggle(actionName, parameters); };
            }

            /* handle the UI Specific Open Close Stop methods */
            if (!Actions.ContainsKey(SOLNOTECPlus.cd(-469180787)) && Device.hasActions)
            {
                SOLNOTECAction.UI(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469180787))
                    .onExecuted += (actionName, parameters) => { doOpenUI(actionName, parameters); };
                SOLNOTECAction.UI(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469180784))
                    .onExecuted += (actionName, parameters) => { doCloseUI(actionName, parameters); };
                SOLNOTECAction.UI(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469189112))
                    .onExecuted += (actionName, parameters) => { doClickUI(actionName, parameters); };
            }
        }
        public void establishEventsOnOff()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180700), Device.hasActions));
            if (Events.ContainsKey(SOLNOTECPlus.cd(-469190509)) || !Device.hasEvents) return;
            var devType = Device as ICPLLCOnOffToggle;
            if (devType == null) return;
            Events[SOLNOTECPlus.cd(-469190509)] = new SOLNOTECEvent(@this: Entity, name: SOLNOTECPlus.cd(-469190509), description: devType.coverType + SOLNOTECPlus.cd(-469180706) + devType.textOpen, reset: true);
            Events[SOLNOTECPlus.cd(-469189808)] = new SOLNOTECEvent(@this: Entity, name: SOLNOTECPlus.cd(-469189808), description: devType.coverType + SOLNOTECPlus.cd(-469180706) + devType.textClose, reset: true);
        }
        public void toggleEvent()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180891), Device, Device.Name, Events.ContainsKey(SOLNOTECPlus.cd(-469189808)), Device.hasEvents, Device.isOn));
            if (!Events.ContainsKey(SOLNOTECPlus.cd(-469189808)) || !Device.hasEvents) return;
            // An on device counts as closed here, matching the relay convention that on means
            // closed.
            if (Device.isOn) toggleEventClosed(); else toggleEventOpened();
        }
        private int _eventState { get; set; } = 0;
        public void toggleEventClosed()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180918), Device, Device.Name));
            
            // Edge-triggered: the closed event fires only when the stored state changes to 1, so
            // repeated closed reports raise it once.
            if (_eventState != 1) Events[SOLNOTECPlus.cd(-469189808)].Trigger();
            _eventState = 1;

        }
        public void toggleEventOpened()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180817), Device, Device.Name));
            // Same rule for opened, stored as 2; the state starts at 0 so the first report always
            // fires.
            if (_eventState != 2) Events[SOLNOTECPlus.cd(-469190509)].Trigger();
            _eventState = 2;       // record that the events were changed
        }
        public void updateState()
        {
            // The saved on state is applied only when the device uses save state.
            if (Device.useSaveState) Device.isOn = nd.getBool(SOLNOTECPlus.cd(-469204471));
        }
        #endregion OnOffToggle

        #region Stop
        public void establishPropertiesStop()
        {
            Properties[SOLNOTECPlus.cd(-469197094)] = new SOLNOTECProperty<string>(Entity, SOLNOTECPlus.cd(-469197094));
            Properties[SOLNOTECPlus.cd(-469192754)] = new SOLNOTECProperty<string>(Entity, SOLNOTECPlus.cd(-469192754));
            /* booleans */
            Properties[SOLNOTECPlus.cd(-469193297)] = new SOLNOTECProperty<bool>(Entity, SOLNOTECPlus.cd(-469193297));
            Properties[SOLNOTECPlus.cd(-469193659)] = new SOLNOTECProperty<bool>(Entity, SOLNOTECPlus.cd(-469193659));
        }
        public void establishActionsStop()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180864), Device.hasActions));
            var toggle = Device as ICPLLCOpenCloseStopToggle;
            if (toggle == null) return;

            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469180539));     // remove the action
            if (Device.hasStop && Device.hasActions)
            {
                SOLNOTECAction.SQ(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469180539), description: toggle.coverType + SOLNOTECPlus.cd(-469198473) + toggle.textStop)
                    .onExecuted += (actionName, parameters) => { doStop(actionName, parameters); };
            }

            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469180526));     // remove the action
            if (Device.hasStop && Device.hasActions)
            {
                SOLNOTECAction.UI(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469180526)).onExecuted += (actionName, parameters) => { doStopUI(actionName, parameters); };
            }
        }
        private void stop()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180519), Device, Device.isOn, isLicensed, Device.isMoving));
            // Stop goes ahead when licensed or when moving; only an unlicensed device that is not
            // moving is ignored.
            if (!(isLicensed || Device.isMoving)) return;

            // The stop event is indexed directly; it exists only when establishEventsOpenCloseStop
            // ran with hasStop set, otherwise this lookup throws.
            Events[SOLNOTECPlus.cd(-469180480)].Trigger();   // trigger the stop
            // Stopping cancels both travel and the auto-close countdown, so a stopped cover never
            // closes on its own afterwards.
            _timer?.Dispose();      // dispose anytime a stop occurs
            _autoCloseTimer?.Dispose();      // dispose anytime a stop occurs
            // Stopping always leaves the device off and not moving, whichever way it was
            // travelling.
            Device.isOn = false;
            Device.isMoving = false;
            Base.onUpdate();
        }
        #endregion Stop

        #region OpenCloseStop
        /// <summary>
        /// Establish Events Open Close Stop
        /// </summary>
        public void establishEventsOpenCloseStop()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180462), Device.hasEvents));
            var toggle = Device as ICPLLCOpenCloseStopToggle;
            if (toggle == null) return;
            onConsole(string.Format(SOLNOTECPlus.cd(-469180653), Events.ContainsKey(SOLNOTECPlus.cd(-469190509))));
            // The four state events are built once; an existing opened event stops them being
            // rebuilt on later calls.
            if (!Events.ContainsKey(SOLNOTECPlus.cd(-469190509)) && Device.hasEvents)
            {
                Events[SOLNOTECPlus.cd(-469190509)] = new SOLNOTECEvent(@this: Entity, name: SOLNOTECPlus.cd(-469190509), description: toggle.coverType + SOLNOTECPlus.cd(-469180591), reset: true);
                Events[SOLNOTECPlus.cd(-469181266)] = new SOLNOTECEvent(@this: Entity, name: SOLNOTECPlus.cd(-469181266), description: toggle.coverType + SOLNOTECPlus.cd(-469181264), reset: true);
                Events[SOLNOTECPlus.cd(-469181298)] = new SOLNOTECEvent(@this: Entity, name: SOLNOTECPlus.cd(-469181298), description: toggle.coverType + SOLNOTECPlus.cd(-469181296), reset: true);
                Events[SOLNOTECPlus.cd(-469189808)] = new SOLNOTECEvent(@this: Entity, name: SOLNOTECPlus.cd(-469189808), description: toggle.coverType + SOLNOTECPlus.cd(-469181202), reset: true);
            }
            // The stop event is removed and rebuilt on every call so it follows the current
            // hasStop setting.
            SOLNOTECEvent.Remove(@this: Entity, events: Events, name: SOLNOTECPlus.cd(-469180480));
            if (toggle.hasStop)
            {
                Events[SOLNOTECPlus.cd(-469180480)] = new SOLNOTECEvent(@this: Entity, name: SOLNOTECPlus.cd(-469180480), description: toggle.coverType + SOLNOTECPlus.cd(-469181185), reset: true);
            }
        }
        private int _openCloseStopState { get; set; } = 0;
        public void stateEventClosed()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469181235), Device, Device.Name));
            // The open, close, stop states share one value: 1 closed, 2 closing, 3 opening, 4
            // opened; each event fires only on a change into its state.
            if (_openCloseStopState != 1) Events[SOLNOTECPlus.cd(-469189808)].Trigger();
            _openCloseStopState = 1;

        }
        public void stateEventOpened()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469181337), Device, Device.Name));
            if (_openCloseStopState != 4) Events[SOLNOTECPlus.cd(-469190509)].Trigger();
            _openCloseStopState = 4;       // record that the events were changed
        }
        public void stateEventClosing()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469181407), Device, Device.Name));
            if (_openCloseStopState != 2) Events[SOLNOTECPlus.cd(-469181298)].Trigger();
            _openCloseStopState = 2;       // record that the events were changed
        }
        public void stateEventOpening()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469181438), Device, Device.Name));
            if (_openCloseStopState != 3) Events[SOLNOTECPlus.cd(-469181266)].Trigger();
            _openCloseStopState = 3;       // record that the events were changed
        }
        public void stateEvent()
        {
        }
        #endregion OpenCloseStop

        #region Pin Code / Administration
        public void establishPropertiesPincode()
        {
            Properties[SOLNOTECPlus.cd(-469189489)] = new SOLNOTECProperty<string>(this, name: SOLNOTECPlus.cd(-469189489));
            Properties[SOLNOTECPlus.cd(-469196207)] = new SOLNOTECProperty<bool>(@this: this, name: SOLNOTECPlus.cd(-469196207));
            Properties[SOLNOTECPlus.cd(-469195870)] = new SOLNOTECProperty<bool>(@this: this, name: SOLNOTECPlus.cd(-469195870));
            Properties[SOLNOTECPlus.cd(-469195864)] = new SOLNOTECProperty<bool>(@this: this, name: SOLNOTECPlus.cd(-469195864));
        }
        public void establishActionsPinCode()
        {
            onConsole(SOLNOTECPlus.cd(-469181317));
            // Pin actions are built once; an existing number action stops the whole set being
            // rebuilt.
            if (Actions.ContainsKey(SOLNOTECPlus.cd(-469181001))) return;
            SOLNOTECAction.UI(this, Actions, SOLNOTECPlus.cd(-469181001)).onExecuted += eventNumber;     // number event action

            SOLNOTECAction.UI(this, Actions, SOLNOTECPlus.cd(-469181000)).onExecuted += eventChange;    // change event action

            SOLNOTECAction.UI(this, Actions, SOLNOTECPlus.cd(-469181044)).onExecuted += eventReset;     // clear pin code

            SOLNOTECAction.UI(this, Actions, SOLNOTECPlus.cd(-469195864)).onExecuted += eventSave;      // save pin code

            // The extension action takes a long parameter, as its handler reads it.
            Actions[SOLNOTECPlus.cd(-469181039)] = new SOLNOTECAction(this, SOLNOTECPlus.cd(-469181039), SOLNOTECPlus.cd(-469181039));
            Actions[SOLNOTECPlus.cd(-469181039)].AddParameter<long>(SOLNOTECPlus.cd(-469180960), null, null, null, false, false, null);
            Actions[SOLNOTECPlus.cd(-469181039)].Create(false, false);
            Actions[SOLNOTECPlus.cd(-469181039)].onExecuted += eventExtension;

        }
        public void timerStart()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469180937), enabledPin));
            // With no pin set there is no unlock event or timer, so the controls stay open.
            if (!enabledPin) return;

            /* trigger the unlock event event */
            Events[SOLNOTECPlus.cd(-469180966)].Trigger();

            // A new entry restarts the expiry, so each press gives the full pinExpire time again.
            _pinTimer?.Dispose();
            _pinTimer = new SOLNOTECTimer(Device.pinExpire, false, false);
            _pinTimer.onTimedout += timerStop;

            /* fix the toggle state */
            if (!Device.onlyPin) return;
            Device.isOn = false;
            onUpdate();
        }

        public void timerStop()
        {
            Events[SOLNOTECPlus.cd(-469181144)].Trigger();
            // On expiry the screen goes back to pin entry with the check section and the controls
            // hidden.
            displaySection(pin: true, check: true, save: false, controls: false);
            _pinTimer?.Dispose();

            /* fix the toggle state */
            if (!Device.onlyPin) return;
            Device.isOn = true;
            onUpdate();
        }
        public void establishEventsPinUnlockedLocked(string description = "Pin")
        {
            onConsole(SOLNOTECPlus.cd(-469181128));
            // Both pin events are built together, so one check covers both.
            if (Events.ContainsKey(SOLNOTECPlus.cd(-469181144))) return;
            Events[SOLNOTECPlus.cd(-469181144)] = new SOLNOTECEvent(this, name: SOLNOTECPlus.cd(-469181144), description: description + SOLNOTECPlus.cd(-469181059), reset: true);
            Events[SOLNOTECPlus.cd(-469180966)] = new SOLNOTECEvent(this, name: SOLNOTECPlus.cd(-469180966), description: description + SOLNOTECPlus.cd(-469181105), reset: true);
        }
        public void establishPinCodes()
        {
            onConsole(SOLNOTECPlus.cd(-469181089));
            // The pin starts off and empty, so without the pin attribute or the UI property the
            // controls are shown with no lock.
            enabledPin = false;
            currentPin = string.Empty;
            if (Attributes.ContainsKey(SOLNOTECPlus.cd(-469203555)) && Properties.ContainsKey(SOLNOTECPlus.cd(-469194855)))
            {
                currentPin = nd.getString(SOLNOTECPlus.cd(-469204425));
                initialPin = nd.getString(SOLNOTECPlus.cd(-469203555));
                /* enforce the whole updated pin code save thing */
                if (string.IsNullOrEmpty(initialPin))
                {
                    nd.updateSavePinCode(initialPin);
                    currentPin = initialPin;
                }
                else if (string.IsNullOrEmpty(currentPin))
                {
                    nd.updateSavePinCode(initialPin);
                    currentPin = initialPin;
                }
                enabledPin = (!string.IsNullOrEmpty(currentPin));
                _pinTimer?.Dispose();
            }
            // The entry screen and check show while a pin is set; controls show only when there is
            // none.
            displaySection(pin: enabledPin, check: enabledPin, save: false, controls: (!enabledPin) ? true : false);
        }
        #endregion Pin Code / Administration

        #region Speed
        public void establishPropertiesSpeedRange()
        {
            onConsole(SOLNOTECPlus.cd(-469181823));
            var fans = Device as SOLNOTECFanDevice;
            if (fans == null) return;
            if (fans.hasSetSpeed)
            {
                // The range value is set before the dependent speed property that names it.
                Properties[SOLNOTECPlus.cd(-469181756)] = new SOLNOTECProperty<DriverEntityValueRange>(this, SOLNOTECPlus.cd(-469181756));
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties[SOLNOTECPlus.cd(-469181756)]).Value = new DriverEntityValueRange(fans.min, fans.max, fans.step);
                Properties[SOLNOTECPlus.cd(-469193878)] = new SOLNOTECProperty<long>(@this: this, name: SOLNOTECPlus.cd(-469193878), dependsOn: SOLNOTECPlus.cd(-469181756));
            }
            Properties[SOLNOTECPlus.cd(-469181739)] = new SOLNOTECProperty<bool>(@this: this, name: SOLNOTECPlus.cd(-469181739));
        }
        public void establishActionsSpeed()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469181735), Device.hasActions));
            var devType = Device as ICPLLCSpeed;
            if (devType == null) return;
            if (!Device.hasActions) return;

            /* coverage for set open/close and stop action */
            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469181933));
            // The get speed action is removed and rebuilt so it follows the current hasSetSpeed
            // setting.
            if (Device.hasActions && devType.hasSetSpeed)
            {
                SOLNOTECAction.@get<long>(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469181933), description: devType.coverType + SOLNOTECPlus.cd(-469181856), label: SOLNOTECPlus.cd(-469193882), units: SOLNOTECPlus.cd(-469193882))
                    .onExecuted += (actionName, parameters) => { doSetSpeed(actionName, parameters); };
            }
            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469181835));     // remove the action
            if (Device.hasActions && devType.hasSetSpeed) SOLNOTECAction.@set<long>(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469181835)).onExecuted += (actionName, parameters) => { doSetCapture(actionName, parameters); };
        }
        #endregion Speed

        #region SOLNOTECBaseDeviceOpenCloseStop Transition / States
        #region Transition, Multistate, AutoClose Initialization
        /// <summary>
        /// Check for transition states and whether or not the cover had multistate
        /// Establish the cover to turn off / on after a count down to simulate its timeneeded
        /// to close before a turn on of the device
        /// </summary>
        /// <param name="direction">direction of travel, false uses the open transition and true the close transition</param>
        /// <returns>whether or not we are waiting for transition to expire</returns>
        public bool checkForTransition(bool direction)
        {
            var multiState = Device as ICPLLCTransition;
            if (multiState == null) return false;
            onConsole(string.Format(SOLNOTECPlus.cd(-469181887), Device, Device.Name, direction, multiState.hasTransition, multiState.hasMultiState));
            /* turn off any timers first in case existing tarnsition running */
            _timer?.Dispose();
            _autoCloseTimer?.Dispose();
            // With multistate the device is marked moving and no timer is set, so travel only ends
            // when something else clears isMoving.
            if (!multiState.hasMultiState)      // if nothing, just go about your business like normal
            {
                if (!multiState.hasTransition) return false;
                // In feedback-only mode no travel timer runs, but the device is still marked
                // moving and the method returns true.
                if (!multiState.useOnlyFeedback)
                {
                    if (!direction)
                    {
                        // A zero travel time counts as no transition: the method returns false and
                        // the caller treats the move as immediate.
                        if (multiState.transitionOpen == 0) return false;
                        // The travel time is narrowed to int, so values beyond the int range would
                        // not keep their meaning.
                        _timer = new SOLNOTECTimer(handleTransitionExpired, (int)multiState.transitionOpen, false, false);
                    }
                    else
                    {
                        if (multiState.transitionClose == 0) return false;
                        _timer = new SOLNOTECTimer(handleTransitionExpired, (int)multiState.transitionClose, false, false);
                    }
                }
            }
            // Reached for multistate devices, or for transitions with a nonzero travel time or in
            // feedback-only mode.
            multiState.isMoving = true;
            return true;    // multistate and transition >0
        }

        /// <summary>
        /// read the UI settings from the configuration
        /// </summary>
        public void initializeUISettings()
        {
            Device.hasHome = nd.getBool(SOLNOTECPlus.cd(-469201482));
            Device.hasRoom = nd.getBool(SOLNOTECPlus.cd(-469201414));
            Device.hasClick = nd.getBool(SOLNOTECPlus.cd(-469201650));
            Device.useOnlyFeedback = nd.getBool(SOLNOTECPlus.cd(-469202147));
            Device.hasTileOnly = nd.getBool(SOLNOTECPlus.cd(-469202374));
            Device.hasAuto = nd.getBool(SOLNOTECPlus.cd(-469202930));
            // Stop is on when configured or forced by the device.
            Device.hasStop = (nd.getBool(SOLNOTECPlus.cd(-469202664)) || Device.forceStop) ? true : false;
            // The pin expiry is read with the other UI settings and used by each unlock timer.
            Device.pinExpire = nd.getLong(SOLNOTECPlus.cd(-469204318));      // grab when the UI settings are originally called
            isInitialized = false;
        }

        /// <summary>
        /// read the label and icon fields from the configuration
        /// </summary>
        public void initializeFields()
        {
            if (!Device.promptFields) return;                    // main gate to stop the change of the label / fields
            var toggle = Device as ICPLLCOnOffToggle;
            if (toggle == null) return;
            toggle.coverType = nd.getString(SOLNOTECPlus.cd(-469203275));
            toggle.iconClose = nd.getString(SOLNOTECPlus.cd(-469202970));
            toggle.uiClose = nd.getString(SOLNOTECPlus.cd(-469202956));
            toggle.uiCloseFeedback = nd.getString(SOLNOTECPlus.cd(-469203006));
            toggle.iconOpen = nd.getString(SOLNOTECPlus.cd(-469203264));
            toggle.uiOpen = nd.getString(SOLNOTECPlus.cd(-469203455));
            toggle.uiOpenFeedback = nd.getString(SOLNOTECPlus.cd(-469203371));
            isInitialized = false;
        }
        #endregion Transition, Multistate, AutoClose Initialization
        #endregion SOLNOTECBaseDeviceOpenCloseStop Transition / States

        #region Auto Close
        public void establishPropertiesAutoClose()
        {
            onConsole(SOLNOTECPlus.cd(-469194691));


            var toggle = Device as SOLNOTECBaseDeviceOpenCloseStop;
            if (toggle == null ) return;

            if (Device.promptAuto)
            {
                Properties[SOLNOTECPlus.cd(-469194637)] = new SOLNOTECProperty<DriverEntityValueRange>(@this: this, name: SOLNOTECPlus.cd(-469194637));
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties[SOLNOTECPlus.cd(-469194637)]).Value = new DriverEntityValueRange(toggle.min, toggle.max, toggle.step);
                // The auto close value property depends on the range set just above, so the range
                // is created first.
                Properties[SOLNOTECPlus.cd(-469190216)] = new SOLNOTECProperty<long>(@this: this, name: SOLNOTECPlus.cd(-469190216), dependsOn: SOLNOTECPlus.cd(-469194637));
                Properties[SOLNOTECPlus.cd(-469190542)] = new SOLNOTECProperty<string>(@this: this, name: SOLNOTECPlus.cd(-469190542));
                Properties[SOLNOTECPlus.cd(-469190568)] = new SOLNOTECProperty<string>(@this: this, name: SOLNOTECPlus.cd(-469190568));
            }
            Properties[SOLNOTECPlus.cd(-469190264)] = new SOLNOTECProperty<bool>(@this: this, name: SOLNOTECPlus.cd(-469190264));
        }

        public void updatePropertiesAutoClose()
        {
            if (!Device.promptAuto) return;
            // The property is cast to long and indexed directly; it exists only when
            // establishPropertiesAutoClose ran with promptAuto set.
            Device.autoClose = nd.getLong(SOLNOTECPlus.cd(-469204378));
            ((SOLNOTECProperty<long>)Properties[SOLNOTECPlus.cd(-469190216)]).Value = Device.autoClose;
        }

        private bool isRelayAutoClose { get; set; }
        public void establishActionsAutoClose(bool isRelay = true)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469194685), Device.hasActions, isRelay));
            var toggle = Device as ICPLLCAutoOff;
            if (toggle == null) return;
            isRelayAutoClose = isRelay;

            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469194353));     // remove the action
            if (Device.hasAuto && Device.hasActions)
            {
                // The label order follows the relay flag so the action names the direction auto
                // close will drive.
                var description = (isRelay)
                    ? toggle.coverType + SOLNOTECPlus.cd(-469198473) + toggle.textClose + SOLNOTECPlus.cd(-469194337) + toggle.textOpen
                    : toggle.coverType + SOLNOTECPlus.cd(-469198473) + toggle.textOpen + SOLNOTECPlus.cd(-469194337) + toggle.textClose;
                // The units label follows the minutes setting, matching the conversion in
                // checkForAutoClose.
                SOLNOTECAction.@get<long>(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469194353), description: description, label: (toggle.isMinutes) ? SOLNOTECPlus.cd(-469193907) : SOLNOTECPlus.cd(-469193861), units: (toggle.isMinutes) ? SOLNOTECPlus.cd(-469193907) : SOLNOTECPlus.cd(-469193861))
                .onExecuted += (actionName, parameters) => { doAutoClose(actionName, parameters); };
            }

            SOLNOTECAction.Remove(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469190264));     // remove the action
            if (Device.hasActions && Device.hasAuto)
            {
                SOLNOTECAction.UI(@this: Entity, actions: Actions, action: SOLNOTECPlus.cd(-469190264)).onExecuted += (actionName, parameters) => { doAutoClose(actionName, parameters); };
                SOLNOTECAction.@set<long>(@this: Entity, actions: Actions, action: (SOLNOTECPlus.cd(-469194258))).onExecuted += (actionName, units) => { doSets(actionName, units); };
            }

        }

        private long _autoCloseUnits { get; set; } = 0;
        private SOLNOTECTimer _autoCloseTimer { get; set; }
        /// <summary>
        /// check for an autoclose units and set things up if condition is met
        /// </summary>
        public void checkForAutoClose()
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469194243), Device, Device.Name, Device.hasAuto, Device.autoClose, Device.isMinutes, Device.isOn));
            // A zero countdown means auto close is off, so no timer is started even when hasAuto
            // is set.
            if ((!Device.hasAuto || Device.autoClose == 0)) return;

            // In minutes mode the value is turned into seconds, for example an autoClose of 5
            // gives 300 one-second ticks; otherwise the value is used as seconds.
            _autoCloseUnits = (Device.isMinutes) ? Device.autoClose * 60 : Device.autoClose;    // get the units to do the calculations.
            // A one-second repeating timer; handleAutoCloseExpired counts _autoCloseUnits down by
            // one each tick.
            _autoCloseTimer = new SOLNOTECTimer(handleAutoCloseExpired, 1, true, false);
            Device.autoRunning = true;
            Base.onUpdate();
        }

        private void handleAutoCloseExpired()
        {
            var units = _autoCloseUnits;
            // The count is decremented before the zero test, so a start value of 3 fires the
            // toggle on the third tick and shows 2 and 1 seconds remaining before that.
            _autoCloseUnits = units - 1;          // count down

            // Only an exact zero ends the countdown; a value that is already zero or below when
            // ticking starts would keep counting down and never match, which the guard in
            // checkForAutoClose prevents by refusing zero.
            if (_autoCloseUnits == 0)
            {
                _autoCloseTimer?.Dispose();     // dispose of the timer
                Device.autoRunning = false;
                // Auto close drives the opposite of the relay flag: with isRelay true the state
                // sent is false, with isRelay false it is true, and it goes through the queue like
                // any other command.
                handleToggle(state: !isRelayAutoClose, units: 0, feedback: false);    //isRelay = true => isOn,  closed = true => !isOn
                return;
            }
            // The remaining seconds are shown as a time span, for example 125 units display as
            // 00:02:05.
            var st = TimeSpan.FromSeconds(_autoCloseUnits);
            var message = string.Format(SOLNOTECPlus.cd(-469194443), Device.defAuto, st);
            // Both the status and pin text properties change in one batch so the UI sees a single
            // update per tick.
            using (Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189442)]).Value = message;
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189489)]).Value = message;
            }
        }

        /// <summary>
        /// Handle Transition with expiration
        /// </summary>
        public void handleTransitionExpired()
        {
            onConsole(SOLNOTECPlus.cd(-469194496));
            Device.isMoving = false;
            Base.onUpdate();
            // The auto-close countdown only starts once travel has finished; any countdown still
            // running is cancelled first so two timers never run together.
            cancelAutoTimer();
            checkForAutoClose();
        }

        /// <summary>
        /// Handle and stop the autoclose timer always
        /// </summary>
        public void cancelAutoTimer()
        {
            _autoCloseTimer?.Dispose();
            // Cancelling always clears the running flag even when no timer exists.
            Device.autoRunning = false;
        }

        /// <summary>
        /// read the auto close settings from the configuration
        /// </summary>
        /// <returns>whether auto close is on</returns>
        public bool initializeHasAuto()
        {
            var toggle = Device as ICPLLCAutoOff;
            // Only auto-off devices read these settings; other devices report auto close off.
            if (toggle == null) return false;
            Device.hasAuto = nd.getBool(SOLNOTECPlus.cd(-469202930));
            toggle.units = nd.getLong(SOLNOTECPlus.cd(-469204378));
            return Device.hasAuto;
        }
        #endregion Auto Close
        #region Extension Executors

        /// <summary>
        /// Main event for handling enable/disable of driver.
        /// </summary>
        /// <param name="actionName">name of the executed action</param>
        /// <param name="parameters">action parameters if any available</param>
        private void enable(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469181511), isLicensed, isEnabled));
            // Unlicensed drivers ignore enable and disable, and a repeated enable or disable does
            // nothing and raises no event.
            if (!isLicensed) return;
            if (isEnabled) return;

            isEnabled = true;
            Events[SOLNOTECPlus.cd(-469196678)].Trigger();
            nd.updateSaveEnabled(isEnabled);                   // update and save
            /* have the SOLNOTEC IO driver update the local file */
            CPLLCIO.SaveValue(ConfigurationController, SOLNOTECPlus.cd(-469204264), string.Format(SOLNOTECPlus.cd(-469199287), isEnabled));

            enableUIDefinition();       // enable the ui definition
            onUpdate();
        }

        /// <summary>
        /// Main event for handling enable / disable of driver.
        /// </summary>
        /// <param name="actionName">name of the executed action</param>
        /// <param name="parameters">action parameters if any available</param>
        private void disable(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(string.Format(SOLNOTECPlus.cd(-469181455), isLicensed, isEnabled));
            if (!isLicensed) return;
            if (!isEnabled) return;

            isEnabled = false;
            Events[SOLNOTECPlus.cd(-469196710)].Trigger();
            // Unlike enable, disable stores the flag only through updateSaveEnabled and makes no
            // direct SaveValue call.
            nd.updateSaveEnabled(isEnabled);                   // update the old enable / disable code

            disableUIDefinition(click: false, tile: true);
            onUpdate();
        }
        /// <summary>
        /// action executed function
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doOpen(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            // Feedback open sends state false with the feedback flag, meaning open is the off
            // state, as in the relay convention.
            handleToggle(state: false, units: 0, feedback: true);    //isRelay = true => isOn,  closed = true => !isOn
        }

        /// <summary>
        /// action executed function
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doClose(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            handleToggle(state: true, units: 0, feedback: true);       //isRelay = true => isOn,  closed = true => !isOn
        }

        /// <summary>
        /// action executed function, turns on according to the relay setting
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doOn(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            // On and off follow the relay flag: with isRelay true, on sends false and off sends
            // true.
            handleToggle(state: !isRelay, units: 0, feedback: false);
        }

        /// <summary>
        /// action executed function, turns off according to the relay setting
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doOff(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            handleToggle(state: isRelay, units: 0, feedback: false);
        }

        /// <summary>
        /// action executed function
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doToggle(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            // Toggle inverts the current device state at the time the action runs, not at the time
            // the queue processes it.
            handleToggle(state: !Device.isOn, units:0, feedback: false);    //isRelay = true => isOn,  closed = true => !isOn
        }

        /// <summary>
        /// action executed function
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doOpenUI(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            handleToggle(state: false, units: 0, feedback: false);    //isRelay = true => isOn,  closed = true => !isOn
        }

        /// <summary>
        /// action executed function
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doCloseUI(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            handleToggle(state: true, units: 0, feedback: false);       //isRelay = true => isOn,  closed = true => !isOn
        }

        /// <summary>
        /// action executed function
        /// </summary>
        /// <param name="parameters">action parameters if any available</param>
        private void doClickUI(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            // Clicks are ignored while clicking is off, which enableUIDefinition forces whenever a
            // pin is set.
            if (!Device.hasClick) return;
            handleToggle(state: !Device.isOn, units: 0, feedback: false);    //isRelay = true => isOn,  closed = true => !isOn
        }
        /// <summary>
        /// function executed in action for stop action
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="parameters"></param>
        private void doStop(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            stop();
        }

        /// <summary>
        /// function executed in action for stop ui action
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="parameters"></param>
        private void doStopUI(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            stop();
        }

        /// <summary>
        /// start a new pin code entry
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="parameters"></param>
        private void eventNumber(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(SOLNOTECPlus.cd(-469181642) + maskPin(pinCode) + SOLNOTECPlus.cd(-469181666) + maskPin(currentPin) + SOLNOTECPlus.cd(-469197933));
            pinCode = string.Empty;
            ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189489)]).Value = pinCode;
            displaySection(pin: true, check: false, save: true, controls: false);
            timerStart();
        }

        /// <summary>
        /// change to --> new pin
        /// handle / enable save pin buttons
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="parameters"></param>
        private void eventChange(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(SOLNOTECPlus.cd(-469181600) + maskPin(pinCode) + SOLNOTECPlus.cd(-469181666) + maskPin(currentPin) + SOLNOTECPlus.cd(-469197933));
            // Unlock requires the entered code to match the saved one, ignoring case under the
            // current culture; a mismatch keeps the screen unchanged and starts no timer.
            if (!string.Equals(pinCode, currentPin, StringComparison.CurrentCultureIgnoreCase)) return;
            pinCode = string.Empty;
            ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189489)]).Value = pinCode;
            displaySection(pin: false, check: false, save: false, controls: true);
            timerStart();
        }
        /// <summary>
        /// reset
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="parameters"></param>
        private void eventReset(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(SOLNOTECPlus.cd(-469181621));
            pinCode = string.Empty;
            ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189489)]).Value = pinCode;
            displaySection(pin: true, check: true, save: false, controls: false);
            timerStart();
        }
        /// <summary>
        /// save the entered pin code as the new pin code
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="parameters"></param>
        private void eventSave(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole(SOLNOTECPlus.cd(-469182282));
            // The new code is saved through the configuration controller and the IO driver, and it
            // is stored even when empty, which leaves the pin off at the next setup.
            CPLLCIO.SaveValue(ConfigurationController, SOLNOTECPlus.cd(-469204425), pinCode);   // update the new pincode field and save it
            currentPin = pinCode;
            pinCode = string.Empty;
            nd.updateSavePinCode(currentPin);       // update and save
            ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189489)]).Value = pinCode;
            displaySection(pin: false, check: false, save: false, controls: true);
            timerStart();
        }

        private void eventExtension(string actionName, IDictionary<string, DriverEntityValue> parameters)
        {
            try
            {
                // Parameter values 10 and 11 are control codes, reset and delete last, and every
                // other number is appended as text, so multi-digit numbers add several characters.
                long number = parameters[SOLNOTECPlus.cd(-469180960)].GetValue<long>();
                onConsole(string.Format(SOLNOTECPlus.cd(-469182313), maskPin($"{number}"), isLicensed));
                // The key is indexed directly; a missing parameter throws and is caught and logged
                // below.
                if (!isLicensed) return;
                if (number == 10) { pinCode = string.Empty; }             // reset
                else if (number == 11) { pinCode = string.IsNullOrEmpty(pinCode) ? string.Empty : pinCode.Substring(0, pinCode.Length - 1); }      // clear last
                else pinCode += string.Format(SOLNOTECPlus.cd(-469199287), number);                              // add the number
                ((SOLNOTECProperty<string>)Properties[SOLNOTECPlus.cd(-469189489)]).Value = pinCode;
            }
            catch (Exception ex) { onException(SOLNOTECPlus.cd(-469182216), ex); }
        }
        #endregion Extension Executors
        #endregion Main Extension Level Executors
        #endregion Executors
    }
}
