/*
 * Presents a three-state HVAC tile (off, cool, heat) and pushes its icon and status text through
 * two string properties. UI commands and programmable operations call the same mode methods. Each
 * mode method updates the properties, saves isOn and isHeating as settings, commits, and raises
 * the matching programmable events. Initialize creates the protocol that relays the license key
 * and visibility attributes here, so those attributes reach this class only after it has run.
 * Connect restores the last saved mode, and GetUiDefinition rewrites the home-page flag when
 * visibility is set.
 */
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.License;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using SOLNOTEC.Extensions.Helper;

namespace SOLNOTEC.UITiles {
  public class UITileHVAC : AExtensionDevice, ICloudConnected, ISerial, IDisposable {
    private const string _desc = "uihvac";
    private bool _isVisible { get; set; }
    private readonly Dictionary<string, IPropertyValue> _properties =
      new Dictionary<string, IPropertyValue>();
    private readonly AttributeValues _values = new AttributeValues();
    /// <summary>
    /// Created during field initialization, so it already exists when the constructor subscribes to
    /// its events.
    /// </summary>
    private LicenseKey _license {
      get;
      set;
    } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
    private bool _isDebugging { get; set; } = false;

    /// <summary>
    /// Connect refreshes these from saved settings; until then they keep these defaults, and
    /// DoCommand's debug line shows them.
    /// </summary>
    private bool _isOn { get; set; } = true;
    private bool _isHeating { get; set; } = false;

