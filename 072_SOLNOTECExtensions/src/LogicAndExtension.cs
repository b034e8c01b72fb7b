/*
 * Runs a pin-protected lock tile. It registers user settings and UI properties, restores the saved
 * pin, enabled flag and opened state on Connect, and turns UI commands and programmable operations
 * into locked or unlocked states. PinLock and PinUnlock have two modes: with update they reset the
 * shown sections and leave the rest to onUpdate, and without it they raise their event and save
 * the state. onUpdate sets the opened state from the shown controls, fills the tile properties and
 * commits them. It does nothing while _initializing or _hasError is set.
 */
using System;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Newtonsoft.Json;

namespace SOLNOTEC.Extensions
{
	public class LogicAndExtension : SOLNOTECExtensionCloud
    {
        /// <summary>
        /// The three constants go to the base constructor in the order Ei, En, Et, not in the order
        /// they are declared.
        /// </summary>
        const string En = "UITilePin";
        const string Ei = "uipin";
        const bool Et = false;

        public LogicAndExtension()
            : base(Ei, En, Et)
        {
            // A failure while registering attributes or properties is logged through onException,
            // not thrown, so the object is still constructed.
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }

        void establishAttributes()
        {
            // Licensing is set up first; DoCommand and every Pin operation fail or return early
            // while _license.isLicensed is false.
            establishAttributesLicense("https://licensing.example/product/logic-and/");

            establishAttributesScreen(false, true);
            establishAttributesPinCode("1234");

            // Optional integer setting with a default of 10 seconds, described by the cPin text.
            AddUserAttribute(UserAttributeType.Str, "pinTimeout", "Seconds Till Pin Resets", cPin, true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.Integer, "10");

            AddUserAttribute(UserAttributeType.Str, "lockedIcon", "Lock Icon", "Icon to use when Locked", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.String, "icLocksOn");
            AddUserAttribute(UserAttributeType.Str, "lockedText", "Lock Text", "Text to display when Locked", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.String, "Locked");

            AddUserAttribute(UserAttributeType.Str, "unlockedIcon", "Unlock Icon", "Icon to use when Unlocked", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.String, "icLocksOff");
            AddUserAttribute(UserAttributeType.Str, "unlockedText", "Unlock Text", "Text to display when UnLocked", true, UserAttributeRequiredForConnectionType.Optional, UserAttributeDataType.String, "UnLocked");

            _onClick = false;
            _onlyTile = false;
        }
        void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();
        }

        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));

            // The license check comes before the pin check, so an unlicensed tile answers "License
            // Expired" even to a correct pin.
            if (!_license.isLicensed) return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                // When a pin is set, every command, lock included, must pass
                // processUiInputsPinCode; a false result stops it with "Invalid Pin Code".
                if (_enabledPin)
                    if (!processUiInputsPinCode(command, parameters))
                        return new OperationResult(OperationResultCode.Error, "Invalid Pin Code");

                switch (command)
                {
                    // Uses the update mode, so the timer stops, the sections reset as in Connect
                    // and onUpdate settles the final state; other commands do nothing here.
                    case "lock": PinLock(); break;
                    default: break;
                }
            }
            catch (Exception e) { onException("DoCommand", e); }

            // Unknown commands return Success, and so does a command whose exception was caught
            // and logged above.
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// True while unlocked; saved under "isOn" and restored in Connect.
        /// </summary>
        bool _isOpened { get; set; }

        [ProgrammableOperation("Pin Enable")]
        public void PinEnable()
        {
            onConsole("Enable E:" + _isEnabled + " L:" + _license.isLicensed);
            // A repeated enable returns here, so PinEnabled fires only on a change, after onUpdate
            // has run.
            if (!_license.isLicensed || _isEnabled) return;
            _isEnabled = true;
            onUpdate();
            PinEnabled?.Invoke();
            SaveSetting("isEnabled", _isEnabled);
        }

        [ProgrammableOperation("Pin Disable")]
        public void PinDisable()
        {
            onConsole("Disable E:" + _isEnabled + " L:" + _license.isLicensed);
            if (!_license.isLicensed || !_isEnabled) return;
            _isEnabled = false;
            onUpdate();
            PinDisabled?.Invoke();
            SaveSetting("isEnabled", _isEnabled);
        }

        [ProgrammableOperation("Pin Lock")]
        public void PinLock(bool update = true)
        {
            onConsole("Lock E:" + _isEnabled + " L:" + _license.isLicensed + " O:" + _isOpened);
            // A disabled or unlicensed tile ignores the request and leaves _isOpened unchanged.
            if (!_isEnabled || !_license.isLicensed) return;
            _isOpened = false;
            // onUpdate takes the state from the sections shown, so a lock from outside shows the keypad first (as
            // Connect does); onUpdate then raises the event and saves the state.
            if (update) { timerStop(); displaySections(_enabledPin, _enabledPin, false, !_enabledPin); onUpdate(); return; }
            // Only the non-update mode gets here, as called from onUpdate and Connect; the event
            // fires on each such call, even if the tile was already locked.
            PinLocked?.Invoke();
            SaveSetting("isOn", false);
        }

        [ProgrammableOperation("Pin Unlock")]
        public void PinUnlock(bool update = true)
        {
            onConsole("Unlock E:" + _isEnabled + " L:" + _license.isLicensed + " O:" + _isOpened);
            if (!_isEnabled || !_license.isLicensed) return;
            _isOpened = true;
            // As in PinLock: the controls are shown first, so onUpdate keeps the tile unlocked.
            if (update) { displaySections(false, false, false, true); onUpdate(); return; }
            PinUnlocked?.Invoke();
            SaveSetting("isOn", true);
        }

        [ProgrammableEvent("Pin Enabled")]
        public event Action PinEnabled;

        [ProgrammableEvent("Pin Disabled")]
        public event Action PinDisabled;

        [ProgrammableEvent("Pin Locked")]
        public event Action PinLocked;

        [ProgrammableEvent("Pin Unlocked")]
        public event Action PinUnlocked;

        #region custom attributes

        /// <summary>
        /// Description text shown for the pinTimeout attribute.
        /// </summary>
        const string cPin = "Number of seconds for the Pin code to expire. ";

        #endregion custom attributes

        #region get device settings

        /// <summary>
        /// Each stays null until onStrings receives its key, and onUpdate writes the value as it
        /// is.
        /// </summary>
        string _lockedIcon { get; set; }
        string _lockedText { get; set; }
        string _unlockedIcon { get; set; }
        string _unlockedText { get; set; }

        protected override void onStrings(string key, string value)
        {
            // The base runs first; keys other than these four are left to it.
            base.onStrings(key, value);
            switch (key)
            {
                case "lockedIcon": _lockedIcon = value; break;
                case "lockedText": _lockedText = value; break;
                case "unlockedIcon": _unlockedIcon = value; break;
                case "unlockedText": _unlockedText = value; break;
            }
        }
        #endregion get device settings

        #region activate

        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                Connected = true;

                _isInitialized = true;

                _license.Link(_licenseKey);

                // Falls back to _initialPin when no pin was saved.
                _currentPin = getSetting<string>("currentPin", _initialPin);

                // A tile with nothing saved starts enabled and locked.
                _isEnabled = getSetting<bool>("isEnabled", true);
                // "isOn" holds the opened state: PinUnlock saves true and PinLock saves false.
                _isOpened = getSetting<bool>("isOn", false);

                // Replays the restored state by raising the matching event and saving it again; a
                // disabled or unlicensed tile returns at once.
                if (_isOpened) PinUnlock(false); else PinLock(false);

                // Cleared only after the replay and before onUpdate below, which returns early
                // while it is set.
                _initializing = false;

                // Any non-empty pin turns pin checking on; an empty one lets DoCommand skip
                // processUiInputsPinCode.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);
                // The pin itself is never logged; "****" or an empty string only shows whether one
                // exists.
                onConsole("O:" + _isOpened + " CP:" + (string.IsNullOrEmpty(_currentPin) ? "" : "****") + " EP:" + _enabledPin + " ");

                // The same call PinLock makes: with a pin the first two flags are set, without one
                // only the last.
                displaySections(_enabledPin, _enabledPin, false, !_enabledPin);

                onUpdate();
            }
            catch (Exception e) { onException("Connect", e); }
        }

        /// <summary>
        /// Hides the keypad, pin, save and lock controls and puts the message in the pin field; nothing
        /// is committed here.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            ((PropertyValue<string>)_properties["pinCode"]).Value = message;
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole("onUpdate " + _initializing + ":" + _hasError + ":" + _showControls);

                // When this guard passes, shown controls mean unlocked. Because onUpdate calls
                // PinUnlock or PinLock in the non-update mode, every pass on an enabled, licensed
                // tile raises PinLocked or PinUnlocked and saves "isOn". A disabled tile keeps its
                // old _isOpened.
                if (_hasError || _initializing) return;

                if (_showControls) PinUnlock(false); else PinLock(false);
                ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;

                ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((PropertyValue<bool>)_properties["save"]).Value = _showSave;

                // When disabled, the secondary icon and the status text show it.
                if (_isEnabled)
                {
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOpened ? _unlockedIcon : _lockedIcon;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOpened ? _unlockedText : _lockedText;
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "";
                }
                else
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOpened ? _unlockedIcon : _lockedIcon;
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = "Disabled";
                }

                // Runs once, after every property of this pass is set.
                Commit();
            }
            catch (Exception e) { onException("onUpdate", e); }
        }

        #endregion activate
    }
}
