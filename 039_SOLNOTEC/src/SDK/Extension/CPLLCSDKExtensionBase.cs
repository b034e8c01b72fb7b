/*
 * Provides a base driver entity for extensions. It builds UI properties, actions and events into
 * shared dictionaries, applies configuration values through a CPLLCIO helper, and runs a pin-code
 * gate in front of the UI controls. The constructor registers the Do and SetPropertyValue command
 * executors and the Html property. Derived code then calls beginExtension before endExtension,
 * because endExtension reads the helper and configuration arguments that beginExtension creates.
 * ApplyConfigurationItems and the action handlers choose which sections to show through
 * displaySection, and timerStart restarts the pin timeout after each pin step. onError sets
 * _hasError, which blocks further error displays and makes doNotUpdate true until onEnd(true)
 * clears it.
 */
#region Using statements
using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

#endregion

namespace SOLNOTEC.SDK.Extension
{
  /// <summary>
  /// Several methods test whether a key such as "Html", "PinCode" or "Enable" exists in these
  /// dictionaries to decide which feature set is active, so which establish methods have run
  /// changes behaviour throughout the class.
  /// </summary>
  public class CPLLCSDKExtensionBase : ReflectedAttributeDriverEntity, ICPLLCOwner
  {
    #region ICPLLCOwner Variables

    /// <summary>
    /// isTesting gates console forwarding in beginExtension and the console echo in onErrorLog.
    /// </summary>
    public bool isTesting { get; set; }
    /// <summary>
    /// The enable, disable and button handlers and doNotUpdate read isLicensed, but nothing in this
    /// class sets it.
    /// </summary>
    public bool isLicensed { get; set; }
    public bool isEnabled { get; set; }

    public bool isOpened { get; set; }
    /// <summary>
    /// ApplyConfigurationItems and onBegin set initializing, and onEnd clears it. While
    /// isInitialized is false, onUpdate calls onInitialize.
    /// </summary>
    public bool isInitialized { get; set; }
    public bool initializing { get; set; }
    /// <summary>
    /// beginExtension creates nd, and every configuration read and save in this class goes through
    /// it. Any method that uses it before beginExtension runs will throw a NullReferenceException.
    /// </summary>
    public CPLLCIO nd { get; set; }

    #endregion


    #region ICPLLCOwner Declares

    public DriverControllerCreationArgs Args { get; set; }
    public Crestron.DeviceDrivers.SDK.DriverImplementationResources Resources { get; set; }
    public DataDrivenConfigurationController ConfigurationController { get; set; }
    public DataDrivenConfigurationControllerArgs cfgArgs { get; set; }
    public Crestron.DeviceDrivers.SDK.IComponentLogger Logger { get; set; }
    public DriverEntityTransportTxChannel Transport { get; set; }
    public ReflectedAttributeDriverEntity Entity { get; set; }
    public CPLLCSDKExtensionBase Base { get; set; }


    public SOLNOTECBaseDevice Device { get; set; }

    /// <summary>
    /// Attributes is handed to CPLLCIO in beginExtension. When Html exists, ApplyConfigurationItems
    /// indexes the OnRoom, OnHome, OnClick, OnlyFeedback and OnlyTile keys directly, so all five
    /// must be present.
    /// </summary>
    public Dictionary<string, ICPLLCAttribute> Attributes { get; set; }
    public Dictionary<string, ICPLLCProperty> Properties { get; set; }
    public Dictionary<string, SOLNOTECEvent> Events { get; set; }
    public Dictionary<string, SOLNOTECAction> Actions { get; set; }
    /// <summary>
    /// ApplyConfigurationItems recreates eDict on each apply, and
    /// handleApplyConfigurationItemsReturn turns its entries into configuration errors.
    /// </summary>
    public Dictionary<string, string> eDict { get; set; }
    public string _module { get; set; }

    public virtual void licenseStateChanged(bool state) { }

    #endregion