    public UITileHVAC() {
      // Exceptions are printed and swallowed, so construction completes even if a later step
      // fails.
      try {
        handleConsole("CONSTRUCTOR");

        _license.onLicenseExpired += handleLicenseExpired;
        _license.onDebugChanged += handleLicenseDebug;
        _license.onCommand += handleLicenseCommand;

        _isDebugging = _license.isDebugging;

        // These entries mirror the user attributes; autoClose is stored here but no user attribute
        // is registered for it in this constructor.
        _values.Add("licenseKey", "");
        _values.Add("autoClose", (ushort)600);
        _values.Add("isVisible", false);
        AddUserAttribute(UserAttributeType.Property, "licenseKey", "Enter License Key", "License key for this processor", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, "");
        AddUserAttribute(UserAttributeType.Property, "isVisible", "Show in Home Screen", "Checked to show on Home screen", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.Boolean, "false");

        // Both properties start empty and are filled by the mode methods or by the license-expired
        // handler.
        _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
        _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
      } catch (Exception ex) {
        CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + ex.Message);
        CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + ex.StackTrace);
      }
    }
    /// <summary>
    /// Lets the license object switch console tracing on or off at run time.
    /// </summary>
    private void handleLicenseDebug(bool state) {
      handleConsole($"handleLicenseDebug {state}");
      _isDebugging = state;
    }

    private void handleLicenseCommand(string[] command) {

    }
    /// <summary>
    /// Unrecognized command names fall through the switch, and the result is Success in every case,
    /// even after a caught exception.
    /// </summary>
    protected override IOperationResult DoCommand(string command, string[] parameters) {
      handleConsole($"DoCommand {command} HVAC:{_isHeating}\tO:{_isOn}\tL:{_license.isLicensed}");
      try {
        switch ( command ) {
          case "off":
            HVACOff();
            break;
          case "cool":
            HVACCool();
            break;
          case "heat":
            HVACHeat();
            break;
        }
      } catch (Exception ex) {
        CrestronConsole.PrintLine("DOCommand Exception " + ex.Message);
      }
      return new OperationResult(OperationResultCode.Success);
    }

    /// <summary>
    /// Property writes from the UI are acknowledged without changing any state.
    /// </summary>
    protected override IOperationResult SetDriverPropertyValue<T>(
      string propertyKey,
      T value) => new OperationResult(OperationResultCode.Success);

    protected override IOperationResult SetDriverPropertyValue<T>(
      string objectId,
      string propertyKey,
      T value) => new OperationResult(OperationResultCode.Success);

    #region Events
    #region HVAC Main
    [ProgrammableEvent("HVAC Turned Off")]
    public event Action HVACTurnedOff;
    #endregion

    [ProgrammableEvent("HVAC Cooling On")]
    public event Action HVACCoolOn;
    [ProgrammableEvent("HVAC Cooling Off")]
    public event Action HVACCoolOff;

    [ProgrammableEvent("HVAC Heating On")]
    public event Action HVACHeatOn;
    [ProgrammableEvent("HVAC Heating Off")]
    public event Action HVACHeatOff;
    #endregion

    #region Programmable Operations
    [ProgrammableOperation("HVAC Off")]
    public void HVACOff() {
      // Leaves isHeating as saved, so a later Connect restores the last mode and then switches off
      // again; both Off events fire regardless of which mode was active.
      handleConsole("HVAC Off");
      ((PropertyValue<string>)_properties["mainIcon"]).Value = "icPowerDisabled";
      ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Off";
      SaveSetting("isOn", false);
      // Commit runs after both property writes and the saved settings, before any event is raised.
      Commit();

      HVACTurnedOff?.Invoke();
      HVACHeatOff?.Invoke();
      HVACCoolOff?.Invoke();
    }

    [ProgrammableOperation("HVAC Cool")]
    public void HVACCool() {
      handleConsole("HVAC Cool");
      ((PropertyValue<string>)_properties["mainIcon"]).Value = "icCoolingRegular";
      ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Cooling";
      // Also saves isOn as true, so choosing a mode switches the unit back on.
      SaveSetting("isHeating", false);
      SaveSetting("isOn", true);
      Commit();

      HVACHeatOff?.Invoke();
      HVACCoolOn?.Invoke();
    }
    [ProgrammableOperation("HVAC Heat")]
    public void HVACHeat() {
      handleConsole("HVAC Heat");
      ((PropertyValue<string>)_properties["mainIcon"]).Value = "icHeatingRegular";
      ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Heating";
      SaveSetting("isHeating", true);
      SaveSetting("isOn", true);
      Commit();

      HVACCoolOff?.Invoke();
      HVACHeatOn?.Invoke();
    }
    #endregion

    #region IExtension Methods
    public void Initialize() {
      try {
        handleConsole("*** INITIALIZE");
        // The protocol is built on the no-op transport and serves only to relay user attribute
        // changes to the handlers below.
        ConnectionTransport = new Transport();
        DeviceProtocol = new Protocol(ConnectionTransport, 0x01);
        DeviceProtocol.Initialize(DriverData);
        ((Protocol)DeviceProtocol).onStringChanged += handleLicenseKey;
        ((Protocol)DeviceProtocol).onBoolChanged += handleIsVisible;
        ((Protocol)DeviceProtocol).onUShortChanged += _values.handleUShortAttribute;
      } catch (Exception ex) {
        CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + ex.Message + "]");
        CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + ex.StackTrace + "]");
      }
    }
    /// <summary>
    /// Ignores the key argument, so any string attribute is passed to the license.
    /// </summary>
    private void handleLicenseKey(string key, string value) {
      _license.Link(value);
    }
    /// <summary>
    /// Affects only the next GetUiDefinition call; the isVisible entry in _values is not updated
    /// here.
    /// </summary>
    private void handleIsVisible(string key, bool value) {
      _isVisible = value;
    }
    public override void Connect() {
      handleConsole("*** CONNECT");
      try {
        Connected = true;

        _isHeating = establishBool("isHeating", false);
        // Read before the mode runs, since HVACHeat/HVACCool save isOn as true.
        _isOn = establishBool("isOn", true);

        // Example: with isHeating saved as true and isOn as false, HVACHeat runs first and saves
        // isOn as true, then HVACOff saves it as false again and leaves the off icon showing.
        if ( _isHeating )
          HVACHeat();
        else
          HVACCool();

        if ( !_isOn ) HVACOff();
      } catch (Exception ex) {
        CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + ex.Message + "]");
        CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + ex.StackTrace + "]");
      }
    }
    /// <summary>
    /// Returns the saved setting when there is one; otherwise it stores the default and returns it,
    /// so the next Connect finds it. A saved value of another type makes the cast throw, and
    /// Connect catches that.
    /// </summary>
    private bool establishBool(string key, bool original) {
      bool setting = false;
      object result = GetSetting(key);
      if ( result != null ) {
        setting = (bool)result;
      } else {
        setting = original;
        SaveSetting(key, setting);
      }
      return setting;
    }
    #endregion

    #region License
    /// <summary>
    /// Replaces the tile's icon and status; the next mode operation overwrites them again.
    /// </summary>
    private void handleLicenseExpired() {
      ((PropertyValue<string>)_properties["mainIcon"]).Value = "icRemoteButtonRed";
      ((PropertyValue<string>)_properties["mainStatus"]).Value = "License Expired";
      Commit();
    }
    #endregion

    /// <summary>
    /// Prints only while the license reports debugging.
    /// </summary>
    private void handleConsole(string line) {
      if ( _isDebugging ) CrestronConsole.PrintLine(line);
    }

    /// <summary>
    /// Reads UiDefinition.xml from the given folder on every call. If the file cannot be read, it
    /// returns an empty string.
    /// </summary>
    protected override string GetUiDefinition(string uiFolderPath) {
      try {
        string path = uiFolderPath + "/UiDefinition.xml";
        handleConsole($"getUIDefinition {_isVisible}:{path}");
        var uiDefFile = File.ReadAllText(path);

        // When the tile is not visible, the file is returned unchanged.
        if ( !_isVisible ) return uiDefFile;

        // Replace matches only this exact quoting and spacing; a definition written any other way
        // comes back unchanged.
        string newSnippet = uiDefFile.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"");
        handleConsole(newSnippet ?? "");

        return newSnippet;
      } catch (Exception ex) {
        CrestronConsole.PrintLine("getUIDefinition Exception " + ex.Message);
        return "";
      }
    }
  }
}
