/*
 * Builds a Crestron driver entity that links a SOLNOTEC device model to a CPLLCIO configuration
 * helper, and creates the properties, actions and events that the device's UI and automation use.
 * A subclass calls beginExtension to create nd, adds prompts with standardPromptsExtension or
 * pollingExtension, and then calls endExtension to build the configuration controller.
 * ApplyConfigurationItems later reads the applied values back through nd into Device fields.
 * Properties, Actions and Events are name-keyed dictionaries filled by the establish methods, and
 * many handlers index them directly, so the matching establish call has to run first. Action
 * handlers pass user commands to handleToggle, which only queues them on Rx, while timers drive
 * transitions, auto-close countdowns, polling and pin-lock expiry. The error, initializing and
 * license flags gate UI changes through onError, onEnd, onUpdate and doNotUpdate.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SOLNOTEC.SDK.Extension
{
    //  BEGIN: CPLLCSDKExtensionBase ************************************************************
    public class CPLLCSDKExtensionBase : ReflectedAttributeDriverEntity, ICPLLCOwner
    {
        /// <summary>
        /// Gates console output: when true, beginExtension forwards nd's console messages to
        /// onConsole, and onErrorLog echoes each error to the console as well as to the error log.
        /// </summary>
        public bool isTesting { get; set; } = false;

        /// <summary>
        /// Starts true. While it is false, doNotUpdate reports true and the enable/disable,
        /// setSpeedLevel and pinKeypress handlers ignore their input.
        /// </summary>
        public bool isLicensed { get; set; } = true;
        /// <summary>
        /// Loaded from savedEnabled by establishEnableDisableState and changed only by the
        /// enabled/disabled actions, which persist each change; setSpeedLevel ignores input while
        /// this is false.
        /// </summary>
        public bool isEnabled { get; set; } = false;

        /// <summary>
        /// This class only ever assigns false here (ApplyConfigurationItems, onEnd,
        /// initializeUISettings, initializeFields), and each reset re-arms onUpdate's call to
        /// onInitialize.
        /// </summary>
        public bool isInitialized { get; set; } = false;
        /// <summary>
        /// Set by onBegin and ApplyConfigurationItems and cleared only by onEnd; while true,
        /// onUpdate returns at once and doNotUpdate reports true.
        /// </summary>
        public bool initializing { get; set; } = false;

        /// <summary>
        /// Created in beginExtension; every nd.getX, addX and updateSaveX call in this class needs
        /// beginExtension to have run first, otherwise it fails with a null reference.
        /// </summary>
        public CPLLCIO nd { get; set; }

        /// <summary>
        /// Kept from the constructor; updateUiDefinition builds the UI definition file path from
        /// Args.DriverDataDirectoryPath.
        /// </summary>
        public DriverControllerCreationArgs Args { get; set; }
        public DriverImplementationResources Resources { get; set; }

        /// <summary>
        /// Handed to CPLLCIO in beginExtension; ApplyConfigurationItems and establishPinCodes check
        /// it for the pollingSeconds and uiInitialPin keys before they read those values.
        /// </summary>
        public Dictionary<string, ICPLLCAttribute> Attributes { get; set; } = new Dictionary<string, ICPLLCAttribute>();
        /// <summary>
        /// Creating an entry again under the same key replaces the earlier object. Many setters
        /// cast and index entries without checking, so the establish method that creates a property
        /// must run before anything writes to it.
        /// </summary>
        public Dictionary<string, ICPLLCProperty> Properties { get; set; } = new Dictionary<string, ICPLLCProperty>();
        public Dictionary<string, ICPLLCTypeDefinition> TypeDefinitions { get; set; } = new Dictionary<string, ICPLLCTypeDefinition>();

        /// <summary>
        /// The establish methods check these keys to avoid registering twice, while handlers such
        /// as timerStart and handleStop index them directly and throw KeyNotFoundException if the
        /// entry was never created.
        /// </summary>
        public Dictionary<string, SOLNOTECEvent> Events { get; set; } = new Dictionary<string, SOLNOTECEvent>();
        public Dictionary<string, SOLNOTECAction> Actions { get; set; } = new Dictionary<string, SOLNOTECAction>();

        /// <summary>
        /// Replaced with an empty dictionary at the start of every ApplyConfigurationItems call;
        /// handleApplyConfigurationItemsReturn turns any entries into the returned errors.
        /// </summary>
        public Dictionary<string, string> eDict { get; set; }

        // Module
        public string _module { get; set; }

        // RX
        public PCQueue<toggle> Rx { get; set; } = new PCQueue<toggle>("Rx", ThreadPriority.Normal, 100);
        /// <summary>
        /// Empty hook for subclasses; nothing in this class calls it.
        /// </summary>
        public virtual void licenseStateChanged(bool state)
        {

        }

        // Fields
        protected string _licenseKey { get; set; }
        /// <summary>
        /// Set only by ApplyConfigurationItems from the pollingSeconds value, and it is the period
        /// startPolling uses.
        /// </summary>
        protected int _pollingSeconds { get; set; }
        /// <summary>
        /// False unless the applied pollingSeconds is non-zero; while false, startPolling returns
        /// without creating a timer.
        /// </summary>
        protected bool _hasPolling { get; set; }
        protected string _name { get; set; }

        /// <summary>
        /// Holds the transition timer started by checkForTransition; both checkForTransition and
        /// handleStop dispose it before doing anything else.
        /// </summary>
        protected SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// Unlock timer for the pin: timerStart replaces it on each call, and when it times out it
        /// calls timerStop.
        /// </summary>
        protected SOLNOTECTimer _pinTimer { get; set; }


        /// <summary>
        /// Created only for serial devices in endExtension, where its set and unset methods become
        /// the configuration controller's transport callbacks.
        /// </summary>
        public DriverEntityTransportTxChannel Transport { get; set; }
        /// <summary>
        /// Created in endExtension and also given to nd; the enable action and pinSave write saved
        /// values through it with CPLLCIO.SaveValue.
        /// </summary>
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        public DataDrivenConfigurationControllerArgs cfgArgs { get; set; }
        public IComponentLogger Logger { get; set; }

        public ReflectedAttributeDriverEntity Entity { get; set; }
        /// <summary>
        /// The entity that actions and the toggle and stop properties are registered against, and
        /// whose onUpdate, timerStart and establish methods many handlers call. It must be set
        /// before beginActions, beginEvents or any method that establishes actions.
        /// </summary>
        public CPLLCSDKExtensionBase Base { get; set; }
        /// <summary>
        /// Its flags (isExtension, hasUi, the promptX switches, hasActions and so on) decide which
        /// prompts, properties, actions and events get built; nearly every method dereferences it
        /// without a null check.
        /// </summary>
        public SOLNOTECBaseDevice Device { get; set; }

        //  BEGIN: extensionLink
        public virtual void extensionLink()
        {
        }
        //  END: extensionLink

        //  BEGIN: ConvertToDouble
        public static double ConvertToDouble<T>(T value)
        {
            return Convert.ToDouble(value);
        }
        //  END: ConvertToDouble

        //  BEGIN: CPLLCSDKExtensionBase Constructor
        protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string id) : base(id)
        {
            // A failure while building the args or registering commands is logged through
            // onException and swallowed, so the object is still constructed, possibly without
            // cfgArgs or the commands.
            try
            {
                // Save Args/Resource
                Args = args;
                Resources = resources;

                // onConsole is virtual, so a subclass override runs here before the subclass
                // constructor body; isTesting still holds its default false at this point.
                onConsole(string.Format("CPLLCSDKExtensionBase Constructor isTesting:{0}", isTesting));

                // Create Args
                cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId);

                // Both executors receive GetCommand and the resources logger, and each is
                // registered on this entity under its own command name.
                ExtensionDoCommandExecutor doCommandExecutor = new ExtensionDoCommandExecutor(GetCommand, resources.Logger);
                AddCommand(this, "extension:doCommand", doCommandExecutor);

                ExtensionSetPropertyValueExecutor setPropertyCommandExecutor = new ExtensionSetPropertyValueExecutor(GetCommand, resources.Logger);
                AddCommand(this, "extension:setPropertyValue", setPropertyCommandExecutor);
            }
            catch (Exception ex)
            {
                onException("CPLLCSDKExtensionBase Constructor", ex);
            }
        }
        //  END: CPLLCSDKExtensionBase Constructor

        // *** handleToggle ***        
        //  BEGIN: handleToggle 
        public void handleToggle(bool state, long units, bool feedback = false)
        {
            // Only queues the request: state, units and feedback travel as one toggle item on Rx,
            // and this method changes no device state itself. The log line reads Device.Name and
            // Device.isOn, so Device must be set before any toggle arrives.
            onConsole(string.Format("{0}[{1}] handleToggle {2}:{3}:{4} E:{5} L:{6} O:{7} ID:{8}", Device, Device.Name, state, units, feedback,isEnabled, isLicensed, Device.isOn, Device.isDevice));
            Rx.Enqueue(new toggle { feedback = feedback, state = state, units = units });
        }
        //  END: handleToggle

        // ***
        // ***  WORKFLOW 
        // ***

        // *** Start/End
        //  BEGIN: beginExtension 
        public void beginExtension(bool establishSOLNOTEC = false, bool link = true)
        {
            // Must run before endExtension and before any method that reads nd, because it creates
            // the CPLLCIO instance they all use.
            onConsole(string.Format("CPLLCSDKExtensionBase beginExtension E:{0}  T:{1}", Device.isExtension, isTesting));

            // Setup CPLLCIO
            if (Device.isExtension)
            {
                // Extensions build CPLLCIO from cfgArgs, which the constructor derived from the
                // driver resources; other devices build it from the device model, ID and Logger.
                nd = new CPLLCIO(Attributes, cfgArgs);
            }
            else
            {
                nd = new CPLLCIO(Attributes, Device.Model, Device.ID, Logger);
            }

            // Setup Link
            if (link)
            {
                // Console forwarding is hooked only in testing mode, and exception forwarding
                // whenever link is true; with link false, neither event is hooked.
                if (isTesting)
                {
                    nd.onConsole += onConsole;
                }
                nd.onException += onException;
            }

            // Don't Continue
            if (!establishSOLNOTEC) return;

            // Setup Main Steps
            nd.addStep("SOLNOTEC");
            // With establishSOLNOTEC true, a "SOLNOTEC" step is added and, for extensions only,
            // the LM entry for Device.URL; standardPromptsExtension adds the same LM entry for
            // extensions.
            if (Device.isExtension) nd.addLM(Device.URL);
        }
        //  END: beginExtension 

        //  BEGIN: endExtension 
        public void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            // Must follow beginExtension and the prompt methods, because it finishes nd's
            // definition and builds the controller from nd.Args as it stands at this point.
            onConsole(string.Format("CPLLCSDKExtensionBase endExtension  E:{0}  S:{1}", Device.isExtension, Device.isSerial));

            if (Device.promptIcons) nd.addCrestronIcons();

            // Setup Steps
            if (Device.isExtension)
            {
                // For extensions, the LM step is made required and CPLLCIO.fillIn runs over the
                // finished definition items before the controller is built from them.
                nd.establishLMRequired();

                CPLLCIO.fillIn(nd.Args.Definition.Items);
            }

            // Serial devices get a new transport channel whose set and unset methods become the
            // controller's transport callbacks; other devices pass null for both.
            if (Device.isSerial)
            {
                // extension:transport
                Transport = new DriverEntityTransportTxChannel();
                ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, Transport.SetTransportImplementation, Transport.UnsetTransportImplementation);
            }
            else
            {
                // normal
                ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, null, null);
            }

            // nd is given the controller so that its updateSave helpers store values through the
            // same controller this entity holds.
            nd.ConfigurationController = ConfigurationController;
        }
        //  END: endExtension 

        // ***
        // *** Device Settings 
        // ***

        // *** Visual Settings 
        //  BEGIN: updateFieldsSettings 
        public void updateFieldsSettings()
        {
            // Only open/close/stop devices are updated; any other device type returns without
            // reading configuration. It makes the same reads as initializeFields, but without that
            // method's promptFields check or isInitialized reset.
            SOLNOTECBaseDeviceOpenCloseStop device = Device as SOLNOTECBaseDeviceOpenCloseStop;
            if (device == null) return;

            device.coverType = nd.getString("uiControlsTitle");

            device.iconClose = nd.getString("uiCloseIcon");
            device.uiClose = nd.getString("uiCloseText");
            device.uiCloseFeedback = nd.getString("uiCloseFeedback");

            device.iconOpen = nd.getString("uiOpenIcon");
            device.uiOpen = nd.getString("uiOpenText");
            device.uiOpenFeedback = nd.getString("uiOpenFeedback");
        }
        //  END: updateFieldsSettings 

        //  BEGIN: updateTransition 
        public void updateTransition()
        {
            // Transition times come from uiTimeOpening and uiTimeClosing; checkForTransition
            // treats a value of 0 as no transition in that direction.
            ICPLLCTransition device = Device as ICPLLCTransition;
            if (device == null) return;

            device.transitionOpen = nd.getLong("uiTimeOpening");
            device.transitionClose = nd.getLong("uiTimeClosing");
        }
        //  END: updateTransition 

        // *** Prompts 
        //  BEGIN: standardPromptsExtension 
        public void standardPromptsExtension()
        {
            // Prompts are added in the order of these calls. The UI prompts depend on
            // Device.hasUi, while addMissingUI, polling, transition and field prompts do not.
            onConsole(string.Format("CPLLCSDKExtensionBase standardPromptsExtension E:{0}  UI:{1}", Device.isExtension, Device.hasUi));

            if (Device.isExtension) nd.addLM(Device.URL);

            if (Device.hasUi)
            {
                if (Device.promptScreen) nd.addScreen(Device.defHome, Device.defRoom, false);
                if (Device.promptClick) nd.addClick(Device.defClick);
                if (Device.promptTileOnly) nd.addTileOnly(Device.defTileOnly);

                if (Device.promptAuto)
                {
                    // Both promptAuto and promptFields cast Device directly to
                    // SOLNOTECBaseDeviceOpenCloseStop, so setting either flag on another device
                    // type throws InvalidCastException.
                    SOLNOTECBaseDeviceOpenCloseStop autoDevice = (SOLNOTECBaseDeviceOpenCloseStop)Device;
                    nd.addAuto(autoDevice.defAuto, false);
                }
                if (Device.promptStop) nd.addStop(Device.defStop);

                if (Device.promptFeedback) nd.addFeedback(false);

                if (Device.promptPin) nd.addPinCode(Device.forcePin);
            }

            // Called whether or not hasUi is set, with the device's home, room, click, feedback
            // and tile-only defaults.
            nd.addMissingUI(Device.defHome, Device.defRoom, Device.defClick, Device.defFeedback, Device.defTileOnly);

            if (Device.promptPolling) nd.addPolling(Device.pollingSeconds, 0, 0);
            // The transition prompts start with 5 for both opening and closing.
            if (Device.promptTransition) nd.addTransition(5, 5);

            if (Device.promptFields)
            {
                SOLNOTECBaseDeviceOpenCloseStop device = (SOLNOTECBaseDeviceOpenCloseStop)Device;

                nd.addControlsTitle(device.uiTitle);
                nd.addControlsClose(device.iconClose, device.textClose, device.uiClose, device.uiCloseFeedback);
                nd.addControlsOpen(device.iconOpen, device.textOpen, device.uiOpen, device.uiOpenFeedback);
            }
        }
        //  END: standardPromptsExtension

        // *** extensionPolling 
        //  BEGIN: pollingExtension 
        public void pollingExtension()
        {
            // Adds only the polling prompt, gated by hasPolling instead of the promptPolling flag
            // that standardPromptsExtension checks.
            if (!Device.hasPolling) return;

            nd.addPolling(Device.pollingSeconds, 0, 0);
        }
        //  END: pollingExtension

        //  BEGIN: startPolling 
        SOLNOTECTimer _polling { get; set; }
        public void startPolling()
        {
            onConsole(string.Format("CPLLCSDKExtensionBase startPolling {0} S:[{1}]", _hasPolling, _pollingSeconds));

            if (!_hasPolling) return;

            // This period is _pollingSeconds, which is set only during configuration apply, not
            // the Device.pollingSeconds value used by the prompt. Every apply starts polling
            // again, so the previous timer is disposed first.
            stopPolling();
            _polling = new SOLNOTECTimer(_pollingSeconds, true, false);

            // Each polling tick calls Device.pollingUpdate; this handler is attached to the new
            // timer right after it is created.
            _polling.onTimedout += Device.pollingUpdate;
        }
        //  END: startPolling

        //  BEGIN: stopPolling 
        public void stopPolling()
        {
            onConsole("CPLLCSDKExtensionBase stopPolling");

            // Only disposes the timer; _hasPolling is left unchanged, so the next startPolling
            // call can create a new one.
            if (_polling != null) _polling.Dispose();
        }
        //  END: stopPolling

        // ***
        // ***  PROPERTIES 
        // ***
        // ***

        // *** virtual insert
        //  BEGIN: insertAttributes
        public virtual void insertAttributes()
        {
        }
        //  END: insertAttributes

        // *** core
        //  BEGIN: beginProperties 
        public void beginProperties(string item="")
        {
            // Runs the three property groups in order. establishPropertiesPincode assigns a new
            // "pinCode" entry over the one establishPropertiesMain just created, and the UI
            // definition property, which onError and the enable/disable paths check for, comes
            // last.
            onConsole(string.Format("{0}[{1}] establishProperties PIN:{2}", item, Device.Name, Device.promptPin));

            establishPropertiesMain();
            establishPropertiesPincode();
            establishPropertiesUI();
        }
        //  END: beginProperties

        // *** establishPropertiesUI
        //  BEGIN: establishPropertiesUI 
        public void establishPropertiesUI()
        {
            // The presence of this key is what enableUIDefinition, disableUIDefinition, onError
            // and establishPinCodes check before they touch the UI.
            Properties["extension:uiDefinition"] = new SOLNOTECProperty<string>(this, "extension:uiDefinition", hasError: true);
        }
        //  END: establishPropertiesUI

        // *** removePropertiesUI
        //  BEGIN: removePropertiesUI 
        public void removePropertiesUI()
        {
            // Does nothing if the property was never created; otherwise it removes the entity
            // property and then its dictionary entry, after which the UI checks named above skip
            // their work.
            if (!Properties.ContainsKey("extension:uiDefinition")) return;

            Properties["extension:uiDefinition"].Remove();
            Properties.Remove("extension:uiDefinition");
        }
        //  END: removePropertiesUI

        // *** establishPropertiesMain
        //  BEGIN: establishPropertiesMain 
        public void establishPropertiesMain()
        {
            // All six are created with hasError: true; onError and the auto-close countdown write
            // mainIcon, secIcon, mainStatus and pinCode, and setSections writes controls.
            Properties["mainIcon"] = new SOLNOTECProperty<string>(this, "mainIcon", hasError: true);
            Properties["secIcon"] = new SOLNOTECProperty<string>(this, "secIcon", hasError: true);

            Properties["mainTitle"] = new SOLNOTECProperty<string>(this, "mainTitle", hasError: true);
            Properties["mainStatus"] = new SOLNOTECProperty<string>(this, "mainStatus", hasError: true);

            Properties["pinCode"] = new SOLNOTECProperty<string>(this, "pinCode", hasError: true);
            Properties["controls"] = new SOLNOTECProperty<bool>(this, "controls", hasError: true);
        }
        //  END: establishPropertiesMain    

        // ***
        // ***  ACTIONS 
        // ***

        //  BEGIN: beginActions 
        public void beginActions(string item="")
        {
            // Goes through Base, so the enable/disable and pin actions are set up by and on
            // whatever entity Base refers to.
            onConsole(string.Format("{0}[{1}] beginActions HA:{2}", item, Device.Name, Device.hasActions));

            Base.establishActionsEnableDisable();
            Base.establishActionsPinCode();
        }
        //  END: beginActions

        // ***
        // ***  EVENTS   
        // ***

        //  BEGIN: beginEvents 
        public void beginEvents(string item="")
        {
            // The pin lock events are created only when Device.promptPin is set; timerStart and
            // timerStop index them whenever a pin is enabled.
            onConsole(string.Format("{0}[{1}] beginEvents HE:{2}", item, Device.Name, Device.hasEvents));

            Base.establishEventsEnableDisable();
            if (Device.promptPin) Base.establishEventsPinUnlockedLocked();
        }
        //  END: beginEvents 

        // ***
        // ***  ESTABLISH 
        // ***

        // *** ApplyConfigurationItems
        //  BEGIN: ApplyConfigurationItems 
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // The flags and eDict are reset before the early returns, so even the LMRQ step and
            // UnInitialize leave initializing true and isInitialized false until onEnd runs.
            onConsole(string.Format("CPLLCSDKExtensionBase ApplyConfigurationItems [{0}]:[{1}]  ***0***", action, stepId));

            // Set Init
            eDict = new Dictionary<string, string>();
            initializing = true;
            isInitialized = false;

            // Both early exits return null, which means no item errors.
            if (stepId == "LMRQ") return null;
            if (action == DataDrivenConfigurationController.ApplyConfigurationAction.UnInitialize) return null;

            // nd.Update must come first, because every later getX call in this block reads the
            // values just applied.
            try
            {
                // Update Values
                nd.Update(values);

                // Polling
                _hasPolling = false;
                // Polling follows the configured pollingSeconds on every apply.
                if (Attributes.ContainsKey("pollingSeconds"))
                {
                    // Example: pollingSeconds 30 gives _pollingSeconds 30 and _hasPolling true,
                    // while 0 gives false. Without the attribute, _hasPolling stays false from the
                    // line above and _pollingSeconds keeps its previous value.
                    _pollingSeconds = (int)nd.getLong("pollingSeconds");
                    _hasPolling = _pollingSeconds != 0;
                }

                // Initialize
                initializeHasAuto();
                // Order matters: Device.hasAuto and useOnlyFeedback are set here before the
                // fields, transition times and saved state are read.
                initializeFeedbackOnly();


                // Fields
                initializeFields();

                // Transition
                updateTransition();

                // State
                updateState();

                onConsole(string.Format("CPLLCSDKExtensionBase Enabled:[{0}]  PIN:[{1}] *** 0 ***", isEnabled, enabledPin));

                // Both the success path and the exception path return through
                // handleApplyConfigurationItemsReturn, so entries put in eDict before a throw are
                // still reported.
                return handleApplyConfigurationItemsReturn();
            }
            catch (Exception ex)
            {
                onException("CPLLCSDKExtensionBase ApplyConfigurationItems", ex);
            }

            return handleApplyConfigurationItemsReturn();
        }
        //  END: ApplyConfigurationItems

        //  BEGIN: handleApplyConfigurationItemsReturn 
        public ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            // Reads eDict, so ApplyConfigurationItems must have created it first. With no entries
            // the result is null; otherwise the whole map is returned, with the first value the
            // dictionary enumerates as the headline message.
            onConsole(string.Format("CPLLCSDKExtensionBase Errors {0}", eDict.Count));

            if (eDict.Count <= 0) return null;

            return new ConfigurationItemErrors(eDict, eDict.Values.ToList()[0]);
        }
        //  END: handleApplyConfigurationItemsReturn

        // *** enableUIDefinition
        //  BEGIN: enableUIDefinition 
        public virtual void enableUIDefinition()
        {
            // Restores click and tile-only from configuration (uiClick, uiTile) and rebuilds the
            // definition; it checks neither isEnabled nor isLicensed.
            onConsole(string.Format("CPLLCSDKExtensionBase enableUIDefinition {0}", Properties.ContainsKey("extension:uiDefinition")));

            if (!Properties.ContainsKey("extension:uiDefinition")) return;

            Device.hasClick = nd.getBool("uiClick");
            Device.hasTileOnly = nd.getBool("uiTile");

            updateUiDefinition();
        }
        //  END: enableUIDefinition

        // *** disableUIDefinition
        //  BEGIN: disableUIDefinition 
        public virtual void disableUIDefinition(string message="", bool click=false,bool tile=true)
        {
            // The defaults set click off and tile-only on. In updateUiDefinition that removes the
            // MainPage navigation but keeps the toggle action, which is stripped only when both
            // are off.
            onConsole(string.Format("CPLLCSDKExtensionBase disableUIDefinition {0}", Properties.ContainsKey("extension:uiDefinition")));

            if (!Properties.ContainsKey("extension:uiDefinition")) return;

            Device.hasClick = click;
            Device.hasTileOnly = tile;

             updateUiDefinition();
        }
        //  END: disableUIDefinition

        // *** updateUiDefinition  ***
        //  BEGIN: updateUiDefinition 
        public virtual void updateUiDefinition()
        {
            try
            {
                onConsole("CPLLCSDKExtensionBase updateUiDefinition");

                // The path is <DriverDataDirectoryPath>/uidefinitions/<Device.ui>.xml; if the file
                // is missing the method returns silently and the property keeps its value.
                string filename = Args.DriverDataDirectoryPath + "/uidefinitions/" + Device.ui + ".xml";

                onConsole(string.Format("CPLLCSDKExtensionBase updateUiDefinition C:{0}  OT:{1} H:{2} R:{3} F:{4}", Device.hasClick, Device.hasTileOnly, Device.hasHome, Device.hasRoom, filename));

                if (!File.Exists(filename)) return;

                string definition = File.ReadAllText(filename);

                // Each step feeds the next. Tile-only strips the MainPage navigation; the toggle
                // action goes only when click and tile-only are both off; hasHome and hasRoom
                // switch the page flags from #false to #true. Example: tile-only false, click
                // false, home true keeps the navigation, removes the toggle and shows on the home
                // page.
                string defTile = Device.hasTileOnly ? definition.Replace("navigation=\"show:MainPage\"", "") : definition;
                string defClick = (!Device.hasClick && !Device.hasTileOnly) ? defTile.Replace("action=\"command:toggle\"", "") : defTile;
                string defHome = Device.hasHome ? defClick.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"") : defClick;
                string defRoom = Device.hasRoom ? defHome.Replace("showinroompage=\"#false\"", "showinroompage=\"#true\"") : defHome;

                ((SOLNOTECProperty<string>)Properties["extension:uiDefinition"]).Value = defRoom;
            }
            catch (System.Exception ex)
            {
                // Any read or cast failure is logged, and the property keeps its old value.
                onException("updateUiDefinition", ex);
            }
        }
        //  END: updateUiDefinition

        // ***
        // ***  EVENTS 
        // ***

        // *** doNotUpdate
        //  BEGIN: doNotUpdate 
        public virtual bool doNotUpdate()
        {
            // True while an error is latched, while initializing, or without a license; any one of
            // the three is enough.
            onConsole(string.Format("CPLLCSDKExtensionBase doNotUpdate E:[{0}] I:[{1}] LC:[{2}]", _hasError, initializing, isLicensed));
            return _hasError || initializing || !isLicensed; 
        }
        //  END: doNotUpdate

        // *** onConsole
        //  BEGIN: onConsole 
        public virtual void onConsole(string message)
        {
        }
        //  END: onConsole

        // ***
        // ***  ACTIONS 
        // ***

        // *** displaySection
        //  BEGIN: displaySection 
        public virtual void displaySection(bool pin, bool check, bool save, bool controls)
        {
            onConsole(string.Format("CPLLCSDKExtensionBase displaySection P:{0} C:{1} S:{2} CTRLS:{3}", pin, check, save, controls));
            // Stores the four visibility flags and calls onUpdate; setSections is what pushes them
            // into the pin and controls properties.
            showPin = pin; showCheck = check; showSave = save; showControls = controls;

            onUpdate();
        }
        public bool showPin { get; set; } = false;
        public bool showCheck { get; set; } = false;
        public bool showSave { get; set; } = false;
        public bool showControls { get; set; } = false;

        //  BEGIN: setSections 
        public void setSections()
        {
            onConsole(string.Format("CPLLCSDKExtensionBase setSection P:{0} C:{1} S:{2} CTRLS:{3}", showPin, showCheck, showSave, showControls));

            // Does nothing until pinKeypad exists; after that it also needs pinPin, pinSave and
            // controls to exist.
            if (!Properties.ContainsKey("pinKeypad")) return;
            ((SOLNOTECProperty<bool>)Properties["pinKeypad"]).Value = showPin;
            ((SOLNOTECProperty<bool>)Properties["pinPin"]).Value = showCheck;
            ((SOLNOTECProperty<bool>)Properties["pinSave"]).Value = showSave;
            ((SOLNOTECProperty<bool>)Properties["controls"]).Value = showControls;
        }
        //  END: setSections 

        //  BEGIN: clearSections 
        public void clearSections()
        {
            // Unlike setSections it has no existence check, so the pin properties and controls
            // must already exist when it runs.
            onConsole(string.Format("CPLLCSDKExtensionBase setSection P:{0} C:{1} S:{2} CTRLS:{3}", showPin, showCheck, showSave, showControls));

            ((SOLNOTECProperty<bool>)Properties["pinKeypad"]).Value = false;
            ((SOLNOTECProperty<bool>)Properties["pinPin"]).Value = false;
            ((SOLNOTECProperty<bool>)Properties["pinSave"]).Value = false;
            ((SOLNOTECProperty<bool>)Properties["controls"]).Value = false;
        }
        //  END: clearSections 

        // *** Global
        //  BEGIN: onBegin 
        public virtual void onBegin()
        {
            // Shows the spinner with hasError false, so this message does not latch _hasError and
            // a later real error can still replace it. If an error is already latched, onError
            // returns early and the spinner is not shown.
            onConsole("onBegin");

            initializing = true;
            onError("Initializing", "icSpinner", false);
        }
        //  END: onBegin

        //  BEGIN: onEnd 
        public virtual void onEnd()
        {
            // The parameterless form keeps any latched error.
            onEnd(false);
        }

        public virtual void onEnd(bool reset)
        {
            onConsole(string.Format("onEnd {0}", reset));

            // Only reset clears the error latch; in this class, onIsLicensed is the caller that
            // passes true.
            if (reset) _hasError = false;

            // Clearing both flags lets the onUpdate call below reach onInitialize.
            initializing = false;
            isInitialized = false;

            onUpdate();
        }
        //  END: onEnd

        //  BEGIN: onException 
        public virtual void onException(string area, Exception ex)
        {
            // Writes the area and message through onErrorLog, and the full exception through
            // ErrorLog.Exception.
            onErrorLog(area + " " + ex.Message);
            ErrorLog.Exception(area, ex);
        }
        //  END: onException

        //  BEGIN: onIsLicensed 
        public virtual void onIsLicensed()
        {            
            // Rebuilds the UI definition from configuration, then clears the error latch and ends
            // initialization through onEnd(true).
            enableUIDefinition();

            onEnd(true);
        }
        //  END: onIsLicensed 

        //  BEGIN: onLicenseExpired 
        public virtual void onLicenseExpired()
        {
            // These failure hooks each latch an error with the alert icon; the message text is
            // passed through unchanged.
            onError("^LicenseExpired", "icAlertRegular");
        }
        //  END: onLicenseExpired

        //  BEGIN: onInvalidLogin 
        public virtual void onInvalidLogin()
        {
            onError("^InvalidLogin", "icAlertRegular");
        }
        //  END: onInvalidLogin

        //  BEGIN: onInvalidURL 
        public virtual void onInvalidURL()
        {
            onError("^InvalidURL", "icAlertRegular");
        }
        //  END: onInvalidURL

        //  BEGIN: onDuplicatePort 
        public virtual void onDuplicatePort()
        {
            onError("^DuplicatePort", "icAlertRegular");
        }
        //  END: onDuplicatePort 
        public bool _hasError { get; set; } = false;

        //  BEGIN: onError 
        public virtual void onError(string message, string icon = "icAlertRegular",bool hasError=true)
        {
            // Only the first error is shown: once _hasError is true, later calls return before
            // changing anything, until onEnd(true) clears it.
            onConsole(string.Format("CPLLCSDKExtensionBase onError {0}:{1}:{2}  {3}", message, icon, hasError, Properties.ContainsKey("extension:uiDefinition")));
            if (_hasError) return;

            // The latch is set before the UI check, so an error raised before the UI definition
            // property exists still blocks later messages.
            _hasError = hasError;

            if (!Properties.ContainsKey("extension:uiDefinition")) return;

            // The writes are batched, so the icon, the cleared secondary icon and the two status
            // texts change together; the same message goes into mainStatus and pinCode.
            using (PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)Properties["mainIcon"]).Value = icon;
                ((SOLNOTECProperty<string>)Properties["secIcon"]).Value = ""; // sub
                
                ((SOLNOTECProperty<string>)Properties["mainStatus"]).Value = message;

                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = message;
            }

            // The UI definition is then rebuilt with click off and tile-only on, the defaults of
            // disableUIDefinition.
            disableUIDefinition(message);
        }
        //  END: onError 

        //  BEGIN: onErrorLog 
        public void onErrorLog(string message)
        {
            // Frames the message in the error log between two separator lines tagged with _module;
            // in testing mode the same block also goes to the console.
            ErrorLog.Error("SOLNOTEC " + _module + " ******************************");
            ErrorLog.Error("SOLNOTEC " + _module + " " + message);
            ErrorLog.Error("SOLNOTEC " + _module + " ******************************");

            if (isTesting)
            {
                onConsole("SOLNOTEC " + _module + " ???????????????????????????????????????????????????????????????????????????????????????");
                onConsole("SOLNOTEC " + _module + " " + message);
                onConsole("SOLNOTEC " + _module + " ???????????????????????????????????????????????????????????????????????????????????????");
            }
        }
        //  END: onErrorLog 

        //  BEGIN: onClear 
        public virtual void onClear(string message)
        {
        }
        //  END: onClear 

        //  BEGIN: onInitialize 
        public virtual void onInitialize()
        {
        }
        //  END: onInitialize 

        //  BEGIN: onUpdate 
        public virtual void onUpdate()
        {
            // onInitialize runs on every call made while initializing and isInitialized are both
            // false; the resets of isInitialized in onEnd, ApplyConfigurationItems and the
            // initialize methods re-arm it.
            onConsole(string.Format("CPLLCCSDKExtensionBase onUpdate {0} {1}", isInitialized, initializing));
            if (initializing) return;

            // Make sure only calls onInitialize once
            if (!isInitialized) onInitialize();
        }
        //  END: onUpdate

        // *** GENERAL  

        // *** Entity Helpers

        // *** createValueForObject
        //  BEGIN: createValueForObject 
        public DriverEntityValue getDriverEntityObject(object value)
        {
            // Each of these four helpers prints a fixed trace line to the Crestron console and
            // then passes its argument unchanged to the inherited entity helper.
            CrestronConsole.PrintLine("getDriveEntityObject");
            return CreateValueForObject(value);
        }
        //  END: createValueForObject 

        // *** CreateValueForObjects
        //  BEGIN: CreateValueForObjects 
        public DriverEntityValue getDriverEntityObjects<T>(IEnumerable<T> value)
        {
            // The format prints the enumerable object itself, usually its type name, not its
            // items.
            CrestronConsole.PrintLine(String.Format("getDriveEntityObjects [{0}]", value));
            return CreateValueForObjects<T>(value);
        }
        //  END: CreateValueForObjects 

        // *** CreateValueForEntries
        //  BEGIN: CreateValueForEntries 
        public DriverEntityValue getDriverEntity<T>(IEnumerable<KeyValuePair<string, T>> value)
        {
            CrestronConsole.PrintLine("getDriveEntity");
            return CreateValueForEntries(value);
        }
        //  END: CreateValueForEntries 

        // *** TypeLookup
        //  BEGIN: TypeLookup 
        public EntityTypeInstance getTypeInstance(string typeName)
        {
            CrestronConsole.PrintLine("getTypeInstance");
            return TypeLookup(typeName);
        }
        //  END: TypeLookup 

        // ***
        // *** Auto Close
        // ***

        //  BEGIN: establishPropertiesAutoClose 
        public void establishPropertiesAutoClose()
        {
            // Returns for devices that are not open/close/stop. Otherwise it always creates
            // "auto", and creates autoRange, autoClose, units and autoOff only when promptAuto is
            // set.
            onConsole("CPLLCSDKExtensionBase establishPropertiessAutoClose");

            SOLNOTECBaseDeviceOpenCloseStop device = Device as SOLNOTECBaseDeviceOpenCloseStop;
            if (device == null) return;

            if (Device.promptAuto)
            {
                // The range takes device.min, max and step when it is created; autoClose is
                // created with "autoRange" as an extra argument, naming the range property made
                // here.
                Properties["autoRange"] = new SOLNOTECProperty<DriverEntityValueRange>(this, "autoRange", hasError: true);
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties["autoRange"]).Value = new DriverEntityValueRange(device.min, device.max, device.step);

                Properties["autoClose"] = new SOLNOTECProperty<long>(this, "autoClose", "autoRange", hasError: true);
                Properties["units"] = new SOLNOTECProperty<string>(this, "units", hasError: true);
                Properties["autoOff"] = new SOLNOTECProperty<string>(this, "autoOff", hasError: true);
            }
            Properties["auto"] = new SOLNOTECProperty<bool>(this, "auto", hasError: true);
        }
        //  END: establishPropertiesAutoClose 

        //  BEGIN: updatePropertiesAutoClose 
        public void updatePropertiesAutoClose()
        {
            // Reads savedAutoClose into Device.autoClose and mirrors it into the autoClose
            // property, which exists under the same promptAuto condition.
            if (!Device.promptAuto) return;

            Device.autoClose = nd.getLong("savedAutoClose");
            ((SOLNOTECProperty<long>)Properties["autoClose"]).Value = Device.autoClose;
        }
        //  END: updatePropertiesAutoClose 

        // *** AUTO 
        bool _isRelay { get; set; } = false;

        //  BEGIN: establishActionsAutoClose 
        public void establishActionsAutoClose(bool isRelay = true)
        {
            // isRelay is kept in _isRelay, and the handlers read that field, so they use the value
            // from the most recent call.
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsAutoClose {0}  isR:{1} ", Device.hasActions, isRelay));

            ICPLLCAutoOff autoOff = Device as ICPLLCAutoOff;
            if (autoOff == null) return;

            _isRelay = isRelay;

            // *** Device 
            SOLNOTECAction.Remove(Base, "closeAuto");
            // closeAuto is removed first, so repeated calls replace it rather than stacking
            // handlers. The name's word order depends on isRelay: with coverType "Blind", textOpen
            // "Open" and textClose "Close", relay gives "Blind Close w/Auto Open" and non-relay
            // gives "Blind Open w/Auto Close".
            if (Device.hasAuto && Device.hasActions)
            {
                string name = !isRelay ? autoOff.coverType + " " + autoOff.textOpen + " w/Auto " + autoOff.textClose : autoOff.coverType + " " + autoOff.textClose + " w/Auto " + autoOff.textOpen;

                // The time parameter is labelled Minutes or Seconds according to
                // autoOff.isMinutes; the handler reads it under the same label and queues a toggle
                // to the _isRelay state with that many units.
                SOLNOTECAction.get<long>(Base, "closeAuto", name, autoOff.isMinutes ? "Minutes" : "Seconds", autoOff.isMinutes ? "Minutes" : "Seconds").onExecuted += (a, v) =>
                {
                    handleToggle(_isRelay, SOLNOTECAction.getLong(v, autoOff.isMinutes ? "Minutes" : "Seconds"));
                };
            }

            // *** UI 
            SOLNOTECAction.Remove(Base, "auto");
            if (Device.hasActions && Device.hasAuto)
            {
                // The UI auto action queues a toggle with the stored autoOff.units, which
                // initializeHasAuto and setAutoClose maintain.
                SOLNOTECAction.UI(Base, "auto").onExecuted += (a, v) =>
                {
                    handleToggle(_isRelay, autoOff.units);
                };

                // *** Actions 
                SOLNOTECAction.set<long>(Base, "setAutoClose").onExecuted += (a, v) =>
                {
                    // setAutoClose stores the new units, shows them in autoClose, persists them as
                    // the saved auto-close value, and restarts the pin unlock timer, which does
                    // nothing when pin is off.
                    autoOff.units = SOLNOTECAction.getLong(v, "value");

                    ((SOLNOTECProperty<long>)Properties["autoClose"]).Value = autoOff.units;

                    nd.updateSaveAutoClose(autoOff.units);

                    Base.timerStart();
                };
            }
        }
        //  END: establishActionsAutoClose 

        // Local Methods
        long _seconds { get; set; }

        /// <summary>
        /// Drives the countdown in handleUITimer, where _seconds is the remaining count.
        /// </summary>
        SOLNOTECTimer _autoTimer { get; set; }

        //  BEGIN: checkForAutoClose 
        public void checkForAutoClose()
        {
            onConsole(string.Format("{0}[{1}] checkForAutoClose HA:{2} U:{3}:{4} O:{5}", Device, Device.Name, Device.hasAuto, Device.autoClose, Device.isMinutes, Device.isOn));

            // No timer starts without auto or when autoClose is 0. Example: autoClose 5 with
            // isMinutes gives _seconds 300, and without it gives 5. Callers cancel any previous
            // countdown first, as handleTransitionExpired does through cancelAutoTimer.
            if (!Device.hasAuto || Device.autoClose == 0) return;

            // Calculate Close Time
            _seconds = Device.isMinutes ? Device.autoClose * 60 : Device.autoClose;

            // Start Timer
            _autoTimer = new SOLNOTECTimer(handleUITimer, 1d, true, false);
            // autoRunning is set before Base.onUpdate so that the refresh sees the countdown as
            // running.
            Device.autoRunning = true;

            Base.onUpdate();
        }
        //  END: checkForAutoClose 

        //  BEGIN: handleUITimer 
        private void handleUITimer()
        {
            // Each call takes one off _seconds. Example: starting at 300, the 300th call reaches
            // 0, disposes the timer, clears autoRunning and queues a toggle to the state opposite
            // _isRelay with 0 units; every earlier call only updates the status text.
            _seconds--;

            if (_seconds == 0)
            {
                if (_autoTimer != null) _autoTimer.Dispose();
                Device.autoRunning = false;
                handleToggle(!_isRelay, 0);
                return;
            }

            // The "c" TimeSpan format is used, so 125 remaining shows "<defAuto> in 00:02:05"; the
            // text goes into mainStatus and pinCode in one batch.
            TimeSpan time = TimeSpan.FromSeconds(_seconds);
            string timeMessage = string.Format("{0} in {1:c}", Device.defAuto, time);


            using (Base.PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)Properties["mainStatus"]).Value = timeMessage;
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = timeMessage;
            }
        }
        //  END: handleUITimer 

        //  BEGIN: handleTransitionExpired 
        public void handleTransitionExpired()
        {
            // Runs when the transition timer fires: it clears moving and refreshes through Base,
            // then cancels any running auto countdown before checkForAutoClose may start a new
            // one.
            onConsole("handleTransitionExpired");
            Device.isMoving = false;

            Base.onUpdate();
            cancelAutoTimer();
            checkForAutoClose();
        }
        //  END: handleTransitionExpired 

        //  BEGIN: cancelAutoTimer 
        public void cancelAutoTimer()
        {
            // Disposes the timer but keeps the reference; autoRunning is cleared even when no
            // timer existed.
            if (_autoTimer != null) _autoTimer.Dispose();
            Device.autoRunning = false;
        }
        //  END: cancelAutoTimer 

        //  BEGIN: initializeHasAuto 
        public bool initializeHasAuto()
        {
            // Devices without auto support return false without reading configuration. Otherwise
            // uiAutoEnabled sets hasAuto, and savedAutoClose becomes device.units, the value the
            // UI auto action uses.
            ICPLLCAutoOff device = Device as ICPLLCAutoOff;
            if (device == null) return false;

            Device.hasAuto = nd.getBool("uiAutoEnabled");

            device.units = nd.getLong("savedAutoClose");

            return Device.hasAuto;
        }
        //  END: initializeHasAuto 

        // ***  Breeze Speed Range
    
        // *** Speed 
        //  BEGIN: establishPropertiesBreezeSpeedRange 
        public void establishPropertiesBreezeSpeedRange()
        {
            onConsole("CPLLCSDKExtensionBase establishPropertiesBreezeSpeedRange ");

            // Skipped for non-fan devices. Range and level exist only with hasSetSpeed, while
            // "speed" is always created and replaces any earlier "speed" entry from
            // establishPropertiesSpeedRange.
            SOLNOTECFanDevice device = Device as SOLNOTECFanDevice;
            if (device == null) return;

            if (device.hasSetSpeed)
            {
                Properties["breezeRange"] = new SOLNOTECProperty<DriverEntityValueRange>(this, "speedRange", hasError: true);
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties["breezeRange"]).Value = new DriverEntityValueRange(device.breezeMin, device.breezeMax, device.breezeStep);

                Properties["breezeLevel"] = new SOLNOTECProperty<long>(this, "breezeLevel", "breezeRange", hasError: true);
            }

            Properties["speed"] = new SOLNOTECProperty<bool>(this, "speed", hasError: true);
        }
        //  END: establishPropertiesBreezeSpeedRange 

        //  BEGIN: establishActionsBreezeSpeed 
        public void establishActionsBreezeSpeed()
        {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsBreezeSpeed {0}", Device.hasActions));

            SOLNOTECFanDevice fan = Device as SOLNOTECFanDevice;
            // Returns early for non-fan devices or when actions are off; levelBreeze is removed
            // first, so repeated calls do not stack handlers.
            if (fan == null || !Device.hasActions) return;

            // *** Actions
            SOLNOTECAction.Remove(Base, "levelBreeze");
            if (Device.hasActions && fan.hasSetSpeed)
            {
                // Errors while reading the Speed parameter or from setFanSpeed are logged, not
                // rethrown.
                SOLNOTECAction.get<long>(Base, "levelBreeze", fan.coverType + " Speed", "Speed", "Speed").onExecuted += (a, v) =>
                {
                    try
                    {
                        onConsole(string.Format("CPLLCSDKExtensionBase establishActionsSpeed setSpeed"));
                        fan.setFanSpeed(SOLNOTECAction.getLong(v, "Speed"));
                    }
                    catch (Exception ex)
                    {
                        onException("CPLLCSDKExtensionBase establishActionsSpeed setSpeed", ex);
                    }
                };
            }

            SOLNOTECAction.Remove(Base, "setSpeedLevel");
            if (Device.hasActions && fan.hasSetSpeed)
            {
                // Ignored while disabled or unlicensed; otherwise it writes the value to
                // speedLevel, which establishPropertiesSpeedRange creates, sends it to the fan and
                // restarts the pin timer.
                SOLNOTECAction.set<long>(Base, "setSpeedLevel").onExecuted += (a, v) =>
                {
                    if (!isEnabled || !isLicensed) return;
                    long value = SOLNOTECAction.getLong(v, "value");

                    ((SOLNOTECProperty<long>)Properties["speedLevel"]).Value = value;

                    fan.setFanSpeed(value);

                    Base.timerStart();
                };
            }
        }
        //  END: establishActionsBreezeSpeed

        // *** EnableDisable 
        //  BEGIN: establishActionsEnableDisable 
        public void establishActionsEnableDisable(string description="Extension")
        {
            // The pair is registered only once, keyed on "enabled", and only for devices with
            // hasEnableDisable. The handlers index Events["enableThis"] and Events["disableThis"],
            // so establishEventsEnableDisable must run before either action fires.
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsEnableDisable {0}", Device.hasEnableDisable));
            if (!Device.hasEnableDisable || Actions.ContainsKey("enabled")) return;

            // Actions
            SOLNOTECAction.SQ(this, "enabled", description+" Enable").onExecuted += (a, v) =>
            {
                onConsole(string.Format("CPLLCSDKExtensionBase enableExtension L:{0} E:{1}", isLicensed, isEnabled));
                // Unlicensed requests and requests for the current state are ignored, so a
                // repeated Enable neither retriggers the event nor saves again.
                if (!isLicensed) return;
                if (isEnabled) return;

                isEnabled = true;

                Events["enableThis"].Trigger();

                nd.updateSaveEnabled(isEnabled);
                // nd.updateSaveEnabled persists savedEnabled through the configuration controller
                // (nd's is this one), on disabling as on enabling; enabling writes it once more.
                CPLLCIO.SaveValue(ConfigurationController, "savedEnabled", string.Format("{0}", isEnabled));
                // After saving, the UI definition is rebuilt from configuration and onUpdate
                // refreshes the entity.
                enableUIDefinition();

                onUpdate();

            };
            SOLNOTECAction.SQ(this, "disabled", description+" Disable").onExecuted += (a, v) =>
            {
                onConsole(string.Format("CPLLCSDKExtensionBase disableExtension L:{0} E:{1}", isLicensed, isEnabled));
                if (!isLicensed) return;
                if (!isEnabled) return;

                isEnabled = false;

                Events["disableThis"].Trigger();

                nd.updateSaveEnabled(isEnabled);
                // Disabling rebuilds the UI with click off and tile-only on.
                disableUIDefinition();

                onUpdate();
            };
        }
        //  END: establishActionsEnableDisable  

        //  BEGIN: establishEventsEnableDisable 
        public void establishEventsEnableDisable(string description="Extension")
        {
            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsEnableDisable {0}", Device.hasEnableDisable));
            // Created once per entity, keyed on enableThis, and only when hasEnableDisable is set;
            // description prefixes both names, giving for example "Extension Enabled".
            if (!Device.hasEnableDisable || Events.ContainsKey("enableThis")) return;

            Events["enableThis"] = new SOLNOTECEvent(this, "enableThis", description+" Enabled");
            Events["disableThis"] = new SOLNOTECEvent(this, "disableThis", description+" Disabled");
        }
        //  END: establishEventsEnableDisable  

        //  BEGIN: establishEnableDisableState 
        public void establishEnableDisableState()
        {
            // Load Value
            isEnabled = nd.getBool("savedEnabled");

            // savedEnabled is loaded into isEnabled even when hasEnableDisable is false; only the
            // UI and event follow-up is skipped in that case.
            onConsole(string.Format("CPLLCSDKExtensionBase establishEnableDisableState {0}:{1}", isEnabled, Device.hasEnableDisable));

            if (!Device.hasEnableDisable) return;

            // Events are triggered only if they exist, so unlike the action handlers this can run
            // before establishEventsEnableDisable.
            if (isEnabled)
            {
                enableUIDefinition();
                if (Events.ContainsKey("enableThis")) Events["enableThis"].Trigger();
            }
            else
            {
                disableUIDefinition();
                if (Events.ContainsKey("disableThis")) Events["disableThis"].Trigger();
            }

        }
        //  END: establishEnableDisableState 

        // *** SPEED 
        // *** Speed 
        //  BEGIN: establishPropertiesSpeedRange 
        public void establishPropertiesSpeedRange()
        {
            onConsole("CPLLCSDKExtensionBase establishPropertiesSpeedRange ");

            // The range comes from device.min, max and step, and speedLevel is bound to it; the
            // setSpeedLevel action writes speedLevel, so this must run before that action fires.
            SOLNOTECFanDevice device = Device as SOLNOTECFanDevice;
            if (device == null) return;

            if (device.hasSetSpeed)
            {
                Properties["speedRange"] = new SOLNOTECProperty<DriverEntityValueRange>(this, "speedRange", hasError: true);
                ((SOLNOTECProperty<DriverEntityValueRange>)Properties["speedRange"]).Value = new DriverEntityValueRange(device.min, device.max, device.step);

                Properties["speedLevel"] = new SOLNOTECProperty<long>(this, "speedLevel", "speedRange", hasError: true);
            }

            Properties["speed"] = new SOLNOTECProperty<bool>(this, "speed", hasError: true);
        }
        //  END: establishPropertiesSpeedRange 

        //  BEGIN: establishActionsSpeed 
        public void establishActionsSpeed()
        {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsSpeed {0}", Device.hasActions));

            SOLNOTECFanDevice fan = Device as SOLNOTECFanDevice;
            // Same layout as establishActionsBreezeSpeed, with the action named levelSpeed. Both
            // remove and re-register setSpeedLevel, so whichever method runs last owns that
            // action.
            if (fan == null || !Device.hasActions) return;

            // *** Actions
            SOLNOTECAction.Remove(Base, "levelSpeed");
            if (Device.hasActions && fan.hasSetSpeed)
            {
                SOLNOTECAction.get<long>(Base, "levelSpeed", fan.coverType + " Speed", "Speed", "Speed").onExecuted += (a, v) =>
                {
                    try
                    {
                        onConsole(string.Format("CPLLCSDKExtensionBase establishActionsSpeed setSpeed"));
                        fan.setFanSpeed(SOLNOTECAction.getLong(v, "Speed"));
                    }
                    catch (Exception ex)
                    {
                        onException("CPLLCSDKExtensionBase establishActionsSpeed setSpeed", ex);
                    }
                };
            }

            SOLNOTECAction.Remove(Base, "setSpeedLevel");
            if (Device.hasActions && fan.hasSetSpeed)
            {
                SOLNOTECAction.set<long>(Base, "setSpeedLevel").onExecuted += (a, v) =>
                {
                    if (!isEnabled || !isLicensed) return;
                    long value = SOLNOTECAction.getLong(v, "value");

                    ((SOLNOTECProperty<long>)Properties["speedLevel"]).Value = value;

                    fan.setFanSpeed(value);

                    Base.timerStart();
                };
            }
        }
        //  END: establishActionsSpeed 

        // *** Feedback 
        //  BEGIN: establishActionsFeedback 
        public void establishActionsFeedback()
        {

            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsFeedback {0} ", Device.hasActions));

            // The feedback actions are removed on every call and recreated when feedback-only mode
            // or actions are on.
            ICPLLCOnOffToggle toggle = Device as ICPLLCOnOffToggle;
            if (toggle == null) return;

            SOLNOTECAction.Remove(Base, "feedbackOpened");
            SOLNOTECAction.Remove(Base, "feedbackClosed");

            if (!Device.useOnlyFeedback && !Device.hasActions) return;
            
            // Feedback actions queue toggles with feedback true and 0 units: opened maps to state
            // false and closed to state true, which matches toggleEvent, where isOn means closed.
            SOLNOTECAction.SQ(Base, "feedbackOpened", toggle.coverType + " Feedback " + toggle.textOpen).onExecuted += (a, v) =>
            {
                handleToggle(false, 0, true);
            };
            SOLNOTECAction.SQ(Base, "feedbackClosed", toggle.coverType + " Feedback " + toggle.textClose).onExecuted += (a, v) =>
            {
                handleToggle(true, 0, true);
            };
        }
        //  END: establishActionsFeedback 

        // *** Feedback 
        //  BEGIN: initializeFeedbackOnly 
        public bool initializeFeedbackOnly()
        {
            // forceFeedback overrides configuration: with it set, feedback-only mode is on even
            // when uiFeedback is false.
            Device.useOnlyFeedback = nd.getBool("uiFeedback") || Device.forceFeedback;
            return Device.useOnlyFeedback;
        }
        //  END: initializeFeedbackOnly 

        // *** establishPropertiesOnOffToggle
        //  BEGIN: establishPropertiesOnOffToggle 
        public void establishPropertiesOnOffToggle()
        {
            // Registered against Base, unlike the main and pin properties, which use this; each
            // assignment replaces any earlier entry with the same key.
            Properties["icOpen"] = new SOLNOTECProperty<string>(Base, "icOpen", hasError: true);
            Properties["icClose"] = new SOLNOTECProperty<string>(Base, "icClose", hasError: true);

            Properties["labelClose"] = new SOLNOTECProperty<string>(Base, "labelClose", hasError: true);
            Properties["labelOpen"] = new SOLNOTECProperty<string>(Base, "labelOpen", hasError: true);

            Properties["copen"] = new SOLNOTECProperty<bool>(Base, "copen", hasError: true);
            Properties["cclose"] = new SOLNOTECProperty<bool>(Base, "cclose", hasError: true);

            Properties["on"] = new SOLNOTECProperty<bool>(Base, "on", hasError: true);
            Properties["off"] = new SOLNOTECProperty<bool>(Base, "off", hasError: true);
        }
        //  END: establishPropertiesOnOffToggle

        // *** establishActionsOnOffToggle 
        bool _toggleIsRelay { get; set; } = false;

        //  BEGIN: establishActionsOnOffToggle 
        public void establishActionsOnOffToggle(bool isRelay = true)
        {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsOnOffToggle {0} isR:{1} ", Device.hasActions, isRelay));

            // Get Type 
            ICPLLCOnOffToggle device = Device as ICPLLCOnOffToggle;
            if (device == null) return;

            // The relay flag flips open and close: with isRelay true, deviceOpen queues state
            // false and deviceClose state true, and with false they swap. The UI open and close
            // actions ignore the flag.
            _toggleIsRelay = isRelay;

            // Device 
            if (!Actions.ContainsKey("deviceOpen") && Device.hasActions)
            {
                // Open 
                SOLNOTECAction.SQ(Base, "deviceOpen", device.coverType + " " + device.textOpen).onExecuted += (a, v) =>
                {
                    handleToggle(!_toggleIsRelay, 0);
                };

                // Close 
                SOLNOTECAction.SQ(Base, "deviceClose", device.coverType + " " + device.textClose).onExecuted += (a, v) =>
                {
                    handleToggle(_toggleIsRelay, 0);
                };

                // Toggle 
                SOLNOTECAction.SQ(Base, "deviceToggle", device.coverType + " " + device.textToggle).onExecuted += (a, v) =>
                {
                    // Toggles queue the opposite of Device.isOn as it is when the action runs.
                    handleToggle(!Device.isOn, 0);
                };
            }


            // Registration is skipped once the key exists, so these handlers are attached only by
            // the first call made with actions on.
            if (!Actions.ContainsKey("open") && Device.hasActions)
            {
                // Open
                SOLNOTECAction.UI(Base, "open").onExecuted += (a, v) =>
                {
                    handleToggle(false, 0);
                };

                // Close
                SOLNOTECAction.UI(Base, "close").onExecuted += (a, v) =>
                {
                    handleToggle(true, 0);
                };

                // Toggle
                SOLNOTECAction.UI(Base, "toggle").onExecuted += (a, v) =>
                {
                    // The UI toggle does nothing while hasClick is off.
                    if (!Device.hasClick) return;
                    handleToggle(!Device.isOn, 0);
                };
            }
        }
        //  END: establishActionsOnOffToggle 

        // *** establishEvents 
        //  BEGIN: establishEventsOnOff 
        public void establishEventsOnOff()
        {
            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsOnOff {0} ", Device.hasActions));

            // Created once and only when hasEvents is set; the names read like "<coverType> is
            // <textOpen>".
            if (Events.ContainsKey("opened") || !Device.hasEvents) return;

            ICPLLCOnOffToggle device = Device as ICPLLCOnOffToggle;
            if (device == null) return;

            Events["opened"] = new SOLNOTECEvent(this, "opened", device.coverType + " is " + device.textOpen);
            Events["closed"] = new SOLNOTECEvent(this, "closed", device.coverType + " is " + device.textClose);
        }
        //  END: establishEventsOnOff 

        // *** toggleEvent

        //  BEGIN: toggleEvent 
        public void toggleEvent()
        {
            onConsole(string.Format("{0}[{1}] triggerEvents {2}:{3}:{4}", Device, Device.Name, Events.ContainsKey("closed"), Device.hasEvents, Device.isOn));
            // Does nothing until the closed event exists or while events are off; isOn true fires
            // closed and false fires opened.
            if (!Events.ContainsKey("closed") || !Device.hasEvents) return;

            if (Device.isOn)
            {
                toggleEventClosed();
            }
            else
            {
                toggleEventOpened();
            }
        }
        //  END: toggleEvent 
        int _lastToggled { get; set; } = 0;

        //  BEGIN: toggleEventClosed 
        public void toggleEventClosed()
        {
            onConsole(string.Format("{0}[{1}] Toggle Closed", Device, Device.Name));

            // _lastToggled is 1 after closed and 2 after opened, so a repeated report of the same
            // state does not retrigger its event; it starts at 0, so the first report always
            // fires.
            if (_lastToggled != 1) Events["closed"].Trigger();

            _lastToggled = 1;
        }
        //  END: toggleEventClosed 
        //  BEGIN: toggleEventOpened 
        public void toggleEventOpened()
        {
            onConsole(string.Format("{0}[{1}] Toggle Opened", Device, Device.Name));

            if (_lastToggled != 2) Events["opened"].Trigger();

            _lastToggled = 2;
        }
        //  END: toggleEventOpened 

        // *** Update State 

        //  BEGIN: updateState 
        public void updateState()
        {
            // Only devices with useSaveState take isOn from savedState; the others keep their
            // current value.
            if (Device.useSaveState) Device.isOn = nd.getBool("savedState");
        }
        //  END: updateState 

        // *** OnOffStop ***         

        // *** establishPropertiesStop  
        //  BEGIN: establishPropertiesStop 
        public void establishPropertiesStop()
        {
            // The stop properties are also registered against Base.
            Properties["icStop"] = new SOLNOTECProperty<string>(Base, "icStop", hasError: true);
            Properties["labelStop"] = new SOLNOTECProperty<string>(Base, "labelStop", hasError: true);

            Properties["cstop"] = new SOLNOTECProperty<bool>(Base, "cstop", hasError: true);

            Properties["moving"] = new SOLNOTECProperty<bool>(Base, "moving", hasError: true);
        }
        //  END: establishPropertiesStop 

        // *** establishActionsStop  
        //  BEGIN: establishActionsStop 
        public void establishActionsStop()
        {
            onConsole(string.Format("CPLLCSDKExtensionBase establishActionsOnOffToggle {0} ", Device.hasActions));

            ICPLLCOpenCloseStopToggle device = Device as ICPLLCOpenCloseStopToggle;
            if (device == null) return;

            // Both stop actions are removed on every call and recreated only when stop and actions
            // are on; each runs handleStop.
            SOLNOTECAction.Remove(Base, "deviceStop");
            if (Device.hasStop && Device.hasActions)
            {
                SOLNOTECAction.SQ(Base, "deviceStop", device.coverType + " " + device.textStop).onExecuted += (a, v) =>
                {
                    handleStop();
                };
            }

            SOLNOTECAction.Remove(Base, "stop");
            if (Device.hasStop && Device.hasActions)
            {
                SOLNOTECAction.UI(Base, "stop").onExecuted += (a, v) =>
                {
                    handleStop();
                };
            }
        }
        //  END: establishActionsStop 

        //  BEGIN: handleStop 
        private void handleStop()
        {
            onConsole(string.Format("{0} handleStop O:{1} L:{2} M:{3}", Device, Device.isOn, isLicensed, Device.isMoving));

            // Returns only when the device is both unlicensed and not moving, so a moving device
            // can still be stopped without a license. Events["stopped"] must exist, which
            // establishEventsOpenCloseStop ensures when hasStop is set.
            if (!isLicensed && !Device.isMoving) return;


            Events["stopped"].Trigger();

            // Both timers are disposed so that neither transition expiry nor the auto countdown
            // queues a later toggle; the device is then marked off and not moving before Base
            // refreshes.
            if (_timer != null) _timer.Dispose();
            if (_autoTimer != null) _autoTimer.Dispose();

            Device.isOn = false;
            Device.isMoving = false;

            Base.onUpdate();
        }
        //  END: handleStop
        // *** establishEvents  
        //  BEGIN: establishEventsOpenCloseStop 
        public void establishEventsOpenCloseStop()
        {
            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsOpenCloseStop HE:{0} ", Device.hasEvents));

            ICPLLCOpenCloseStopToggle device = Device as ICPLLCOpenCloseStopToggle;
            if (device == null) return;

            onConsole(string.Format("CPLLCSDKExtensionBase establishEventsOpenCloseStop CEO:{0} ", Events.ContainsKey("opened")));
            // The four movement events are created once, while stopped is removed and recreated on
            // every call according to hasStop.
            if (!Events.ContainsKey("opened") && Device.hasEvents)
            {
                Events["opened"] = new SOLNOTECEvent(this, "opened", device.coverType + " is Opened");

                Events["opening"] = new SOLNOTECEvent(this, "opening", device.coverType + " is Opening");
                Events["closing"] = new SOLNOTECEvent(this, "closing", device.coverType + " is Closing");

                Events["closed"] = new SOLNOTECEvent(this, "closed", device.coverType + " is Closed");
            }

            SOLNOTECEvent.Remove(this, "stopped");
            if (device.hasStop)
            {
                Events["stopped"] = new SOLNOTECEvent(this, "stopped", device.coverType + " is Stopped");
            }
        }
        //  END: establishEventsOpenCloseStop 

        // *** State Events
        int _lastState { get; set; } = 0;

        //  BEGIN: stateEvent 
        public void stateEvent()
        {
        }
        //  END: stateEvent 

        //  BEGIN: stateEventClosed 
        public void stateEventClosed()
        {
            onConsole(string.Format("{0}[{1}] State Closed", Device, Device.Name));

            // _lastState is 1 for closed, 2 closing, 3 opening and 4 opened. Each method fires its
            // event only on a change, so two closing reports in a row trigger closing once.
            if (_lastState != 1) Events["closed"].Trigger();
                
            _lastState = 1;
        }
        //  END: stateEventClosed 
        //  BEGIN: stateEventClosing 
        public void stateEventClosing()
        {
            onConsole(string.Format("{0}[{1}] State Closing", Device, Device.Name));

            if (_lastState != 2) Events["closing"].Trigger();

            _lastState = 2;
        }
        //  END: stateEventClosing 
        //  BEGIN: stateEventOpening 
        public void stateEventOpening()
        {
            onConsole(string.Format("{0}[{1}] State Opening", Device, Device.Name));

            if (_lastState != 3) Events["opening"].Trigger();

            _lastState = 3;
        }
        //  END: stateEventOpening 
        //  BEGIN: stateEventOpened 
        public void stateEventOpened()
        {
            onConsole(string.Format("{0}[{1}] State Opened", Device, Device.Name));

            if (_lastState != 4) Events["opened"].Trigger();

            _lastState = 4;
        }
        //  END: stateEventOpened 

        // ***  PIN  
        //  BEGIN: establishPropertiesPincode 
        public void establishPropertiesPincode()
        {
            // setSections needs the pinKeypad, pinPin and pinSave entries created here, and this
            // pinCode replaces the one from establishPropertiesMain.
            Properties["pinCode"] = new SOLNOTECProperty<string>(this, "pinCode", hasError: true);
            Properties["pinKeypad"] = new SOLNOTECProperty<bool>(this, "pinKeypad", hasError: true);
            Properties["pinPin"] = new SOLNOTECProperty<bool>(this, "pinPin", hasError: true);
            Properties["pinSave"] = new SOLNOTECProperty<bool>(this, "pinSave", hasError: true);
        }
        //  END: establishPropertiesPincode 

        // Local Prperties
        public bool enabledPin { get; set; } = false;

        // Locals
        public string pinCode { get; set; } = "";
        /// <summary>
        /// currentPin is the stored code that pinCheck compares against, pinCode is the code being
        /// typed, and initialPin is the configured starting code that establishPinCodes reads.
        /// </summary>
        public string currentPin { get; set; } = "";
        public string initialPin { get; set; } = null;

        //  BEGIN: establishActionsPinCode 
        public void establishActionsPinCode()
        {
            onConsole("CPLLCSDKExtensionBase establishActionsPinCode");

            // Registration happens once, keyed on pinChange; pinKeypress is built directly with a
            // single long parameter named args.
            if (Actions.ContainsKey("pinChange")) return;
            // ***
            SOLNOTECAction.UI(this, "pinChange").onExecuted += (a, v) =>
            {
                onConsole("CPLLCSDKExtensionBase change");
                // Changing is refused while a pin is on and the controls are hidden, that is while
                // locked; otherwise the entry is cleared and the keypad and save sections are
                // shown.
                if (enabledPin && !showControls) return;

                pinCode = "";
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;
                displaySection(true, false, true, false);
                timerStart();
            };

            // ***
            SOLNOTECAction.UI(this, "pinCheck").onExecuted += (a, v) =>
            {
                onConsole("CPLLCSDKExtensionBase check");
                // The comparison ignores case under the current culture, and a mismatch leaves the
                // typed code in place. A match clears it, shows the controls and restarts the
                // unlock timer.
                if (!String.Equals(pinCode, currentPin, StringComparison.CurrentCultureIgnoreCase)) return;

                pinCode = "";
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;
                displaySection(false, false, false, true);
                timerStart();
            };

            // ***
            SOLNOTECAction.UI(this, "pinCancel").onExecuted += (a, v) =>
            {
                onConsole("CPLLCSDKExtensionBase cancel");

                pinCode = "";
                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;
                // Cancel clears the entry and goes back to keypad plus check.
                displaySection(true, true, false, false);
                timerStart();
            };
            // ***
            SOLNOTECAction.UI(this, "pinSave").onExecuted += (a, v) =>
            {
                onConsole("CPLLCSDKExtensionBase save");
                // Refused while a pin is on and the save section is hidden. The typed code becomes
                // currentPin and is stored by SaveValue on the controller and again by
                // nd.updateSavePinCode; an empty entry stores an empty pin.
                if (enabledPin && !showSave) return;

                CPLLCIO.SaveValue(ConfigurationController, "savedPincode", pinCode);
                currentPin = pinCode;

                pinCode = "";
                nd.updateSavePinCode(currentPin);

                ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;
                displaySection(false, false, false, true);
                timerStart();
            };

            // **  Keypress
            Actions["pinKeypress"] = new SOLNOTECAction(this, "pinKeypress", "pinKeypress");
            Actions["pinKeypress"].AddParameter<long>("args", null);
            Actions["pinKeypress"].Create(false,false);
            Actions["pinKeypress"].onExecuted += (a, v) =>
            {
                try
                {
                    // Key 10 clears the entry, key 11 deletes the last character, and any other
                    // key is appended as its decimal text. Example: "12" then 11 gives "1", then 7
                    // gives "17", then 10 gives an empty entry. A missing or non-long args value
                    // throws and is logged.
                    long key = v["args"].GetValue<long>();
                    onConsole(String.Format("CPLLCSDKExtensionBase keypress {0}", isLicensed));
                    // The license check comes after the key is read, so keys are ignored without a
                    // license.
                    if (!isLicensed) return;
                    switch (key)
                    {
                        case 10:
                            pinCode = "";
                            break;

                        case 11:
                            pinCode = String.IsNullOrEmpty(pinCode) ? "" : pinCode.Substring(0, pinCode.Length - 1);
                            break;

                        default:
                            pinCode += String.Format("{0}", key);
                            break;
                    }

                    ((SOLNOTECProperty<string>)Properties["pinCode"]).Value = pinCode;
                }
                catch (Exception ex)
                {
                    onException("CPLLCSDKExtensionBase keypress", ex);
                }
            };

        }
        //  END: establishActionsPinCode 

        //  BEGIN: timerStart 
        public void timerStart()
        {
            onConsole(String.Format("CPLLCSDKExtensionBase timerStart {0}", enabledPin));

            // Does nothing unless a pin is on. Each call fires pinUnlocked and replaces the timer
            // with a new one of Device.pinExpire, so every action that calls this extends the
            // unlocked period.
            if (!enabledPin) return;

            Events["pinUnlocked"].Trigger();

            if (_pinTimer != null) _pinTimer.Dispose();

            _pinTimer = new SOLNOTECTimer(Device.pinExpire, false, false);
            _pinTimer.onTimedout += timerStop;

            // For pin-only devices, unlocking also marks the device off and refreshes it;
            // timerStop marks it on again.
            if (!Device.onlyPin) return;
            Device.isOn = false;
            onUpdate();
        }
        //  END: timerStart 

        //  BEGIN: timerStop 
        public void timerStop()
        {
            // On expiry it fires pinLocked, shows keypad plus check and disposes the timer.
            Events["pinLocked"].Trigger();
            displaySection(true, true, false, false);
            if (_pinTimer != null) _pinTimer.Dispose();

            if (!Device.onlyPin) return;
            Device.isOn = true;
            onUpdate();
        }
        //  END: timerStop 

        //  BEGIN: establishEventsPinUnlockedLocked 
        public void establishEventsPinUnlockedLocked(string description="Pin")
        {
            onConsole(String.Format("CPLLCSDKExtensionBase establishEventsPinUnlockedLocked"));
            // Created once per entity, keyed on pinLocked; the names use description, giving "Pin
            // Locked" and "Pin UnLocked" by default.
            if (Events.ContainsKey("pinLocked")) return;

            Events["pinLocked"] = new SOLNOTECEvent(this, "pinLocked", description+" Locked");
            Events["pinUnlocked"] = new SOLNOTECEvent(this, "pinUnlocked", description+" UnLocked");
        }
        //  END: establishEventsPinUnlockedLocked 

        //  BEGIN: establishPinCodes 
        public void establishPinCodes()
        {
            onConsole("CPLLCSDKExtensionBase establishPinCodes");

            // The pin starts off on every call; without the uiInitialPin attribute or the UI
            // definition property it stays off and the controls are shown.
            enabledPin = false;
            currentPin = "";
            // See if valid
            if (Attributes.ContainsKey("uiInitialPin") && Properties.ContainsKey("extension:uiDefinition") )
            {
                currentPin = nd.getString("savedPincode");
                initialPin = nd.getString("uiInitialPin");

                // Cases: an empty initialPin overwrites the saved pin with empty, so the pin stays
                // off; initialPin "1234" with no saved pin saves and uses "1234"; with "9999"
                // saved, the saved code is kept.
                if (String.IsNullOrEmpty(initialPin))
                {
                    nd.updateSavePinCode(initialPin);
                    currentPin = initialPin;
                }
                else
                {
                    if (String.IsNullOrEmpty(currentPin))
                    {
                        nd.updateSavePinCode(initialPin);
                        currentPin = initialPin;
                    }
                }

                // The pin is on exactly when a non-empty code results, and any running unlock
                // timer is disposed.
                enabledPin = !String.IsNullOrEmpty(currentPin);

                if (_pinTimer != null) _pinTimer.Dispose();
            }

            // With a pin on, keypad and check are shown; with it off, only the controls are shown.
            // displaySection also calls onUpdate.
            displaySection(enabledPin, enabledPin, false, !enabledPin);
        }
        //  END: establishPinCodes 

        // ***
        // ***  TRANSITIONS 
        // ***

        // ***
        // *** Initialize 
        //  BEGIN: checkForTransition 
        public bool checkForTransition(bool direction)
        {
            // Returns false for devices without transition support. Both timers are disposed
            // first, so a new move cancels an earlier transition and any auto countdown.
            ICPLLCTransition device = Device as ICPLLCTransition;
            if (device == null) return false;

            onConsole(string.Format("{0}[{1}] checkForTransition  D:{2}  T:{3}  MS:{4}", Device, Device.Name, direction, device.hasTransition, device.hasMultiState));

            if (_timer != null) _timer.Dispose();
            if (_autoTimer != null) _autoTimer.Dispose();

            // Multistate 
            if (!device.hasMultiState)
            {
                // Without multistate, a device with no transition, or with a zero time for the
                // requested direction, returns false and leaves isMoving unchanged. direction
                // false uses transitionOpen and true uses transitionClose; e.g. transitionClose 8
                // with direction true starts a timer with 8 that calls handleTransitionExpired.
                if (!device.hasTransition) return false;
                if (!device.useOnlyFeedback)
                {
                    if (!direction)
                    {
                        if (device.transitionOpen == 0) return false;

                        _timer = new SOLNOTECTimer(handleTransitionExpired, (int)device.transitionOpen, false, false);
                    }
                    else
                    {
                        if (device.transitionClose == 0) return false;

                        _timer = new SOLNOTECTimer(handleTransitionExpired, (int)device.transitionClose, false, false);
                    }
                }
            }

            // Multistate devices and feedback-only devices reach this point without a timer, so
            // for them isMoving stays true until something such as handleStop clears it.
            device.isMoving = true;

            return true;
        }
        //  END: checkForTransition 

        // ***
        // *** UI Settings ***

        //  BEGIN: initializeUISettings 
        public void initializeUISettings()
        {
            // Reads all UI switches in one pass; useOnlyFeedback here ignores forceFeedback,
            // unlike initializeFeedbackOnly, while forceStop keeps stop on whatever uiStopEnabled
            // says.
            Device.hasHome = nd.getBool("uiHome");
            Device.hasRoom = nd.getBool("uiRoom");
            Device.hasClick = nd.getBool("uiClick");
            Device.useOnlyFeedback = nd.getBool("uiFeedback");
            Device.hasTileOnly = nd.getBool("uiTile");
            Device.hasAuto = nd.getBool("uiAutoEnabled");

            Device.hasStop = nd.getBool("uiStopEnabled") || Device.forceStop;

            // pinExpire is the period timerStart gives each new unlock timer.
            Device.pinExpire = nd.getLong("uiPinSeconds");

            // Resetting isInitialized lets the next onUpdate outside initialization reach
            // onInitialize again.
            isInitialized = false;
        }
        //  END: initializeUISettings 

        // ***
        // ***  Fields ***
        // ***

        //  BEGIN: initializeFields 
        public void initializeFields()
        {
            // Needs promptFields and a device that supports toggling; the title, icons, texts and
            // feedback labels read here are the words later used in action and event names.
            if (!Device.promptFields) return;

            ICPLLCOnOffToggle device = Device as ICPLLCOnOffToggle;
            if (device == null) return;

            device.coverType = nd.getString("uiControlsTitle");

            device.iconClose = nd.getString("uiCloseIcon");
            device.uiClose = nd.getString("uiCloseText");
            device.uiCloseFeedback = nd.getString("uiCloseFeedback");

            device.iconOpen = nd.getString("uiOpenIcon");
            device.uiOpen = nd.getString("uiOpenText");
            device.uiOpenFeedback = nd.getString("uiOpenFeedback");

            isInitialized = false;
        }
        //  END: initializeFields 
    }
    //  END: CPLLCSDKExtensionBase 
}