    #region Limited Functionality Density

    /// <summary>
    /// These layout flags come from configuration and are read only by updateUiDefinition.
    /// </summary>
    protected bool _onHome { get; set; }
    protected bool _onRoom { get; set; }
    protected bool _onClick { get; set; }
    protected bool _onlyTile { get; set; }
    protected bool _onlyFeedback { get; set; }
    protected string _licenseKey { get; set; }
    protected string _name { get; set; }
    protected SOLNOTECTimer _timer { get; set; }
    protected SOLNOTECTimer _uiTimer { get; set; }


    #endregion


    #region Extension Common Variables


    /// <summary>
    /// enabledPin is true only when a pin was found in configuration. timerStart does nothing while
    /// it is false.
    /// </summary>
    public bool enabledPin { get; set; }

    /// <summary>
    /// The four show flags are set together by displaySection and copied to the UI properties only
    /// by setSections.
    /// </summary>
    public bool showPin { get; set; }

    public bool showCheck { get; set; }

    public bool showSave { get; set; }

    public bool showControls { get; set; }

    /// <summary>
    /// pinCode holds the digits typed through the Button action, and it is compared with currentPin
    /// on submit.
    /// </summary>
    public string pinCode { get; set; } = string.Empty;

    public string currentPin { get; set; } = string.Empty;

    public string initialPin { get; set; }


    protected SOLNOTECTimer _pinTimer { get; set; }

    /// <summary>
    /// _pinAuthorized is set by a correct submit or a save. It is cleared by configuration apply,
    /// by AuthorizePinCode and by the pin timeout, and it gates saving while a pin is active.
    /// </summary>
    private bool _pinAuthorized;

    #endregion

    #region Constructor

    /// <summary>
    /// The dictionaries are created before the try block so they exist even if a later step throws.
    /// Exceptions are logged and swallowed, so a failed constructor leaves a partly set-up entity.
    /// The onConsole call runs the derived override before the derived constructor body.
    /// </summary>
    protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, Crestron.DeviceDrivers.SDK.DriverImplementationResources resources, string id) : base(id)
    {
      Attributes = new Dictionary<string, ICPLLCAttribute>();
      Properties = new Dictionary<string, ICPLLCProperty>();
      Events = new Dictionary<string, SOLNOTECEvent>();
      Actions = new Dictionary<string, SOLNOTECAction>();

      try
      {
        Args = args;
        Resources = resources;
        onConsole($"CPLLCSDKExtension::Constructor ... DisableFlash = {isTesting}");

        // cfgArgs is built from ControllerId, and beginExtension later uses it to create the
        // helper for extension devices.
        cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(args, resources, ControllerId);
        ExtensionDoCommandExecutor doCommand = new ExtensionDoCommandExecutor(GetCommand, resources.Logger);
        AddCommand(this, "Do", (CommandInstance)doCommand);
        ExtensionSetPropertyValueExecutor setPropertyValue = new ExtensionSetPropertyValueExecutor(GetCommand, resources.Logger);
        AddCommand(this, "SetPropertyValue", (CommandInstance)setPropertyValue);

        // Creating Html here means the Html-dependent branches are active by default until
        // removePropertiesUI is called.
        establishPropertiesUI();
      }
      catch (Exception ex)
      {
        onException("CPLLCSDKExtension::Constructor", ex);
      }


    }

    #endregion

    #region Extension Reflection

    public virtual void extensionLink() { }

