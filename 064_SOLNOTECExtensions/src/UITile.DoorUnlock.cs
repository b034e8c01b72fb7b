/*
 * Drives a door-unlock tile with an optional PIN keypad. UI commands arrive through DoCommand and
 * programmable operations come from the control program; both update state flags that handleUpdate
 * publishes as tile properties. User attributes flow from the Protocol events into handleStrings
 * and handleBools. Connect then loads persisted settings, replays the enable, auto and lock states
 * through the public operations, and chooses the starting section layout. When a PIN is stored, a
 * correct entry reveals the controls, and a one-shot two-minute timer returns the tile to the
 * keypad. Every programmable operation returns early when unlicensed, and all but enable and
 * disable also require the device to be enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Timers;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.Extensions.Helper;
using SOLNOTEC.License;

namespace SOLNOTEC.Extensions
{
    public class UITileDoorUnLock : AExtensionDevice, ICloudConnected, ISerial
    {
        private const string _desc = "uidu";
        private readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        private readonly AttributeValues _values = new AttributeValues();
        private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
        private bool _isDebugging { get; set; } = false;
        /// <summary>
        /// 120000 ms is two minutes. The constructor sets AutoReset to false, so each start gives
        /// one expiry that hides the controls again.
        /// </summary>
        private Timer _timer { get; set; } = new Timer(120000d);
        /// <summary>
        /// Digits typed on the keypad so far. This is kept apart from _currentPin, the stored PIN
        /// they are compared against.
        /// </summary>
        private string _pinCode { get; set; } = "";

        // CONSTRUCTOR /////////////////////////////////////////////////////////////////////////////////////////////////
        public UITileDoorUnLock()
        {
            // Exceptions here are only printed, so a failure partway leaves the remaining
            // attributes or properties unregistered.
            try
            {
                handleConsole("CONSTRUCTOR");

                _license.onLicenseExpired += handleLicenseExpired;
                _license.onDebugChanged += handleLicenseDebug;
                _license.onCommand += handleLicenseCommand;
                // Debug output starts from the license's state and follows it afterwards through
                // handleLicenseDebug.
                _isDebugging = _license.isDebugging;

                // These attribute values arrive later through the Protocol events into
                // handleStrings and handleBools, which only act on these keys.
                AddUserAttribute(UserAttributeType.Property, "licenseKey", "Enter License Key", "License key for this processor", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, "");
                AddUserAttribute(UserAttributeType.Property, "pinCode", "Starting PIN Code", "Enter initial numeric PIN code.  Leave blank to disable PIN.", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, "");
                AddUserAttribute(UserAttributeType.Property, "isVisible", "Show in Home Screen", "Checked to show on Home screen", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.Boolean, "false");
                AddUserAttribute(UserAttributeType.Property, "isClickable", "Check to make Clickable", "Indicates if the extension is clickable when the tile is touched", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.Boolean, "true");

                // The timer is stopped until a PIN check or change starts it. With AutoReset off
                // it fires once per start.
                _timer.Stop();
                _timer.Elapsed += timerExpired;
                _timer.AutoReset = false;

                // Each key's type here must match the PropertyValue<T> cast used in handleUpdate
                // and DoCommand, or those casts throw.
                _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.MetaData));
                _properties["secIcon"] = CreateProperty<string>(new PropertyDefinition("secIcon", "", DevicePropertyType.MetaData));
                _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.MetaData));
                _properties["pinCode"] = CreateProperty<string>(new PropertyDefinition("pinCode", "", DevicePropertyType.MetaData));
                _properties["keypad"] = CreateProperty<bool>(new PropertyDefinition("keypad", "", DevicePropertyType.Feedback));
                _properties["pin"] = CreateProperty<bool>(new PropertyDefinition("pin", "", DevicePropertyType.Feedback));
                _properties["save"] = CreateProperty<bool>(new PropertyDefinition("save", "", DevicePropertyType.Feedback));
                _properties["controls"] = CreateProperty<bool>(new PropertyDefinition("controls", "", DevicePropertyType.Feedback));
                _properties["open"] = CreateProperty<bool>(new PropertyDefinition("open", "", DevicePropertyType.Feedback));
                _properties["close"] = CreateProperty<bool>(new PropertyDefinition("close", "", DevicePropertyType.Feedback));
                _properties["autoon"] = CreateProperty<bool>(new PropertyDefinition("autoon", "", DevicePropertyType.Feedback));
                _properties["autooff"] = CreateProperty<bool>(new PropertyDefinition("autooff", "", DevicePropertyType.Feedback));
                _properties["autoIconOn"] = CreateProperty<string>(new PropertyDefinition("autoIconOn", "", DevicePropertyType.MetaData));
                _properties["autoIconOff"] = CreateProperty<string>(new PropertyDefinition("autoIconOff", "", DevicePropertyType.MetaData));
                // Pushes the newly created properties so the tile has its full property set before
                // any update.
                Commit();
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + e.Message);
                CrestronConsole.PrintLine("CONSTRUCTOR EXCEPTION " + e.StackTrace);
            }
        }

        private void handleLicenseDebug(bool state)
        {
            handleConsole($"handleLicenseDebug {state}");
            _isDebugging = state;
        }

        private void handleLicenseCommand(string[] command)
        {
        }

        /// <summary>
        /// Runs tile commands. Each guarded command returns an error result without changing state
        /// when its PIN rule fails. Otherwise it adjusts the entered digits, the visible sections
        /// or the door state, and publishes the result.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            handleConsole($"DoCommand {command} LO:{_isLocked} L:{_license.isLicensed}");

            try
            {
                switch (command)
                {
                    case "toggle":
                        // A tap unlocks under the same PIN rule as "unlock".
                        if (!controlsAccessible())
                        {
                            return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        }
                        // Only a locked door is unlocked, so a tap on an unlocked door does
                        // nothing.
                        if (_isLocked) DoorLockUnlock();
                        break;
                    case "keypress":
                        // Code "10" clears the entry, "11" removes the last character, and
                        // anything else is appended. For example, "1", "2", "11" leaves "1". A
                        // keypress with no parameters throws, and the catch below still reports
                        // success.
                        switch (parameters[0])
                        {
                            case "10": _pinCode = ""; break;
                            case "11": if (_pinCode.Length > 0) _pinCode = _pinCode.Substring(0, _pinCode.Length - 1); break;
                            default: _pinCode += (parameters[0]); break;
                        }
                        ((PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                        // Only the pinCode property changes here, so the typed digits appear
                        // without a full handleUpdate.
                        Commit();
                        break;
                    case "check":
                        handleConsole("check");
                        // Case-insensitive comparison of the entry with the stored PIN. On a
                        // mismatch the typed digits stay in place.
                        if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return new OperationResult(OperationResultCode.Error, "Invalid Pin Code Entered");
                        }

                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";
                        // A correct PIN shows only the controls section, and the timer later puts
                        // the keypad back.
                        displaySections(false, false, false, true);
                        handleUpdate();
                        timerStart();
                        break;
                    case "change":
                        handleConsole("change");
                        if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return new OperationResult(OperationResultCode.Error, "Invalid Pin Code Entered");
                        }
                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";
                        // Shows the keypad with the save section, so the next digits become the
                        // new PIN when "save" runs.
                        displaySections(true, false, true, false);
                        handleUpdate();
                        timerStart();
                        break;
                    case "cancel":
                        // Cancel works from the controls view or from the save view; in both cases
                        // it returns to the controls view.
                        if (!controlsAccessible() && !_showSave)
                        {
                            return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        }
                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";
                        displaySections(false, false, false, true);
                        handleUpdate();
                        Commit();
                        timerStart();
                        break;
                    case "save":
                        // Save is accepted only while the save section is shown, which only a
                        // successful "change" sets up.
                        if (!_showSave)
                        {
                            return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        }
                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        displaySections(false, false, false, true);
                        handleUpdate();
                        // The new PIN is read from _pinCode before that field is cleared below.
                        // _enabledPin is not recomputed here; only Connect derives it.
                        SaveSetting("currentPin", _pinCode);
                        _currentPin = _pinCode;
                        _pinCode = "";
                        timerStart();
                        break;
                    case "unlock":
                        if (!controlsAccessible())
                        {
                            return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        }
                        DoorLockUnlock();
                        break;
                    case "autoon":
                        if (!controlsAccessible())
                        {
                            return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        }
                        DoorLockAutoOn();
                        break;
                    case "autooff":
                        if (!controlsAccessible())
                        {
                            return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        }
                        DoorLockAutoOff();
                        break;
                }
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("DOCommand Exception " + e.Message);
            }

            // Also reached for unknown commands and after a caught exception, so both report
            // success.
            return new OperationResult(OperationResultCode.Success);
        }

        private bool controlsAccessible()
        {
            // With no PIN stored this is always true. With a PIN it is true only while the
            // controls section is shown, for example after a correct "check".
            return !_enabledPin || _showControls;
        }

        private void timerStart()
        {
            // Without a PIN there is nothing to time out, so the controls stay visible.
            if (!_enabledPin) return;
            _timer.Start();
        }

        private void timerStop()
        {
            _timer.Stop();
        }

        private void timerExpired(object sender, ElapsedEventArgs args)
        {
            // Switches to keypad and PIN check and hides controls and save, so the PIN is needed
            // again.
            displaySections(true, true, false, false);
            handleUpdate();
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            // Property writes from the framework are accepted and ignored; tile actions arrive
            // through DoCommand instead.
            return new OperationResult(OperationResultCode.Success);
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        [ProgrammableOperation("Door Unlock Enable")]
        public void DoorLockEnable()
        {
            handleConsole($"Enable E:{_isEnabled} L:{_license.isLicensed}");
            // The already-enabled guard makes a repeat call a no-op. Connect relies on this by
            // flipping _isEnabled before replaying.
            if (!_license.isLicensed || _isEnabled) return;
            _isEnabled = true;
            SaveSetting("isEnabled", _isEnabled);
            // With a PIN this shows keypad and check; without one it shows the controls directly.
            displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
            handleUpdate();
            DoorLockEnabled?.Invoke();
        }

        [ProgrammableOperation("Door Unlock Disable")]
        public void DoorLockDisable()
        {
            handleConsole($"Disable E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;
            _isEnabled = false;
            SaveSetting("isEnabled", _isEnabled);
            // Hides all four sections while disabled.
            displaySections(false, false, false, false);
            handleUpdate();
            DoorLockDisabled?.Invoke();
        }

        [ProgrammableOperation("Door Unlock")]
        public void DoorLockUnlock()
        {
            handleConsole($"Opened A: {_isAutoOn} E:{_isEnabled} L:{_license.isLicensed}");
            // Unlocking does not change _isLocked; only the sensor operations set the lock state.
            if (!_license.isLicensed || !_isEnabled) return;
            handleUpdate();
            DoorLockUnlocked?.Invoke();
        }

        [ProgrammableOperation("Door Unlock Auto On")]
        public void DoorLockAutoOn()
        {
            handleConsole($"Auto On  O:{_isLocked} E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;
            // The latched auto state is persisted so Connect can restore it.
            _isAutoOn = true;
            SaveSetting("isAutoOn", _isAutoOn);
            handleUpdate();
            DoorLockAutoOnAction?.Invoke();
        }

        [ProgrammableOperation("Door Unlock Auto Off")]
        public void DoorLockAutoOff()
        {
            handleConsole($"Auto Off O:{_isLocked} E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;
            _isAutoOn = false;
            SaveSetting("isAutoOn", _isAutoOn);
            handleUpdate();
            DoorLockAutoOffAction?.Invoke();
        }

        [ProgrammableOperation("Door Unlock Sensor Unlocked")]
        public void DoorLockSensorUnlocked()
        {
            handleConsole($"Sensor Unlock A: {_isAutoOn} E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;
            // The sensor is the source of the lock state, and it is persisted for the next
            // Connect.
            _isLocked = false;
            SaveSetting("isLocked", _isLocked);
            handleUpdate();
        }

        [ProgrammableOperation("Door Unlock Sensor Locked")]
        public void DoorLockSensorLocked()
        {
            handleConsole($"Sensor Lock A: {_isAutoOn} E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;
            _isLocked = true;
            SaveSetting("isLocked", _isLocked);
            handleUpdate();
        }

        /// <summary>
        /// The events below are raised only after their operation's license and enabled guards
        /// pass.
        /// </summary>
        [ProgrammableEvent("Door Unlock Enabled")]
        public event Action DoorLockEnabled;

        [ProgrammableEvent("Door Unlock Disabled")]
        public event Action DoorLockDisabled;

        [ProgrammableEvent("Door Unlock Opened Momentary")]
        public event Action DoorLockUnlocked;

        [ProgrammableEvent("Door Unlock Opened Latched")]
        public event Action DoorLockAutoOnAction;

        [ProgrammableEvent("Door Unlock Closed Latched")]
        public event Action DoorLockAutoOffAction;

        public void Initialize()
        {
            try
            {
                handleConsole("*** INITIALIZE");
                // The protocol is given id 0x01 and this empty transport; it serves only to
                // deliver user attribute values to the handlers below.
                ConnectionTransport = new Transport();
                DeviceProtocol = new Protocol(ConnectionTransport, 0x01);
                DeviceProtocol.Initialize(DriverData);

                ((Protocol) DeviceProtocol).onStringChanged += handleStrings;
                ((Protocol) DeviceProtocol).onBoolChanged += handleBools;
                ((Protocol) DeviceProtocol).onUShortChanged += handleUShorts;
            }
            catch(Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION INITIALIZE: [" + e.StackTrace + "]");
            }
        }

        /// <summary>
        /// Set from the licenseKey attribute and passed to the license in Connect.
        /// </summary>
        private string _licenseKey { get; set; }
        /// <summary>
        /// The stored PIN. Null or empty means PIN entry is off once Connect derives _enabledPin.
        /// </summary>
        private string _currentPin { get; set; }

        private void handleStrings(string key,string value)
        {
            handleConsole("handleStrings " + key);

            switch (key)
            {
                case "licenseKey": _licenseKey = value; break;
                // The attribute is only a starting PIN. Connect prefers a saved currentPin, and
                // saves this value only when none exists.
                case "pinCode": _currentPin = value; break;
            }
        }

        private bool _isVisible { get; set; }
        private bool _isClickable { get; set; }
        private bool _isEnabled { get; set; }
        private bool _isLocked { get; set; }
        private bool _isAutoOn { get; set; }
        private bool _enabledPin { get; set; }
        private bool _acceptedPin { get; set; }
        /// <summary>
        /// The _show flags choose which tile sections appear. displaySections sets them together,
        /// and handleUpdate publishes them.
        /// </summary>
        private bool _showPin { get; set; }
        private bool _showCheck { get; set; }
        private bool _showSave { get; set; }
        private bool _showControls { get; set; }

        private void handleBools(string key, bool value)
        {
            handleConsole($"handleBools {key}:{value}");
            switch (key)
            {
                case "isVisible" : _isVisible = value; break;
                case "isClickable" : _isClickable = value; break;
            }
        }

        private void handleUShorts(string key,ushort value)
        {
            // Ushort attributes are only logged; none is registered in the constructor.
            handleConsole($"handleUShorts {key}:{value}");
        }

        public override void Connect()
        {
            handleConsole("*** CONNECT");

            try
            {
                Connected = true;
                // Linking happens before the replay calls below, all of which check
                // _license.isLicensed.
                _license.Link(_licenseKey);

                _currentPin = getSetting("currentPin" , _currentPin);
                bool savedEnabled = getSetting("isEnabled", true);
                // Setting _isEnabled to the opposite value makes the enable or disable call pass
                // its "already in that state" guard. For example, if the saved value is true,
                // _isEnabled becomes false and DoorLockEnable runs, saves and raises its event. If
                // unlicensed, the call returns early, and the next line still sets the saved
                // state.
                _isEnabled = !savedEnabled;
                if (savedEnabled) DoorLockEnable(); else DoorLockDisable();
                _isEnabled = savedEnabled;
                _isAutoOn = getSetting("isAutoOn", false);
                // Replays the saved auto state so its event fires. When unlicensed or disabled the
                // call returns early, but _isAutoOn already holds the saved value.
                if (_isAutoOn) DoorLockAutoOn(); else DoorLockAutoOff();
                _isLocked = getSetting("isLocked", false);
                // Same replay for the lock state. Here too the field is set from the setting even
                // when the call returns early.
                if (_isLocked) DoorLockSensorLocked(); else DoorLockSensorUnlocked();

                // The PIN is masked in the log and shows only whether one exists.
                handleConsole($"E:{_isEnabled} O:{_isLocked} A:{_isAutoOn} V:{_isVisible} CP:{(string.IsNullOrEmpty(_currentPin) ? "" : "***")}");

                // _enabledPin is derived only here, after the replays. Any displaySections call
                // inside DoorLockEnable used the earlier value, so the layout is set again on the
                // next line.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);
                // Enabled with a PIN gives keypad and check; enabled without a PIN gives controls;
                // disabled gives nothing.
                displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);
                handleUpdate();
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.Message + "]");
                CrestronConsole.PrintLine("** EXCEPTION CONNECT: [" + e.StackTrace + "]");
            }
        }

        /// <summary>
        /// Returns the persisted value converted to T, or stores and returns the default. For
        /// example, on a first run, getSetting("isEnabled", true) saves true and returns true. A
        /// stored value that cannot convert throws to the caller.
        /// </summary>
        private T getSetting<T>(string key, T original)
        {
            T setting = original;
            var attrObj = GetSetting(key);
            if (attrObj != null)
            {
                // The invariant culture keeps the conversion of stored text independent of the
                // processor's locale.
                setting = (T)Convert.ChangeType(attrObj, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                SaveSetting(key, original);
            }
            return setting;
        }

        /// <summary>
        /// Sets only the flags; nothing reaches the tile until handleUpdate runs.
        /// </summary>
        private void displaySections(bool pin, bool check, bool save, bool controls)
        {
            _showPin = pin;
            _showCheck = check;
            _showSave = save;
            _showControls = controls;
        }

        private void handleUpdate()
        {
            // Rewrites every tile property from the current flags. mainStatus checks disabled
            // first, then locked. The pinCode property shows the typed digits while the keypad is
            // visible, and the lock status otherwise. open and close mirror _isLocked, so exactly
            // one is true; autoon and autooff mirror _isAutoOn the same way.
            handleConsole($"handleUpdate O:{_isLocked} A:{_isAutoOn} E:{_isEnabled} SP:{_showPin} SCK:{_showCheck} SS:{_showSave} SC:{_showControls}");

            ((PropertyValue<string>)_properties["mainIcon"]).Value = _isLocked ? "icLocksOn" : "icLocksOff";
            ((PropertyValue<string>)_properties["secIcon"]).Value = _isEnabled ? "" : "icRemoteButtonYellow";
            ((PropertyValue<string>)_properties["mainStatus"]).Value = !_isEnabled ? "^Disabled" : _isLocked ? "^MLocked" : "^MUnlocked";
            ((PropertyValue<string>)_properties["pinCode"]).Value = _showPin ? _pinCode : _isLocked ? "^Locked" : "^Unlocked";
            ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
            ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
            ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
            ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;
            ((PropertyValue<bool>)_properties["open"]).Value = _isLocked;
            ((PropertyValue<bool>)_properties["close"]).Value = !_isLocked;
            ((PropertyValue<bool>)_properties["autoon"]).Value = !_isAutoOn;
            ((PropertyValue<bool>)_properties["autooff"]).Value = _isAutoOn;
            ((PropertyValue<string>)_properties["autoIconOn"]).Value = _isAutoOn ? "icCheckboxOn" : "icCheckboxOff";
            ((PropertyValue<string>)_properties["autoIconOff"]).Value = !_isAutoOn ? "icCheckboxOn" : "icCheckboxOff";
            // A single Commit publishes all the property changes above together.
            Commit();
        }

        /// <summary>
        /// Hides every section and marks the tile expired. Only properties change here, so a later
        /// handleUpdate rewrites them from the state flags.
        /// </summary>
        private void handleLicenseExpired()
        {
            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            ((PropertyValue<string>)_properties["mainIcon"]).Value = "icRemoteButtonRed" ;
            ((PropertyValue<string>)_properties["mainStatus"]).Value = "^LicenseExpired";
            Commit();
        }

        private void handleConsole(string line)
        {
            // Output appears only while the license reports debugging.
            if (_isDebugging) CrestronConsole.PrintLine(line);
        }
        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {
                // CONFIG OF APPEARANCE OF UI FOR NORMAL USERS IN PORTAL
                string path = uiFolderPath + "/UiDefinition.xml";
                // The tile definition is rebuilt from the file on each call, using the current
                // visible and clickable attributes.
                handleConsole($"getUIDefinition V:{_isVisible} C:{_isClickable}:{path}");
                var def = File.ReadAllText(path);
                // When visible, the home-page flag in the file is switched from false to true.
                var homeDef = (_isVisible) ? def.Replace(@"showinhomepage=""#false""", "showinhomepage=\"#true\"") : def;
                // When not clickable, the toggle action is removed, so a tap on the tile sends no
                // "toggle" command.
                return (!_isClickable) ? homeDef.Replace(@"action=""command:toggle""", "") : homeDef;
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("getUIDefinition Exception " + e.Message);
                // A read failure yields an empty definition rather than an exception.
                return "";
            }
        }
    }
}
