/*
 * Switches one remote device on and off through a `_device` object, with a license check and an
 * enabled flag guarding every action. The constructor registers three user-entered strings
 * (address, token, device id) and two icon properties, and `onStrings` stores the values when they
 * arrive. `Connect` points the device object's callbacks at this class, restores the saved PIN and
 * enabled state, and starts a thread that picks the visible sections and links the device. Tile
 * commands from `DoCommand` and the programmable operations both end in `DeviceOn` or `DeviceOff`,
 * which call `onUpdate` to write power state, icons and section visibility to the properties and
 * commit them.
 */
using System;
using System.Threading;
using Crestron.RAD.Common.Attributes.Programming;
using SOLNOTEC.Devices;

namespace SOLNOTEC.Extensions
{
    public class BondBridgeDeviceExtension : SOLNOTECExtensionCloud
    {
        /// <summary>
        /// Created with the extension and kept for its whole life; each `Connect` reassigns its
        /// handlers and `Disconnect` unlinks it.
        /// </summary>
        private SOLNOTEC.Devices.BondBridgeDevice _device { get; set; } = new SOLNOTEC.Devices.BondBridgeDevice();

        private const string en = "BondBridgeDevice";
        private const string ei = "bbdevice";
        private const bool et = false;

        /// <summary>
        /// The base receives the short id, then the display name, then the false flag; that is not
        /// the order the constants are declared in.
        /// </summary>
        public BondBridgeDeviceExtension() : base(ei, en, et)
        {
            // Failures are logged, not thrown, so an exception in `establishAttributes` leaves
            // `establishProperties` unrun and the icon properties missing.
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

        /// <summary>
        /// Set only by `onStrings`, so they stay null until the matching attribute value arrives,
        /// and `spinUp` passes them to `Link` as they are.
        /// </summary>
        private string _httpAddress { get; set; }
        private string _localToken { get; set; }
        private string _deviceId { get; set; }


        /// <summary>
        /// Each label serves as both the title and the description of its attribute, except the
        /// device id, which gets a shorter title.
        /// </summary>
        private const string cIP = "Bond Bridge's IP Address";
        private const string cToken = "Bond Bridge's Local Token";
        private const string cDevice = "Bond Bridge's Device ID of the Device to control";

        private void establishAttributes()
        {
            establishAttributesLicense("https://extensions.example/?product=bond-bridge-device");
            establishAttributesScreen(false, true);
            establishAttributesPinCode("");
            establishAttributesClick(true);

            // The key given here must match a case in `onStrings`. Each default comes from
            // `_fillIns` under "ip", "token" or "id", falling back to an empty string.
            AddUserAttribute(Crestron.RAD.Common.Enums.UserAttributeType.Strings, "httpAddress", cIP, cIP, true, Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.Yes, Crestron.RAD.Common.Enums.UserAttributeDataType.String, _fillIns.getParameter("ip", ""));
            AddUserAttribute(Crestron.RAD.Common.Enums.UserAttributeType.Strings, "localToken", cToken, cToken, true, Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.Yes, Crestron.RAD.Common.Enums.UserAttributeDataType.String, _fillIns.getParameter("token", ""));
            AddUserAttribute(Crestron.RAD.Common.Enums.UserAttributeType.Strings, "deviceId", "Bond Bridge's Device ID", cDevice, true, Crestron.RAD.Common.Enums.UserAttributeRequiredForConnectionType.Yes, Crestron.RAD.Common.Enums.UserAttributeDataType.String, _fillIns.getParameter("id", ""));

            _onClick = true;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();
            establishPropertiesPincode();

            // `onUpdate` always sets these two opposite to each other: when `PowerState` is true,
            // `onPowerIcon` gets the checked icon and `offPowerIcon` the unchecked one.
            _properties["onPowerIcon"] = CreateProperty<string>(new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("onPowerIcon", "", Crestron.RAD.Common.Enums.DevicePropertyType.String));
            _properties["offPowerIcon"] = CreateProperty<string>(new Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyDefinition("offPowerIcon", "", Crestron.RAD.Common.Enums.DevicePropertyType.String));
        }

        private bool _isOpened { get; set; }

        protected override Crestron.RAD.Common.Interfaces.ExtensionDevice.IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"DoCommand {command} O:{_isOpened} L:{_license.isLicensed}");

