/*
 * Wraps a Bond Bridge fireplace as an extension tile that the control system can drive from its UI
 * and from programming. User attributes supply the bridge address, token and device ID through
 * onStrings. Connect wires the device callbacks, restores the saved enabled state, flame level and
 * fan speed, and then links the device on a separate thread. Each UI command and programmable
 * operation is gated by license and enabled state, calls the device, then runs onUpdate to
 * republish tile properties and raises the matching event. onEnd writes the cached flame level and
 * fan speed back into the device model.
 */
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Devices;
using System;
using System.Threading;

namespace SOLNOTEC.Extensions
{
  /// <summary>
  /// The base constructor receives the three configuration constants below. Member names prefixed
  /// with underscore and lowercase (onConsole, _license, _isEnabled, _properties) come from
  /// SOLNOTECExtensionCloud.
  /// </summary>
  public class BondBridgeFireplaceExtension : SOLNOTECExtensionCloud
  {
    #region Overrides - BasicDriverExtensionDevice
    public BondBridgeFireplaceExtension() : base(ei, en, et)
    {
      // Attributes are registered before properties. Any failure is only logged, so the instance
      // is still created in a partly set up state.
      try
      {
        onConsole("Constructor");
        establishAttributes();
        establishProperties();
      }
      catch (Exception e) { onException("Constructor", e); }
    }
    #endregion

    #region Constants

    #region - Extension Configuration
    /// <summary>
    /// These constants are compile-time values, so the constructor's base call can use them even
    /// though they are declared further down the class.
    /// </summary>
    private const string en = "BondBridgeFireplace";
    private const string ei = "bbfp";
    private const bool et = false;
    #endregion

    #region - User Attributes
    /// <summary>
    /// Each label serves as both the display name and the description of its user attribute, except
    /// the device ID, which gets a shorter display name.
    /// </summary>
    private const string cIP = "Bond Bridge's IP Address";
    private const string cToken = "Bond Bridge's Local Token";
    private const string cDevice = "Bond Bridge's Device ID of the Device to control";
    #endregion

    #endregion

    #region Privates

    #region - Local Objects
    /// <summary>
    /// This single device model is created with the extension and kept for its lifetime. Connect
    /// and spinUp link it, and Disconnect unlinks it.
    /// </summary>
    private BondBridgeFirePlace _device { get; set; } = new BondBridgeFirePlace();
    private PropertyDefinition _flames { get; set; }
    private PropertyDefinition _fans { get; set; }
    /// <summary>
    /// Both caches default to 2, matching the Default(2) of the set operations. Connect overwrites
    /// them from saved settings, and onEnd pushes them back into the device.
    /// </summary>
    private ushort _fanSpeed { get; set; } = 2;
    private ushort _flameLevel { get; set; } = 2;
    #endregion

    #endregion

    #region Privates - Methods - User Attributes

    private void establishAttributes()
    {
      establishAttributesLicense("https://vendor.example/product/bond-bridge-fireplace/");
      establishAttributesScreen(false, true);
      establishAttributesPinCode("");
      establishAttributesClick(true);
      // Each attribute's default value comes from _fillIns, with an empty string when no parameter
      // exists. The keys given here are the ones onStrings later matches.
      AddUserAttribute((UserAttributeType)4, "httpAddress", cIP, cIP, true, (UserAttributeRequiredForConnectionType)2, (UserAttributeDataType)1, _fillIns.getParameter("ip", ""));
      AddUserAttribute((UserAttributeType)4, "localToken", cToken, cToken, true, (UserAttributeRequiredForConnectionType)2, (UserAttributeDataType)1, _fillIns.getParameter("token", ""));
      AddUserAttribute((UserAttributeType)4, "deviceId", "Bond Bridge's Device ID", cDevice, true, (UserAttributeRequiredForConnectionType)2, (UserAttributeDataType)1, _fillIns.getParameter("id", ""));
      _onClick = true;
      _onlyTile = false;
    }
    #endregion

    #region Privates - Methods - Properties

