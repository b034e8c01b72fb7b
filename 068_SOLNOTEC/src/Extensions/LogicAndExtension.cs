/*
 * Drives a heater tile for a Crestron extension: UI commands, programmable operations and restored
 * settings all feed a shared on/enabled state, which onUpdate pushes into the tile's properties.
 * Turning on can start two timers, a one-shot that switches the heater off after the chosen
 * minutes and a per-second countdown that rewrites the status text. Each state change is persisted
 * with SaveSetting, and Connect reads those settings back to rebuild the state after the base
 * links the license. Most actions return early while unlicensed, and on/off do nothing while the
 * heater is disabled.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Support;

namespace SOLNOTEC.Extensions
{
    /// <summary>
    /// Extension tile whose heater state lives in _isEnabled and _isOn, with countdown timers owned
    /// by this instance.
    /// </summary>
    public class LogicAndExtension : SOLNOTECExtensionCloud
    {
        // Static variables 
        private const string en = "UITileHeater";
        private const string ei = "uihtr";
        private const bool et = false;
        /// <summary>
        /// Icon names shown on the main icon for the on and off states.
        /// </summary>
        private const string _open = "icFireOn";
        private const string _close = "icFireOff";
        //.....................Driver Initialization........................
        public LogicAndExtension()
            : base(ei, en, et)
        {
            // Any failure during setup is logged instead of thrown, so the tile can still be
            // created with partial attributes.
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();
            } catch (Exception e)
            {
                onException("Constructor", e);
            }
        }
        /* Establish ATTRIBUTES & PROPERTIES==============================================================================*/
        private void establishAttributes()
        {
            establishAttributesLicense("https://licensing.example/product/logic-and/");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");
            establishAttributesClick(true);

            // The "defaultOff" attribute value comes back through onUShorts into _defaultOff,
            // which Connect uses as the fallback auto-off minutes.
            AddUserAttribute(UserAttributeType.Custom, "defaultOff", "Default Off Minutes", "Number of Minutes till turning off Heater", true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Number, "5");
            _onlyTile = false;
        }
        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();
            // These tile-specific properties are added to the same _properties map the base fills,
            // so onUpdate can address them by key alongside "mainStatus" and "pinCode".
            _properties["autoOff"] = CreateProperty<int>(new PropertyDefinition("autoOff", "", DevicePropertyType.Int32, 1, 120, 1));
            _properties["on"] = CreateProperty<bool>(new PropertyDefinition("on", "", DevicePropertyType.Boolean));
            _properties["off"] = CreateProperty<bool>(new PropertyDefinition("off", "", DevicePropertyType.Boolean));
            _properties["onoff"] = CreateProperty<bool>(new PropertyDefinition("onoff", "", DevicePropertyType.Boolean));
        }
        // Required Overrides ==============================================================================
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // Logs only the first parameter, or an empty string when none are passed.
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
            if (!_license.isLicensed)
            { return new OperationResult(OperationResultCode.Error, "License Expired"); }

            try
            {
                // With a PIN enabled, every command first passes through the PIN handler, and a
                // rejected PIN stops the heater command.
                if (_enabledPin && !processUiInputsPinCode(command, parameters))
                    return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");
                // Unknown commands fall through and still report Success; exceptions are logged
                // and also end in Success.
                switch (command)
                {
                    // Toggle is honoured only when click handling is on, flipping by the current
                    // _isOn.
                    case "toggle": if (_onClick) { if (_isOn) HeaterOff(); else HeaterOn(); } break;
                    case "on": HeaterOn(); break;
                    case "off": HeaterOff(); break;
                    // "auto" uses the stored minutes, so with _numMinutes 0 it behaves like a
                    // plain on with no timer.
                    case "auto": HeaterOnAutoOff(_numMinutes); break;
                }
            }
            catch (Exception e)
            {
                this.onException("DoCommand", e);
            }
            return new OperationResult(OperationResultCode.Success);
        }
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole(string.Format("SDPV {0}:{1}", propertyKey, value));
            if (!_license.isLicensed)
            { return new OperationResult(OperationResultCode.Error, "License Expired"); }
            if (propertyKey == "autoOff")
            {
                // The property range keeps the value small enough for Int16, then it is stored,
                // shown, committed and persisted so Connect can restore it.
                _numMinutes = Convert.ToInt16(value);
                ((PropertyValue<int>)_properties["autoOff"]).Value = _numMinutes;
                Commit();
                SaveSetting("autoOff", this._numMinutes);
            }
            return new OperationResult(OperationResultCode.Success);
        }
        //...............Heater..........................
        private bool _isOn { get; set; }
        private SOLNOTECTimer _timerCountDown { get; set; }
        private SOLNOTECTimer _timerAutoClose { get; set; }
        private int _numSeconds { set; get; }
        private int _numMinutes { set; get; }
        /// <summary>
        /// Enable and disable act only on an actual change, so repeated calls fire no duplicate
        /// events or saves.
        /// </summary>
        [ProgrammableOperation("Heater Enable")]
        public void HeaterEnable()
        {
            onConsole(string.Format("Enable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed) { return; }
            if (_isEnabled) return;
            _isEnabled = true;
            // Shows the PIN sections when a PIN is set, otherwise the controls directly.
            displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
            onUpdate();
            HeaterEnabled?.Invoke();
            SaveSetting("isEnabled", true);
        }
        [ProgrammableOperation("Heater Disable")]
        public void HeaterDisable()
        {
            onConsole(string.Format("Disable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed) { return; }
            if (!_isEnabled) return;
            _isEnabled = false;
            // Disabling hides every section.
            displaySections(false, false, false, false);
            onUpdate();
            HeaterDisabled?.Invoke();
            SaveSetting("isEnabled", false);
        }
        [ProgrammableOperation("Heater On")]
        public void HeaterOn()
        {
            onConsole("On");
            // Calls with minutes 0, so plain on starts no timers and cancels any running auto-off.
            HeaterOnAutoOff();
        }
        [ProgrammableOperation("Heater Off")]
        public void HeaterOff()
        {
            onConsole(string.Format("Off E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_isEnabled) return;
            if (!_license.isLicensed) { return; }
            // Both timers are disposed so a pending auto-off or countdown cannot fire after a
            // manual off.
            _timerCountDown?.Dispose();
            _timerAutoClose?.Dispose();
            _isOn = false;
            onUpdate();
            HeaterTurnedOff?.Invoke();
            SaveSetting("isOn", false);
        }
        [ProgrammableOperation("Heater On w/Auto Off")]
        public void HeaterOnAutoOff([Display("Minutes")][Unit(Unit.Time)][Default(30)][Min(1)][Max(600)] int minutes = 0)
        {
            onConsole(string.Format("On E:{0} L:{1} {2}", _isEnabled, _license.isLicensed, minutes));
            if (!_isEnabled) return;
            if (!_license.isLicensed) { return; }
            // Existing timers are disposed first so a new on restarts the countdown instead of
            // running two.
            _timerAutoClose?.Dispose();
            _timerCountDown?.Dispose();
            if (minutes != 0)
            {
                onConsole(string.Format("establishing Auto Close {0}", minutes));
                // For minutes 5, the one-shot is given 300 and _numSeconds starts at 300, matching
                // the countdown to the auto-off.
                _timerAutoClose = new SOLNOTECTimer(doAutoClose, minutes * 60);
                _numSeconds = 60 * minutes;
                // The countdown ticks every second and calls doUIUpdate.
                _timerCountDown = new SOLNOTECTimer(doUIUpdate, 1, true);
            }
            _isOn = true;
            onUpdate();
            HeaterTurnedOn?.Invoke();
            SaveSetting("isOn", true);
        }
        /// <summary>
        /// Runs when the auto-off timer fires: it stops the countdown, zeroes the seconds and
        /// reuses HeaterOff for state, events and saving.
        /// </summary>
        private void doAutoClose()
        {
            onConsole("doAutoClose");
            _timerCountDown?.Dispose();
            _numSeconds = 0;
            HeaterOff();
        }
        private void doUIUpdate()
        {
            onConsole(string.Format("doUIUpdate {0} {1}", _numSeconds, _enabledPin));
            // Decrements before formatting, so from 300 the first tick shows "00:04:59".
            _numSeconds--;
            TimeSpan t = TimeSpan.FromSeconds(_numSeconds);
            ((PropertyValue<string>)_properties["mainStatus"]).Value = string.Format("{0:c}", t);
            // The pin text mirrors the countdown only without a PIN, so the keypad display is left
            // alone when a PIN is in use.
            if (!_enabledPin)
            {
                ((PropertyValue<string>)_properties["pinCode"]).Value = string.Format("{0:c}", t);
            }
            Commit();
        }
        // Event ==============================================================================
        [ProgrammableEvent("Heater Enabled")]
        public event Action HeaterEnabled;
        [ProgrammableEvent("Heater Disabled")]
        public event Action HeaterDisabled;
        [ProgrammableEvent("Heater Turned On")]
        public event Action HeaterTurnedOn;
        [ProgrammableEvent("Heater Turned Off")]
        public event Action HeaterTurnedOff;
        /// <summary>
        /// Set from the "defaultOff" user attribute and used by Connect when no "autoOff" setting
        /// is saved.
        /// </summary>
        private ushort _defaultOff { get; set; }
        protected override void onUShorts(string key, ushort value)
        {
            // The base still handles every key; only "defaultOff" is also kept here.
            base.onUShorts(key, value);
            if (key == "defaultOff") _defaultOff = value;
        }
        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                Connected = true;

                // Clearing _initializing here lets the onUpdate calls below write properties
                // instead of returning early.
                _initializing = false;
                _isInitialized = true;
                // Linked before the enable and on calls below, since those return early while
                // unlicensed.
                _license.Link(this._licenseKey);
                _currentPin = getSetting("currentPin", _initialPin);

                // HeaterEnable/HeaterDisable act only on a change, so the opposite state is set first.
                bool savedEnabled = getSetting("isEnabled", true);
                // Starting from the opposite state forces the chosen Enable or Disable call to run
                // fully.
                _isEnabled = !savedEnabled;
                if (savedEnabled) { HeaterEnable(); } else { HeaterDisable(); }
                // Reasserted in case the call returned early while unlicensed, so the saved value
                // still holds.
                _isEnabled = savedEnabled;
                _isOn = getSetting("isOn", false);
                // A saved on state is restored with HeaterOn, so no auto-off timer is restarted.
                if (_isOn) { HeaterOn(); } else { HeaterOff(); }

                // Loaded after the on/off restore, so the restored state itself does not use these
                // minutes.
                _numMinutes = getSetting("autoOff", _defaultOff);

                onConsole(string.Format("O:{0} CP:{1} M:{2}", _isOn, _currentPin, _numMinutes));

                // An empty or missing PIN turns PIN entry off; the sections are then shown again
                // with this final value, since earlier calls used the old _enabledPin.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);
                displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);

                onUpdate();
            }
            catch(Exception e)
            {
                onException("Connect", e);
            }
        }
        // PIN Code Only
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            ((PropertyValue<string>)_properties["pinCode"]).Value = message;
        }
        /// <summary>
        /// Writes the current state into the tile; nothing is written while the base reports an
        /// error or setup is still running.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1} O:{2} E:{3}", _initializing, _hasError, _isOn, _isEnabled));
                if (_hasError || _initializing) return;
                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;
                // When enabled, the on button shows only while off and the off button only while
                // on, and "onoff" marks whether auto-off minutes are set.
                if (_isEnabled)
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "";
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOn? _open : _close;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOn ? "^Opened" : "^Closed";
                    ((PropertyValue<string>)_properties["pinCode"]).Value = _isOn ? "^Opened" : "^Closed";
                    ((PropertyValue<bool>)_properties["on"]).Value = !_isOn;
                    ((PropertyValue<bool>)_properties["off"]).Value = _isOn;
                    ((PropertyValue<bool>)_properties["onoff"]).Value = _numMinutes != 0;
                    ((PropertyValue<int>)_properties["autoOff"]).Value = _numMinutes;
                } else
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOn ? _open : _close;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Disabled";
                }
                // One Commit publishes all property changes made above together.
                Commit();
            } catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