            try
            {
                // While a PIN is active, every command first goes through
                // `processUiInputsPinCode`. When that returns false, the result is an "Invalid Pin
                // Code" error and the switch is never reached.
                if (_enabledPin)
                    if (!processUiInputsPinCode(command, parameters))
                        return new Crestron.RAD.DeviceTypes.ExtensionDevice.OperationResult(Crestron.RAD.Common.Interfaces.ExtensionDevice.OperationResultCode.ExecutionError, "Invalid Pin Code");

                // Commands other than these three change nothing and still return Successful.
                // Exceptions thrown by the power calls are logged, and the method also returns
                // Successful after them.
                switch (command)
                {
                    case "toggle": DeviceToggle(); break;
                    case "on": DeviceOn(); break;
                    case "off": DeviceOff(); break;
                }
            }
            catch (Exception e)
            {
                onException("BondBridge Device DOCommand Exception", e);
            }

            return new Crestron.RAD.DeviceTypes.ExtensionDevice.OperationResult(Crestron.RAD.Common.Interfaces.ExtensionDevice.OperationResultCode.Successful);
        }

        [ProgrammableOperation("Enable")]
        public void Enable()
        {
            onConsole($"BondBridge Device Enable E:{_isEnabled} L:{_license.isLicensed}");

            // Both checks return silently: nothing is saved, the UI is not refreshed and no event
            // is raised. `Connect` depends on this when it replays the saved state.
            if (!_license.isLicensed) return;

            if (_isEnabled) return;

            _isEnabled = true;

            // Saved so that `Connect` can restore the flag through `getSetting` on the next start.
            SaveSetting("isEnabled", _isEnabled);

            displaySections(false, false, false, true);

            onUpdate();

            Enabled?.Invoke();
        }