    private void establishProperties()
    {
      establishPropertiesMain();
      establishPropertiesPincode();
      // The tile's layout binds to these keys by name. onUpdate and onClear cast them back to the
      // same generic types, so a key's type must not change here alone.
      _properties["firecontrols"] = CreateProperty<bool>(new PropertyDefinition("firecontrols", "", DevicePropertyType.Boolean));
      _properties["firelevels"] = CreateProperty<bool>(new PropertyDefinition("firelevels", "", DevicePropertyType.Boolean));
      _properties["onFireIcon"] = CreateProperty<string>(new PropertyDefinition("onFireIcon", "", DevicePropertyType.String));
      _properties["offFireIcon"] = CreateProperty<string>(new PropertyDefinition("offFireIcon", "", DevicePropertyType.String));
      _properties["fancontrols"] = CreateProperty<bool>(new PropertyDefinition("fancontrols", "", DevicePropertyType.Boolean));
      _properties["fanspeeds"] = CreateProperty<bool>(new PropertyDefinition("fanspeeds", "", DevicePropertyType.Boolean));
      _properties["onFanIcon"] = CreateProperty<string>(new PropertyDefinition("onFanIcon", "", DevicePropertyType.String));
      _properties["offFanIcon"] = CreateProperty<string>(new PropertyDefinition("offFanIcon", "", DevicePropertyType.String));
      // The fanspeed definition is kept in _fans and published as a short. onUpdate fills it from
      // the device's fan speed, and SetDriverPropertyValue receives writes to it.
      _fans = new PropertyDefinition("fanspeed", "", DevicePropertyType.Int16, 1.0, 3.0, 1.0);
      _properties["fanspeed"] = CreateProperty<short>(_fans);
      _properties["lightcontrols"] = CreateProperty<bool>(new PropertyDefinition("lightcontrols", "", DevicePropertyType.Boolean));
      _properties["onLightIcon"] = CreateProperty<string>(new PropertyDefinition("onLightIcon", "", DevicePropertyType.String));
      _properties["offLightIcon"] = CreateProperty<string>(new PropertyDefinition("offLightIcon", "", DevicePropertyType.String));
    }
    #endregion

    #region Overrides - Device Operations & Events

    protected override IOperationResult DoCommand(string command, string[] parameters)
    {
      onConsole($"DoCommand {command} L:{_license.isLicensed}");
      try
      {
        // When a PIN is set, every command first goes through the PIN handler. Only a true result
        // lets the command through; otherwise the call returns Error and nothing runs.
        if (_enabledPin)
          if (!processUiInputsPinCode(command, parameters))
            return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");
        // Unknown commands fall through silently. Exceptions are logged rather than rethrown, so
        // apart from a PIN failure the caller receives Success.
        switch (command)
        {
          case "toggle": FireplaceToggle(); break;
          case "fpon": FireplaceOn(); break;
          case "fpoff": FireplaceOff(); break;
          case "fpup": FireplaceFlameIncrement(); break;
          case "fpdown": FireplaceFlameDecrement(); break;
          case "fanon": FireplaceFanOn(); break;
          case "fanoff": FireplaceFanOff(); break;
          case "lighton": FireplaceLightOn(); break;
          case "lightoff": FireplaceLightOff(); break;
        }
      }
      catch (Exception e) { onException("BondBridge Device DOCommand Exception", e); }
      return new OperationResult(OperationResultCode.Success);
    }

    protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
    {
      onConsole($"SDPV {propertyKey}:{value}");
      // Values are converted to Int16 and sent to the same setters used by programming, so the
      // license and enabled checks still apply. Other keys are ignored but still report Success.
      switch (propertyKey)
      {
        case "flamelevel":
          FireplaceSetFlame(Convert.ToInt16(value));
          break;
        case "fanspeed":
          FireplaceSetFan(Convert.ToInt16(value));
          break;
      }
      return new OperationResult(OperationResultCode.Success);
    }
    #endregion

    #region Overrides - Device Methods

    [ProgrammableOperation("Enable")]
    public void Enable()
    {
      onConsole($"Enable E:{_isEnabled} L:{_license.isLicensed}");
      // Returns early when unlicensed or already enabled, so repeated calls neither persist again
      // nor raise Enabled twice.
      if (!_license.isLicensed || _isEnabled) return;
      _isEnabled = true;
      SaveSetting("isEnabled", _isEnabled);
      // Shows only the controls section, with no keypad, and saves the flag before redrawing.
      displaySections(false, false, false, true);
      onUpdate();
      Enabled?.Invoke();
    }

