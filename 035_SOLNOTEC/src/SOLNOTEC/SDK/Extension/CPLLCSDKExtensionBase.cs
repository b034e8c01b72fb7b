/*
 * Works as the base driver entity for an extension. It keeps dictionaries of attributes,
 * properties, events and actions, and uses a CPLLCIO helper to build configuration prompts and
 * read values back. The constructor registers two command executors and the UI string property.
 * After that, beginExtension creates io, standardPromptsExtension adds prompts, and endExtension
 * wires a configuration controller around the caller's apply callback. ApplyConfigurationItems
 * runs on each configuration apply: it updates io, the enabled state, the polling settings and a
 * UI definition read from a file. The pin actions share the pinCode, currentPin and show* fields
 * and restart a relock timer through timerStart.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Events;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension {
    /// <summary>
    /// The class is both the driver entity and the ICPLLCOwner for its own properties, events and
    /// actions, which are created with this as owner.
    /// </summary>
    public class CPLLCSDKExtensionBase : ReflectedAttributeDriverEntity, ICPLLCOwner {
        /// <summary>
        /// The four dictionaries are created before the try block, so they are non-null even if the
        /// rest of construction throws. Any exception is passed to onException and not rethrown, so
        /// the object is still built, possibly without cfgArgs or its commands.
        /// </summary>
        protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string id) : base(id) {
            Attributes  = new Dictionary<string, ICPLLCAttribute>();
            Properties  = new Dictionary<string, ICPLLCProperty>();
            Events      = new Dictionary<string, SOLNOTECEvent>();
            Actions     = new Dictionary<string, SOLNOTECAction>();

            // Starts both pin strings empty rather than null, so the first digit appends to an
            // empty entry and the first string comparison in actionPinDelete has defined input.
            pinCode     = string.Empty;
            currentPin  = string.Empty;

            try {
                Args        = args;
                Resources   = resources;

                onConsole(string.Format(Strings.CPLLCSDKExtensionBase.ba, isTesting));

                // cfgArgs is read later by beginExtension when the device is an extension; a
                // failure here leaves it null for that path.
                cfgArgs                             = DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId);

                // Both executors receive the inherited GetCommand lookup and are registered on
                // this entity under two names from Strings.
                var commandExecutor = new ExtensionDoCommandExecutor(GetCommand, resources.Logger);
                AddCommand(this, Strings.CPLLCSDKExtensionBase.bb, commandExecutor);

                var setPropertyValueExecutor        = new ExtensionSetPropertyValueExecutor(GetCommand, resources.Logger);
                AddCommand(this, Strings.CPLLCSDKExtensionBase.bc, setPropertyValueExecutor);

                // The UI property created here acts as a gate. ApplyConfigurationItems,
                // establishPinCodes, enableUIDefinition, disableUIDefinition and onError all skip
                // their UI work while its key is missing from Properties.
                establishPropertiesUI();
            }
            catch(Exception ex) {
                onException(Strings.CPLLCSDKExtensionBase.bd, ex);
            }
        }

        #region - port variables -

        /// <summary>
        /// isTesting decides whether beginExtension forwards io console messages and whether
        /// onErrorLog also writes to onConsole.
        /// </summary>
        public bool isTesting { get; set; }
        /// <summary>
        /// isLicensed gates the enable, disable and digit actions, and a false value makes
        /// doNotUpdate return true.
        /// </summary>
        public bool isLicensed { get; set; }
        public bool isEnabled { get; set; }
        public bool isInitialized { get; set; }
        /// <summary>
        /// initializing is set true by onBegin and ApplyConfigurationItems and cleared by onEnd;
        /// while it is true, doNotUpdate returns true.
        /// </summary>
        public bool initializing { get; set; }

        /// <summary>
        /// SOLNOTEC variables
        /// </summary>
        public CPLLCIO io { get; set; }
        #endregion - port variables -

        #region - class variables -

        public DriverControllerCreationArgs             Args        { get; set; }
        public DriverImplementationResources            Resources   { get; set; }
        public DataDrivenConfigurationController        ConfigurationController     { get; set; }
        public DataDrivenConfigurationControllerArgs    cfgArgs     { get; set; }

        public IComponentLogger         Logger                      { get; set; }

        public DriverEntityTransportTxChannel           Transport   { get; set; }
        /// <summary>
        /// Base and Device are dereferenced without null checks by beginActions, beginEvents, the
        /// pin timer methods and updateUiDefinition, so both must be assigned before those run.
        /// </summary>
        public ReflectedAttributeDriverEntity           Entity      { get; set; }
        public CPLLCSDKExtensionBase                    Base        { get; set; }
        public SOLNOTECBaseDevice                          Device      { get; set; }

        public Dictionary<string, ICPLLCAttribute>      Attributes  { get; set; }
        public Dictionary<string, ICPLLCProperty>       Properties  { get; set; }
        public Dictionary<string, SOLNOTECEvent>           Events      { get; set; }
        public Dictionary<string, SOLNOTECAction>          Actions     { get; set; }
        /// <summary>
        /// eDict is replaced with a new empty dictionary at the start of every
        /// ApplyConfigurationItems call; any entry in it turns the apply result into errors.
        /// </summary>
        public Dictionary<string, string>               eDict       { get; set; }

        /// <summary>
        /// _module is inserted between the Strings pieces of every line onErrorLog writes.
        /// </summary>
        public string                                   _module     { get; set; }

        #region - extension virtual functions -

        public virtual void licenseStateChanged(bool state) {
        }

        #endregion - extension virtual functions -

        #region - standardPromptsExtension variables -

        /// <summary>
        /// _onHome, _onRoom, _onClick and _onlyTile choose which replacements updateUiDefinition
        /// applies to the UI file; _onlyFeedback is stored here but not read by that method.
        /// </summary>
        protected bool _onHome      { get; set; }
        protected bool _onRoom      { get; set; }
        protected bool _onClick     { get; set; }
        protected bool _onlyTile    { get; set; }
        protected bool _onlyFeedback { get; set; }
        protected string _licenseKey { get; set; }
        #endregion - standardPromptsExtension variables -

        #region - polling variables -

        /// <summary>
        /// _pollingSeconds and _hasPolling are set only by ApplyConfigurationItems and are what
        /// startPolling reads, not the device's own polling fields.
        /// </summary>
        protected int _pollingSeconds   { get; set; }
        protected bool _hasPolling      { get; set; }
        #endregion - polling variables -

        #region - properties variables -

        protected string _name { get; set; }
        #endregion - properties variables -

        #region - timeout variables -

        protected SOLNOTECTimer _timer     { get; set; }
        protected SOLNOTECTimer _uiTimer   { get; set; }

        /// <summary>
        /// enabledPin is true only when establishPinCodes finds a non-empty current pin; timerStart
        /// does nothing while it is false.
        /// </summary>
        public bool enabledPin      { get; set; }
        /// <summary>
        /// The four show* flags are written by displaySection and copied to the matching boolean
        /// properties only when setSections runs.
        /// </summary>
        public bool showPin         { get; set; }
        public bool showCheck       { get; set; }
        public bool showSave        { get; set; }
        public bool showControls    { get; set; }
        public string pinCode       { get; set; }
        public string currentPin    { get; set; }
        public string initialPin    { get; set; }

        /// <summary>
        /// _pinTimer is disposed and replaced by timerStart, and disposed by timerStop and
        /// establishPinCodes.
        /// </summary>
        protected SOLNOTECTimer _pinTimer { get; set; }
        #endregion - timeout variables -

        #endregion - class variables -

        #region - extension functions -

        public virtual void extensionLink() {
        }
        #endregion - extension functions -

        #region - standardPromptsExtension functions -

        /// <summary>
        /// Must run before any method that uses io. An extension device builds io from cfgArgs; any
        /// other device builds it from its model, ID and Logger. Console forwarding is subscribed
        /// only if isTesting is already true at this call, while exception forwarding is always
        /// subscribed.
        /// </summary>
        public void beginExtension(SOLNOTECBaseDevice device) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.be, device.isExtension, isTesting));

            if(device.isExtension) {
                io = new CPLLCIO(Attributes, cfgArgs);
            }
            else {
                io = new CPLLCIO(Attributes, device.Model, device.ID, Logger);
            }

            if(isTesting) {
                io.onConsole += onConsole;
            }
            io.onException += onException;
        }

        /// <summary>
        /// Runs after the prompts are added. It appends the save fields and, for extensions, marks
        /// required items and fills in the definition items. It then builds the controller that
        /// calls func on each apply.
        /// </summary>
        public void endExtension(SOLNOTECBaseDevice device, DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.bf, device.isExtension, device.isSerial));

            if(device.promptIcons) {
                io.addCrestronIcons();
            }

            io.addSaveEnabled();
            io.addSaveState();
            io.addSavePinCode();

            if(device.isExtension) {
                io.establishLMRequired();

                CPLLCIO.fillIn(io.Args.Definition.Items);
            }

            // Serial devices get a transport channel whose set and unset callbacks are handed to
            // the controller; the DataReceived handler attached here does nothing.
            if(device.isSerial) {
                Transport                           = new DriverEntityTransportTxChannel();

                ConfigurationController             = new DelegateDataDrivenConfigurationController(io.Args, func, Transport.SetTransportImplementation,
                                                                                                    Transport.UnsetTransportImplementation);
                Transport.DataReceived              += (sender, e) => {
                };
            }
            else {
                ConfigurationController             = new DelegateDataDrivenConfigurationController(io.Args, func);
            }

            // io receives the controller last, so saves made through io only take effect after
            // endExtension has completed.
            io.ConfigurationController              = ConfigurationController;
        }

        /// <summary>
        /// Copies the applied prompt values from io into the device. hasStop is also true when the
        /// device sets forceStop, even if the stop attribute is false.
        /// </summary>
        public void updateUISettings(SOLNOTECBaseDevice device) {
            device.hasHome          = io.getBool(AttributeNames.OnHome);
            device.hasRoom          = io.getBool(AttributeNames.OnRoom);
            device.hasClick         = io.getBool(AttributeNames.OnClick);
            device.useOnlyFeedback  = io.getBool(AttributeNames.OnlyFeedback);
            device.hasTileOnly      = io.getBool(AttributeNames.OnlyTile);
            device.hasAuto          = io.getBool(AttributeNames.OnAuto);
            device.hasStop          = io.getBool(AttributeNames.OnStop) || device.forceStop;
            device.pinExpire        = io.getLong(AttributeNames.PinExpire);
        }

        public void updateFieldsSettings(SOLNOTECBaseDeviceOpenCloseStop device) {
            device.coverType        = io.getString(AttributeNames.TypeCover);
            device.iconClose        = io.getString(AttributeNames.IconClose);
            device.uiClose          = io.getString(AttributeNames.UI_Close);
            device.uiCloseFeedback  = io.getString(AttributeNames.UI_CloseFB);
            device.iconOpen         = io.getString(AttributeNames.IconOpen);
            device.uiOpen           = io.getString(AttributeNames.UI_Open);
            device.uiOpenFeedback   = io.getString(AttributeNames.UI_OpenFB);
        }

        /// <summary>
        /// Besides promptAuto, this needs the long property created by establishAutoTerminate;
        /// without it, the Properties index throws KeyNotFoundException.
        /// </summary>
        public void updateAutoClose(SOLNOTECBaseDevice device) {
            if(!device.promptAuto)
                return;

            device.autoClose    = io.getLong(AttributeNames.AutoClose);
            ((SOLNOTECProperty<long>)Properties[Strings.CPLLCSDKExtensionBase.bz]).Value = device.autoClose;
        }

        public void updateTransition(SOLNOTECBaseDeviceOpenCloseStop device) {
            device.transitonOpen    = io.getLong(AttributeNames.TransitionOpen);
            device.transitionClose  = io.getLong(AttributeNames.TransitionClose);
        }

        /// <summary>
        /// The saved on state is restored only for devices that use save state; otherwise isOn is
        /// left as it is.
        /// </summary>
        public void updateState(SOLNOTECBaseDevice device) {
            if(device.useSaveState) {
                device.isOn         = io.getBool(AttributeNames.SaveState);
            }
        }

        /// <summary>
        /// Adds configuration prompts in a fixed order. The LM prompt comes first for extensions.
        /// Each UI prompt is added only when hasUi and its own prompt flag are both set. The
        /// missing-UI defaults, polling and the open/close field prompts follow.
        /// </summary>
        public void standardPromptsExtension(SOLNOTECBaseDevice device) {
            onConsole(Strings.CPLLCSDKExtensionBase.bh);
            if(device.isExtension) {
                io.addLM(device.URL);
            }

            if(device.hasUi) {
                if(device.promptScreen) {
                    io.addScreen(device.defHome, device.defRoom);
                }

                if(device.promptClick) {
                    io.addClick(device.defClick);
                }

                if(device.promptTileOnly) {
                    io.addTileOnly(device.defTileOnly);
                }

                if(device.promptAuto) {
                    // promptAuto and promptFields assume the device is a
                    // SOLNOTECBaseDeviceOpenCloseStop; any other type throws InvalidCastException
                    // here.
                    var openCloseDevice = (SOLNOTECBaseDeviceOpenCloseStop)device;

                    io.addAuto(openCloseDevice.defAuto);
                }

                if(device.promptStop) {
                    io.addStop(device.defStop);
                }

                if(device.promptFeedback) {
                    io.addFeedback();
                }

                if(device.promptTransition) {
                    io.addTransition();
                }

                if(device.promptPin) {
                    io.addPinCode(device.forcePin);
                }
            }

            // Runs whether or not hasUi is set, passing the device defaults for home, room, click,
            // feedback and tile-only.
            io.addMissingUI(device.defHome, device.defRoom, device.defClick, device.defFeedback, device.defTileOnly);

            if(device.promptPolling) {
                io.addPolling(device.pollingSeconds);
            }

            if(device.promptFields) {
                var openCloseDevice = (SOLNOTECBaseDeviceOpenCloseStop)device;

                io.addControlsTitle(openCloseDevice.coverType);
                io.addControlsClose(openCloseDevice.iconClose, openCloseDevice.textClose, openCloseDevice.uiClose, openCloseDevice.uiCloseFeedback);
                io.addControlsOpen(openCloseDevice.iconOpen, openCloseDevice.textOpen, openCloseDevice.uiOpen, openCloseDevice.uiOpenFeedback);
            }
        }

        /// <summary>
        /// Adds the polling prompt based on hasPolling, a separate flag from the promptPolling
        /// check in standardPromptsExtension.
        /// </summary>
        public void pollingExtension(SOLNOTECBaseDevice device) {
            if(!device.hasPolling)
                return;

            io.addPolling(device.pollingSeconds);
        }

        #region - polling functions -

        private SOLNOTECTimer _pollingTimer { get; set; }
        /// <summary>
        /// Each start disposes the previous timer before creating a new one.
        /// </summary>
        public void startPolling(SOLNOTECBaseDevice device) {
            // Relies on the values from the last apply. A polling attribute of 30 gives a
            // 30-second timer; 0 leaves _hasPolling false, so the method returns without touching
            // any existing timer.
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.bi, _hasPolling, _pollingSeconds));
            if(!_hasPolling)
                return;

            // Disposing the previous timer first means at most one timer created here calls
            // device.pollingUpdate.
            stopPolling(device);
            _pollingTimer                               = new SOLNOTECTimer(_pollingSeconds, true, false);
            _pollingTimer.onTimedout                    += device.pollingUpdate;
        }

        public void stopPolling(SOLNOTECBaseDevice device) {
            onConsole(Strings.CPLLCSDKExtensionBase.bj);
            // The null-conditional call lets this run before any timer was created; the disposed
            // reference is kept, and the next startPolling replaces it.
            _pollingTimer?.Dispose();
        }

        #endregion - polling functions -

        public virtual void insertAttributes() {
        }
        #endregion - standardPromptsExtension functions -

        #region - properties support functions -

        /// <summary>
        /// item is used only in the console message; the method creates the main and pin-code
        /// properties, overwriting any with the same keys.
        /// </summary>
        public void beginProperties(SOLNOTECBaseDevice device, string item = "") {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.bk, item, device.Name, device.promptPin));

            establishPropertiesMain();
            establishPropertiesPincode();
        }

        public void establishPropertiesUI() {
            // Establish the UI Properties
            Properties[Strings.CPLLCSDKExtensionBase.bm]       = new SOLNOTECProperty<string>(this, Strings.CPLLCSDKExtensionBase.bm, null, null, null, null, false);
        }

        /// <summary>
        /// Calls Remove on the property before dropping its key. After this, the UI gate fails, so
        /// UI rewriting, enable/disable UI work and onError's property writes are all skipped.
        /// </summary>
        public void removePropertiesUI() {
            if(!Properties.ContainsKey(Strings.CPLLCSDKExtensionBase.bm))
                return;

            Properties[Strings.CPLLCSDKExtensionBase.bm].Remove();
            Properties.Remove(Strings.CPLLCSDKExtensionBase.bm);
        }

        /// <summary>
        /// onError writes three of these string properties, and setSections and clearSections write
        /// the boolean one.
        /// </summary>
        public void establishPropertiesMain() { 
            Properties[Strings.CPLLCSDKExtensionBase.bo]      = new SOLNOTECProperty<string>(this, Strings.CPLLCSDKExtensionBase.bo, null, null, null, null, false);
            Properties[Strings.CPLLCSDKExtensionBase.bp]      = new SOLNOTECProperty<string>(this, Strings.CPLLCSDKExtensionBase.bp, null, null, null, null, false);
            Properties[Strings.CPLLCSDKExtensionBase.bq]      = new SOLNOTECProperty<string>(this, Strings.CPLLCSDKExtensionBase.bq, null, null, null, null, false);
            Properties[Strings.CPLLCSDKExtensionBase.br]      = new SOLNOTECProperty<string>(this, Strings.CPLLCSDKExtensionBase.br, null, null, null, null, false);
            Properties[Strings.CPLLCSDKExtensionBase.bs]      = new SOLNOTECProperty<bool>(this, Strings.CPLLCSDKExtensionBase.bs, null, null, null, null, false);
        }

        /// <summary>
        /// The first property holds the digits typed so far. The three booleans are written by
        /// setSections together with the one from establishPropertiesMain.
        /// </summary>
        public void establishPropertiesPincode() {
            Properties[Strings.CPLLCSDKExtensionBase.bt]          = new SOLNOTECProperty<string>(this, Strings.CPLLCSDKExtensionBase.bt, null, null, null, null, false);
            Properties[Strings.CPLLCSDKExtensionBase.bu]          = new SOLNOTECProperty<bool>(this, Strings.CPLLCSDKExtensionBase.bu, null, null, null, null, false);
            Properties[Strings.CPLLCSDKExtensionBase.bv]      = new SOLNOTECProperty<bool>(this, Strings.CPLLCSDKExtensionBase.bv, null, null, null, null, false);
            Properties[Strings.CPLLCSDKExtensionBase.bw]      = new SOLNOTECProperty<bool>(this, Strings.CPLLCSDKExtensionBase.bw, null, null, null, null, false);
        }
        #region - establish auto terminate -

        /// <summary>
        /// Creates a range property and sets it to the given bounds, for example (0, 60, 5). It
        /// then creates the long property that updateAutoClose writes, passing the range property's
        /// name as its third argument.
        /// </summary>
        public void establishAutoTerminate(long min, long max, long step) {
            Properties[Strings.CPLLCSDKExtensionBase.bx]          = new SOLNOTECProperty<DriverEntityValueRange>(this, Strings.CPLLCSDKExtensionBase.bx, null, null, null, null, false);  // min, max, step
            ((SOLNOTECProperty<DriverEntityValueRange>)Properties[Strings.CPLLCSDKExtensionBase.bx]).Value = new DriverEntityValueRange(min, max, step);
            Properties[Strings.CPLLCSDKExtensionBase.bz]             = new SOLNOTECProperty<long>(this, Strings.CPLLCSDKExtensionBase.bz, Strings.CPLLCSDKExtensionBase.bx, null, null, null, false);
        }
        #endregion - establish auto terminate -

        #endregion - properties support functions -

        #region - actions support functions -

        /// <summary>
        /// Both calls go through Base rather than this, so actions are registered on whichever
        /// entity Base refers to.
        /// </summary>
        public void beginActions(SOLNOTECBaseDevice device, string item = "") {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.ca, item, device.Name, device.hasActions));

            Base.establishActionsEnableDisable(Strings.CPLLCSDKExtensionBase.k);
            Base.establishActionsPinCode();
        }

        /// <summary>
        /// Checking only the first action name is enough because both actions are always registered
        /// together. Repeat calls neither duplicate actions nor add extra handlers. Each action
        /// description is the given description plus a fixed suffix.
        /// </summary>
        public void establishActionsEnableDisable(string description = "Extension") {
            onConsole(Strings.CPLLCSDKExtensionBase.cb);

            if(Actions.ContainsKey(Strings.CPLLCSDKExtensionBase.cc))
                return;

            SOLNOTECAction.SQ(this, Actions, Strings.CPLLCSDKExtensionBase.cc, description + Strings.CPLLCSDKExtensionBase.l).onExecuted    += actionEnable;
            SOLNOTECAction.SQ(this, Actions, Strings.CPLLCSDKExtensionBase.cd, description + Strings.CPLLCSDKExtensionBase.m).onExecuted    += actionDisable;
        }

        /// <summary>
        /// The guard on the first pin action makes repeat calls no-ops. The last action carries one
        /// long parameter and feeds actionPinDigit.
        /// </summary>
        public void establishActionsPinCode() {
            onConsole(Strings.CPLLCSDKExtensionBase.ce);

            if(Actions.ContainsKey(Strings.CPLLCSDKExtensionBase.cf))
                return;

            SOLNOTECAction.UI(this, Actions, Strings.CPLLCSDKExtensionBase.cf).onExecuted          += actionPinCode;
            SOLNOTECAction.UI(this, Actions, Strings.CPLLCSDKExtensionBase.cg).onExecuted          += actionPinDelete;
            SOLNOTECAction.UI(this, Actions, Strings.CPLLCSDKExtensionBase.ch).onExecuted          += actionPinClear;
            SOLNOTECAction.UI(this, Actions, Strings.CPLLCSDKExtensionBase.bw).onExecuted          += actionPinCheck;
            Actions[Strings.CPLLCSDKExtensionBase.ci]        = new SOLNOTECAction(this, Strings.CPLLCSDKExtensionBase.ci, Strings.CPLLCSDKExtensionBase.ci);
            Actions[Strings.CPLLCSDKExtensionBase.ci].AddParameter<long>(Strings.CPLLCSDKExtensionBase.cj, null, null, null, false, false, null);
            Actions[Strings.CPLLCSDKExtensionBase.ci].Create(false, false);
            Actions[Strings.CPLLCSDKExtensionBase.ci].onExecuted                                += actionPinDigit;
        }

        #region - timer -

        /// <summary>
        /// Each pin action calls this, so any key press restarts the relock countdown using
        /// Device.pinExpire, which updateUISettings reads from io. It needs the pin events from
        /// establishEventsPinUnlockedLocked; otherwise the Events index throws.
        /// </summary>
        public void timerStart() {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.ck, enabledPin));

            if(!enabledPin)
                return;

            Events[Strings.CPLLCSDKExtensionBase.cl].Trigger();

            _pinTimer?.Dispose();
            _pinTimer                                   = new SOLNOTECTimer(Device.pinExpire, false, false);
            _pinTimer.onTimedout                        += timerStop;

            // For onlyPin devices, starting the countdown also switches the device off and pushes
            // an update; timerStop switches it back on.
            if(!Device.onlyPin)
                return;

            Device.isOn                                 = false;
            onUpdate();
        }

        /// <summary>
        /// Runs as the timer's timeout handler. It fires the other pin event, returns the view to
        /// pin entry with check, and disposes the timer.
        /// </summary>
        public void timerStop() {
            Events[Strings.CPLLCSDKExtensionBase.cm].Trigger();

            displaySection(true, true, false, false);

            _pinTimer?.Dispose();

            if(!Device.onlyPin)
                return;

            Device.isOn                                 = true;
            onUpdate();
        }

        #endregion - timer -

        #endregion - actions support functions -

        #region - events support functions -

        /// <summary>
        /// Both calls go through Base. The pin events are added only when the device prompts for a
        /// pin, which timerStart and timerStop need.
        /// </summary>
        public void beginEvents(SOLNOTECBaseDevice device, string item = "") {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.cn, item, device.Name, device.hasEvents));

            Base.establishEventsEnableDisable(Strings.CPLLCSDKExtensionBase.k);
            if(device.promptPin)
                Base.establishEventsPinUnlockedLocked(Strings.CPLLCSDKExtensionBase.s);
        }

        /// <summary>
        /// Guarded by the first event name, so repeat calls keep the existing events;
        /// establishEnableDisableState and the enable and disable actions trigger these two.
        /// </summary>
        public void establishEventsEnableDisable(string description = "Extension") {
            onConsole(Strings.CPLLCSDKExtensionBase.co);

            if(Events.ContainsKey(Strings.CPLLCSDKExtensionBase.cp))
                return;

            Events[Strings.CPLLCSDKExtensionBase.cp]        = new SOLNOTECEvent(this, Strings.CPLLCSDKExtensionBase.cp, description + Strings.CPLLCSDKExtensionBase.q);
            Events[Strings.CPLLCSDKExtensionBase.cr]       = new SOLNOTECEvent(this, Strings.CPLLCSDKExtensionBase.cr, description + Strings.CPLLCSDKExtensionBase.r);
        }

        public void establishEventsPinUnlockedLocked(string description = "Pin") {
            onConsole(Strings.CPLLCSDKExtensionBase.ct);

            if(Events.ContainsKey(Strings.CPLLCSDKExtensionBase.cm))
                return;

            Events[Strings.CPLLCSDKExtensionBase.cm]        = new SOLNOTECEvent(this, Strings.CPLLCSDKExtensionBase.cm, description + Strings.CPLLCSDKExtensionBase.u);
            Events[Strings.CPLLCSDKExtensionBase.cl]     = new SOLNOTECEvent(this, Strings.CPLLCSDKExtensionBase.cl, description + Strings.CPLLCSDKExtensionBase.v);
        }
        #endregion - events support functions -

        #region - ApplyConfigurationItems -

        /// <summary>
        /// Marks the entity as initializing and not initialized before any early return, so even a
        /// skipped step or a Remove leaves initializing true until onEnd runs. Returning null means
        /// no errors. Otherwise io is updated, then the UI, enabled state and polling values are
        /// recomputed from io.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.cu, stepId, action));

            eDict                                       = new Dictionary<string, string>();

            initializing                                = true;
            isInitialized                               = false;

            if(stepId == Strings.CPLLCSDKExtensionBase.cv)
                return null;

            if(action == DataDrivenConfigurationController.ApplyConfigurationAction.Remove) {
                return null;
            }

            try {
                io.Update(values);

                if(Properties.ContainsKey(Strings.CPLLCSDKExtensionBase.bm)) {
                    // Reads all five attributes through the indexer. If any is absent, a
                    // KeyNotFoundException is raised and handled by the catch below. The UI file
                    // is rewritten only when one of them changed in this apply.
                    if(Attributes[AttributeNames.OnRoom].Changed || Attributes[AttributeNames.OnHome].Changed ||
                       Attributes[AttributeNames.OnClick].Changed || Attributes[AttributeNames.OnlyFeedback].Changed ||
                       Attributes[AttributeNames.OnlyTile].Changed) {
                        _onHome                      = io.getBool(AttributeNames.OnHome);
                        _onRoom                      = io.getBool(AttributeNames.OnRoom);
                        _onClick                     = io.getBool(AttributeNames.OnClick);
                        _onlyFeedback                = io.getBool(AttributeNames.OnlyFeedback);
                        _onlyTile                    = io.getBool(AttributeNames.OnlyTile);

                        updateUiDefinition();
                    }

                    // Runs on every apply while the UI property exists, so the enable or disable
                    // event is triggered each time even if the enabled value did not change.
                    establishEnableDisableState();
                }

                // _hasPolling is cleared on every apply and set again from the polling attribute,
                // so an apply that leaves polling unchanged keeps it.
                _hasPolling                 = false;
                if(Attributes.ContainsKey(AttributeNames.Polling)) {
                    // The long value is narrowed to int; a nonzero value turns polling on for the
                    // next startPolling.
                    _pollingSeconds             = (int)io.getLong(AttributeNames.Polling);
                    _hasPolling                 = _pollingSeconds != 0;
                }

                onConsole(string.Format(Strings.CPLLCSDKExtensionBase.cw, isEnabled, enabledPin, currentPin));

                // Both this path and the catch path return the errors collected in eDict, or null
                // when none were recorded.
                return handleApplyConfigurationItemsReturn();
            }
            catch(Exception ex) {
                onException(Strings.CPLLCSDKExtensionBase.cx, ex);
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// With errors present, every entry is returned together with the first value the
        /// dictionary enumerates as the overall message.
        /// </summary>
        public ConfigurationItemErrors handleApplyConfigurationItemsReturn() {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.cy, eDict.Count));
            if(eDict.Count > 0) {
                return new ConfigurationItemErrors(eDict, eDict.Values.ToList()[0]);
            }

            return null;
        }

        /// <summary>
        /// Needs the enable and disable events from establishEventsEnableDisable, because one of
        /// them is triggered on every call.
        /// </summary>
        public void establishEnableDisableState() {
            isEnabled                       = io.getBool(AttributeNames.OnEnabled);
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.da, isEnabled));

            if(isEnabled) {
                enableUIDefinition();

                Events[Strings.CPLLCSDKExtensionBase.cp].Trigger();
            }
            else {
                disableUIDefinition();

                Events[Strings.CPLLCSDKExtensionBase.cr].Trigger();
            }
        }
        /// <summary>
        /// With the initial-pin attribute and the UI property present: an empty initial pin is
        /// saved and becomes the current pin, so the lock is off. Otherwise a stored pin wins over
        /// the initial one. For example, stored "" and initial "1234" gives current "1234" and the
        /// lock on.
        /// </summary>
        public void establishPinCodes() {
            onConsole(Strings.CPLLCSDKExtensionBase.db);

            enabledPin                      = false;
            currentPin                      = string.Empty;

            if(Attributes.ContainsKey(AttributeNames.InitialPinCode) && Properties.ContainsKey(Strings.CPLLCSDKExtensionBase.bm)) {
                currentPin                  = io.getString(AttributeNames.DefaultPinCode);
                initialPin                  = io.getString(AttributeNames.InitialPinCode);
                if(string.IsNullOrEmpty(initialPin)) {
                    io.updateSavePinCode(initialPin);
                    currentPin              = initialPin;
                }
                else {
                    if(string.IsNullOrEmpty(currentPin)) {
                        io.updateSavePinCode(initialPin);
                        currentPin          = initialPin;
                    }
                }

                enabledPin                  = !string.IsNullOrEmpty(currentPin);
                _pinTimer?.Dispose();
            }
            // A locked view shows pin entry and check; an unlocked view shows only the controls.
            // For example, enabledPin false gives (false, false, false, true).
            displaySection(enabledPin, enabledPin, false, !enabledPin);
        }

        /// <summary>
        /// Re-reads click and tile from io. While a pin is active, both are forced off before the
        /// UI file is rewritten.
        /// </summary>
        public void enableUIDefinition() {
            if(!Properties.ContainsKey(Strings.CPLLCSDKExtensionBase.bm))
                return;

            _onClick            = io.getBool(AttributeNames.OnClick);
            _onlyTile           = io.getBool(AttributeNames.OnlyTile);

            establishPinCodes();
            if(enabledPin) {
                _onClick        = false;
                _onlyTile       = false;
            }

            updateUiDefinition();
        }

        /// <summary>
        /// With the defaults, click is off and tile-only is on. onError and actionDisable rely on
        /// these defaults.
        /// </summary>
        public void disableUIDefinition(bool click = false, bool tile = true) {
            if(!Properties.ContainsKey(Strings.CPLLCSDKExtensionBase.bm))
                return;

            _onClick            = click;
            _onlyTile           = tile;

            updateUiDefinition();
        }

        /// <summary>
        /// The UI file path is the driver data directory, a fixed piece, Device.ui and a suffix. If
        /// the file is absent, the property keeps its previous value and nothing is logged.
        /// </summary>
        public void updateUiDefinition() {
            try {
                string content                              = Args.DriverDataDirectoryPath                                  +
                                                              Strings.CPLLCSDKExtensionBase.dc                              + 
                                                              Device.ui                                                     +
                                                              Strings.CPLLCSDKExtensionBase.dd;

                onConsole(string.Format(Strings.CPLLCSDKExtensionBase.de, _onClick, _onlyTile, _onHome, _onRoom, content));
                if(System.IO.File.Exists(content)) {
                    var uiContent                           = System.IO.File.ReadAllText(content);
                    // The replacements run in a fixed order. With tile-only set, one segment is
                    // removed and the click segment is kept. With neither click nor tile set, the
                    // click segment is removed instead. The home and room replacements are each
                    // applied when their flag is set.
                    var on_T                                = _onlyTile                 ? uiContent.Replace(Strings.CPLLCSDKExtensionBase.df, string.Empty) : uiContent;
                    var on_C                                = (!_onClick && !_onlyTile) ? on_T.Replace(Strings.CPLLCSDKExtensionBase.dg, string.Empty) : on_T;
                    var on_H                                = _onHome                   ? on_C.Replace(Strings.CPLLCSDKExtensionBase.dh, Strings.CPLLCSDKExtensionBase.di) : on_C;
                    var on_R                                = _onRoom                   ? on_H.Replace(Strings.CPLLCSDKExtensionBase.dj, Strings.CPLLCSDKExtensionBase.dk) : on_H;
                    
                    ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bm]).Value  = on_R;
                }
            } catch (Exception ex) {
                onException(Strings.CPLLCSDKExtensionBase.dl, ex);
            }
        }

        #endregion - ApplyConfigurationItems -

        #region - virtual support functions -

        /// <summary>
        /// Returns true while an error is latched, during initialization, or when unlicensed.
        /// </summary>
        public virtual bool doNotUpdate() {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.dm, _hasError, initializing, isLicensed));
            return _hasError || initializing || !isLicensed;
        }

        #region - base overrides -

        /// <summary>
        /// Every console message in the class goes through this hook, which does nothing unless a
        /// subclass overrides it.
        /// </summary>
        public virtual void onConsole(string message) { }

        #region - displaySection functions -

        /// <summary>
        /// Only stores the four flags and calls onUpdate; setSections must run for the properties
        /// to change.
        /// </summary>
        public virtual void displaySection(bool pin, bool check, bool save, bool controls) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.dn, pin, check, save, controls));

            showPin                                         = pin;
            showCheck                                       = check;
            showSave                                        = save;
            showControls                                    = controls;

            onUpdate();
        }

        public void setSections() {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.@do, showPin, showCheck, showSave, showControls));

            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bu]).Value          = showPin;
            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bv]).Value        = showCheck;
            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bw]).Value        = showSave;
            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bs]).Value    = showControls;
        }

        /// <summary>
        /// Writes false to all four properties but leaves the show* flags as they are, so a later
        /// setSections restores the previous view.
        /// </summary>
        public void clearSections() {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.@do, showPin, showCheck, showSave, showControls));

            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bu]).Value          = false;
            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bv]).Value        = false;
            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bw]).Value        = false;
            ((SOLNOTECProperty<bool>)Properties[Strings.CPLLCSDKExtensionBase.bs]).Value    = false;
        }

        #endregion - displaySection functions -

        /// <summary>
        /// Shows a message with hasError false, so the error is not latched. If an error is already
        /// latched, onError returns early and the message is not shown.
        /// </summary>
        public virtual void onBegin() {
            onConsole(Strings.CPLLCSDKExtensionBase.dt);

            initializing                                    = true;

            onError(Strings.CPLLCSDKExtensionBase.du, Strings.CPLLCSDKExtensionBase.dv, false);
        }

        public virtual void onEnd() {
            onEnd(false);
        }

        /// <summary>
        /// Only reset true clears a latched error. isInitialized is cleared, so the onUpdate call
        /// that follows runs onInitialize.
        /// </summary>
        public virtual void onEnd(bool reset) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.dw, reset));

            if(reset) {
                _hasError                                       = false;
            }

            initializing                                    = false;
            isInitialized                                   = false;

            onUpdate();
        }

        /// <summary>
        /// The message goes to the framed error log and the full exception to ErrorLog.
        /// </summary>
        public virtual void onException(string area, Exception ex) {
            onErrorLog(area + Strings.CPLLCSDKExtensionBase.dx + ex.Message);

            ErrorLog.Exception(area, ex);
        }

        /// <summary>
        /// Rebuilds the UI before onEnd(true) clears any latched error from a license or login
        /// failure.
        /// </summary>
        public virtual void onIsLicensed() {
            enableUIDefinition();
            onEnd(true);
        }

        /// <summary>
        /// This and the next three handlers latch an error, so later messages are ignored until
        /// onEnd(true).
        /// </summary>
        public virtual void onLicenseExpired() {
            onError(Strings.CPLLCSDKExtensionBase.ey, Strings.CPLLCSDKExtensionBase.ez, true);
        }

        public virtual void onInvalidLogin() {
            onError(Strings.CPLLCSDKExtensionBase.dy, Strings.CPLLCSDKExtensionBase.ez, true);
        }

        public virtual void onInvalidURL() {
            onError(Strings.CPLLCSDKExtensionBase.dz, Strings.CPLLCSDKExtensionBase.ez, true);
        }

        public virtual void onDuplicatePort() {
            onError(Strings.CPLLCSDKExtensionBase.ea, Strings.CPLLCSDKExtensionBase.ez, true);
        }

        public bool _hasError { get; set; }
        /// <summary>
        /// The first call with hasError true latches. Later calls return at the top without
        /// changing the properties, until onEnd(true) clears _hasError. The batched update groups
        /// the three property writes into one change.
        /// </summary>
        public virtual void onError(string message, string icon = "icAlertRegular", bool hasError = true) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.ec, message, icon, hasError, Properties.ContainsKey(Strings.CPLLCSDKExtensionBase.bm)));

            if(_hasError)
                return;

            _hasError                                       = hasError;
            if(!Properties.ContainsKey(Strings.CPLLCSDKExtensionBase.bm))
                return;

            using(PropertyChangeTracker.StartBatchedUpdate()) {
                ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bo]).Value  = icon;
                ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bp]).Value  = string.Empty;
                ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.br]).Value  = message;
            }

            // The UI falls back to the disabled layout: click off and tile-only on.
            disableUIDefinition();
        }

        /// <summary>
        /// Writes the message between two framing lines to ErrorLog, and repeats it to the console
        /// only while testing.
        /// </summary>
        public void onErrorLog(string message) {
            ErrorLog.Error(Strings.CPLLCSDKExtensionBase.ed + _module + Strings.CPLLCSDKExtensionBase.ee);
            ErrorLog.Error(Strings.CPLLCSDKExtensionBase.ed + _module + Strings.CPLLCSDKExtensionBase.dx + message);
            ErrorLog.Error(Strings.CPLLCSDKExtensionBase.ed + _module + Strings.CPLLCSDKExtensionBase.ee);

            if(!isTesting)
                return;

            onConsole(Strings.CPLLCSDKExtensionBase.ed + _module + Strings.CPLLCSDKExtensionBase.ef);
            onConsole(Strings.CPLLCSDKExtensionBase.ed + _module + Strings.CPLLCSDKExtensionBase.dx + message);
            onConsole(Strings.CPLLCSDKExtensionBase.ed + _module + Strings.CPLLCSDKExtensionBase.ef);
        }

        public virtual void onClear(string message) {
        }

        public virtual void onInitialize() {
        }

        /// <summary>
        /// ApplyConfigurationItems and onEnd clear isInitialized, and while it stays false every
        /// onUpdate calls onInitialize.
        /// </summary>
        public virtual void onUpdate() {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.eg, isInitialized));

            if(!isInitialized)
                onInitialize();
        }

        #endregion - base overrides -

        #endregion - virtual support functions -

        #region - actions -

        /// <summary>
        /// Does nothing when unlicensed or already enabled. Otherwise it fires the enable event,
        /// saves the new state through io and through the configuration controller, and rebuilds
        /// the UI.
        /// </summary>
        private void actionEnable(string actionName, IDictionary<string, DriverEntityValue> actionParameters) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.eh, isLicensed, isEnabled));
            if(!isLicensed || isEnabled)
                return;

            isEnabled                       = true;
            Events[Strings.CPLLCSDKExtensionBase.cp].Trigger();

            io.updateSaveEnabled(isEnabled);
            CPLLCIO.SaveValue(ConfigurationController, AttributeNames.OnEnabled, string.Format(Strings.CPLLCSDKExtensionBase.ei, isEnabled));

            enableUIDefinition();

            onUpdate();
        }

        /// <summary>
        /// Does nothing when unlicensed or already disabled; the new state is saved only through io
        /// before the UI switches to the disabled layout.
        /// </summary>
        private void actionDisable(string actionName, IDictionary<string, DriverEntityValue> actionParameters) {
            onConsole(string.Format(Strings.CPLLCSDKExtensionBase.ej, isLicensed, isEnabled));
            if(!isLicensed || !isEnabled)
                return;

            isEnabled                       = false;
            Events[Strings.CPLLCSDKExtensionBase.cr].Trigger();

            io.updateSaveEnabled(isEnabled);

            disableUIDefinition();

            onUpdate();
        }

        /// <summary>
        /// Returns while a pin is set and the controls are hidden, i.e. while locked. Otherwise it
        /// clears the typed digits and shows pin entry with save, so a new pin can be typed.
        /// </summary>
        private void actionPinCode(string actionName, IDictionary<string, DriverEntityValue> actionParameters) {
            onConsole(Strings.CPLLCSDKExtensionBase.ek + pinCode + Strings.CPLLCSDKExtensionBase.el + currentPin + Strings.CPLLCSDKExtensionBase.em);

            if(enabledPin && !showControls)
                return;

            pinCode                         = string.Empty;
            ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bt]).Value    = pinCode;
            displaySection(true, false, true, false);

            timerStart();
        }

        /// <summary>
        /// Unlocks only when the typed digits equal the current pin under a current-culture
        /// case-insensitive comparison. For example, "1234" against "1234" clears the entry and
        /// shows the controls; two empty strings also match.
        /// </summary>
        private void actionPinDelete(string actionName, IDictionary<string, DriverEntityValue> actionParameters) {
            onConsole(Strings.CPLLCSDKExtensionBase.en + pinCode + Strings.CPLLCSDKExtensionBase.el + currentPin + Strings.CPLLCSDKExtensionBase.em);

            if(!string.Equals(pinCode, currentPin, StringComparison.CurrentCultureIgnoreCase))
                return;

            pinCode                         = string.Empty;
            ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bt]).Value    = pinCode;
            displaySection(false, false, false, true);

            timerStart();
        }

        /// <summary>
        /// Always clears the typed digits and returns to pin entry with check, whatever the lock
        /// state.
        /// </summary>
        private void actionPinClear(string actionName, IDictionary<string, DriverEntityValue> actionParameters) {
            onConsole(Strings.CPLLCSDKExtensionBase.eo);

            pinCode                         = string.Empty;
            ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bt]).Value    = pinCode;
            displaySection(true, true, false, false);

            timerStart();
        }

        /// <summary>
        /// Works only after actionPinCode has shown the save section. The typed digits, even if
        /// empty, become the stored and current pin. The entry is then cleared and the controls are
        /// shown.
        /// </summary>
        private void actionPinCheck(string actionName, IDictionary<string, DriverEntityValue> actionParameters) {
            onConsole(Strings.CPLLCSDKExtensionBase.ep);

            if(!showSave)
                return;

            CPLLCIO.SaveValue(ConfigurationController, AttributeNames.DefaultPinCode, pinCode);
            currentPin                      = pinCode;
            pinCode                         = string.Empty;

            io.updateSavePinCode(currentPin);
            ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bt]).Value    = pinCode;
            displaySection(false, false, false, true);

            timerStart();
        }

        /// <summary>
        /// A missing or non-long parameter throws, and the exception is logged. Code 10 clears the
        /// entry and 11 removes the last character, so "12" becomes "1". Any other value is
        /// appended as text, so 7 turns "12" into "127".
        /// </summary>
        private void actionPinDigit(string actionName, IDictionary<string, DriverEntityValue> actionParameters) {
            try {
                var theDigit                    = actionParameters[Strings.CPLLCSDKExtensionBase.cj].GetValue<long>();
                onConsole(string.Format(Strings.CPLLCSDKExtensionBase.eq, theDigit, isLicensed));
                if(!isLicensed)
                    return;

                switch(theDigit) {
                    case 10:
                    pinCode                     = string.Empty;

                    break;

                    case 11:
                    pinCode                     = string.IsNullOrEmpty(pinCode) ? string.Empty : pinCode.Substring(0, pinCode.Length - 1);

                    break;

                    default:
                    pinCode                    += string.Format(Strings.CPLLCSDKExtensionBase.ei, theDigit);

                    break;
                }

                ((SOLNOTECProperty<string>)Properties[Strings.CPLLCSDKExtensionBase.bt]).Value    = pinCode;
            } catch(Exception ex) {
                onException(Strings.CPLLCSDKExtensionBase.er, ex);
            }
        }
        #endregion - actions -
    }
}