    /// <summary>
    /// Extension devices get a helper built from cfgArgs, and other devices get one built from
    /// their model, ID and Logger. Exceptions are always forwarded, but console output only when
    /// isTesting is set at this point.
    /// </summary>
    public void beginExtension(SOLNOTECBaseDevice device)
    {

      if (device.isExtension)
        nd = new CPLLCIO(Attributes, cfgArgs);
      else
        nd = new CPLLCIO(Attributes, device.Model, device.ID, Logger);

      if (isTesting)
        nd.onConsole += onConsole;
      nd.onException += onException;

    }
    /// <summary>
    /// Serial devices get a transport channel whose set and unset methods are handed to the
    /// controller. The finished controller is also assigned to nd, so later SaveValue calls and
    /// helper saves use the same controller.
    /// </summary>
    public void endExtension(SOLNOTECBaseDevice device, DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
    {

      if (device.isExtension) nd.establishLMRequired();


      if (device.isExtension) CPLLCIO.fillIn(nd.Args.Definition.Items);

      if (device.isSerial)
      {
        Transport = new DriverEntityTransportTxChannel();

        ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, Transport.SetTransportImplementation, Transport.UnsetTransportImplementation);
      }
      else ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func);

      nd.ConfigurationController = ConfigurationController;
    }

    public virtual void insertAttributes() { }



    #endregion

    #region Properties

    public void establishPropertiesUI()
    {
      Properties["Html"] = new SOLNOTECProperty<string>(this, "Html", null, null, null, null, false, true, false);
    }

    /// <summary>
    /// After removal, ApplyConfigurationItems skips its layout and pin reading, and onError and the
    /// enable or disable UI updates do nothing.
    /// </summary>
    public void removePropertiesUI()
    {
      if (!Properties.ContainsKey("Html")) return;

      Properties["Html"].Remove();
      Properties.Remove("Html");
    }

    /// <summary>
    /// These header properties must exist before onError writes to them, and ShowControls must
    /// exist before setSections or clearSections run.
    /// </summary>
    public void establishPropertiesMain()
    {
      Properties["HeaderIcon"] = new SOLNOTECProperty<string>(this, "HeaderIcon", null, null, null, null, false, true, false);
      Properties["HeaderText"] = new SOLNOTECProperty<string>(this, "HeaderText", null, null, null, null, false, true, false);
      Properties["HeaderStatus"] = new SOLNOTECProperty<string>(this, "HeaderStatus", null, null, null, null, false, true, false);
      Properties["HeaderError"] = new SOLNOTECProperty<string>(this, "HeaderError", null, null, null, null, false, true, false);
      Properties["ShowControls"] = new SOLNOTECProperty<bool>(this, "ShowControls", null, null, null, null, false, true, false);
    }

    /// <summary>
    /// setSections and clearSections need both this method and establishPropertiesMain, because
    /// ShowControls is created there.
    /// </summary>
    public void establishPropertiesPincode()
    {
      Properties["PinCode"] = new SOLNOTECProperty<string>(this, "PinCode", null, null, null, null, false, true, false);
      Properties["ShowPin"] = new SOLNOTECProperty<bool>(this, "ShowPin", null, null, null, null, false, true, false);
      Properties["ShowCheck"] = new SOLNOTECProperty<bool>(this, "ShowCheck", null, null, null, null, false, true, false);
      Properties["ShowSave"] = new SOLNOTECProperty<bool>(this, "ShowSave", null, null, null, null, false, true, false);
    }



    #endregion




    #region Actions

    /// <summary>
    /// The Enable key guard makes repeat calls no-ops. The description prefixes the labels, so the
    /// default gives "Extension Enable" and "Extension Disable".
    /// </summary>
    public void establishActionsEnableDisable(string description = "Extension")
    {
      onConsole("CPLLCSDKExtension::establishActionEnableDisable");

      if (Actions.ContainsKey("Enable")) return;

      SOLNOTECAction.SQ(this, Actions, "Enable", $"{description} Enable").onExecuted += onEnableExecuted;
      SOLNOTECAction.SQ(this, Actions, "Disable", $"{description} Disable").onExecuted += onDisableExecuted;

    }


    /// <summary>
    /// The Cancel key guard prevents registering the handlers twice. The Button action carries one
    /// long parameter, ButtonDown, which onButtonExecuted reads.
    /// </summary>
    public void establishActionsPinCode()
    {
      onConsole("CPLLCSDKExtension::establishActionsPinCode");

      if (Actions.ContainsKey("Cancel")) return;

      SOLNOTECAction.UI(this, Actions, "Cancel").onExecuted += onCancelExecuted;
      SOLNOTECAction.UI(this, Actions, "SubmitPinCode").onExecuted += onSubmitPinCodeExecuted;
      SOLNOTECAction.UI(this, Actions, "AuthorizePinCode").onExecuted += onAuthorizePinCodeExecuted;
      SOLNOTECAction.UI(this, Actions, "ShowSave").onExecuted += onShowSaveExecuted;

      Actions["Button"] = new SOLNOTECAction(this, "Button", "Button");
      Actions["Button"].AddParameter<long>("ButtonDown", null, null, null);
      Actions["Button"].Create();
      Actions["Button"].onExecuted += onButtonExecuted;

    }

    /// <summary>
    /// _pinTimeout is passed straight to SOLNOTECTimer when timerStart creates the pin timer.
    /// </summary>
    public short _pinTimeout { get; set; } = 60;

    /// <summary>
    /// The old timer is disposed before it is replaced, so at most one pin timer from this method
    /// can raise onPinTimeout. When no pin is configured, no timer starts.
    /// </summary>
    public void timerStart()
    {
      onConsole($"CPLLCSDKExtension::timerStart ... {enabledPin}");

      if (!enabledPin) return;

      _pinTimer?.Dispose();
      _pinTimer = new SOLNOTECTimer(_pinTimeout, false, false);
      _pinTimer.onTimedout += onPinTimeout;

    }

    #endregion






    #region Events

    /// <summary>
    /// The Enabled key guard makes repeat calls no-ops. establishEnableDisableState and the enable
    /// and disable handlers need both events to exist.
    /// </summary>
    public void establishEventsEnableDisable(string description = "Extension")
    {
      onConsole("CPLLCSDKExtension::establishEventEnableDisable");

      if (Events.ContainsKey("Enabled")) return;

      Events["Enabled"] = new SOLNOTECEvent(this, "Enabled", $"{description} Enabled", true);
      Events["Disabled"] = new SOLNOTECEvent(this, "Disabled", $"{description} Disabled", true);
    }


    #endregion

    #region Configuration

    /// <summary>
    /// The flags are reset before the Login check, so the Login step also marks the entity as
    /// initializing, then returns null (no errors) without reading values. An exception is logged,
    /// and any errors already collected in eDict are still returned.
    /// </summary>
    protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
    {
      onConsole($"CPLLCSDKExtension::ApplyConfigurationItems ... {stepId} {action} ");

      eDict = new Dictionary<string, string>();
      initializing = true;
      isInitialized = false;


      if (stepId == "Login") return null;


      try
      {
        nd.Update(values);

        if (Properties.ContainsKey("Html"))
        {
          // The layout flags are re-read, and the HTML rebuilt, only when at least one of the five
          // layout attributes changed in this update.
          if (Attributes["OnRoom"].Changed || Attributes["OnHome"].Changed || Attributes["OnClick"].Changed || Attributes["OnlyFeedback"].Changed || Attributes["OnlyTile"].Changed)
          {
            _onHome = nd.getBool("OnHome");
            _onRoom = nd.getBool("OnRoom");
            _onClick = nd.getBool("OnClick");
            _onlyFeedback = nd.getBool("OnlyFeedback");
            _onlyTile = nd.getBool("OnlyTile");

            updateUiDefinition();
          }

          // The pin state is reset only inside the Html branch. Without Html, enabledPin and
          // currentPin keep their previous values.
          enabledPin = false;
          currentPin = string.Empty;
          _pinAuthorized = false;

          if (Attributes.ContainsKey("PinCode"))
          {
            // A non-empty OverridePinCode takes precedence. For example, an empty override with
            // PinCode "1234" gives currentPin "1234" and enabledPin true, so pin entry and check
            // are shown and the controls are hidden.
            currentPin = nd.getString("OverridePinCode");
            if (string.IsNullOrEmpty(currentPin)) currentPin = nd.getString("PinCode");

            enabledPin = !string.IsNullOrEmpty(currentPin);

            displaySection(enabledPin, enabledPin, false, !enabledPin);
          }
        }

        isEnabled = true;
        // IsEnabled defaults to true when that attribute is absent.
        if (Attributes.ContainsKey("IsEnabled")) isEnabled = nd.getBool("IsEnabled");

        // Disposing the timer stops a timeout left from before reconfiguration, which would
        // otherwise hide the controls again.
        _pinTimer?.Dispose();

        onConsole($"CPLLCSDKExtension::ApplyConfigurationItems ... isEnabled = {isEnabled} enabledPin = {enabledPin}");

        // This call runs even without Html, so onUpdate is reached on every successful apply.
        displaySection(enabledPin, enabledPin, false, !enabledPin);

        return handleApplyConfigurationItemsReturn();
      }
      catch (Exception ex)
      {
        onException($"CPLLCSDKExtension::ApplyConfigurationItems", ex);
      }

      return handleApplyConfigurationItemsReturn();

    }



    /// <summary>
    /// No errors gives null. Otherwise the whole dictionary is returned with the first value in
    /// enumeration order as the message; for example, a single entry with the value "Invalid" gives
    /// the message "Invalid".
    /// </summary>
    public ConfigurationItemErrors handleApplyConfigurationItemsReturn()
    {
      onConsole($"CPLLCSDKExtension::handleApplyConfigurationItems Return ... eDict.Length = {eDict.Count}");

      if (eDict.Count <= 0) return null;
      return new ConfigurationItemErrors(eDict, eDict.Values.ToList()[0]);

    }

    /// <summary>
    /// This needs establishEventsEnableDisable to have run, because indexing a missing event key
    /// throws.
    /// </summary>
    public void establishEnableDisableState()
    {
      isEnabled = nd.getBool("IsEnabled");
      if (isEnabled) Events["Enabled"].Trigger();
      else Events["Disabled"].Trigger();
    }

    /// <summary>
    /// OnClick and OnlyTile are restored from configuration, while OnHome and OnRoom keep their
    /// last values.
    /// </summary>
    public void enableUIDefinition()
    {
      if (!Properties.ContainsKey("Html")) return;

      _onClick = nd.getBool("OnClick");
      _onlyTile = nd.getBool("OnlyTile");
      updateUiDefinition();
    }

    /// <summary>
    /// Forcing tile-only with no click limits the layout; onError and the disable handler use this.
    /// </summary>
    public void disableUIDefinition()
    {
      if (!Properties.ContainsKey("Html")) return;

      _onClick = false;
      _onlyTile = true;
      updateUiDefinition();
    }


    /// <summary>
    /// The template is read from Definitions\{Device.ui}.html under the driver data directory, and
    /// a missing file leaves Html unchanged. For example, with _onlyTile true and _onClick false,
    /// the PSWITCHSTART marker is removed and the PBUTTONSTART marker stays, because its removal
    /// needs both flags false.
    /// </summary>
    public void updateUiDefinition()
    {
      try
      {
        string path = $@"{Args.DriverDataDirectoryPath}\Definitions\{Device.ui}.html";

        onConsole($"CPLLCSDKExtension::updateUiDefinition ... {_onClick} {_onHome} {_onRoom} {path}");

        if (!System.IO.File.Exists(path)) return;

        string htmlContent = System.IO.File.ReadAllText(path);

        string otContent = _onlyTile ? htmlContent.Replace("<!-- PSWITCHSTART -->", string.Empty) : htmlContent;
        string pbContent = !_onClick && !_onlyTile ? otContent.Replace("<!-- PBUTTONSTART -->", string.Empty) : otContent;
        string hContent = _onHome ? pbContent.Replace("STATUS ICON", "Status") : pbContent;
        // OnRoom swaps the fixed room-name text for an element bound to %roomName%.
        string rContent = _onRoom ? hContent.Replace("<div class=\"room-name\">ROOM NAME</div>", "<div class=\"room-name\"><div Text=\"%roomName%\"></div></div>") : hContent;


        ((SOLNOTECProperty<string>)Properties["Html"]).Value = rContent;
      }
      catch (Exception ex)
      {
        onException("CPLLCSDKExtension::updateUiDefinition", ex);
      }
    }


    /// <summary>
    /// The result is true while an error is flagged, during initialization, or while unlicensed.
    /// </summary>
    public virtual bool doNotUpdate() { onConsole($"CPLLCSDKExtension::doNotUpdate ... hasError = {_hasError} initializing = {initializing} isLicensed = {isLicensed}"); return _hasError || initializing || !isLicensed; }

    #endregion Configuration

    #region Main Function Block

    public virtual void onConsole(string message) { }

    /// <summary>
    /// Only the fields change here; setSections writes them to the properties.
    /// </summary>
    public virtual void displaySection(bool pin, bool check, bool save, bool controls)
    {
      onConsole($"CPLLCSDKExtension::displaySection ... ({pin} / {check} / {save} / {controls})");

      showPin = pin;
      showCheck = check;
      showSave = save;
      showControls = controls;
      onUpdate();
    }

    public void setSections()
    {
      onConsole($"CPLLCSDKExtension::setSections ... ({showPin} / {showCheck} / {showSave} / {showControls})");

      ((SOLNOTECProperty<bool>)Properties["ShowPin"]).Value = showPin;
      ((SOLNOTECProperty<bool>)Properties["ShowCheck"]).Value = showCheck;
      ((SOLNOTECProperty<bool>)Properties["ShowSave"]).Value = showSave;
      ((SOLNOTECProperty<bool>)Properties["ShowControls"]).Value = showControls;
    }

    public void clearSections()
    {
      onConsole($"CPLLCSDKExtension::setSections ... ({showPin} / {showCheck} / {showSave} / {showControls})");

      ((SOLNOTECProperty<bool>)Properties["ShowPin"]).Value = false;
      ((SOLNOTECProperty<bool>)Properties["ShowCheck"]).Value = false;
      ((SOLNOTECProperty<bool>)Properties["ShowSave"]).Value = false;
      ((SOLNOTECProperty<bool>)Properties["ShowControls"]).Value = false;
    }


    /// <summary>
    /// onError is called with hasError false, so the message is shown and the UI limited without
    /// setting _hasError, and a later real error can still replace it.
    /// </summary>
    public virtual void onBegin()
    {
      onConsole("CPLLCSDKExtension::onBegin");
      initializing = true;

      onError("Logging in ... Please wait.", "icShield", false);
    }
    public virtual void onEnd() { onEnd(false); }
    /// <summary>
    /// reset clears _hasError so onError can display again. Leaving isInitialized false makes the
    /// following onUpdate call onInitialize.
    /// </summary>
    public virtual void onEnd(bool reset)
    {
      onConsole($"CPLLCSDKExtension::onEnd ({reset})");

      if (reset) _hasError = false;

      initializing = false;
      isInitialized = false;
      onUpdate();
    }

    /// <summary>
    /// The message goes to the framed log lines, and the full exception goes to ErrorLog.Exception.
    /// </summary>
    public virtual void onException(string area, Exception ex)
    {
      onErrorLog($"{area} :: {ex.Message}");
      ErrorLog.Exception(area, ex);
    }

    /// <summary>
    /// The UI is restored first, and then onEnd(true) clears any licensing error.
    /// </summary>
    public virtual void onIsLicensed()
    {
      enableUIDefinition();
      onEnd(true);
    }

    /// <summary>
    /// These licensing errors set _hasError, so later onError calls are ignored and doNotUpdate
    /// stays true until onEnd(true).
    /// </summary>
    public virtual void onLicenseExpired()
    {
      onError("Licensing Compliancy Error", "icAlertRegular", true);
    }

    public virtual void onInvalidLogin()
    {
      onError("Wrong Licensing Login", "icAlertRegular", true);
    }

    public virtual void onInvalidURL()
    {
      onError("Invalid Licensing URL", "icAlertRegular", true);
    }

    public virtual void onDuplicatePort()
    {
      onError("Duplicate Licensing Route Error", "icAlertRegular", true);
    }


    public bool _hasError { get; set; }

    /// <summary>
    /// Only the first flagged error is shown. The three header writes are grouped in one batched
    /// update, and the header text is cleared so only the error message shows.
    /// </summary>
    public virtual void onError(string message, string icon = "icAlertRegular", bool hasError = true)
    {
      onConsole($"CPLLCSDKExtension::onError ({message} / {icon} / {hasError} / {Properties.ContainsKey("Html")})");

      if (_hasError) return;
      _hasError = hasError;

      if (!Properties.ContainsKey("Html")) return;

      using (PropertyChangeTracker.StartBatchedUpdate(false))
      {
        ((SOLNOTECProperty<string>)Properties["HeaderIcon"]).Value = icon;
        ((SOLNOTECProperty<string>)Properties["HeaderText"]).Value = string.Empty;
        ((SOLNOTECProperty<string>)Properties["HeaderError"]).Value = message;
      }

      disableUIDefinition();
    }

    /// <summary>
    /// ErrorLog always receives the message, and the console copy is sent only when isTesting is
    /// set.
    /// </summary>
    public void onErrorLog(string message)
    {
      ErrorLog.Error($"CPLLCSDKExtension::onError [{_module}] ==========================");
      ErrorLog.Error($"CPLLCSDKExtension::onError [{_module}] {message}");
      ErrorLog.Error($"CPLLCSDKExtension::onError [{_module}] ==========================");

      if (!isTesting) return;

      onConsole($"CPLLCSDKExtension::onError [{_module}] ==========================");
      onConsole($"CPLLCSDKExtension::onError [{_module}] {message}");
      onConsole($"CPLLCSDKExtension::onError [{_module}] ==========================");
    }

    public virtual void onClear(string message) { }

    public virtual void onInitialize() { }

    /// <summary>
    /// Until isInitialized becomes true, every update calls onInitialize again.
    /// </summary>
    public virtual void onUpdate()
    {
      onConsole($"CPLLCSDKExtension::onUpdate ... isInitialized = {isInitialized}");

      if (!isInitialized) onInitialize();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// The handler is ignored unless the entity is licensed and currently disabled. It raises
    /// Enabled, then stores IsEnabled through the helper and the configuration controller before
    /// restoring the UI.
    /// </summary>
    private void onEnableExecuted(string action, IDictionary<string, DriverEntityValue> args)
    {
      if (!isLicensed || isEnabled) return;

      isEnabled = true;

      Events["Enabled"].Trigger();

      nd.updateSaveState(isEnabled);
      CPLLCIO.SaveValue(ConfigurationController, "IsEnabled", $"{isEnabled}");

      enableUIDefinition();

      onUpdate();
    }
    /// <summary>
    /// The handler is ignored unless the entity is licensed and currently enabled. It raises
    /// Disabled and updates the helper's saved state before limiting the UI.
    /// </summary>
    private void onDisableExecuted(string action, IDictionary<string, DriverEntityValue> args)
    {
      if (!isLicensed || !isEnabled) return;

      isEnabled = false;

      Events["Disabled"].Trigger();

      nd.updateSaveState(isEnabled);
      disableUIDefinition();

      onUpdate();
    }

    /// <summary>
    /// Clears the typed digits and shows the pin and save sections, so a new pin can be typed and
    /// saved.
    /// </summary>
    private void onCancelExecuted(string action, IDictionary<string, DriverEntityValue> args)
    {
      onConsole("CPLLCSDKExtension::onExecuted2 ... canceling");

      pinCode = string.Empty;
      ((SOLNOTECProperty<string>)Properties["PinCode"]).Value = pinCode;

      displaySection(true, false, true, false);

      timerStart();
    }
    /// <summary>
    /// The comparison ignores case using the current culture. On a mismatch the handler returns and
    /// keeps the typed digits; on a match it authorizes, clears them and shows the controls.
    /// </summary>
    private void onSubmitPinCodeExecuted(string action, IDictionary<string, DriverEntityValue> args)
    {
      onConsole("CPLLCSDKExtension::onExecuted3 ... submitting");

      if (!(string.Equals(pinCode, currentPin, StringComparison.CurrentCultureIgnoreCase))) return;

      _pinAuthorized = true;
      pinCode = string.Empty;
      ((SOLNOTECProperty<string>)Properties["PinCode"]).Value = pinCode;

      displaySection(false, false, false, true);

      timerStart();
    }
    /// <summary>
    /// Authorization is revoked and pin entry with check is shown again.
    /// </summary>
    private void onAuthorizePinCodeExecuted(string action, IDictionary<string, DriverEntityValue> args)
    {
      onConsole("CPLLCSDKExtension::onExecuted4 ... authorizing");
      _pinAuthorized = false;
      pinCode = string.Empty;
      ((SOLNOTECProperty<string>)Properties["PinCode"]).Value = pinCode;

      displaySection(true, true, false, false);

      timerStart();
    }

    /// <summary>
    /// Saving needs the save section to be visible, and while a pin is active it also needs prior
    /// authorization. The typed digits, even if empty, become the stored override and the new
    /// currentPin.
    /// </summary>
    private void onShowSaveExecuted(string action, IDictionary<string, DriverEntityValue> args)
    {
      onConsole("CPLLCSDKExtension::onExecuted5 ... save");

      if (!showSave) return;
      if (enabledPin && !string.IsNullOrEmpty(currentPin) && !_pinAuthorized) return;

      CPLLCIO.SaveValue(ConfigurationController, "OverridePinCode", pinCode);

      _pinAuthorized = true;

      currentPin = pinCode;
      pinCode = string.Empty;

      nd.updateSavePinCode(currentPin);

      ((SOLNOTECProperty<string>)Properties["PinCode"]).Value = pinCode;

      displaySection(false, false, false, true);

      timerStart();
    }

    /// <summary>
    /// On timeout, authorization is revoked, the display returns to pin entry and check, and the
    /// timer is released.
    /// </summary>
    private void onPinTimeout()
    {
      _pinAuthorized = false;
      displaySection(true, true, false, false);
      _pinTimer?.Dispose();
    }


    /// <summary>
    /// The value 10 clears the digits, 11 deletes the last digit, and any other value is appended
    /// as decimal text. For example, "12" plus 3 gives "123", then 11 gives "12", then 10 gives "".
    /// A missing ButtonDown throws, and the exception is caught and logged.
    /// </summary>
    private void onButtonExecuted(string action, IDictionary<string, DriverEntityValue> args)
    {
      try
      {
        long value = args["ButtonDown"].GetValue<long>();
        onConsole($"CPLLCSDKExtension::OnExecuted6 ... {value} ... isLicensed = {isLicensed}");
        if (!isLicensed) return;

        if (value == 10) pinCode = string.Empty;
        else if (value == 11) pinCode = string.IsNullOrEmpty(pinCode) ? string.Empty : pinCode.Substring(0, pinCode.Length - 1);
        else pinCode += $"{value}";

        ((SOLNOTECProperty<string>)Properties["PinCode"]).Value = pinCode;

      }
      catch (Exception ex)
      {
        onException("CPLLCSDKExtension::OnExecuted6 ", ex);
      }
    }


    #endregion


  }
}