    [ProgrammableOperation("Disable")]
    public void Disable()
    {
      onConsole($"Disable E:{_isEnabled} L:{_license.isLicensed}");
      if (!_license.isLicensed || !_isEnabled) return;
      _isEnabled = false;
      SaveSetting("isEnabled", _isEnabled);
      displaySections(false, false, false, false);
      onUpdate();
      Disabled?.Invoke();
    }

    [ProgrammableOperation("Fireplace Toggle")]
    public void FireplaceToggle()
    {
      onConsole($"Toggle E:{_isEnabled} L:{_license.isLicensed} FS:{_device.FirePlaceSpeed}");
      if (!_license.isLicensed || !_isEnabled) return;
      // Branches on the device's last known fire state and calls FireplaceOn or FireplaceOff, so
      // those methods' events fire as well.
      if (_device.FirePlaceState)
        FireplaceOff();
      else
        FireplaceOn();
    }

    [ProgrammableOperation("Fireplace On")]
    public void FireplaceOn()
    {
      onConsole($"On E:{_isEnabled} L:{_license.isLicensed}");
      // Every device operation below follows the same order: license and enabled guard, device
      // call, onUpdate, then the event when one exists.
      if (!_license.isLicensed || !_isEnabled) return;
      _device.turnFireplaceOn();
      onUpdate();
      FireplaceIsOn?.Invoke();
    }

    [ProgrammableOperation("Fireplace Off")]
    public void FireplaceOff()
    {
      onConsole($"Off E:{_isEnabled} L:{_license.isLicensed}");
      if (!_license.isLicensed || !_isEnabled) return;
      _device.turnFireplaceOff();
      onUpdate();
      FireplaceIsOff?.Invoke();
    }

    [ProgrammableOperation("Fireplace Set Flame")]
    public void FireplaceSetFlame([Display("Level"), Unit((Unit)0), Default(2), Min(1), Max(3)] int level)
    {
      onConsole($"Set Flame E:{_isEnabled} L:{_license.isLicensed} F:{_device.Flame}");
      if (!_license.isLicensed || !_isEnabled) return;
      // The level is saved before the switch. Only 1, 2 and 3 reach the device and the cache; for
      // example, 4 matches no case and leaves _flameLevel as it was.
      SaveSetting("flameLevel", level);
      switch (level)
      {
        case 1:
          _device.setLowFlame();
          break;
        case 2:
          _device.setMedFlame();
          break;
        case 3:
          _device.setHighFlame();
          break;
      }
      if (level >= 1 && level <= 3)
        _flameLevel = (ushort)level;
      onUpdate();
    }

    [ProgrammableOperation("Fireplace Flame Increment")]
    public void FireplaceFlameIncrement()
    {
      onConsole($"Flame Increment E:{_isEnabled} L:{_license.isLicensed} F:{_device.Flame}");
      if (!_license.isLicensed || !_isEnabled) return;
      // The step value is handed to the device unchanged. _flameLevel is not touched here, so the
      // next onEnd sets Flame back to the last level chosen with FireplaceSetFlame.
      _device.increaseFlame(10);
      onUpdate();
    }

    [ProgrammableOperation("Fireplace Flame Decrement")]
    public void FireplaceFlameDecrement()
    {
      onConsole($"Flame Decrement E:{_isEnabled} L:{_license.isLicensed} FS:{_device.Flame}");
      if (!_license.isLicensed || !_isEnabled) return;
      _device.decreaseFlame(10);
      onUpdate();
    }

    [ProgrammableOperation("Fireplace Fan On")]
    public void FireplaceFanOn()
    {
      onConsole($"Fan On E:{_isEnabled} L:{_license.isLicensed} F:{_device.FirePlaceFan}");
      if (!_license.isLicensed || !_isEnabled) return;
      _device.turnFireplaceFanOn();
      onUpdate();
      FireplaceFanIsOn?.Invoke();
    }

