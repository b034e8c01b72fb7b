/*
 * Runs a door-lock tile. Programmable operations and UI commands change three saved flags
 * (enabled, locked and auto), save each change, and call onUpdate, which maps the flags onto tile
 * properties and commits them. UI input comes through DoCommand, which checks the license and,
 * when a PIN is set, the PIN before routing to the same operations the program calls. onUpdate
 * does nothing while _initializing or _hasError is set. Connect clears _initializing, links the
 * license, restores the saved PIN and flags, replays them through the operations so their events
 * fire, and then sets which tile sections show.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Extensions
{
    #region "Device Definition"

    public class DoorLockUITileExtension : SOLNOTECExtensionCloud
    {
        private const string en = "DoorLockUITile";     //SOLNOTEC.Extensions.DoorLockUITileExtension
        private const string ei = "uidl";
        private const bool et   = false;

        public DoorLockUITileExtension() : base(ei, en, et)
        {
            // Setup failures are reported through onException instead of being thrown, so the
            // object is still built even if some properties were not created.
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();
            }
            catch (Exception xEx)
            {
                onException("Constructor", xEx);
            }
        }

        #endregion

        #region "Attributes"

        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/logic-and/");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");
            establishAttributesClick(true);
            establishAttributesTileOnly(false);
        }

        #endregion

        #region "Properties"

        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();

            // onUpdate writes these six keys with matching casts, so a renamed key or a changed
            // type here must also change there.
            _properties["open"] = base.CreateProperty<bool>(new PropertyDefinition("open", "", DevicePropertyType.Boolean));
            _properties["close"] = base.CreateProperty<bool>(new PropertyDefinition("close", "", DevicePropertyType.Boolean));
            _properties["autoon"] = base.CreateProperty<bool>(new PropertyDefinition("autoon", "", DevicePropertyType.Boolean));
            _properties["autooff"] = base.CreateProperty<bool>(new PropertyDefinition("autooff", "", DevicePropertyType.Boolean));
            _properties["autoIconOn"] = base.CreateProperty<string>(new PropertyDefinition("autoIconOn", "", DevicePropertyType.String));
            _properties["autoIconOff"] = base.CreateProperty<string>(new PropertyDefinition("autoIconOff", "", DevicePropertyType.String));
        }

        #endregion

        #region "Commands"

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            // Only the first parameter is logged, or an empty string when there are none.
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));

            // The license check comes before the PIN check and the command, so an unlicensed tile
            // rejects every command.
            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");

            var result = new OperationResult(OperationResultCode.Success);
            try
            {
                // With a PIN enabled, every command goes through processUiInputsPinCode first. A
                // false result returns Error and runs no command. Commands the switch does not
                // list return Success and change nothing. An exception is logged, and the Success
                // result built before it is returned.
                if (_enabledPin && !processUiInputsPinCode(command, parameters))
                    result = new OperationResult(OperationResultCode.Error, "Invalid Pin Code");

                else
                    switch (command)
                    {
                        // Toggle chooses by the current flag: a locked door is unlocked, and an
                        // unlocked door is locked. The chosen operation still does nothing while
                        // the tile is disabled.
                        case "toggle": if (_isLocked) DoorLockUnlock(); else DoorLockLock(); break;
                        case "open": DoorLockUnlock(); break;
                        case "close": DoorLockLock(); break;
                        case "autoon": DoorLockAutoOn(); break;
                        case "autooff": DoorLockAutoOff(); break;
                    }
            }
            catch (Exception xEx) { onException("DoCommand", xEx); }
            return result;
        }

        #endregion

        #region "Events"

        /// <summary>
        /// Both flags are saved under "isLocked" and "isAutoOn" and read back in Connect.
        /// </summary>
        private bool _isLocked { get; set; }
        private bool _isAutoOn { get; set; }

        [ProgrammableOperation("Door Lock Enable")]
        public void DoorLockEnable()
        {
            // Acts only when licensed and currently disabled. A repeated call saves nothing and
            // raises no event.
            onConsole($"Enable E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && !_isEnabled)
            {
                _isEnabled = true;
                base.SaveSetting("isEnabled", _isEnabled);

                // With a PIN set, the keypad and check sections are shown, which keeps the
                // controls hidden until the PIN is entered.
                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
                // Runs after displaySections so the new section visibility reaches the tile
                // properties.
                onUpdate();

                DoorLockEnabled?.Invoke();
            }
        }

        [ProgrammableOperation("Door Lock Disable")]
        public void DoorLockDisable()
        {
            onConsole($"Disable E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && _isEnabled)
            {
                _isEnabled = false;
                base.SaveSetting("isEnabled", _isEnabled);

                // Disabling hides all four sections.
                displaySections(false, false, false, false);
                onUpdate();

                DoorLockDisabled?.Invoke();
            }
        }

        [ProgrammableOperation("Door Lock Unlock")]
        public void DoorLockUnlock()
        {
            // Unlike DoorLockEnable, this acts even if the door is already unlocked. It saves
            // again and raises the event again.
            onConsole($"Locked A: {_isAutoOn} E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && _isEnabled)
            {
                _isLocked = false;
                base.SaveSetting("isLocked", _isLocked);
                onUpdate();

                // Only one event fires. With auto on, an unlock raises DoorLockUnlockedAuto and
                // not DoorLockUnlocked.
                if (_isAutoOn) DoorLockUnlockedAuto?.Invoke();
                else DoorLockUnlocked?.Invoke();
            }
        }

        [ProgrammableOperation("Door Lock Lock")]
        public void DoorLockLock()
        {
            onConsole($"Closed A: {_isAutoOn} E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && _isEnabled)
            {
                _isLocked = true;
                base.SaveSetting("isLocked", _isLocked);
                onUpdate();

                // Same choice as unlock: with auto on, only DoorLockLockedAuto fires.
                if (_isAutoOn) DoorLockLockedAuto?.Invoke();
                else DoorLockLocked?.Invoke();
            }
        }

        [ProgrammableOperation("Door Lock Auto On")]
        public void DoorLockAutoOn()
        {
            // Auto raises no event of its own. It decides which lock and unlock events fire later,
            // and it sets the green secondary icon.
            onConsole($"Auto On  O:{_isLocked} E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && _isEnabled)
            {
                _isAutoOn = true;
                base.SaveSetting("isAutoOn", _isAutoOn);
                onUpdate();
            }
        }

        [ProgrammableOperation("Door Lock Auto Off")]
        public void DoorLockAutoOff()
        {
            onConsole($"Auto Off O:{_isLocked} E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && _isEnabled)
            {
                _isAutoOn = false;
                base.SaveSetting("isAutoOn", _isAutoOn);
                onUpdate();
            }
        }
        [ProgrammableOperation("Door Lock Sensor Unlocked")]
        public void DoorLockSensorUnlocked()
        {
            // Sets the same state as DoorLockUnlock but raises no event, so a program can feed
            // sensor state back without triggering the Unlocked events.
            onConsole($"Locked A: {_isAutoOn} E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && _isEnabled)
            {
                _isLocked = false;
                base.SaveSetting("isLocked", _isLocked);
                onUpdate();
            }
        }

        [ProgrammableOperation("Door Lock Sensor Locked")]
        public void DoorLockSensorLocked()
        {
            // The sensor counterpart of DoorLockLock. It saves and updates the locked state, and
            // it raises no event.
            onConsole($"Closed A: {_isAutoOn} E:{_isEnabled} L:{_license.isLicensed}");

            if (_license.isLicensed && _isEnabled)
            {
                _isLocked = true;
                base.SaveSetting("isLocked", _isLocked);
                onUpdate();
            }
        }

        /// <summary>
        /// These events are raised only by the enable, disable, lock and unlock operations, never
        /// by the sensor or auto operations.
        /// </summary>
        [ProgrammableEvent("Door Lock Enabled")]
        public event Action DoorLockEnabled;

        [ProgrammableEvent("Door Lock Disabled")]
        public event Action DoorLockDisabled;

        [ProgrammableEvent("Door Lock Unlocked")]
        public event Action DoorLockUnlocked;

        [ProgrammableEvent("Door Lock Locked")]
        public event Action DoorLockLocked;

        [ProgrammableEvent("Door Lock Unlocked w/Auto")]
        public event Action DoorLockUnlockedAuto;

        [ProgrammableEvent("Door Lock Locked w/Auto")]
        public event Action DoorLockLockedAuto;

        #endregion

        #region "Startup"

        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                base.Connected = true;
                // Cleared before the replays below, so the onUpdate calls inside the operations
                // are not skipped.
                _initializing = false;
                _isInitialized = true;

                // Linked before the replays because every operation checks _license.isLicensed.
                _license.Link(_licenseKey);

                // The stored PIN defaults to the Starting PIN Code attribute when no setting exists.
                _currentPin = base.getSetting("currentPin", _initialPin);

                // DoorLockEnable/DoorLockDisable act only on a change, so the opposite state is set
                // first and the saved state is replayed with its event.
                bool savedEnabled = base.getSetting("isEnabled", true);
                // Example: saved true sets _isEnabled to false, then DoorLockEnable sets it to
                // true, saves it and raises DoorLockEnabled. If the tile is unlicensed the replay
                // does nothing, and the next line still restores the saved value.
                _isEnabled = !savedEnabled;
                if (savedEnabled) DoorLockEnable(); else DoorLockDisable();
                _isEnabled = savedEnabled;

                // Auto is restored before the lock state, so the lock replay raises the right
                // variant (plain or w/Auto). The replay also saves the same value back.
                _isAutoOn = base.getSetting("isAutoOn", false);
                if (_isAutoOn) DoorLockAutoOn(); else DoorLockAutoOff();

                _isLocked = base.getSetting("isLocked", false);
                // While enabled and licensed, this replay raises a Locked or Unlocked event (or
                // its auto variant) on every connect.
                if (_isLocked) DoorLockLock(); else DoorLockUnlock();

                onConsole($"E:{_isEnabled} O:{_isLocked} A:{_isAutoOn} CP:{!String.IsNullOrEmpty(_currentPin)}");
                // A non-empty restored PIN turns on PIN checking in DoCommand and decides which
                // sections show below.
                _enabledPin = !String.IsNullOrEmpty(_currentPin);
                // This runs last and shows the sections the enable and disable calls would: none
                // while disabled.
                displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);
                // Example: enabled with a PIN shows the keypad and check sections and hides the
                // controls. Enabled without a PIN shows only the controls.
                onUpdate();
            }
            catch (Exception xEx)
            {
                onException("Connect", xEx);
            }
        }

        protected override void onClear(String message)
        {
            // Hides the keypad, check, save and controls sections and shows the message in the
            // pinCode field.
            onConsole("onClear");

            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            ((PropertyValue<String>)_properties["pinCode"]).Value = message;
        }

        #endregion

        #region "Updates"

        protected override void onUpdate()
        {
            try
            {
                onConsole($"onUpdate {_initializing}:{_hasError}");
                // Returns before touching any property, so no values are committed while an error
                // is flagged or initialization is pending.
                if (_hasError || _initializing)
                    return;

                // The main icon follows the lock state. The secondary icon is yellow when
                // disabled, green when enabled with auto, and empty otherwise. The pinCode field
                // shows the typed PIN while the keypad is shown, and the lock status otherwise.
                // The open button is set when locked and the close button when unlocked, so each
                // button offers the opposite action. The auto checkbox icons mirror each other.
                onConsole($"handleUpdate O:{_isLocked} A:{_isAutoOn} E:{_isEnabled} SP:{_showPin} SCK:{_showCheck} SS:{_showSave} SC:{_showControls}");
                ((PropertyValue<string>)_properties["mainIcon"]).Value = _isLocked ? "icLocksOn" : "icLocksOff";
                ((PropertyValue<string>)_properties["secIcon"]).Value = !_isEnabled ? "icRemoteButtonYellow" : _isAutoOn ? "icRemoteButtonGreen" : "";

                ((PropertyValue<String>)_properties["mainStatus"]).Value = !_isEnabled ? "^Disabled" : (_isLocked ? "^MLocked" : "^MUnlocked");

                ((PropertyValue<String>)_properties["pinCode"]).Value = _showPin ? _pinCode : _isLocked ? "^Locked" : "^Unlocked";
                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;

                ((PropertyValue<bool>)_properties["open"]).Value = _isLocked;
                ((PropertyValue<bool>)_properties["close"]).Value = !_isLocked;
                ((PropertyValue<bool>)_properties["autoon"]).Value = !_isAutoOn;
                ((PropertyValue<bool>)_properties["autooff"]).Value = _isAutoOn;
                ((PropertyValue<String>)_properties["autoIconOn"]).Value = _isAutoOn ? "icCheckboxOn" : "icCheckboxOff";
                ((PropertyValue<String>)_properties["autoIconOff"]).Value = !_isAutoOn ? "icCheckboxOn" : "icCheckboxOff";

                // Commits once after all assignments so the tile receives every property change
                // together.
                base.Commit();
            }
            catch (Exception xEx) { onException("onUpdate", xEx); }
        }

        #endregion
    }
}
