/*
 * Drives a fireplace tile for a Crestron extension device. UI commands, programmer operations and
 * property writes all lead into the enable, disable, on, off and on-with-auto-off methods. Those
 * methods check the license and enabled flag, change state, persist it with SaveSetting and call
 * onUpdate to republish the tile. Turning on with a nonzero minute count creates two timers: one
 * turns the fireplace off, the other calls doUIUpdate to count _numSeconds down in the status
 * text. Connect clears the _initializing flag that makes onUpdate return early, links the license
 * and replays saved state through the same methods so their events can fire.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions
{
    public class LogicAndExtension : SOLNOTECExtensionCloud
    {
        private const string en = "UITileFireplace";
        private const string ei = "uifp";
        private const bool et = false;
        private const string _open = "icFireplaceOn";
        private const string _close = "icFireplaceOff";

        /// <summary>
        /// Any exception during attribute or property setup is logged through onException rather
        /// than thrown, so the object is still constructed.
        /// </summary>
        public LogicAndExtension() : base(ei, en, et)
        {
            try
            {
                onConsole("Constructor");
                establishAttributes();
                establishProperties();
            }
            catch(Exception e)
            {
                onException("Constructor", e); 
            }
        }

        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/logic-and/");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");
            establishAttributesClick(true);

            // The default-off minutes attribute is typed Int16 with a default of "5"; onUShorts
            // stores a value delivered under this key in _defaultOff, which Connect uses when no
            // autoOff setting has been saved.
            AddUserAttribute(UserAttributeType.Number, "defaultOff", "Default Off Minutes", "Number of Minutes till turning off fireplace",
                true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Int16, "5");

            _onlyTile = false;
        }

        /// <summary>
        /// The main and PIN properties come from the base class first; the four added here are
        /// filled in by onUpdate on each refresh.
        /// </summary>
        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();

            _properties["autoOff"] = CreateProperty<int>(new PropertyDefinition("autoOff", "", DevicePropertyType.Int32, 1, 120, 1));
            _properties["on"] = CreateProperty<bool>(new PropertyDefinition("on", "", DevicePropertyType.Boolean));
            _properties["off"] = CreateProperty<bool>(new PropertyDefinition("off", "", DevicePropertyType.Boolean));
            _properties["onoff"] = CreateProperty<bool>(new PropertyDefinition("onoff", "", DevicePropertyType.Boolean));
        }

        /// <summary>
        /// Only four command strings act; any other command, or an exception inside a handler,
        /// still returns Success once the license and PIN checks have passed.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                // The PIN is validated only when a PIN is configured; a rejected PIN stops the
                // command before the switch.
                if(_enabledPin) if (!processUiInputsPinCode(command, parameters)) return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");
                switch (command)
                {
                    // Toggle works only when click handling is enabled and flips according to the
                    // current _isOn.
                    case "toggle": if (_onClick) { if (_isOn) FireplaceOff(); else FireplaceOn(); } break;
                    case "on": FireplaceOn(); break;
                    case "off": FireplaceOff(); break;
                    // Uses the remembered minute count, so with _numMinutes at 0 this acts like a
                    // plain On with no timers.
                    case "auto": FireplaceOnAutoOff(_numMinutes); break;
                }
            }
            catch(Exception e)
            {
                onException("DoCommand", e);
            }
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Only autoOff is handled; other keys are ignored but still report Success.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole(string.Format("SDPV {0}:{1}", propertyKey, value));
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            switch (propertyKey)
            {
                case "autoOff":
                    // The value is stored in memory, pushed to the tile with Commit and saved, so
                    // Connect restores it and the auto command uses it.
                    _numMinutes = Convert.ToInt16(value);
                    ((PropertyValue<int>)_properties["autoOff"]).Value = _numMinutes;
                    Commit();
                    SaveSetting("autoOff", _numMinutes);
                    break;
            }
            return new OperationResult(OperationResultCode.Success);
        }


        private bool _isOn { get; set; }

        /// <summary>
        /// Both timers are disposed and replaced on each on/off transition, so at most one of each
        /// is referenced at a time.
        /// </summary>
        private Support.SOLNOTECTimer _timerCountDown { get; set; }
        private Support.SOLNOTECTimer _timerAutoClose { get; set; }

        /// <summary>
        /// Remaining seconds shown in the countdown, decremented by doUIUpdate once per countdown
        /// tick.
        /// </summary>
        private int _numSeconds { get; set; }
        /// <summary>
        /// Minutes used by the auto command and the onoff flag; 0 means no auto-off.
        /// </summary>
        private int _numMinutes { get; set; } 

        [ProgrammableEvent("Fireplace Enabled")]
        public event Action FireplaceEnabled;

        [ProgrammableOperation("Fireplace Enable")]
        public void FireplaceEnable()
        {
            onConsole(string.Format("Enable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed) return;

            if (_isEnabled) return;

            _isEnabled = true;
            // With a PIN set, the first two sections are shown; without one, only the last is
            // shown.
            displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
            onUpdate();

            FireplaceEnabled?.Invoke();

            // Persisted so Connect can replay the enabled state after a restart.
            SaveSetting("isEnabled", true);
        }

        [ProgrammableEvent("Fireplace Disabled")]
        public event Action FireplaceDisabled;

        [ProgrammableOperation("Fireplace Disable")]
        public void FireplaceDisable()
        {
            onConsole(string.Format("Disable E:{0} L:{1}", _isEnabled, _license.isLicensed));
            if (!_license.isLicensed) return;

            if (!_isEnabled) return;

            _isEnabled = false;
            displaySections(false, false, false, false);
            onUpdate();

            FireplaceDisabled?.Invoke();

            SaveSetting("isEnabled", false);
        }

        [ProgrammableEvent("Fireplace Turned On")]
        public event Action FireplaceTurnedOn;

        /// <summary>
        /// Calls FireplaceOnAutoOff with its C# default of 0, so no timers are started and any
        /// running ones are disposed.
        /// </summary>
        [ProgrammableOperation("Fireplace On")]
        public void FireplaceOn()
        {
            onConsole("On");
            FireplaceOnAutoOff();
        }

        [ProgrammableEvent("Fireplace Turned Off")]
        public event Action FireplaceTurnedOff;

        [ProgrammableOperation("Fireplace Off")]
        public void FireplaceOff()
        {
            onConsole(string.Format("Off E:{0} L:{1}", _isEnabled, _license.isLicensed));
            // Does nothing while disabled or unlicensed, leaving _isOn and any timers as they
            // were.
            if (!_isEnabled || !_license.isLicensed) return;

            _timerCountDown?.Dispose();
            _timerAutoClose?.Dispose(); 

            _isOn = false;
            onUpdate();

            FireplaceTurnedOff?.Invoke();

            SaveSetting("isOn", false); 
        }

        [ProgrammableOperation("Fireplace On w/Auto Off")]
        public void FireplaceOnAutoOff([Display("Minutes")][Unit(Unit.Number)][Default(30)][Min(1)][Max(600)] int minutes = 0)
        {
            onConsole(string.Format("On E:{0} L:{1} {2}", _isEnabled, _license.isLicensed, minutes));
            if (!_isEnabled || !_license.isLicensed) return;

            // Old timers are disposed first so a repeated On restarts the countdown instead of
            // stacking timers.
            _timerAutoClose?.Dispose(); 
            _timerCountDown?.Dispose();

            if (minutes != 0)
            {
                onConsole(string.Format("establishing Auto Close {0}", minutes));
                // For 5 minutes the auto-close timer gets 300, and _numSeconds starts at the same
                // 300, so the countdown and the auto-off line up.
                _timerAutoClose = new Support.SOLNOTECTimer(doAutoClose, minutes * 60, false);
                _numSeconds = 60 * minutes;
                // The repeating one-step timer drives doUIUpdate; both timers are tied to the same
                // minute value.
                _timerCountDown = new Support.SOLNOTECTimer(doUIUpdate, 1, true);
            }

            _isOn = true;
            onUpdate();

            FireplaceTurnedOn?.Invoke();

            SaveSetting("isOn", true);
        }

        /// <summary>
        /// The countdown is stopped and zeroed before FireplaceOff runs, so onUpdate shows the
        /// closed text rather than a stale time.
        /// </summary>
        private void doAutoClose()
        {
            onConsole("doAutoClose");
            _timerCountDown?.Dispose();
            _numSeconds = 0;

            FireplaceOff(); 
        }

        /// <summary>
        /// The counter is decremented before formatting: from 300 the first tick shows 299 seconds,
        /// formatted by "c" as 00:04:59.
        /// </summary>
        private void doUIUpdate()
        {
            onConsole(string.Format("doUIUpdate {0} {1}", _numSeconds, _enabledPin));
            _numSeconds -= 1;
            var time = TimeSpan.FromSeconds(_numSeconds);

            ((PropertyValue<string>)_properties["mainStatus"]).Value = string.Format("{0:c}", time);
            // The pinCode text shows the countdown only when no PIN is in use, since otherwise it
            // serves the PIN display.
            if (!_enabledPin) ((PropertyValue<string>)_properties["pinCode"]).Value = string.Format("{0:c}", time);

            Commit();
        }

        private ushort _defaultOff { get; set; }

        protected override void onUShorts(string key, ushort value)
        {
            base.onUShorts(key, value);

            switch(key)
            {
                case "defaultOff": _defaultOff = value; break;
            }
        }

        /// <summary>
        /// Exceptions anywhere in the sequence are logged and stop the remaining steps.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                Connected = true;
                _initializing = false;
                _isInitialized = true;

                _license.Link(_licenseKey); 

                _currentPin = this.getSetting("currentPin", _initialPin);

                // Replaying the saved state also fires the Enabled or Disabled event on connect.
                // The methods return early on the state already set, so the opposite is set first.
                bool savedEnabled = this.getSetting("isEnabled", true);
                _isEnabled = !savedEnabled;
                if (savedEnabled) FireplaceEnable(); else FireplaceDisable();
                // Restores the saved value directly, because the early license check in Enable or
                // Disable can return before setting it.
                _isEnabled = savedEnabled;

                _isOn = this.getSetting("isOn", false);
                // While disabled or unlicensed these calls return early, so _isOn keeps the saved
                // value; a restored On starts without an auto-off timer.
                if (_isOn) FireplaceOn(); else FireplaceOff();

                // Loaded after the replays, so the onUpdate calls they made used the previous
                // _numMinutes; the final onUpdate below corrects it.
                _numMinutes = this.getSetting("autoOff", _defaultOff);

                onConsole(string.Format("O:{0} CP:{1} M:{2}", _isOn, _currentPin, _numMinutes)); 

                // _enabledPin is set only here, after the replays, so the display sections chosen
                // during Enable used the old flag; the following displaySections call overrides
                // them.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);

                displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);
                onUpdate();
            }
            catch (Exception e)
            {
                onException("Connect", e); 
            }
        }

        /// <summary>
        /// Hides all four sections and puts the message in the pinCode text.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            ((PropertyValue<string>)_properties["pinCode"]).Value = message;
        }

        /// <summary>
        /// Pushes the current flags and state into the tile properties and publishes them with a
        /// single Commit.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1} O:{2} E:{3}", _initializing, _hasError, _isOn, _isEnabled));
                // Nothing is published while an error is flagged or before Connect has cleared the
                // initializing flag.
                if (_hasError || _initializing) return;

                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;

                // Disabled mode leaves the on/off buttons at their last values and shows the
                // icon, status and secondary icon.
                if (_isEnabled)
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "";

                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOn ? _open : _close;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOn ? "^Opened" : "^Closed";
                    ((PropertyValue<string>)_properties["pinCode"]).Value = _isOn ? "^Opened" : "^Closed";

                    ((PropertyValue<bool>)_properties["on"]).Value = !_isOn;
                    ((PropertyValue<bool>)_properties["off"]).Value = _isOn;
                    ((PropertyValue<bool>)_properties["onoff"]).Value = ( _numMinutes != 0); 

                    ((PropertyValue<int>)_properties["autoOff"]).Value = _numMinutes;
                } else
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOn ? _open : _close;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Disabled";
                }

                // Without this Commit, the values set above stay unpublished to the tile.
                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