    [ProgrammableOperation("Fireplace Fan Off")]
    public void FireplaceFanOff()
    {
      onConsole($"Fan Off E:{_isEnabled} L:{_license.isLicensed} F:{_device.FirePlaceFan}");
      if (!_license.isLicensed || !_isEnabled) return;
      _device.turnFireplaceFanOff();
      onUpdate();
      FireplaceFanIsOff?.Invoke();
    }

    [ProgrammableOperation("Fireplace Set Fan Speed")]
    public void FireplaceSetFan([Display("Speed"), Unit((Unit)0), Default(2), Min(1), Max(3)] int speed)
    {
      onConsole($"Fan Speed S:{speed} E:{_isEnabled} L:{_license.isLicensed}");
      if (!_license.isLicensed || !_isEnabled) return;
      // Saved like the flame level, so Connect restores it.
      SaveSetting("fanSpeed", speed);
      // Mirrors FireplaceSetFlame: speed 3 calls setFanHigh and sets _fanSpeed to 3, while 0 or 4
      // call nothing and keep the previous cache.
      switch (speed)
      {
        case 1:
          _device.setFanLow();
          break;
        case 2:
          _device.setFanMed();
          break;
        case 3:
          _device.setFanHigh();
          break;
      }
      if (speed >= 1 && speed <= 3)
        _fanSpeed = (ushort)speed;
      onUpdate();
    }

    [ProgrammableOperation("Fireplace Fan Increment")]
    public void FireplaceFanIncrement()
    {
      onConsole($"Fan Increment E:{_isEnabled} L:{_license.isLicensed} FS:{_device.FirePlaceSpeed}");
      if (!_license.isLicensed || !_isEnabled) return;
      // Like the flame steps, this does not update _fanSpeed, so onEnd restores the cached speed
      // into FirePlaceSpeed.
      _device.increaseFireplaceFan();
      onUpdate();
    }

    [ProgrammableOperation("Fireplace Fan Decrement")]
    public void FireplaceFanDecrement()
    {
      onConsole($"Fan Decrement E:{_isEnabled} L:{_license.isLicensed} FS:{_device.FirePlaceSpeed}");
      if (!_license.isLicensed || !_isEnabled) return;
      _device.decreaseFireplaceFan();
      onUpdate();
    }

    [ProgrammableOperation("Fireplace Light On")]
    public void FireplaceLightOn()
    {
      onConsole($"Light On E:{_isEnabled} L:{_license.isLicensed} LI:{_device.LightState}");
      if (!_license.isLicensed || !_isEnabled) return;
      _device.turnFireplaceLightOn();
      onUpdate();
      FireplaceLightIsOn?.Invoke();
    }

    [ProgrammableOperation("Fireplace Light Off")]
    public void FireplaceLightOff()
    {
      onConsole($"Light Off E:{_isEnabled} L:{_license.isLicensed} LI:{_device.LightState}");
      if (!_license.isLicensed || !_isEnabled) return;
      _device.turnFireplaceLightOff();
      onUpdate();
      FireplaceLightIsOff?.Invoke();
    }
    #endregion

    #region Programmable Events

    #region - Generic
    /// <summary>
    /// These events are exposed to programming through their attributes. They are raised with a
    /// null check, so they may have no subscribers.
    /// </summary>
    [ProgrammableEvent("Enabled")]
    public event Action Enabled;

    [ProgrammableEvent("Disabled")]
    public event Action Disabled;
    #endregion

    #region - Fireplace
    [ProgrammableEvent("Fireplace is On")]
    public event Action FireplaceIsOn;

    [ProgrammableEvent("Fireplace is Off")]
    public event Action FireplaceIsOff;
    #endregion

    #region - Fan
    [ProgrammableEvent("Fireplace Fan is On")]
    public event Action FireplaceFanIsOn;

    [ProgrammableEvent("Fireplace Fan is Off")]
    public event Action FireplaceFanIsOff;
    #endregion

    #region - Light
    [ProgrammableEvent("Fireplace Light is On")]
    public event Action FireplaceLightIsOn;

    [ProgrammableEvent("Fireplace Light is Off")]
    public event Action FireplaceLightIsOff;
    #endregion

    #endregion

    #region Client Connections

