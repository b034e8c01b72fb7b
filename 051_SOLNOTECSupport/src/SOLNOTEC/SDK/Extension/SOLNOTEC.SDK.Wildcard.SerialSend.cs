/*
 * Implements a driver extension with ten command slots, each configured as the text "label | icon
 * | payload". Configured slots become actions and feedback events; running one sends its decoded
 * payload over Transport and shows its label as the handheld text. The constructor creates the
 * slots, declares the configuration items and creates the properties. ApplyConfigurationItems
 * reads the entered values, parses every slot, then rebuilds the actions, the events and the
 * definition in that order. onInitialize and onUpdate write the parsed state into the properties.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension {
  public class Extension : CPLLCSDKExtension {
    #region Constructor
    /// <summary>
    /// baseDevice is static, so it is already set when it is passed to the base constructor.
    /// </summary>
    public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
      : base(args, resources, baseDevice) {
      try {
        // initialize commands
        Commands = new List<Commands>();
        // Slots are numbered 1 to MAX_COMMANDS and start hidden and error-free; establishCommand
        // and sendCommand find them by this Index.
        for (int i = 1; i < (MAX_COMMANDS + 1); i++)
          Commands.Add(new Commands() { Index = i, Display = false, Error = false });

        // initialize
        establishExtension();
        establishSmartGraphics();
      } catch (Exception ex) {
        onException("Extension.Extension", ex);
      }
    }
    #endregion

    #region Overrides
    protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) {
      try {
        onConsole(string.Format("Extension.ApplyConfigurationItems:action:{0}", action));

        // Test runs are acknowledged without reading any values; every step's values are read, so
        // the serial step sets the channel and the device step's buttons are parsed.
        if (action == DataDrivenConfigurationController.ApplyConfigurationAction.Test) return null;

        // The value the base call returns is not used. The method's result comes from
        // handleApplyConfigurationItemsReturn at the end, even after an exception.
        base.ApplyConfigurationItems(action, stepId, values);
        // Values are read only while eDict is empty; otherwise only the closing return runs.
        if (eDict.Count == 0) {
          // filling in Entries of Properties with new Attributes (values)
          URL = nd.getString(ATT_URL);
          // Pair becomes the main status text when no slot has an error.
          Pair = nd.getString(ATT_PAIR);

          // other job
          if (Attributes[ATT_CHANNEL_ID].Changed || stepId == STEP_PAIR)
            Transport.SetChannelId(nd.getString(ATT_CHANNEL_ID));

          // Slot n reads the item keyed "Icon n", the same key establishExtension declared for
          // that slot.
          for (int i = 1; i < (MAX_COMMANDS + 1); i++) {
            string parameters = nd.getString(string.Format(FORMAT_COMMAND_ICONS, i));
            establishCommand(i, parameters);
          }

          // doing other job after all fill in done
          establishActions();
          establishEvents();
          establishEnableDisableState();
          RaiseDefinitionChangedEvent();
          onEnd();
          // This flag is cleared only when the whole pass succeeds; an exception before this line
          // leaves it true.
          pendingConfiguration = false;
        }
      } catch (Exception ex) {
        onException("Extension.applyConfigurationItems", ex);
      }
      return handleApplyConfigurationItemsReturn();
    }

    public override void onClear(string message) {
      ((SOLNOTECProperty<string>)Properties[PROP_ERROR]).Value = message;
    }

    public override void onInitialize() {
      onConsole(string.Format("Extension.onInitialize hasError:{0}, initializing:{1}, isLicensed:{2}",
        _hasError, initializing, isLicensed));

      // Nothing is written while an error, an initialization in progress or a missing license is
      // flagged, and isInitialized is not set.
      if (_hasError || initializing || !isLicensed) return;

      // A single faulty slot is enough to replace the Pair text in the main status with the error
      // text.
      bool errors = Commands.Any(c => c.Error == true);
      using (PropertyChangeTracker.StartBatchedUpdate(false)) {
        ((SOLNOTECProperty<string>)Properties[PROP_STATUS]).Value = errors ? SOLNOTECTextConstant.WildcardCommandError : Pair;
        ((SOLNOTECProperty<string>)Properties[PROP_URL]).Value = URL;
        ((SOLNOTECProperty<string>)Properties[PROP_RESULT]).Value = string.Empty;
        ((SOLNOTECProperty<string>)Properties[PROP_HANDHELD]).Value = string.Empty;
        // A faulty slot shows the error text in place of its icon, while its label and display
        // flag are still written.
        foreach (var command in Commands) {
          ((SOLNOTECProperty<string>)Properties[string.Format(FORMAT_PROP_ICON, command.Index)]).Value = command.Error ? SOLNOTECTextConstant.WildcardCommandError : command.Icon;
          ((SOLNOTECProperty<string>)Properties[string.Format(FORMAT_PROP_TEXT, command.Index)]).Value = command.Command;
          ((SOLNOTECProperty<bool>)Properties[string.Format(FORMAT_PROP_DISPLAY, command.Index)]).Value = command.Display;
        }
      }
      // isInitialized is set only after every property has been written; onUpdate checks it to run
      // this method first.
      isInitialized = true;
    }

    public override void onUpdate() {
      onConsole(string.Format("Extension.onUpdate hasError:{0}, initializing:{1}, islicensed:{2}, isEnabled:{3}, smartGraphicsTouchpanelInUse:{4}",
        _hasError, initializing, isLicensed, isEnabled, smartGraphicsTouchpanelInUse));

      if (_hasError || initializing || !isLicensed) return;

      // When disabled, result and handheld show the disabled texts; when enabled, result is
      // cleared and handheld shows the label of the last command sent.
      if(!isInitialized) onInitialize();
      ((SOLNOTECProperty<string>)Properties[PROP_RESULT]).Value = (!isEnabled) ? SOLNOTECTextConstant.WildcardDisabled : string.Empty;
      ((SOLNOTECProperty<string>)Properties[PROP_HANDHELD]).Value = (!isEnabled) ? SOLNOTECTextConstant.WildcardHandheldDisabled : Handheld;
    }
    #endregion

    #region Extension
    void establishExtension() {
      try {
        // Items are declared between beginExtension and endExtension, and endExtension receives
        // ApplyConfigurationItems as the handler for the entered values.
        beginExtension(baseDevice);
        nd.establishSerial(9600, 8, 1, "None");
        nd.addStep(STEP_DEVICE);
        nd.addLM(baseDevice.URL);
        nd.addScreen(false, true, false);
        nd.addMissingUI(false, true, false, false, false); 
        nd.addString(ATT_URL, ATT_URL_NAME, ATT_URL_DESCRIPTION, ATT_URL_DEFAULT, true, false);
        nd.addString(ATT_PAIR, ATT_PAIR_NAME, ATT_PAIR_DESCRIPTION, ATT_PAIR_HOLDER, true, false);
        // One text item per slot, keyed "Icon n" and titled "Command n", with the format
        // placeholder passed in the description position.
        for (int i = 1; i < (MAX_COMMANDS + 1); i++)
          nd.addString(string.Format(FORMAT_COMMAND_ICONS, i), string.Format(FORMAT_COMMAND_DESC, i), ATT_COMMAND_HOLDER, string.Empty, false, false);
        nd.addCrestronIcons();
        nd.addSaveEnabled();
        endExtension(baseDevice, ApplyConfigurationItems);
      } catch (Exception ex) {
        onException("Extension.establishExtension", ex);
      }
    }

    void establishSmartGraphics() {
      try {
        onConsole("Extension.establishSmartGraphics");
        establishPropertiesMain();
        Properties[PROP_ERROR] = new SOLNOTECProperty<string>(this, PROP_ERROR);
        // The link, result and handheld texts onInitialize and onUpdate write.
        foreach (var key in new[] { PROP_URL, PROP_RESULT, PROP_HANDHELD })
          Properties[key] = new SOLNOTECProperty<string>(this, key);
        // Each slot gets three properties, icon n, text n and display n, which onInitialize fills
        // from the parsed slot.
        for (int i = 1; i < (MAX_COMMANDS + 1); i++) {
          Properties[string.Format(FORMAT_PROP_ICON, i)] = new SOLNOTECProperty<string>(this, string.Format(FORMAT_PROP_ICON, i));
          Properties[string.Format(FORMAT_PROP_TEXT, i)] = new SOLNOTECProperty<string>(this, string.Format(FORMAT_PROP_TEXT, i));
          Properties[string.Format(FORMAT_PROP_DISPLAY, i)] = new SOLNOTECProperty<bool>(this, string.Format(FORMAT_PROP_DISPLAY, i));
        }
      } catch (Exception ex) {
        onException("Extension.establishSmartGraphics", ex);
      }
    }
    #endregion

    #region Base Variables
    // STEP
    const string STEP_DEVICE = "Device";
    /// <summary>
    /// When the applied step is this one, the channel is set again even if the channel item has not
    /// changed.
    /// </summary>
    const string STEP_PAIR = "Pair";
    // The COM port item of the serial step (CPLLCIO.establishSerial).
    const string ATT_CHANNEL_ID = "_ChannelId_";
    /// <summary>
    /// The name under which the enable/disable actions and events are created.
    /// </summary>
    const string ATT_ENABLE_DISABLE = "Serial Send";

    // ENUMERATE (STEP)
    private static SOLNOTECBaseDevice baseDevice = new SOLNOTECBaseDevice() {
      debugPrefix = "WSR",
      Name = "WSR",
      licenseKey = "SOLNOTEC.SDK.Wildcard.SerialSend",
      ui = "serial",
      URL = "http://vendor.example/product/sdk-wildcard-serial-send/",
      isSerial = true,
      isExtension = true
    };
    #endregion

    #region String
    // STRING
    const string ATT_URL = "URL";
    const string ATT_URL_NAME = "URL";
    const string ATT_URL_DESCRIPTION = "Reference URL for more details";
    const string ATT_URL_DEFAULT = "http://www.vendor.example/support";
    const string ATT_PAIR = "CommandIP";
    const string ATT_PAIR_NAME = "Command IP";
    const string ATT_PAIR_DESCRIPTION = "Command Comm IP";
    const string ATT_PAIR_HOLDER = "IP:Port";

    // ENUMERATE (STRING)
    protected const int MAX_COMMANDS = 10;
    /// <summary>
    /// The same "Icon n" text names both a slot's configuration item and its icon action, so
    /// changing it renames both.
    /// </summary>
    protected const string FORMAT_COMMAND_ICONS = "Icon {0}";
    protected const string FORMAT_COMMAND_DESC = "Command {0}";

    // PROPERTIES (the status is the tile's main status), ACTIONS and EVENTS, one {0} for the slot
    const string PROP_ERROR = "error";
    const string PROP_STATUS = "mainStatus";
    const string PROP_URL = "url";
    const string PROP_RESULT = "result";
    const string PROP_HANDHELD = "handheld";
    const string FORMAT_PROP_ICON = "icon{0}";
    const string FORMAT_PROP_TEXT = "text{0}";
    const string FORMAT_PROP_DISPLAY = "display{0}";
    /// <summary>
    /// Names of the per-slot send action and feedback event, for example command3 and feedback3 for
    /// slot 3.
    /// </summary>
    const string FMT_BROADCAST_COMMAND = "command{0}";
    const string FMT_FEEDBACK_COMMAND = "feedback{0}";
    protected const string ATT_COMMAND_HOLDER = "Frame Command | Icon Name | Command<x0d> or \\x0d<x0d> (i.e. ?TerminalMessage[x5b04006627x5d]\\x0d<x0d>), separated with pipe symbols (' | ')";
    #endregion
    #region Action variables
    // CONTROLS
    bool smartGraphicsTouchpanelInUse;
    // META
    string Dealer;
    long Customer;
    string URL;
    string Pair;
    #endregion

    #region Action
    void establishActions() {
      onConsole("Extension.establishActions");
      establishActionsEnableDisable(ATT_ENABLE_DISABLE);
      foreach(var command in Commands) {
        // Both actions of every slot are removed first, so reconfiguring adds no duplicates and a
        // slot that is no longer displayed loses its actions.
        SOLNOTECAction.Remove(this, Actions, string.Format(FMT_BROADCAST_COMMAND, command.Index));
        SOLNOTECAction.Remove(this, Actions, string.Format(FORMAT_COMMAND_ICONS, command.Index));
        if(command.Display) {
          // Each handler captures the foreach variable of its own iteration, so the command3 and
          // Icon 3 actions both send slot 3.
          SOLNOTECAction.SQ(this, Actions, string.Format(FMT_BROADCAST_COMMAND, command.Index), command.Command).onExecuted += delegate (string name, IDictionary<string, DriverEntityValue> arguments) {
            sendCommand(command.Index);
          };
          SOLNOTECAction.UI(this, Actions, string.Format(FORMAT_COMMAND_ICONS, command.Index)).onExecuted += delegate (string name, IDictionary<string, DriverEntityValue> arguments) {
            sendCommand(command.Index);
          };
        }
      }
    }
    #endregion
    #region Command
    string Handheld
    {
      get { return handheld; }
      set { handheld = value; }
    }
    string handheld = string.Empty;

    /// <summary>
    /// Looks up the slot by index and returns quietly if none is found. The handheld text and its
    /// property change only after Transport.Send returns, so a failed send leaves them unchanged.
    /// </summary>
    void sendCommand(int command) {
      try {
        onConsole(string.Format("Extension.sendCommand: Command:({0})", command));
        var selected = Commands.Find(c => c.Index == command);
        if (selected == null) return;

        onConsole(string.Format("Extension.sendCommand: Find:{0}", selected));
        Transport.Send(selected.Payload);
        
        // handheld
        Handheld = selected.Command;
        ((SOLNOTECProperty<string>)Properties[PROP_HANDHELD]).Value = Handheld;
      } catch (Exception ex) {
        onException("Extension.createCommand", ex);
      }
    }
    #endregion

    #region Event
    void establishEvents() {
      onConsole("Extension.establishEvents");
      establishEventsEnableDisable(ATT_ENABLE_DISABLE);
      foreach(var command in Commands) {
        SOLNOTECEvent.Remove(this, Events, string.Format(FMT_FEEDBACK_COMMAND, command.Index));
        // Events exist only for displayed slots; a null label becomes an empty string in the
        // event.
        if (command.Display)
          Events[string.Format(FMT_FEEDBACK_COMMAND, command.Index)] = new SOLNOTECEvent(this, string.Format(FMT_FEEDBACK_COMMAND, command.Index), (command.Command == null) ? string.Empty : command.Command, true);
      }
    }
    #endregion

    #region Data variables
    List<Commands> Commands = new List<Commands>();
    bool pendingConfiguration = true;
    #endregion

    #region Configuration
    void establishCommand(int command, string values) {
      onConsole(string.Format("Extension.establishCommand:command:({0}) {1}", command, values));
      // Blank slot text returns here, so the slot keeps its previous label, icon, payload and
      // display flag.
      if (string.IsNullOrEmpty(values)) return;

      var ele = Commands.Find(c => c.Index == command);
      ele.Index = command;

      // The parts are trimmed, so the spaces around pipes as written in the placeholder stay out of
      // the label, icon and payload.
      var components = values.Split('|').Select(c => c.Trim()).ToArray();
      // Exactly three parts are needed: "Power | pwr | ON\x0d" gives the label "Power", the icon
      // "pwr" and a decoded payload, while a pipe inside the payload produces extra parts and an
      // error.
      if (components.Length == 3) {
        ele.Command = components[0];
        ele.Icon = components[1];
        // The payload has its \xHH escapes decoded, so "\x0d" becomes a carriage return; a bad
        // escape (no payload) marks the slot as an error.
        ele.Payload = SOLNOTECString.toString(components[2]);
        ele.Display = ele.Payload != null;
        ele.Error = ele.Payload == null;
      } else {
        // A wrong part count sets Error without clearing Display or the earlier label and payload.
        ele.Error = true;
        onConsole(string.Format("Extension.establishCommand, Parameter incomplete:({0})", ele));
      }
    }
    #endregion
  }
}
