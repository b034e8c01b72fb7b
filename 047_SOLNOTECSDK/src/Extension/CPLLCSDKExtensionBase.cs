/*
 * Builds the configuration, UI, action and event wiring for a Crestron driver entity that wraps a
 * SOLNOTECBaseDevice. Setup runs in stages. The constructor creates the dictionaries and the Rx
 * toggle queue. beginExtension and endExtension wrap nd around the Attributes map and attach a
 * configuration controller, and the establish* methods register properties, actions and events by
 * key. ApplyConfigurationItems pushes applied values into nd and copies them onto the device while
 * initializing stays true; onEnd clears that flag so onUpdate can call onInitialize. At runtime,
 * action handlers turn UI commands into toggles queued on Rx, and timers drive polling,
 * transitions, auto-close countdowns and PIN lockout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using Newtonsoft.Json;

using System.Threading;

using System.IO;
using System.Collections.Concurrent;

using System.ComponentModel;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension 
{
	public partial class CPLLCSDKExtensionBase : ReflectedAttributeDriverEntity, ICPLLCOwner
	{
		#region Fields 
		/// <summary>
		/// When true, beginExtension forwards nd's console messages to onConsole, and onErrorLog
		/// echoes each error to the console as well as to ErrorLog.
		/// </summary>
		public bool isTesting {get; set;}
		/// <summary>
		/// While false, doNotUpdate reports true, and the enable, disable, stop and PIN-entry
		/// handlers ignore their input.
		/// </summary>
		public bool isLicensed {get; set;}
		public bool isEnabled {get; set;}
		/// <summary>
		/// The two flags work as a pair. ApplyConfigurationItems sets initializing so that onUpdate
		/// does nothing mid-configuration. onEnd clears it and leaves isInitialized false, so the
		/// following onUpdate calls onInitialize.
		/// </summary>
		public bool isInitialized {get; set;}
		public bool initializing {get; set;}
		public CPLLCIO nd {get; set;}
		public DriverControllerCreationArgs Args {get; set;}
		public DriverImplementationResources Resources {get; set;}
		public DataDrivenConfigurationController ConfigurationController {get; set;}
		public DataDrivenConfigurationControllerArgs cfgArgs {get; set;}
		public IComponentLogger Logger {get; set;}
		public DriverEntityTransportTxChannel Transport {get; set;}
		public ReflectedAttributeDriverEntity Entity {get; set;}
		/// <summary>
		/// Used for event setup, onUpdate and batched property changes, so it must be assigned
		/// before beginEvents, checkForAutoClose, handleTransitionExpired or handleStop run.
		/// </summary>
		public CPLLCSDKExtensionBase Base {get; set;}
		/// <summary>
		/// Read by nearly every method, including the log line at the top of handleToggle, so it
		/// must be set before beginExtension or any action handler runs.
		/// </summary>
		public SOLNOTECBaseDevice Device {get; set;}
		/// <summary>
		/// Keyed by configuration item id and handed to nd in beginExtension. ContainsKey checks on
		/// it decide whether the polling and PIN values are read at all.
		/// </summary>
		public Dictionary<string, ICPLLCAttribute> Attributes {get; set;}
		/// <summary>
		/// Keyed by property id. The presence of "definition" is the gate that onError,
		/// enableUIDefinition, disableUIDefinition and establishPinCodes check before touching the
		/// UI.
		/// </summary>
		public Dictionary<string, ICPLLCProperty> Properties {get; set;}
		public Dictionary<string, SOLNOTECEvent> Events {get; set;}
		public Dictionary<string, SOLNOTECAction> Actions {get; set;}
		/// <summary>
		/// Holds configuration errors by item key. ApplyConfigurationItems recreates it on every
		/// apply, and any entry turns the apply result into a ConfigurationItemErrors.
		/// </summary>
		public Dictionary<string, string> eDict {get; set;}
		public string _module {get; set;}
		/// <summary>
		/// handleToggle enqueues here rather than acting directly, so every open, close, toggle,
		/// feedback and auto-close request passes through this one queue.
		/// </summary>
		public PCQueue<toggle> Rx {get; set;}
		/// <summary>
		/// Hook with an empty body; subclasses override it to react to licence changes.
		/// </summary>
		public virtual void licenseStateChanged(bool state) {}
		protected string _licenseKey {get; set;}
		/// <summary>
		/// Both are filled from the "polling" item in ApplyConfigurationItems. Zero seconds leaves
		/// _hasPolling false, and startPolling then returns without creating a timer.
		/// </summary>
		protected int _pollingSeconds {get; set;}
		protected bool _hasPolling {get; set;}
		protected string _name {get; set;}
		/// <summary>
		/// Transition timer created by checkForTransition and disposed there and in handleStop
		/// before any replacement.
		/// </summary>
		protected SOLNOTECTimer _timer {get; set;}
		/// <summary>
		/// Set by establishPinCodes only when a non-empty PIN exists; timerStart does nothing while
		/// it is false.
		/// </summary>
		public bool enabledPin {get; set;}
		/// <summary>
		/// Section visibility recorded by displaySection; setSections copies these values into the
		/// sections.* and main.controls properties.
		/// </summary>
		public bool showPin {get; set;}
		public bool showCheck {get; set;}
		public bool showSave {get; set;}
		public bool showControls {get; set;}
		/// <summary>
		/// Digits typed so far through the EnterPIN action. Each PIN action clears it after use,
		/// and main.name mirrors it.
		/// </summary>
		public string pinCode {get; set;}
		/// <summary>
		/// Active PIN that onSetPinExecuted compares against. establishPinCodes loads it from
		/// savedPinCode or falls back to enterPinCode.
		/// </summary>
		public string currentPin {get; set;}
		public string initialPin {get; set;}
		/// <summary>
		/// Lockout timer. timerStart restarts it on each PIN action, and its expiry calls
		/// timerStop.
		/// </summary>
		protected SOLNOTECTimer _pinTimer {get; set;}
		#endregion
		
		#region Constructor
		/// <summary>
		/// Nothing in the constructor reads Device, so Device, Base, Entity and the other links can
		/// be assigned afterwards, before setup continues with beginExtension.
		/// </summary>
		protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string id) : 
			base(id)
		{
		
			// Defaults to licensed, so handlers act until a licence callback says otherwise.
			isLicensed = true;
			
			// The collections are created before the try block, so they exist even when the code
			// inside it throws.
			Attributes = new Dictionary<string, ICPLLCAttribute>();
			Properties = new Dictionary<string, ICPLLCProperty>();
			Events = new Dictionary<string, SOLNOTECEvent>();
			Actions = new Dictionary<string, SOLNOTECAction>();
			Rx = new PCQueue<toggle>("solnotec.feedback", System.Threading.ThreadPriority.Normal, 100);
			
			pinCode = string.Empty;
			currentPin = string.Empty;
				
			// Exceptions are logged through onException rather than rethrown, which can leave
			// cfgArgs, the commands or the definition property missing.
			try {
			
				Args = args;
				Resources = resources;

				onConsole(string.Format("Extension Constructor {0}", isTesting));
				
				// cfgArgs is later passed to nd by beginExtension when the device is an extension.
				cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(args, resources, base.ControllerId);
				
				// Both commands resolve their executor target by key through GetCommand and log to
				// the resources' logger.
				base.AddCommand(this, "doCommand", new ExtensionDoCommandExecutor((string key) => GetCommand(key), resources.Logger));

				base.AddCommand(this, "SetPropertyValue", new ExtensionSetPropertyValueExecutor((string key) => GetCommand(key), resources.Logger));

				// Creating "definition" here lets the UI gates pass from the start;
				// removePropertiesUI is the way to drop it.
				establishPropertiesUI();
				
			
			} catch(Exception ex) {
				onException("Constructor-ERROR", ex);
			}
		}
		#endregion
		
		public virtual void extensionLink() {
		}
		
		public static double ConvertToDouble<T>(T value) {
            return Convert.ToDouble(value);
        }
        	
		/// <summary>
		/// Only queues the request. The state, unit count and feedback flag travel together as one
		/// toggle item on Rx, in the order the calls arrive.
		/// </summary>
		public void handleToggle(bool state, long units, bool feedback = false) {
			
			onConsole($"PROCESS: {Device}::{Device.Name} > {state} > {units} > {feedback} > {isEnabled} > {isLicensed} > {Device.isOn} > {Device.isDevice}");
			
			Rx.Enqueue(new toggle{feedback = feedback, state = state, units = units});

		}
        
		
		#region extension
        /// <summary>
        /// Must run before any method that uses nd. When establishSOLNOTEC is true, it also adds
        /// the "solnotec" step and, for extensions, the licence URL step.
        /// </summary>
        public void beginExtension(bool establishSOLNOTEC = false) {

			onConsole($"PROCESS: EXTENSION ? {Device.isExtension} > EXT TESTING ? {isTesting}");
			
			// Extension devices build nd from cfgArgs. Other devices build it from the device
			// model, ID and Logger.
			if (Device.isExtension) {
				nd = new CPLLCIO(Attributes, cfgArgs);
			} else {
				nd = new CPLLCIO(Attributes, Device.Model, Device.ID, Logger);
			}

			// Console forwarding is wired only in test mode; exception forwarding below is always
			// wired.
			if (isTesting) {
				nd.onConsole += onConsole;
			}

			nd.onException += onException;


			// Without establishSOLNOTEC, no extra setup step or licence URL step is added.
			if (!establishSOLNOTEC) {
				return;
			}
			
			nd.addStep("solnotec");

			if (Device.isExtension) {
				nd.addLM(Device.URL);
			}
		}
		
		/// <summary>
		/// Finishes setup after the prompts are added. func receives each configuration apply, and
		/// the resulting controller is shared with nd for later value saves.
		/// </summary>
		public void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func) {
			
			onConsole($"PROCESS: ? {Device.isExtension} > ? {Device.isSerial}");
			
			// Icons are added before the controller is created, so they become part of nd.Args.
			if (Device.promptIcons) {
				nd.addCrestronIcons();
			}
			
			// Extensions mark the licence step as required and fill in the definition items before
			// nd.Args is handed to the controller.
			if (Device.isExtension) {
				nd.establishLMRequired();
				CPLLCIO.fillIn(nd.Args.Definition.Items);
			}

			// Serial devices get a transmit channel whose set and unset methods the controller
			// calls as the transport is attached or removed. Other devices pass null for both.
			if (Device.isSerial) {
				
				Transport = new DriverEntityTransportTxChannel();
				
				ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, 
					new DelegateDataDrivenConfigurationController.SetTransportImplementationFunc(Transport.SetTransportImplementation),
					new Action(Transport.UnsetTransportImplementation));
				
			} else {
			
				ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, null, null);

			}
			
			// Stored on nd as well, so nd's own save helpers can use the same controller.
			nd.ConfigurationController = ConfigurationController;
		}
		
		/// <summary>
		/// Applies only to open/close/stop devices. It copies the cover type, the icons and the
		/// open/close UI values from configuration onto the device.
		/// </summary>
		public void updateFieldsSettings() {
		
			if (Device is SOLNOTECBaseDeviceOpenCloseStop == false)
				return;

			var t = (Device as SOLNOTECBaseDeviceOpenCloseStop);

			t.coverType = 		nd.getString("coverType");
			t.iconClose = 		nd.getString("iconClose");
			t.uiClose = 		nd.getString("uiClose");
			t.uiCloseFeedback = nd.getString("uiCloseFeedback");
			t.iconOpen = 		nd.getString("iconOpen");
			t.uiOpen = 			nd.getString("uiOpen");
			t.uiOpenFeedback = 	nd.getString("uiOpenFeedback");

			
		}
						
		/// <summary>
		/// For transition-capable devices, loads both durations. checkForTransition later reads
		/// them, and zero means no timer for that direction.
		/// </summary>
		public void updateTransition() {
			
			if (Device is ICPLLCTransition == false)
				return;

			var t = (Device as ICPLLCTransition);

			t.transitionOpen = 	nd.getLong("transitionOpen");
			t.transitionClose = nd.getLong("transitionClose");
			
		}
		
		/// <summary>
		/// Adds the configuration prompts the device asks for. The per-prompt UI items are added
		/// only when hasUi is true, while addMissingUI and the polling, transition and field
		/// prompts are considered regardless.
		/// </summary>
		public void standardPromptsExtension() {
			
			onConsole($"PROCESS: EXTENSION ? {Device.isExtension} > HASUI ? {Device.hasUi}");
			
			if (Device.isExtension) {
				nd.addLM(Device.URL);
			}
			
			if (Device.hasUi) {
				if (Device.promptScreen) {
					nd.addScreen(Device.defHome, Device.defRoom, false);
				}
				if (Device.promptClick) {
					nd.addClick(Device.defClick);
				}		
				if (Device.promptTileOnly) {
					nd.addTileOnly(Device.defTileOnly);
				}
				if (Device.promptAuto) {
					// The direct cast throws InvalidCastException unless the device is a
					// SOLNOTECBaseDeviceOpenCloseStop, so promptAuto requires that type.
					var t = (SOLNOTECBaseDeviceOpenCloseStop) Device;
					nd.addAuto(t.defAuto, false);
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
							
			// Receives the device defaults, so prompts not added above still get values.
			nd.addMissingUI(Device.defHome, Device.defRoom, Device.defClick, Device.defFeedback, Device.defTileOnly);
			
			if (Device.promptPolling) {
				nd.addPolling(Device.pollingSeconds, 0, 0);
			}

			if (Device.promptTransition) {
				// Both transition prompts start at 5.
				nd.addTransition(5, 5);
			}

			if (Device.promptFields) {
				// Same cast precondition as for promptAuto: promptFields requires an
				// open/close/stop device.
				var t = (SOLNOTECBaseDeviceOpenCloseStop) Device;
				nd.addControlsTitle(t.uiTitle);
				nd.addControlsClose(t.iconClose, t.textClose, t.uiClose, t.uiCloseFeedback);
				nd.addControlsOpen(t.iconOpen, t.textOpen, t.uiOpen, t.uiOpenFeedback);
			}
		}
		
		/// <summary>
		/// Adds the polling prompt with the device's default seconds, but only when the device
		/// supports polling.
		/// </summary>
		public void pollingExtension() {
			
			if (!Device.hasPolling)
				return;
			
			nd.addPolling(Device.pollingSeconds, 0, 0);
		}
		
		SOLNOTECTimer _timerPolling;
		/// <summary>
		/// Reads _hasPolling and _pollingSeconds, so it only reflects the last
		/// ApplyConfigurationItems.
		/// </summary>
		public void startPolling() {
			
			onConsole($"PROCESS: POLLING TIMER ? {_hasPolling} > {_pollingSeconds}");
			
			if (!_hasPolling)
				return;
								
			// The period in seconds is passed as a double; each expiry calls the device's
			// pollingUpdate. Every apply starts polling again, so the previous timer is disposed
			// first.
			if (_timerPolling != null)
				_timerPolling.Dispose();
			_timerPolling = new SOLNOTECTimer((double)_pollingSeconds, true, false);
			_timerPolling.onTimedout += Device.pollingUpdate;
		}
		
		/// <summary>
		/// Disposes the timer but keeps the reference; startPolling disposes it again before
		/// replacing it.
		/// </summary>
		public void stopPolling() {
			
			onConsole($"PROCESS: POLLING DISABLED");
			
			if (_timerPolling != null)
				_timerPolling.Dispose();
		}

		#endregion
		
		
		/// <summary>
		/// Hook with an empty body for subclasses that add their own attributes.
		/// </summary>
		public virtual void insertAttributes() {
		}
		
		
		#region properties
		/// <summary>
		/// Creates the main properties first and the PIN properties second, so the pincode step's
		/// main.name entry replaces the one made by the main step.
		/// </summary>
		public void beginProperties(string item = "") {
			
			onConsole($"PROCESS: {item} > USE ? {Device.Name} > {Device.promptPin}");
			
			
			establishPropertiesMain();
			establishPropertiesPincode();
		}
		
		public void establishPropertiesUI() {
			Properties["definition"] = new SOLNOTECProperty<string>(this,"definition");
		}
		
		/// <summary>
		/// Removes the property from the entity before dropping its key; it does nothing when the
		/// key is absent.
		/// </summary>
		public void removePropertiesUI() {
			
			if (!Properties.ContainsKey("definition"))
				return;
			
			Properties["definition"].Remove();
			Properties.Remove("definition");
		}
		
		/// <summary>
		/// Creates the properties that onError, the auto-close countdown and setSections write to.
		/// Those writers index these keys directly, so this must run first.
		/// </summary>
		public void establishPropertiesMain() {
			Properties["main.icon"] =  new SOLNOTECProperty<string>(this, "main.icon");
			Properties["main.color"] = new SOLNOTECProperty<string>(this, "main.color");
			Properties["main.tile"] =  new SOLNOTECProperty<string>(this, "main.tile");
			Properties["main.text"] =  new SOLNOTECProperty<string>(this, "main.text");
			Properties["main.name"] =  new SOLNOTECProperty<string>(this, "main.name");
			
			Properties["main.controls"] =  new SOLNOTECProperty<bool>(this, "main.controls");
			
		}
		#endregion
		
		
		#region actions
		public void beginActions(string item = "") {
			
			onConsole($"PROCESS: {item} > USE ? {Device.Name} > {Device.hasActions}");
			
		}
		#endregion
		
		
		#region events
		/// <summary>
		/// Enable/disable events are registered through Base. The locked/unlocked events that
		/// timerStart and timerStop trigger are registered only when the device prompts for a PIN.
		/// </summary>
		public void beginEvents(string item = "") {
			
			onConsole($"PROCESS: {item} > USE ? {Device.Name} > {Device.hasEvents}");
			
			Base.establishEventsEnableDisable();
			
			if (Device.promptPin) {
				Base.establishEventsPinUnlockedLocked();
			}

		}
		#endregion
		
		#region config
		/// <summary>
		/// Called by the configuration controller for each step. It returns null for no errors, or
		/// an error set built from eDict.
		/// </summary>
		protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
			
			onConsole($"PROCESS: {action} > {stepId}");

			// The flags are reset before the early returns, so even an ignored step leaves
			// initializing true until onEnd clears it.
			eDict = new Dictionary<string, string>();
			initializing = true;
			isInitialized = false;

			if (stepId == "lm") //ignore the lm step
				return null;

			if (action == DataDrivenConfigurationController.ApplyConfigurationAction.Close) //ignore close
				return null;
			
			try {
				
				// Values must be merged into nd first; every getLong, getBool and getString below
				// reads from it.
				nd.Update(values);
				
				// Polling is reset on every apply and turned on again when the polling field is
				// non-zero.
				_hasPolling = false;
				if (Attributes.ContainsKey("polling")) {
					_pollingSeconds = (int) nd.getLong("polling");
					_hasPolling = (_pollingSeconds != 0);
				}
				
				// Feedback-only mode and the auto-close settings are read before the fields,
				// transitions and saved on/off state are applied.
				initializeHasAuto();
				initializeFeedbackOnly();
				
				initializeFields();
				updateTransition();
				
				updateState();
				
				onConsole($"Initializing COMPLETE: Enabled: {isEnabled}  / EnabledPin: {enabledPin}");
				
			} catch(Exception ex) {onException("Error initializing extension", ex);}
			
			return handleApplyConfigurationItemsReturn();

		}
		
		/// <summary>
		/// Exposed publicly so other apply paths can build the same result from eDict.
		/// </summary>
		public ConfigurationItemErrors handleApplyConfigurationItemsReturn() {
			onConsole($"Config Return  /  {eDict.Count}");

			if (eDict.Count > 0) {
				// The first value enumerated from eDict becomes the headline message. For example,
				// {"polling": "Out of range"} yields that text as the message with the whole map
				// attached.
				return new ConfigurationItemErrors(eDict, eDict.Values.ToList()[0]);
				
			}
            return null;
		}
		
		/// <summary>
		/// Restores the click and tile-only choices from configuration, then rebuilds the UI JSON.
		/// It does nothing without the definition property.
		/// </summary>
		public virtual void enableUIDefinition() {
			onConsole($"PROCESS: ? {Properties.ContainsKey("definition")}");
			
			if (!Properties.ContainsKey("definition"))
				return;

			Device.hasClick = nd.getBool("hasClick");
			Device.hasTileOnly = nd.getBool("hasTileOnly");
			
			updateUiDefinition();
			
		}
		
		/// <summary>
		/// The defaults force click off and tile-only on before the rebuild; message is accepted
		/// but not used in the body.
		/// </summary>
		public virtual void disableUIDefinition(string message = "", bool click = false, bool tile = true) {
			onConsole($"PROCESS: ? {Properties.ContainsKey("definition")}");
			
			if (!Properties.ContainsKey("definition"))
				return;
			
			Device.hasClick = click;
			Device.hasTileOnly = tile;
			
			updateUiDefinition();
		}

		/// <summary>
		/// Loads the device's UI template and fills its placeholders from the has* flags. A missing
		/// file leaves the current definition unchanged.
		/// </summary>
		public virtual void updateUiDefinition() {
			try {
				
				onConsole("PROCESS: ui > updateUiDefinition");

				// The path is built from the driver data directory, then "ui", then the device's
				// ui name with ".json".
				string uiFile = Args.DriverDataDirectoryPath + @"\ui\" + Device.ui + @".json";
				onConsole($"PROCESS: ui > updateUiDefinition > uiFile > {Device.hasClick} > {Device.hasTileOnly} > {Device.hasHome} > {Device.hasRoom} > {uiFile}");
	
				if (!File.Exists(uiFile))
					return;
				
				string json = System.IO.File.ReadAllText(uiFile);

				// Placeholders are replaced with empty text to drop a section or with a static
				// token to add one. With hasTileOnly false and hasClick false, ##TileOnly## is
				// kept but ##Click## is removed; with hasTileOnly true, ##TileOnly## is removed
				// and ##Click## is kept.
				string removeTileOnly = Device.hasTileOnly ? json.Replace("##TileOnly##", string.Empty) : json;
				string removeClick = !Device.hasClick && !Device.hasTileOnly ? removeTileOnly.Replace("##Click##", string.Empty) : removeTileOnly;
				string addHome = Device.hasHome ? removeClick.Replace("##Home##", "$Static:ctV1_Link$") : removeClick;
				string addRoom = Device.hasRoom ? addHome.Replace("##Room##", "$Static:ctV2_RoomView$") : addHome;
				
				((SOLNOTECProperty<string>) Properties["definition"]).Value = addRoom;
				
			} catch(Exception ex) {onException("; Error: Read Json File", ex);}
		}
		
		/// <summary>
		/// True while in error, during configuration or when unlicensed, so callers can skip device
		/// updates in any of those states.
		/// </summary>
		public virtual bool doNotUpdate() {
			onConsole($"PROCESS: error ? {_hasError} > initializing ? {initializing} > isLicensed ? {isLicensed}");
			return ((_hasError || initializing || !isLicensed));
		}

		public virtual void onConsole(string message) {}
		#endregion
		
		#region display
		/// <summary>
		/// Records which sections to show and then calls onUpdate. It does not write the properties
		/// itself; setSections does that.
		/// </summary>
		public virtual void displaySection(bool pin, bool check, bool save, bool controls) {
			onConsole($"PROCESS: {pin} / {check} / {save} / {controls}");
		
			showPin = pin;
			showCheck = check;
			showSave = save;
			showControls = controls;
			
			onUpdate();
		}
		
		public void setSections() {
			
			onConsole($"PROCESS: Sections ? TRUE  /  {showPin}  /  {showCheck}  /  {showSave}  /  {showControls}");

			// Returns early until establishPropertiesPincode has run. After that, all four keys
			// are written without further checks.
			if (!Properties.ContainsKey("sections.enterPin"))
				return;

			((SOLNOTECProperty<bool>) Properties["sections.enterPin"]).Value = showPin;
			((SOLNOTECProperty<bool>) Properties["sections.setPin"]).Value = showCheck;
			((SOLNOTECProperty<bool>) Properties["sections.savePin"]).Value = showSave;
			((SOLNOTECProperty<bool>) Properties["main.controls"]).Value = showControls;
			
		}

		/// <summary>
		/// Unlike setSections it has no guard, so all four properties must already exist.
		/// </summary>
		public void clearSections() {
			
			onConsole($"PROCESS: Sections ? TRUE  /  {showPin}  /  {showCheck}  /  {showSave}  /  {showControls}");
			
			((SOLNOTECProperty<bool>) Properties["sections.enterPin"]).Value = false;
			((SOLNOTECProperty<bool>) Properties["sections.setPin"]).Value = false;
			((SOLNOTECProperty<bool>) Properties["sections.savePin"]).Value = false;
			((SOLNOTECProperty<bool>) Properties["main.controls"]).Value = false;
		}
		#endregion
		
		#region system		
		/// <summary>
		/// Passes hasError false, so the set-up message is shown without latching _hasError, and a
		/// later real error can still replace it.
		/// </summary>
		public virtual void onBegin() {
			onConsole($"PROCESS: ");
			
			initializing = true;
			onError("Extension need set-up", "", false);
		}
		
		public virtual void onEnd() {
			onEnd(false);
		}
		
		/// <summary>
		/// With reset true it also clears the error latch. In both cases it ends initialization and
		/// calls onUpdate, which runs onInitialize.
		/// </summary>
		public virtual void onEnd(bool reset) {
			
			onConsole($"PROCESS: ? {reset}");
			
			if (reset) {
				_hasError = false;
			}
			
			initializing = false;
			isInitialized = false;
			
			onUpdate();
		}
		
		/// <summary>
		/// Sends the message to the red console log and the full exception to ErrorLog.
		/// </summary>
		public virtual void onException(string area, Exception ex) {
			onErrorLog(area + "; Error: " + ex.Message);
			ErrorLog.Exception(area, ex);
		}
		
		#endregion
		
		#region license activate
		/// <summary>
		/// Rebuilds the UI from configuration, then calls onEnd(true), which clears any error
		/// latched by an earlier licence failure.
		/// </summary>
		public virtual void onIsLicensed() {
			enableUIDefinition();
			onEnd(true);
		}
		#endregion
		#region license deactivated
		/// <summary>
		/// The licence failure handlers pass their own icon and latch the error through onError's
		/// default hasError.
		/// </summary>
		public virtual void onLicenseExpired() {
			onError("License Expired", "fault_cultured");
		}
		#endregion
		#region license invalid login
		public virtual void onInvalidLogin() {
			onError("Invalid login", "fault_cultured");
		}
		#endregion
		#region license invalid url
		public virtual void onInvalidURL() {
			onError("Invalid url", "fault_cultured");
		}
		#endregion
		#region license duplicate port
		public virtual void onDuplicatePort() {
			onError("Duplicate port confguration", "fault_cultured");
		}
		#endregion
		
		public bool _hasError {get; set;}
		
		/// <summary>
		/// The first latched error wins: later calls return immediately until onEnd(true) clears
		/// _hasError.
		/// </summary>
		public virtual void onError(string message, string icon = "icAlertRegular", bool hasError = true) {
						
			onConsole($"PROCESS: {message} > {icon} > {hasError} > ? {Properties.ContainsKey("definition")}");
			
			if (_hasError)
				return;
			
			_hasError = hasError;
			
			if (!Properties.ContainsKey("definition"))
				return;
			
			// The four property writes are batched, so the UI sees one change rather than four.
			using (PropertyChangeTracker.StartBatchedUpdate(false)) {
				((SOLNOTECProperty<string>) Properties["main.icon"]).Value =		icon;
				((SOLNOTECProperty<string>) Properties["main.color"]).Value = 		string.Empty;
				((SOLNOTECProperty<string>) Properties["main.text"]).Value = 		message;
				((SOLNOTECProperty<string>) Properties["main.name"]).Value = 	message;
			}
			
			// Falls back to the default click and tile settings after the fault text is set.
			disableUIDefinition(message);
		}
				
		/// <summary>
		/// Wraps the message in ANSI red escape sequences for the log, and mirrors the same three
		/// lines to the console in test mode.
		/// </summary>
		public void onErrorLog(string message) {
			
			ErrorLog.Error("\u001b[31m" + _module +"\u001b[0m");
			ErrorLog.Error("\u001b[31m" + _module + "; Error: " + message);
			ErrorLog.Error("\u001b[31m" + _module + "\u001b[0m");
			
			if (!isTesting)
				return;
			
			onConsole("\u001b[31m" + _module + "\u001b[0m");
			onConsole("\u001b[31m" + _module + "; Error: " + message);
			onConsole("\u001b[31m" + _module + "\u001b[0m");
		}
		
		public virtual void onClear(string message) {}
		
		public virtual void onInitialize() {}
			
		/// <summary>
		/// Does nothing while initializing; otherwise it calls onInitialize until some override
		/// sets isInitialized.
		/// </summary>
		public virtual void onUpdate() {
			
			onConsole($"PROCESS: {isInitialized} > {initializing}");
			
			if (initializing)
				return;
			
			if (!isInitialized) {
				onInitialize();
			}
		}
		
		#region autoclose properties
		/// <summary>
		/// Applies only to open/close/stop devices. The range and value properties exist only with
		/// promptAuto, while units.max is created for every such device.
		/// </summary>
		public void establishPropertiesAutoClose() {
			onConsole($"PROCESS: AutoClose Properties");
			
			if (Device is SOLNOTECBaseDeviceOpenCloseStop == false)
				return;

			var t = (Device as SOLNOTECBaseDeviceOpenCloseStop);
			
			if (Device.promptAuto) {
				
				// The range is taken from the device's min, max and step, and units.value is
				// created against the "units" range.
				Properties["units"] =  new SOLNOTECProperty<DriverEntityValueRange>(this, "units");
				((SOLNOTECProperty<DriverEntityValueRange>) Properties["units"]).Value = new DriverEntityValueRange(t.min, t.max, t.step);

				Properties["units.value"] =  new SOLNOTECProperty<long>(this, "units.value", "units");
				Properties["units.desc"] =  new SOLNOTECProperty<string>(this, "units.desc");
				Properties["units.timer"] =  new SOLNOTECProperty<string>(this, "units.timer");
				
			}
			Properties["units.max"] =  new SOLNOTECProperty<bool>(this, "units.max");
			
		}
		
		/// <summary>
		/// Indexes units.value directly, so establishPropertiesAutoClose must have run with
		/// promptAuto.
		/// </summary>
		public void updatePropertiesAutoClose() {
			
			if (!Device.promptAuto)
				return;
			
			Device.autoClose = nd.getLong("autoclose");
			((SOLNOTECProperty<long>) Properties["units.value"]).Value = Device.autoClose;
			
		}
		#endregion
		
		#region autoclose actions
		/// <summary>
		/// Each action is removed before it is re-added, so repeated calls after a reconfiguration
		/// do not register it twice.
		/// </summary>
		public void establishActionsAutoClose(bool isRelay = true) {
			onConsole($"PROCESS: AutoClose Actions / {Device.hasActions} / {isRelay}");
			
			if (Device is ICPLLCAutoOff == false)
				return;

			var t = (Device as ICPLLCAutoOff);

			_isAutoRelay = isRelay;
			//auto timer
			SOLNOTECAction.Remove(Entity, Actions, "units.set");
			if (Device.hasAuto && Device.hasActions) {
				// The order of the label depends on isRelay. With cover type Blind, open text Open
				// and close text Close, isRelay true gives "Blind::Close/Open" and false gives
				// "Blind::Open/Close".
				string description = (!isRelay) ? t.coverType + "::" + t.textOpen + "/" + t.textClose : t.coverType + "::" + t.textClose + "/" + t.textOpen;
				
				SOLNOTECAction.get<long>(Entity, Actions, "units.set",  
				description, 
				t.isMinutes ? @"$Static:mvLargeStep$" : @"$Static:mvVolume$", t.isMinutes ? @"$Static:mvLargeStep$" : @"$Static:mvVolume$", 
				null, null).onExecuted += onUnitsSetExecuted;
			}
			
			//auto toggle
			SOLNOTECAction.Remove(Entity, Actions, "units.max");
			if (Device.hasActions && Device.hasAuto) {
				SOLNOTECAction.UI(Entity, Actions, "units.max").onExecuted += onUnitsMaxExecuted;
				
				SOLNOTECAction.@set<long>(Entity, Actions, "units.value").onExecuted += onUnitsValueExecuted;
			}
		} 
		#endregion
		
		#region autoclose action entity		
		/// <summary>
		/// The countdown timer, the relay sense stored at action setup, and the seconds remaining
		/// in the auto-close countdown.
		/// </summary>
		SOLNOTECTimer autoTimer;
		bool _isAutoRelay;
		long end;
		
		#region action methods
		/// <summary>
		/// Requests the device's current on state together with the chosen unit count.
		/// </summary>
		private void onUnitsSetExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			var t = (Device as ICPLLCAutoOff);	

			long units = parameters["units.set"].GetValue<long>();			
			handleToggle(t.isOn, units);
		}
		
		/// <summary>
		/// Requests the state opposite to the stored relay sense, with no units.
		/// </summary>
		private void onUnitsMaxExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			handleToggle(!_isAutoRelay, 0, false);
		}
		
		/// <summary>
		/// Stores the new auto-close value on the device and mirrors it to units.value.
		/// </summary>
		private void onUnitsValueExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			long units = parameters["units.value"].GetValue<long>();			
			Device.autoClose = units;
			((SOLNOTECProperty<long>) Properties["units.value"]).Value = units;
		}
		#endregion
		
		#region timer
		/// <summary>
		/// Starts a per-tick countdown when auto-close is on and non-zero. It does not dispose a
		/// running autoTimer; callers such as handleTransitionExpired call cancelAutoTimer first.
		/// </summary>
		public void checkForAutoClose() {
			onConsole($"PROCESS: ADD TIMER FOR  {Device}/{Device.Name} ? {Device.hasAuto} > {Device.autoClose} > {Device.isMinutes} > {Device.isOn}");
			
			if (!Device.hasAuto || Device.autoClose == 0)
				return;
			
			// Minutes are converted to ticks. For example, autoClose 2 with isMinutes gives end =
			// 120; without isMinutes it gives 2.
			end = Device.isMinutes ? Device.autoClose * 60 : Device.autoClose;
			
			// Each tick decrements end. At zero the timer is disposed and the off toggle is
			// queued; otherwise the remaining time is shown, for example 119 as "00:01:59" after
			// the default label.
			autoTimer = new SOLNOTECTimer(() => {
				
				long next = end - 1;
				end = next;
				
				if (end == 0) {
					if (autoTimer != null)
						autoTimer.Dispose();
					Device.autoRunning = false;
					handleToggle(!_isAutoRelay, 0, false);
				} else {
							
					TimeSpan time = TimeSpan.FromSeconds(end);
					string timeStr = string.Format("{0} @ {1}", Device.defAuto, time);
					
					using (Base.PropertyChangeTracker.StartBatchedUpdate(false)) { 
						((SOLNOTECProperty<string>) Properties["main.text"]).Value =  timeStr;
						((SOLNOTECProperty<string>) Properties["main.name"]).Value = timeStr;					
					}
				}
			}, 1, true, false);
			
			Device.autoRunning = true;
			
			Base.onUpdate();
		}
		
		/// <summary>
		/// When the transition timer expires, motion is cleared and any auto-close countdown
		/// restarts from the full duration.
		/// </summary>
		public void handleTransitionExpired() {
			
			onConsole($"PROCESS: EXPIRED MOVING");
			
			Device.isMoving = false;
			Base.onUpdate();
			
			cancelAutoTimer();
			checkForAutoClose();
		}
		
		/// <summary>
		/// Disposes the countdown if present and marks auto-close as not running.
		/// </summary>
		public void cancelAutoTimer() {

			if (autoTimer != null)
				autoTimer.Dispose();

			Device.autoRunning = false;
		}
		#endregion
		#endregion
		
		#region has auto
		/// <summary>
		/// Only auto-off devices are handled. It loads hasAuto and the auto-close units and returns
		/// hasAuto, or false for other devices.
		/// </summary>
		public bool initializeHasAuto() {
			if (Device is ICPLLCAutoOff == false)
				return false;
			
			var t = (Device as ICPLLCAutoOff);
			
			Device.hasAuto = nd.getBool("hasAuto");
			t.units = nd.getLong("autoclose");

			return Device.hasAuto;
		}
		#endregion
		
		#region breeze properties
		/// <summary>
		/// Applies only to fan devices. The range and value properties exist only with hasSetSpeed,
		/// while breeze.showSpeed is always created.
		/// </summary>
		public void establishPropertiesBreezeSpeedRange() {
			onConsole($"PROCESS: Breeze Properties");
			
			if (Device is SOLNOTECFanDevice == false)
				return;

			var t = (Device as SOLNOTECFanDevice);
			
			if (t.hasSetSpeed) {
				Properties["breezeunits"] =  new SOLNOTECProperty<DriverEntityValueRange>(this, "breeze.range");
				((SOLNOTECProperty<DriverEntityValueRange>) Properties["breezeunits"]).Value = new DriverEntityValueRange(t.breezeMin, t.breezeMax, t.breezeStep);
					
				Properties["breeze.value"] =  new SOLNOTECProperty<long>(this, "breeze.value", "breezeunits");
			}
			
			Properties["breeze.showSpeed"] =  new SOLNOTECProperty<bool>(this, "breeze.showSpeed");
		}
		#endregion
		
		#region breeze actions
		/// <summary>
		/// The speed get and set actions are rebuilt on each call through remove-then-add, and only
		/// for fan devices with actions and settable speed.
		/// </summary>
		public void establishActionsBreezeSpeed() {
			
			onConsole($"PROCESS: Breeze Actions / {Device.hasActions}");
			
			if (Device is SOLNOTECFanDevice == false)
				return;

			var v = (Device as SOLNOTECFanDevice);
			
			if (!Device.hasActions) {
				return;
			}
			
			SOLNOTECAction.Remove(Entity, Actions, "breeze.get");
			if (Device.hasActions && v.hasSetSpeed) {
				SOLNOTECAction.get<long>(Entity, Actions, "breeze.get",  
				v.coverType + "::" + "Speed", 
				@"$Static:mvVolume$" , @"$Static:mvVolume$", 
				null, null).onExecuted += onBreezeGetExecuted;
			}
			
			SOLNOTECAction.Remove(Entity, Actions, "breeze.set");
			if (Device.hasActions && v.hasSetSpeed) {
				SOLNOTECAction.@set<long>(Entity, Actions, "breeze.set").onExecuted += onBreezeSetExecuted;
			}
			
		}
		#endregion
		
		#region enable disable
		/// <summary>
		/// The check on "enable" makes this a one-time registration; both actions go on this
		/// entity, not on Entity.
		/// </summary>
		public void establishActionsEnableDisable(string description = "Extension") {

			onConsole($"PROCESS: Enable/Disable Actions / {Device.hasEnableDisable}");
			
			if (!Device.hasEnableDisable)
				return;
			
			// Returns early if "enable" is already registered, so a second call does not add the
			// actions twice.
			if (Actions.ContainsKey("enable"))
				return;
				
			SOLNOTECAction.SQ(this, Actions, "enable", $"{description} Enable").onExecuted += onEnableExecuted;
			SOLNOTECAction.SQ(this, Actions, "disable", $"{description} Disable").onExecuted += onDisableExecuted;
		}
		
		/// <summary>
		/// Like the actions, the two events are registered once and never replaced.
		/// </summary>
		public void establishEventsEnableDisable(string description = "Extension") {

			onConsole($"PROCESS: Enable/Disable Events / {Device.hasEnableDisable}");
			
			if (!Device.hasEnableDisable)
				return;

			if (Events.ContainsKey("enable"))
				return;
			
			Events["enable"] = new SOLNOTECEvent(this, "enable", $"{description} Enabled", true);
			Events["disable"] = new SOLNOTECEvent(this, "disable", $"{description} Disabled", true);
				
		}
		
		#region action methods
		/// <summary>
		/// Acts only when licensed and currently disabled, so a repeated enable does not retrigger
		/// the event.
		/// </summary>
		private void onEnableExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			onConsole($"PROCESS: Enable / isLicensed ? {isLicensed} > isEnabled ? {isEnabled}");
			
			if (!isLicensed || isEnabled)
				return;
			
			isEnabled = true;
			Events["enable"].Trigger();
			nd.updateSaveEnabled(isEnabled);
			// The new state is written both into nd and through the configuration controller as
			// the "enabled" item, as text.
			CPLLCIO.SaveValue(ConfigurationController, "enabled", string.Format("{0}", isEnabled));
			
			enableUIDefinition();
			onUpdate();
		}
		
		/// <summary>
		/// Acts only when licensed and currently enabled. It updates nd's saved flag and then falls
		/// back to the default UI.
		/// </summary>
		private void onDisableExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			onConsole($"PROCESS: Disable / isLicensed ? {isLicensed} > isEnabled ? {isEnabled}");
			
			if (!isLicensed || !isEnabled)
				return;
			
			isEnabled = false;
			Events["disable"].Trigger();
			nd.updateSaveEnabled(isEnabled);
			
			disableUIDefinition();
			onUpdate();
		}
		#endregion
		
		#region configuration initialize
		/// <summary>
		/// isEnabled is always loaded from configuration; the UI and the events follow only for
		/// devices with enable/disable, and each event fires only if registered.
		/// </summary>
		public void establishEnableDisableState() {
				
			isEnabled = nd.getBool("enabled");
			
			onConsole($"PROCESS: > Enabled ? {isEnabled} / {Device.hasEnableDisable}");

			if (!Device.hasEnableDisable)
				return;
			
			if (isEnabled) {
				enableUIDefinition();
				if (Events.ContainsKey("enable")) {
					Events["enable"].Trigger();
				}
			} else {
				disableUIDefinition();
				if (Events.ContainsKey("disable")) {
					Events["disable"].Trigger();
				}
			}
		}
		#endregion
		#endregion
		
		#region bgnd light actions
		
		#region properties
		/// <summary>
		/// Same pattern as the breeze range, but keyed "breeze.range" with the device's min, max
		/// and step and a breezespeed.value property.
		/// </summary>
		public void establishPropertiesSpeedRange() {
			onConsole($"PROCESS: Speed Properties");
			
			if (Device is SOLNOTECFanDevice == false)
				return;

			var t = (Device as SOLNOTECFanDevice);
			
			if (t.hasSetSpeed) {
				Properties["breeze.range"] =  new SOLNOTECProperty<DriverEntityValueRange>(this, "breeze.range");
				((SOLNOTECProperty<DriverEntityValueRange>) Properties["breeze.range"]).Value = new DriverEntityValueRange(t.min, t.max, t.step);
				
				Properties["breezespeed.value"] =  new SOLNOTECProperty<long>(this, "breezespeed.value", "breeze.range");
			}
			
			Properties["breeze.showSpeed"] =  new SOLNOTECProperty<bool>(this, "breeze.showSpeed");
		}
		#endregion
		
		#region actions
		/// <summary>
		/// Rebuilds the speed get and set actions on each call. It shares the "breeze.set" id with
		/// establishActionsBreezeSpeed, so whichever runs last owns that action.
		/// </summary>
		public void establishActionsSpeed() {
			
			onConsole($"PROCESS: Speed Actions / {Device.hasActions}");
			
			if (Device is SOLNOTECFanDevice == false)
				return;

			var v = (Device as SOLNOTECFanDevice);
			
			if (!Device.hasActions) {
				return;
			}
			
			SOLNOTECAction.Remove(Entity, Actions, "breezespeed.get");
			if (Device.hasActions && v.hasSetSpeed) {
				SOLNOTECAction.get<long>(Entity, Actions, "breezespeed.get",  
				v.coverType + "::" + "Speed", 
				@"$Static:mvVolume$" , @"$Static:mvVolume$", 
				null, null).onExecuted += onSpeedGetExecuted;
			}
			
			SOLNOTECAction.Remove(Entity, Actions, "breeze.set");
			if (Device.hasActions && v.hasSetSpeed) {
				SOLNOTECAction.@set<long>(Entity, Actions, "breeze.set").onExecuted += onSpeedSetExecuted;
			}
			
		}
		#endregion
		#endregion
		
		#region feedbackonly properties
		/// <summary>
		/// opened and closed are rebuilt on each call, and they are registered when the device is
		/// feedback-only or has actions.
		/// </summary>
		public void establishActionsFeedback() {
			
			onConsole($"PROCESS: Feedback Actions / {Device.hasActions}");
			
			if (Device is ICPLLCOnOffToggle == false)
				return;
			
			var t = (Device as ICPLLCOnOffToggle);

			SOLNOTECAction.Remove(Entity, Actions, "opened");
			SOLNOTECAction.Remove(Entity, Actions, "closed");
			if (Device.useOnlyFeedback || Device.hasActions) {
				SOLNOTECAction.SQ(Entity, Actions, "opened", t.coverType + $"::{t.textOpen}").onExecuted += onOpenedExecuted;
				
				SOLNOTECAction.SQ(Entity, Actions, "closed", t.coverType + $"::{t.textClose}").onExecuted += onClosedExecuted;
			}	
		}
		
		#region action methods
		/// <summary>
		/// Feedback handlers queue toggles marked as feedback: opened maps to state false and
		/// closed to state true.
		/// </summary>
		private void onOpenedExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			handleToggle(false, 0, true);
			
		}
		
		private void onClosedExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			handleToggle(true, 0, true);
			
		}
		#endregion
		#endregion
		
		#region open/close/stop properties
		/// <summary>
		/// forceFeedback overrides the configured value, so such devices are always feedback-only.
		/// </summary>
		public bool initializeFeedbackOnly() {
			Device.useOnlyFeedback = nd.getBool("feedbackOnly") || Device.forceFeedback;
			return Device.useOnlyFeedback;
		}
		#endregion
		
		#region onoff properties
		/// <summary>
		/// Registered on Entity rather than this, unlike the main and PIN properties.
		/// </summary>
		public void establishPropertiesOnOffToggle() {
			Properties["main.iconOpen"] =  new SOLNOTECProperty<string>(Entity, "main.iconOpen");
			Properties["main.iconClose"] =  new SOLNOTECProperty<string>(Entity, "main.iconClose");
			Properties["main.iconTile"] =  new SOLNOTECProperty<string>(Entity, "main.iconTile");
			Properties["main.iconMini"] =  new SOLNOTECProperty<string>(Entity, "main.iconMini");
			
			Properties["main.showOpenTile"] =  new SOLNOTECProperty<bool>(Entity, "main.showOpenTile");
			Properties["main.showCloseTile"] =  new SOLNOTECProperty<bool>(Entity, "main.showCloseTile");
			Properties["main.showOpen"] =  new SOLNOTECProperty<bool>(Entity, "main.showOpen");
			Properties["main.showClose"] =  new SOLNOTECProperty<bool>(Entity, "main.showClose");

		}
		#endregion
		
		#region onoff actions
		bool _isRelay;		
		/// <summary>
		/// Unlike the auto-close and stop actions, these are added only when absent and never
		/// removed; the stored relay sense still updates on every call.
		/// </summary>
		public void establishActionsOnOffToggle(bool isRelay = true) {

			onConsole($"PROCESS: OnOff Actions / {Device.hasActions} / {isRelay}");

			if (Device is ICPLLCOnOffToggle == false)
				return;
			
			var t = (Device as ICPLLCOnOffToggle);
			
			_isRelay = isRelay;
			
			// The key check prevents double registration when this runs again after
			// reconfiguration.
			if (!Actions.ContainsKey("open") && (Device.hasActions)) {
				SOLNOTECAction.SQ(Entity, Actions, "open", t.coverType + "::" + $"{t.textOpen}").onExecuted += onOpenExecuted;
				
				SOLNOTECAction.SQ(Entity, Actions, "close",t.coverType + "::" +  $"{t.textClose}").onExecuted += onCloseExecuted; 
				
				SOLNOTECAction.SQ(Entity, Actions, "toggle", t.coverType + "::" + $"{t.textToggle}").onExecuted += onToggleExecuted;
			}	
			
			if (!Actions.ContainsKey("main.openTile") && (Device.hasActions)) {
				SOLNOTECAction.UI(Entity, Actions, "main.openTile").onExecuted += onOpenTileExecuted;
				
				SOLNOTECAction.UI(Entity, Actions, "main.closeTile").onExecuted += onCloseTileExecuted;
				
				SOLNOTECAction.UI(Entity, Actions, "main.clickTile").onExecuted += onClickTileExecuted;
			}

		}
		
		#region action methods
		/// <summary>
		/// With isRelay true, open requests state false and close requests state true; isRelay
		/// false swaps them.
		/// </summary>
		private void onOpenExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			handleToggle(!_isRelay, 0);
			
		}
		
		private void onCloseExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			handleToggle(_isRelay, 0);
			
		}
		
		/// <summary>
		/// Toggle and click request the inverse of the device's current on state.
		/// </summary>
		private void onToggleExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			handleToggle(!Device.isOn, 0);
			
		}
		
		/// <summary>
		/// The tile actions use fixed states regardless of relay sense: open tile requests false
		/// and close tile requests true.
		/// </summary>
		private void onOpenTileExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			handleToggle(false, 0);

		}
		
		private void onCloseTileExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			handleToggle(true, 0);

		}
		
		/// <summary>
		/// Ignored unless click is enabled for the device.
		/// </summary>
		private void onClickTileExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			if (!Device.hasClick)
				return;

			handleToggle(!Device.isOn, 0);

		}
		#endregion
		#endregion
		
		#region onoff events
		/// <summary>
		/// The events are registered once, only for devices with events and the on/off interface.
		/// </summary>
		public void establishEventsOnOff() {
			
			onConsole($"PROCESS: ONOFF Events / {Device.hasActions}")	;			
			
			if (Events.ContainsKey("opened") || !Device.hasEvents)
				return;
			
			if (Device is ICPLLCOnOffToggle == false)
				return;
			
			var t = (Device as ICPLLCOnOffToggle);
			
			Events["opened"] = new SOLNOTECEvent(Entity, "opened", t.coverType + "::" + $"{t.textOpen}", true);
			
			Events["closed"] = new SOLNOTECEvent(Entity, "closed", t.coverType + "::" + $"{t.textClose}", true);
			
		}
		
		/// <summary>
		/// isOn true is reported as closed and false as opened, and only once the events exist.
		/// </summary>
		public void toggleEvent() {
			onConsole($"PROCESS: Toggle Events /  {Device}/{Device.Name} / {Events.ContainsKey("closed")} / {Device.hasEvents} / {Device.isOn}");
			
			if (!Events.ContainsKey("closed") || !Device.hasEvents)
				return;
			
			if (Device.isOn) {
				toggleEventClosed();
			} else {
				toggleEventOpened();
			}
		}
		
		/// <summary>
		/// Last reported state: 0 initially, 1 closed, 2 opened, so the first report always fires
		/// and repeats are suppressed.
		/// </summary>
		int _on;
		public void toggleEventClosed() {
			onConsole($"PROCESS: Toggle Closed Event /  {Device}/{Device.Name}");
			
			if (_on != 1) {
				Events["closed"].Trigger();
			}
			_on = 1;
		}
		
		public void toggleEventOpened() {
			onConsole($"PROCESS: Toggle Open Event /  {Device}/{Device.Name}");
			
			if (_on != 2) {
				Events["opened"].Trigger();
			}
			_on = 2;
		}
		#endregion
		
		#region useSavedstate
		/// <summary>
		/// Restores the saved on/off state only for devices configured to keep it.
		/// </summary>
		public void updateState() {
			
			if (Device.useSaveState)
				Device.isOn = nd.getBool("savestate");
			
		}
		#endregion
		
		#region open/close/stop/toggle properties
		/// <summary>
		/// Registered on Entity, like the on/off properties.
		/// </summary>
		public void establishPropertiesStop() {
			Properties["main.iconStop"] =  new SOLNOTECProperty<string>(Entity, "main.iconStop");
			Properties["main.iconTileStop"] =  new SOLNOTECProperty<string>(Entity, "main.iconTileStop");
			
			Properties["main.showStopTile"] =  new SOLNOTECProperty<bool>(Entity, "main.showStopTile");
			Properties["main.showStop"] =  new SOLNOTECProperty<bool>(Entity, "main.showStop");

		}
		#endregion
		
		#region open/close/stop/toggle actions
		/// <summary>
		/// stop and main.stopTile are rebuilt on each call and added only when the device has stop
		/// and actions.
		/// </summary>
		public void establishActionsStop() {

			onConsole($"PROCESS: OpenCloseStopToggle Actions / {Device.hasActions}");

			if (Device is ICPLLCOpenCloseStopToggle == false)
				return;
			
			var t = (Device as ICPLLCOpenCloseStopToggle);

			SOLNOTECAction.Remove(Entity, Actions, "stop");
			if (Device.hasStop && Device.hasActions) {
				SOLNOTECAction.SQ(Entity, Actions, "stop", t.coverType + "::" + $"{t.textStop}").onExecuted += onStopExecuted;
			}	
			
			SOLNOTECAction.Remove(Entity, Actions, "main.stopTile");
			if (Device.hasStop && Device.hasActions) {
				SOLNOTECAction.UI(Entity, Actions, "main.stopTile").onExecuted += onStopTileExecuted;
			}	

		}
		
		#region action methods
		
		/// <summary>
		/// Stopping fires the stopped event, cancels both transition and auto-close timers, and
		/// leaves the device off and not moving.
		/// </summary>
		private void handleStop() {
			
			onConsole($"PROCESS: ACTION STOP: BOTH Events /  {Device} / {Device.isOn} / {isLicensed} / {Device.isMoving}");
			
			// Returns only when the device is both unlicensed and not moving; any other case
			// proceeds.
			if (!isLicensed && !Device.isMoving)
				return;
			
			// Requires "stopped" to be registered, which establishEventsOpenCloseStop does only
			// when the device has stop.
			Events["stopped"].Trigger();

			if (_timer != null) {
				_timer.Dispose();
			}
			
			if (autoTimer != null)
				autoTimer.Dispose();
			
			Device.isOn = false;
			Device.isMoving = false;

			Base.onUpdate();
		}
		
		private void onStopExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			handleStop();
		}
		
		private void onStopTileExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			handleStop();
		}
		#endregion
		#endregion
		
		#region open/close/stop/toggle events
		/// <summary>
		/// Movement events are created once; "stopped" is removed and re-added on every call, so it
		/// follows the current hasStop setting.
		/// </summary>
		public void establishEventsOpenCloseStop() {

			onConsole($"PROCESS: OpenCloseStopToggle Events / {Device.hasEvents}");

			if (Device is ICPLLCOpenCloseStopToggle == false)
				return;
			
			var t = (Device as ICPLLCOpenCloseStopToggle);
			
			onConsole($"PROCESS: OpenCloseStopToggle Events  /  {Events.ContainsKey("opened")}");
			
			if (!Events.ContainsKey("opened") && Device.hasEvents) {
					
				Events["opened"] = new SOLNOTECEvent(Entity, "opened", t.coverType + "::" + $"Fully Open/UI", true);
				
				Events["opening"] = new SOLNOTECEvent(Entity, "opening", t.coverType + "::" + $"Opening/UI", true);
				
				Events["closing"] = new SOLNOTECEvent(Entity, "closing", t.coverType + "::" + $"Closing/UI", true);
				
				Events["closed"] = new SOLNOTECEvent(Entity, "closed", t.coverType + "::" + $"Fully Closed/UI", true);

			}	
			
			SOLNOTECEvent.Remove(Entity, Events, "stopped");
			if (t.hasStop) {
				
				Events["stopped"] = new SOLNOTECEvent(Entity, "stopped", t.coverType + "::" + $"Stopped/UI", true);
			
			}
		}
		
		int _lastMovementState;
		public void stateEvent() {
		}
		
		public void stateEventClosed() {
			onConsole($"PROCESS: Fully Closed Event /  {Device}/{Device.Name}");
			
			// _lastMovementState: 1 closed, 2 closing, 3 opening, 4 opened. Each event fires only
			// on a change into its state.
			if (_lastMovementState != 1) {
				Events["closed"].Trigger();
			}
			_lastMovementState = 1;
		}
		
		public void stateEventClosing() {
			onConsole($"PROCESS: Closing Event /  {Device}/{Device.Name}");
			
			if (_lastMovementState != 2) {
				Events["closing"].Trigger();
			}

			_lastMovementState = 2;
		}
		
		public void stateEventOpening() {
			onConsole($"PROCESS: Opening Event /  {Device}/{Device.Name}");
			
			if (_lastMovementState != 3) {
				Events["opening"].Trigger();
			}

			_lastMovementState = 3;
		}
		
		public void stateEventOpened() {
			onConsole($"PROCESS: Opened Event /  {Device}/{Device.Name}");
			
			if (_lastMovementState != 4) {
				Events["opened"].Trigger();
			}

			_lastMovementState = 4;
		}
		#endregion
		
		#region pincode
		
		#region properties
		/// <summary>
		/// Creates main.name again along with the three section flags that setSections and
		/// clearSections write.
		/// </summary>
		public void establishPropertiesPincode() {
			Properties["main.name"] =  new SOLNOTECProperty<string>(this , "main.name");
		
			Properties["sections.enterPin"] =  new SOLNOTECProperty<bool>(this , "sections.enterPin");
			Properties["sections.setPin"] =  new SOLNOTECProperty<bool>(this , "sections.setPin");
			Properties["sections.savePin"] =  new SOLNOTECProperty<bool>(this , "sections.savePin");
		}
		#endregion
		
		#region actions
		/// <summary>
		/// The check on "checkPin" makes the whole set one-time. The UI actions switch sections,
		/// and EnterPIN carries the digit input.
		/// </summary>
		public void establishActionsPinCode() {
			
			onConsole($"PROCESS: PinCode Actions");
		
			if (Actions.ContainsKey("checkPin"))
				return;
		
			
			SOLNOTECAction.UI(this, Actions, "checkPin").onExecuted += onCheckPinExecuted;
			
			SOLNOTECAction.UI(this, Actions, "setPin").onExecuted += onSetPinExecuted;
			
			SOLNOTECAction.UI(this, Actions, "numbers").onExecuted += onNumbersExecuted;
			
			SOLNOTECAction.UI(this, Actions, "sections.savePin").onExecuted += onSavePinExecuted;
			
			
			Actions["EnterPIN"] = new SOLNOTECAction(this, "EnterPIN", "EnterPIN");
			// Declares a single long parameter named "numbers", which onEnterPinExecuted reads
			// back.
			Actions["EnterPIN"].AddParameter<long>("numbers", null, null,null, false, false, null, null);
			Actions["EnterPIN"].Create(false, false);
			Actions["EnterPIN"].onExecuted += onEnterPinExecuted; 
			
		}
		
		#region action methods

		/// <summary>
		/// Clears the typed PIN and shows the entry and save sections, so a new PIN can be typed
		/// and saved; the lockout timer restarts.
		/// </summary>
		private void onCheckPinExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			onConsole($"PROCESS: Check PIN");
			pinCode = string.Empty;
			((SOLNOTECProperty<string>) Properties["main.name"]).Value = pinCode;
			
			displaySection(true, false, true, false);
			
			timerStart();
		}
		
		/// <summary>
		/// Unlocks the controls only when the typed digits match currentPin. On a mismatch nothing
		/// changes, and the typed digits remain.
		/// </summary>
		private void onSetPinExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			onConsole($"PROCESS: Check if PIN Typed Correctly");

			if (!string.Equals(pinCode, currentPin, StringComparison.CurrentCultureIgnoreCase))
				return;

			pinCode = string.Empty;
			((SOLNOTECProperty<string>) Properties["main.name"]).Value = pinCode;
			
			displaySection(false, false, false, true);
			timerStart();
		}
		
		/// <summary>
		/// Restarts entry: clears the digits and shows the enter and check sections.
		/// </summary>
		private void onNumbersExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			onConsole($"PROCESS: Restart Entry");
			
			pinCode = string.Empty;
			((SOLNOTECProperty<string>) Properties["main.name"]).Value = pinCode;

			displaySection(true, true, false, false);
			
			timerStart();
		}

		/// <summary>
		/// Persists the typed PIN through the configuration controller and nd, makes it current,
		/// and then shows the controls.
		/// </summary>
		private void onSavePinExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			onConsole($"PROCESS: Save PIN");

			CPLLCIO.SaveValue(ConfigurationController, "savedPinCode", pinCode);
			
			currentPin = pinCode;
			pinCode = string.Empty;
			nd.updateSavePinCode(currentPin);
			
			((SOLNOTECProperty<string>) Properties["main.name"]).Value = pinCode;
			
			displaySection(false, false, false, true);
			
			timerStart();
		}
		
		/// <summary>
		/// Builds the PIN one key at a time. Values 10 and 11 are control keys; any other value is
		/// appended as text.
		/// </summary>
		private void onEnterPinExecuted(string action, IDictionary<string, DriverEntityValue> parameters) {
			
			try {
			
				var value = parameters["numbers"].GetValue<long>();			
				
				onConsole($"PROCESS: Numerical Entry  /  isLicensed ? {isLicensed}");

				if (!isLicensed)
					return;
				
				// For example, with "123" typed, 11 gives "12" and 10 gives an empty PIN. Deleting
				// from an empty PIN stays empty.
				if (value == 10) {
					pinCode = string.Empty;
				} else if (value == 11) {
					pinCode = string.IsNullOrEmpty(pinCode) ? string.Empty : pinCode.Substring(0, pinCode.Length-1);
				} else {
					pinCode += string.Format("{0}", value);
				}
				
				((SOLNOTECProperty<string>) Properties["main.name"]).Value = pinCode;
				
			} catch(Exception ex) {onException("[ECP.PINENTER].ACTION.NUMERICAL", ex);}
		}
		#endregion
		#endregion
		
		#region events
		/// <summary>
		/// Each PIN action restarts the lockout window. It needs the locked and unlocked events,
		/// which beginEvents registers when the device prompts for a PIN.
		/// </summary>
		public void timerStart() {
			
			onConsole($"PROCESS: Timer Started / enabledPin {enabledPin}");
			
			if (!enabledPin)
				return;
			
			Events["unlocked"].Trigger();
			_pinTimer?.Dispose();
			
			// Runs once for Device.pinExpire and then calls timerStop.
			_pinTimer = new SOLNOTECTimer(Device.pinExpire, false, false);
			_pinTimer.onTimedout += timerStop;
			
			// For PIN-only devices, unlocking turns the device off, and timerStop turns it back on
			// when the timer expires.
			if (!Device.onlyPin)
				return;

			Device.isOn = false;
			onUpdate();
		}
		
		/// <summary>
		/// Locking returns to the entry and check sections.
		/// </summary>
		public void timerStop() {
			Events["locked"].Trigger();
			displaySection(true, true, false, false);
			_pinTimer?.Dispose();
			
			if (!Device.onlyPin)
				return;

			Device.isOn = true;
			onUpdate();
		}
		
		/// <summary>
		/// Registered once on this entity; the check on "locked" guards against a second call.
		/// </summary>
		public void establishEventsPinUnlockedLocked(string description = "Pin") {
			
			onConsole($"PROCESS: Establish Events");
			
			if (Events.ContainsKey("locked"))
				return;
			
			Events["locked"] = new SOLNOTECEvent(this, "locked", $"{description} Locked", true);
			Events["unlocked"] = new SOLNOTECEvent(this, "unlocked", $"{description} Unlocked", true);
		}
		
		/// <summary>
		/// Decides whether PIN protection is active and sets the sections to match: entry while a
		/// PIN exists, controls otherwise.
		/// </summary>
		public void establishPinCodes() {
			
			onConsole($"PROCESS: Enabling Pincode Buttons");
			
			enabledPin = false;
			currentPin = string.Empty;
			
			if (Attributes.ContainsKey("enterPinCode") && Properties.ContainsKey("definition")) {
				
				currentPin = nd.getString("savedPinCode");
							
				initialPin = nd.getString("enterPinCode");
				// An empty configured PIN also clears the saved one, which disables the PIN. A
				// non-empty one seeds the saved PIN only when none is stored; for example, saved
				// "" with configured "1234" makes "1234" current.
				if (string.IsNullOrEmpty(initialPin)) {
					nd.updateSavePinCode(initialPin);
					currentPin = initialPin;
				} else {				
					if (string.IsNullOrEmpty(currentPin)) {
						nd.updateSavePinCode(initialPin);
						currentPin = initialPin;
					}
				}
				
				enabledPin = !string.IsNullOrEmpty(currentPin);

				_pinTimer?.Dispose();
			}
			
			displaySection(enabledPin, enabledPin, false, !enabledPin);
		}
		#endregion
		#endregion
		
		#region transition
		/// <summary>
		/// Returns true and marks the device moving when a transition applies, and false when no
		/// movement is tracked. Both existing timers are disposed first.
		/// </summary>
		public bool checkForTransition(bool direction) {
			
			if (Device is ICPLLCTransition == false)
				return false;
			
			var t = (Device as ICPLLCTransition);
			
			onConsole($"PROCESS: ADD TIMER FOR  {Device}/{Device.Name} / {direction} / {t.hasTransition} / {t.hasMultiState}");
			
			if (_timer != null) {
				_timer.Dispose();
			}
			
			if (autoTimer != null)
				autoTimer.Dispose();
			
			// Multi-state and feedback-only devices are marked moving without a timer; their
			// movement ends elsewhere.
			if (!t.hasMultiState) {
				if (!t.hasTransition)
					return false;

				if (!t.useOnlyFeedback) {
						
					// direction false uses transitionOpen and true uses transitionClose. For
					// example, transitionClose 5 starts a 5-unit timer, while 0 returns false and
					// leaves isMoving unchanged.
					if (!direction) {
						if (t.transitionOpen == 0) //no timer if no value
							return false;
						
						_timer = new SOLNOTECTimer(handleTransitionExpired, (int) t.transitionOpen, false, false);
					} else {
						if (t.transitionClose == 0) //no timer if no value
							return false;
						
						_timer = new SOLNOTECTimer(handleTransitionExpired, (int) t.transitionClose , false, false);
					}					
				}		
			}
			t.isMoving = true;
			return true;
		}
		#endregion
		
		#region initialize
		/// <summary>
		/// Loads the UI and behaviour flags from configuration; forceStop overrides the configured
		/// stop setting.
		/// </summary>
		public void initializeUISettings() {
			Device.hasHome = nd.getBool("hasHome");
			Device.hasRoom = nd.getBool("hasRoom");
			Device.hasClick = nd.getBool("hasClick");
			Device.useOnlyFeedback = nd.getBool("feedbackOnly");
			Device.hasTileOnly = nd.getBool("hasTileOnly");
			Device.hasAuto = nd.getBool("hasAuto");
			Device.hasStop = nd.getBool("hasStop") || Device.forceStop;
			Device.pinExpire = nd.getLong("pinExpire");
			
			isInitialized = false;
		}
		
		/// <summary>
		/// Used by ApplyConfigurationItems. Like updateFieldsSettings, but for any on/off device,
		/// and only when the device prompts for fields.
		/// </summary>
		public void initializeFields() {
			
			if (!Device.promptFields)
				return;
			
			if (Device is ICPLLCOnOffToggle == false)
				return;
			
			var t = (Device as ICPLLCOnOffToggle);
			
			t.coverType = 		nd.getString("coverType");
			t.iconClose = 		nd.getString("iconClose");
			t.uiClose = 		nd.getString("uiClose");
			t.uiCloseFeedback = nd.getString("uiCloseFeedback");
			t.iconOpen = 		nd.getString("iconOpen");
			t.uiOpen = 			nd.getString("uiOpen");
			t.uiOpenFeedback = 	nd.getString("uiOpenFeedback");
			
			isInitialized = false;
		}
		#endregion
	}
}