        [ProgrammableOperation("Disable")]
        public void Disable()
        {
            onConsole($"BondBridge Device Disable E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;

            if (!_isEnabled) return;

            _isEnabled = false;

            SaveSetting("isEnabled", _isEnabled);

            displaySections(false, false, false, false);

            onUpdate();

            Disabled?.Invoke();
        }

        [ProgrammableOperation("Device Toggle")]
        public void DeviceToggle()
        {
            onConsole($"BondBridge Device Device Toggle E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;

            if (!_isEnabled) return;

            // The choice rests on the state cached in `_device`. For example, when `PowerState`
            // reads true, `DeviceOff` runs, calls `turnOffPower` and raises `DeviceIsOff`.
            if (_device.PowerState)
                DeviceOff();
            else
                DeviceOn();
        }

        [ProgrammableOperation("Device On")]
        public void DeviceOn()
        {
            onConsole($"BondBridge Device Device On E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;

            if (!_isEnabled) return;

            // The UI refresh and then `DeviceIsOn` follow `turnOnPower` directly, with no check of
            // `PowerState` in between.
            _device.turnOnPower();

            onUpdate();

            DeviceIsOn?.Invoke();
        }

        [ProgrammableOperation("Device Off")]
        public void DeviceOff()
        {
            onConsole($"BondBridge Device Device Off E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed) return;

            if (!_isEnabled) return;

            _device.turnOffPower();

            onUpdate();

            DeviceIsOff?.Invoke();
        }

        /// <summary>
        /// Raised only after the matching operation has passed its license and enabled checks.
        /// </summary>
        [ProgrammableEvent("Enabled")]
        public event Action Enabled;
        [ProgrammableEvent("Disabled")]
        public event Action Disabled;

        [ProgrammableEvent("Device Is On")]
        public event Action DeviceIsOn;
        [ProgrammableEvent("Device Is Off")]
        public event Action DeviceIsOff;

        protected override void onStrings(string key, string value)
        {
            // The base handles its own keys first; keys not listed here are ignored by this class.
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
                // Each Connect sets the handlers, replacing those of an earlier Connect.
                _device.onConsole = new Action<string>(onConsole);
                _device.onBegin = new Action(onBegin);
                _device.onEnd = new Action(onEnd);
                _device.onException = new Action<string, Exception>(onException);
                _device.onInvalidAddress = new Action(handleHTTPInvalid);
                _device.onInvalidToken = new Action(handleTokenInvalid);
                _device.onInvalidDevice = new Action(handleDeviceInvalid);
                _device.onErrorEncountered = new Action<string>(onErrorLog);
                _device.onError = new Action<string>((string s) => { onError(s, "icRemoteButtonRed", true); });

                // Marked connected before the license and the device are linked; the device link
                // itself happens later, on the `spinUp` thread.
                Connected = true;

                // The license is linked before the replay below because `Enable` and `Disable`
                // both return early while `_license.isLicensed` is false.
                _license.Link(_licenseKey);

                // An empty PIN here leads to `_enabledPin` being false, so commands skip the PIN
                // check.
                _currentPin = getSetting("currentPin", _initialPin);
                bool savedEnabled = getSetting("isEnabled", true);

                // Enable and Disable return at once on their "already in that state" check, so the
                // opposite state is set first and the saved state is replayed with its event.
                _isEnabled = !savedEnabled;
                if (savedEnabled)
                    Enable();
                else
                    Disable();
                // Needed because the replay can stop at the license check. For example, when
                // unlicensed with true saved, `_isEnabled` is first set to false and `Enable`
                // returns at once, so only this line restores true.
                _isEnabled = savedEnabled;

                onConsole($"E:{_isEnabled} H:{_onHome} R:{_onRoom} CP:{_currentPin}");

                // Set after the replay, so the sections that `Enable` chose did not yet account
                // for the PIN; `spinUp` chooses them again once this is known.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);

                // Linking runs on its own thread so `Connect` returns without waiting; `spinUp`
                // reads the address, token and id as they are when it runs.
                Thread connectBonbBridgeDevice = new Thread(new ThreadStart(spinUp));

                connectBonbBridgeDevice.Start();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }

        public override void Disconnect()
        {
            onConsole("disconnect");

            _device?.UnLink();
        }

        private void spinUp()
        {
            onConsole("spinUp");

            // With a PIN set, the keypad and check sections show and controls stay hidden; without
            // one, controls show directly. A disabled tile shows neither, as after Disable.
            displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);

            // Any of these values is still null if its attribute had not arrived through
            // `onStrings` by this point.
            _device.Link(_httpAddress, _localToken, _deviceId);
        }
        /// <summary>
        /// The three handlers differ only in the message key. Each uses the red icon and the same
        /// true flag as the `onError` lambda set in `Connect`.
        /// </summary>
        private void handleHTTPInvalid()
        {
            onError("^HTTPInvalid", "icRemoteButtonRed", true);
        }
        private void handleTokenInvalid()
        {
            onError("^TokenInvalid", "icRemoteButtonRed", true);
        }
        private void handleDeviceInvalid()
        {
            onError("^DeviceInvalid", "icRemoteButtonRed", true);
        }

        /// <summary>
        /// Only the four section flags are reset; icons, status and title keep their last values.
        /// </summary>
        protected override void onClear(string message)
        {
            onConsole("onClear " + message);

            ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["pin"]).Value = false;
            ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["save"]).Value = false;
            ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["controls"]).Value = false;
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole($"onUpdate {_initializing}:{_hasError}");
                // While an error or initialization is pending, nothing is written or committed, so
                // the tile keeps its earlier values.
                if (_hasError || _initializing) return;
                onConsole($"onUpdate E:{_isEnabled} SP:{_showPin} SCK:{_showCheck} SS:{_showSave} SC:{_showControls}");
                onConsole($"onUpdate FS:{_device.PowerState}");

                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["save"]).Value = _showSave;
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<bool>)_properties["controls"]).Value = _showControls;

                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainIcon"]).Value = _device.PowerState ? "icPower" : "icPowerRegular";
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["secIcon"]).Value = !_isEnabled ? "icRemoteButtonYellow" : "";
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainStatus"]).Value = !_isEnabled ? "^Disabled" : _device.PowerState ? "^On" : "^Off";
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["mainTitle"]).Value = _device.Name;
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["pinCode"]).Value = _showPin ? _pinCode : (_device.PowerState ? "^On" : "^Off");
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["onPowerIcon"]).Value = _device.PowerState ? "icCheckboxOn" : "icCheckboxOff";
                ((Crestron.RAD.DeviceTypes.ExtensionDevice.PropertyValue<string>)_properties["offPowerIcon"]).Value = !_device.PowerState ? "icCheckboxOn" : "icCheckboxOff";

                // All the values above go out in one commit. The status reads "^Disabled" when
                // disabled, otherwise "^On" or "^Off" from `PowerState`, and `pinCode` shows the
                // typed PIN only while the keypad is shown.
                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