    #region - Attributes
    /// <summary>
    /// These three fields are filled only by onStrings and read by spinUp when it calls Link.
    /// </summary>
    private string _httpAddress { get; set; }
    private string _localToken { get; set; }
    private string _deviceId { get; set; }
    #endregion

    #region - Establish
    protected override void onStrings(string key, string value)
    {
      // The base class handles the key first. Only the three attribute keys registered in
      // establishAttributes are captured here.
      base.onStrings(key, value);
      switch (key)
      {
        case "httpAddress": _httpAddress = value; break;
        case "localToken": _localToken = value; break;
        case "deviceId": _deviceId = value; break;
      }

    }
    public override void Connect()
    {
      onConsole("Connect");
      try
      {
        // The callbacks are attached before Link runs in spinUp. The onEnd handed over is this
        // class's override, so device completions go through the cache write-back.
        _device.onConsole = onConsole;
        _device.onBegin = onBegin;
        _device.onEnd = onEnd;
        _device.onException = onException;
        _device.onInvalidAddress = handleHTTPInvalid;
        _device.onInvalidToken = handleTokenInvalid;
        _device.onInvalidDevice = handleDeviceInvalid;
        _device.onErrorEncountered = onErrorLog;
        Connected = true;
        // The license is linked before the saved state is replayed, because Enable and Disable
        // check _license.isLicensed.
        _license.Link(_licenseKey);
        _currentPin = getSetting<string>("currentPin", _initialPin);
        // Enabled is the default when nothing has been saved. Enable and Disable return early when
        // the flag already matches, so the opposite state is set first and the saved state is
        // replayed with its event.
        bool savedEnabled = getSetting<bool>("isEnabled", true);
        _isEnabled = !savedEnabled;
        if (savedEnabled)
          Enable();
        else
          Disable();
        // Worked case: saved true, unlicensed. The flag becomes false, Enable returns at its
        // license check, and this line still restores true, leaving the tile enabled but without
        // the Enabled event.
        _isEnabled = savedEnabled;
        _flameLevel = getSetting<ushort>("flameLevel", _flameLevel);
        _fanSpeed = getSetting<ushort>("fanSpeed", _fanSpeed);
        onConsole($"E:{_isEnabled} H:{_onHome} R:{_onRoom} CP:{_currentPin}");
        // A non-empty current PIN turns on the PIN gate in DoCommand and chooses the keypad layout
        // in spinUp.
        _enabledPin = !string.IsNullOrEmpty(_currentPin);
        // spinUp runs on its own thread, so Connect returns without waiting for Link to finish.
        var thread = new Thread(new ThreadStart(spinUp));
        thread.Start();
      }
      catch (Exception e) { onException("Connect", e); }
    }
    #endregion

    #region - Disconnect
    public override void Disconnect()
    {
      onConsole("BondBridge Fireplace Disconnect");
      // Only unlinks the device. Connected and _isEnabled are left unchanged.
      _device?.UnLink();
    }

    #endregion

    private void spinUp()
    {
      try
      {
        onConsole("spinUp");
        // With a PIN the keypad sections are shown and the controls hidden; without one the
        // controls are shown directly. A disabled tile shows neither, as after Disable.
        displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);
        _device.Link(_httpAddress, _localToken, _deviceId);
      }
      catch (Exception e) { onException("spinUp", e); }
    }

    #endregion

    #region - Error Handlers

    /// <summary>
    /// All three link failures show the same red icon and differ only in the message key passed to
    /// onError.
    /// </summary>
    private void handleHTTPInvalid() => onError("^HTTPInvalid", "icRemoteButtonRed", true);

    private void handleTokenInvalid() => onError("^TokenInvalid", "icRemoteButtonRed", true);

    private void handleDeviceInvalid() => onError("^DeviceInvalid", "icRemoteButtonRed", true);

    #endregion

    #region - onClear, onEnd, onUpdate

    /// <summary>
    /// Hides the keypad, PIN, save and every control section, but leaves icons and status text
    /// unchanged.
    /// </summary>
    protected override void onClear(string message)
    {
      ((PropertyValue<bool>)_properties["keypad"]).Value = false;
      ((PropertyValue<bool>)_properties["pin"]).Value = false;
      ((PropertyValue<bool>)_properties["save"]).Value = false;
      ((PropertyValue<bool>)_properties["controls"]).Value = false;
      ((PropertyValue<bool>)_properties["fanspeeds"]).Value = false;
      ((PropertyValue<bool>)_properties["fancontrols"]).Value = false;
      ((PropertyValue<bool>)_properties["firecontrols"]).Value = false;
      ((PropertyValue<bool>)_properties["firelevels"]).Value = false;
      ((PropertyValue<bool>)_properties["lightcontrols"]).Value = false;
    }

    protected override void onEnd()
    {
      // The cached 1 to 3 values overwrite the device's speed and flame before the base onEnd
      // runs.
      _device.FirePlaceSpeed = _fanSpeed;
      _device.Flame = _flameLevel;
      base.onEnd();
    }

    protected override void onUpdate()
    {
      try
      {
        onConsole($"onUpdate {_initializing}:{_hasError}");
        // Nothing is published while an error is shown or during initialization. Values stay stale
        // until the next onUpdate after that state clears.
        if (_hasError || _initializing)
          return;
        onConsole($"onUpdate E:{_isEnabled} SP:{_showPin} SCK:{_showCheck} SS:{_showSave} SC:{_showControls}");
        onConsole($"onUpdate FS:{_device.FirePlaceState} LS:{_device.LightState}  FAN:{_device.FirePlaceFan}");
        ((PropertyValue<string>)_properties["mainIcon"]).Value = _device.FirePlaceState ? "icFireplaceOn" : "icFireplaceOff";
        ((PropertyValue<string>)_properties["secIcon"]).Value = _isEnabled ? "" : "icRemoteButtonYellow";
        ((PropertyValue<string>)_properties["mainStatus"]).Value = (_isEnabled ? (_device.FirePlaceState ? "^On" : "^Off") : "^Disabled");
        ((PropertyValue<string>)_properties["mainTitle"]).Value = _device.Name;
        ((PropertyValue<string>)_properties["pinCode"]).Value = _showPin ? _pinCode : (_device.FirePlaceState ? "^On" : "^Off");
        ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
        ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
        ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
        ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;
        ((PropertyValue<string>)_properties["onFireIcon"]).Value = _device.FirePlaceState ? "icCheckboxOn" : "icCheckboxOff";
        ((PropertyValue<string>)_properties["offFireIcon"]).Value = !_device.FirePlaceState ? "icCheckboxOn" : "icCheckboxOff";
        ((PropertyValue<bool>)_properties["firecontrols"]).Value = _showControls && (_device.TurnOn || _device.TurnOff);
        ((PropertyValue<bool>)_properties["firelevels"]).Value = _showControls && (_device.IncreaseFlame || _device.DecreaseFlame);
        ((PropertyValue<bool>)_properties["fancontrols"]).Value = _showControls && (_device.TurnFpFanOff || _device.TurnFpFanOn);
        ((PropertyValue<bool>)_properties["fanspeeds"]).Value = _showControls && _device.SetFpFan;
        ((PropertyValue<short>)_properties["fanspeed"]).Value = (short)_device.FirePlaceSpeed;
        ((PropertyValue<string>)_properties["onFanIcon"]).Value = _device.FirePlaceFan ? "icCheckboxOn" : "icCheckboxOff";
        ((PropertyValue<string>)_properties["offFanIcon"]).Value = !_device.FirePlaceFan ? "icCheckboxOn" : "icCheckboxOff";
        ((PropertyValue<bool>)_properties["lightcontrols"]).Value = _showControls && (_device.TurnLightOn && _device.TurnLightOff);
        ((PropertyValue<string>)_properties["onLightIcon"]).Value = _device.LightState ? "icCheckboxOn" : "icCheckboxOff";
        ((PropertyValue<string>)_properties["offLightIcon"]).Value = !_device.LightState ? "icCheckboxOn" : "icCheckboxOff";
        // Commit publishes all property values set above in one call, so a new property assignment
        // must come before it.
        Commit();
      }
      catch (Exception e) { onException("onUpdate", e); }
    }
    #endregion

  }
}
