/*
 * Runs a door-lock user tile: it keeps the lock, enable and PIN state, shows that state through a
 * set of named properties, and raises programmable events that the control program wires to the
 * real lock. Settings entered by the user arrive as change events from the helper protocol.
 * Connect merges them with values stored through SaveSetting and GetSetting before it draws the
 * first state. Tile commands go through DoCommand, which runs a small PIN flow: keypress fills a
 * buffer, check and change compare the buffer with the current PIN, and save stores a new PIN.
 * Four flags set by displaySections choose which sections are visible, and handleUpdate copies all
 * state into the properties and commits them. While a PIN is set, a single-shot two-minute timer
 * puts the keypad back after each step that opens the controls or the save section.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Timers;

using Crestron.SimplSharp;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;


using SOLNOTEC.License;

using SOLNOTEC.Extensions.Helper;

using System.Threading;

namespace SOLNOTEC.Extensions
{
    /// <summary>
    /// Acts as both the extension device and its programmable surface: the door lock is never
    /// driven directly, and lock or unlock requests only raise events.
    /// </summary>
    public class UITileDoorLock : AExtensionDevice, ICloudConnected, ISerial
    {
        /// <summary>
        /// Passed to the LicenseKey constructor together with the executing assembly.
        /// </summary>
        private const string _desc = "uidlf";

        private const string cObtain = "Clicking the link on the right, take's you to vendor.example where you can purchase a license key.";
        private const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";

        private const string cPinCode = "Enter initial numeric PIN code.  Leave blank to disable PIN.";
        private const string cClick = "Indicates if the extension is clickable when the tile is touched";

        private const string cDefault = "https://vendor.example/product/ui-tile-door-lock-u-feedback/";

        #region Startup - Connection - Shutdown
        /// <summary>
        /// Keyed by the property names the tile UI binds to. handleUpdate and onError cast each
        /// entry back to the type it was created with, so a key created with the wrong type fails
        /// at that cast.
        /// </summary>
        readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        /// <summary>
        /// Created as a field initializer, so it exists before the constructor subscribes to its
        /// events.
        /// </summary>
        private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), _desc, 120);
        private bool _isDebugging { get; set; } = false;
        /// <summary>
        /// The interval is 120000 ms, which is two minutes. The constructor makes it single-shot,
        /// so each Start gives one expiry.
        /// </summary>
        private System.Timers.Timer _timer { get; set; } = new System.Timers.Timer(120000);
        /// <summary>
        /// Digits typed so far on the tile keypad. It is separate from _currentPin, the PIN the
        /// buffer is checked against.
        /// </summary>
        private string _pinCode { get; set; } = "";

        /// <summary>
        /// Wires up the license before the attributes and properties. Any exception is only logged,
        /// so the extension still loads.
        /// </summary>
        public UITileDoorLock()
        {
            try
            {
                onConsole($"CONSTRUCTOR");
                establishLicense();
                establishAttributes();
                establishProperties();

                // With AutoReset off, Elapsed fires once per Start, and the keypad comes back only
                // after a new step restarts the timer.
                _timer.Stop();
                _timer.Elapsed += timerExpired;
                _timer.AutoReset = false;
            }
            catch (Exception ex) { onException("constructor", ex); }
        }
        /// <summary>
        /// Subscribes to the license events and takes its debug flag at once, so onConsole output
        /// follows the license from then on.
        /// </summary>
        private void establishLicense()
        {
            _license.onLicenseExpired += handleLicenseExpired;
            _license.onDebugChanged += handleLicenseDebug;
            _license.onCommand += handleLicenseCommand;

            // Gives the starting value; handleLicenseDebug keeps it current afterwards.
            _isDebugging = _license.isDebugging;
        }
        private void handleLicenseDebug(bool state)
        {
            _isDebugging = state;
        }
        private void handleLicenseCommand(string[] command)
        {
        }

        /// <summary>
        /// Declares the settings shown to the user. The keys licenseKey, pinCode, onHome, onRoom
        /// and isClickable are the keys that handleStrings and handleBools pick out.
        /// </summary>
        private void establishAttributes()
        {
            AddUserAttribute(UserAttributeType.Info, string.Empty, "Obtain License Key", cObtain, true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, cDefault, "vendor.example");
            AddUserAttribute(UserAttributeType.Property, "licenseKey", "Enter License Key", cLicense, true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, "");

            AddUserAttribute(UserAttributeType.Property, "onHome", "Show in Home Screen", "Checked to show on Home screen", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.Boolean, "false");
            AddUserAttribute(UserAttributeType.Property, "onRoom", "Show on Room Screen", "Checked to show in Room screen", true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.Boolean, "true");

            // Sets the starting PIN only. A PIN stored later by the save command under
            // "currentPin" takes its place at Connect.
            AddUserAttribute(UserAttributeType.Property, "pinCode", "Starting PIN Code", cPinCode, true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.String, "");
            AddUserAttribute(UserAttributeType.Property, "isClickable", "Check to make Clickable", cClick, true, UserAttributeRequiredForConnectionType.True, UserAttributeDataType.Boolean, "true");
        }
        /// <summary>
        /// Creates the properties the UI definition binds to. Only handleUpdate, onError and the
        /// PIN commands change their values.
        /// </summary>
        private void establishProperties()
        {
            _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
            _properties["secIcon"] = CreateProperty<string>(new PropertyDefinition("secIcon", "", DevicePropertyType.String));
            _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
            _properties["pinCode"] = CreateProperty<string>(new PropertyDefinition("pinCode", "", DevicePropertyType.String));
            _properties["keypad"] = CreateProperty<bool>(new PropertyDefinition("keypad", "", DevicePropertyType.Boolean));
            _properties["pin"] = CreateProperty<bool>(new PropertyDefinition("pin", "", DevicePropertyType.Boolean));
            _properties["save"] = CreateProperty<bool>(new PropertyDefinition("save", "", DevicePropertyType.Boolean));
            _properties["controls"] = CreateProperty<bool>(new PropertyDefinition("controls", "", DevicePropertyType.Boolean));
            _properties["open"] = CreateProperty<bool>(new PropertyDefinition("open", "", DevicePropertyType.Boolean));
            _properties["close"] = CreateProperty<bool>(new PropertyDefinition("close", "", DevicePropertyType.Boolean));

            // Maps the auto state to two properties and two checkbox icons; _isAutoOn is never set
            // in this class, so these always show its default of false.
            _properties["autoon"] = CreateProperty<bool>(new PropertyDefinition("autoon", "", DevicePropertyType.Boolean));
            _properties["autooff"] = CreateProperty<bool>(new PropertyDefinition("autooff", "", DevicePropertyType.Boolean));
            _properties["autoIconOn"] = CreateProperty<string>(new PropertyDefinition("autoIconOn", "", DevicePropertyType.String));
            _properties["autoIconOff"] = CreateProperty<string>(new PropertyDefinition("autoIconOff", "", DevicePropertyType.String));

        }

        /// <summary>
        /// Handles tile commands. A command that fails a PIN or state check returns Error, and
        /// every other path returns Success, including one that throws, because the catch only
        /// logs.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"DoCommand {command} LO:{_isLocked} L:{_license.isLicensed}");

            try
            {
                switch (command)
                {
                    // When the door is locked this asks for a momentary unlock, gated by the PIN,
                    // and otherwise it asks for a lock. Both calls still return early when the
                    // lock is unlicensed or disabled.
                    case "toggle":
                        if (_isLocked)
                        {
                            if (!pinSatisfied()) return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                            DoorLockUMomentary();
                        }
                        else DoorLockLock();
                        break;

                    case "keypress":
                        // The parameter "10" clears the buffer, "11" removes the last character,
                        // and any other value is appended; for example, "1", "2", "11", "3" leaves
                        // "13".
                        switch (parameters[0])
                        {
                            case "10": _pinCode = ""; break;
                            case "11": _pinCode = _pinCode.Substring(0, _pinCode.Length - 1); break;
                            default: _pinCode += parameters[0]; break;
                        }

                        ((PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                        Commit();
                        break;

                    // Checks the typed buffer against the current PIN. On a match it opens the
                    // controls, which makes pinSatisfied true until the timer puts the keypad
                    // back.
                    case "check":
                        onConsole("check");

                        // Digits have no case, so the ignore-case comparison acts as an exact
                        // match on numeric PINs.
                        if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return new OperationResult(OperationResultCode.Error, "Invalid Pin Code Entered");
                        }

                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";

                        // The flags are pin, check, save and controls, in that order; this call
                        // shows only the controls.
                        displaySections(false, false, false, true);
                        handleUpdate();

                        timerStart();

                        break;

                // Same PIN check as "check", but on success it shows the keypad and save sections
                // so a new PIN can be typed and then stored with "save".
                case "change":
                        onConsole("change");

                        if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return new OperationResult(OperationResultCode.Error, "Invalid Pin Code Entered");
                        }

                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";

                        // Keypad and save are shown and check is hidden, so after the PIN is typed
                        // the next step is "save", not "check".
                        displaySections(true, false, true, false);
                        handleUpdate();

                        timerStart();

                        break;

                    // Always clears the buffer. It then leaves the keypad in place unless a PIN
                    // change is under way or the controls are already open.
                    case "cancel":
                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";

                        // For example, with PIN "1234" set and only the keypad showing, cancel
                        // just empties the buffer. During a change, with save showing, it goes
                        // back to the controls.
                        if (!_showSave && !pinSatisfied())
                        {
                            Commit();
                            break;
                        }

                        displaySections(false, false, false, true);
                        handleUpdate();

                        Commit();

                        timerStart();

                        break;
                    // Stores the buffer as the new PIN and returns to the controls.
                    case "save":
                        // Refused only when a PIN exists and the save section isn't showing. With
                        // no PIN set, save works from any state and can set a first PIN.
                        if (!_showSave && _enabledPin)
                        {
                            return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        }

                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";

                        displaySections(false, false, false, true);
                        handleUpdate();

                        // The new PIN takes effect at once and is kept for the next Connect.
                        // Saving an empty buffer disables the PIN.
                        _currentPin = _pinCode;
                        _enabledPin = !string.IsNullOrEmpty(_currentPin);
                        SaveSetting("currentPin", _pinCode);
                        _pinCode = "";

                        timerStart();
                        break;

                    // Both unlock commands need the PIN to be satisfied. Lock has no PIN gate.
                    case "unlockM":
                        if (!pinSatisfied()) return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        DoorLockUMomentary();
                        break;
                    case "unlockL":
                        if (!pinSatisfied()) return new OperationResult(OperationResultCode.Error, "Pin Code Required");
                        DoorLockULatch();
                        break;
                    case "lock":
                        DoorLockLock();
                        break;
                }
            }
            catch (Exception ex)
            {
                 CrestronConsole.PrintLine($"DOCommand Exception {ex.Message}");
            }

            return new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// True when no PIN is set or the controls are showing. Showing the controls is what proves
        /// a PIN was entered, either through "check" or through the flows that end on the controls.
        /// </summary>
        private bool pinSatisfied()
        {
            return !_enabledPin || _showControls;
        }
        /// <summary>
        /// The timer only runs when a PIN is set; without one, the controls stay open.
        /// </summary>
        private void timerStart()
        {
            if (!_enabledPin) return;
            _timer.Start();
        }
        private void timerStop()
        {
            _timer.Stop();
        }
        /// <summary>
        /// Setting check to true with controls false makes pinSatisfied false again, so unlocking
        /// needs the PIN once more.
        /// </summary>
        private void timerExpired(object sender, ElapsedEventArgs args)
        {
            // The timer raises Elapsed on a thread-pool thread; the panel shows the keypad again.
            displaySections(true, true, false, false);
            handleUpdate();
        }

        /// <summary>
        /// Accepts every property write and ignores it. Changes reach this class only through
        /// DoCommand and the programmable operations.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        #endregion

        #region Program Interface

        /// <summary>
        /// Does nothing unless the license is valid and the lock is currently disabled. It stores
        /// the new state so that Connect restores it.
        /// </summary>
        [ProgrammableOperation("Door Lock Enable")]
        public void DoorLockEnable()
        {
            onConsole($"Enable E:{_isEnabled} L:{_license.isLicensed}");
            // The same license-and-enable guard appears on each programmable operation, so none of
            // them acts before the license is linked in Connect.
            if (!_license.isLicensed || _isEnabled) return;

            _isEnabled = true;
            SaveSetting("isEnabled", _isEnabled);

            // Re-enabling shows the keypad when a PIN is configured, else the controls.
            displaySections(_enabledPin, _enabledPin, false, !_enabledPin);
            handleUpdate();

            DoorLockEnabled?.Invoke();
        }

        /// <summary>
        /// Stores the disabled state and hides all four sections. handleUpdate then shows the
        /// disabled status and icon.
        /// </summary>
        [ProgrammableOperation("Door Lock Disable")]
        public void DoorLockDisable()
        {
            onConsole($"Disable E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;

            _isEnabled = false;
            SaveSetting("isEnabled", _isEnabled);
            // With every section hidden, the tile offers no keypad or controls while the lock is
            // disabled.
            displaySections(false, false, false, false);

            handleUpdate();

            DoorLockDisabled?.Invoke();
        }

        /// <summary>
        /// Sensor feedback: it records the real lock state from the control program and stores it
        /// for the next Connect. It raises no event.
        /// </summary>
        [ProgrammableOperation("Door Lock Feedback Unlocked")]
        public void DoorLockSensorUnlocked()
        {
            onConsole($"Sensor Unlock E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;

            _isLocked = false;
            SaveSetting("isLocked", _isLocked);

            handleUpdate();
        }

        [ProgrammableOperation("Door Lock Feedback Locked")]
        public void DoorLockSensorLocked()
        {
            onConsole($"Sensor Lock E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;

            _isLocked = true;
            SaveSetting("isLocked", _isLocked);

            handleUpdate();
        }
        /// <summary>
        /// These three only raise events for the control program to act on. _isLocked changes only
        /// when the sensor operations report back.
        /// </summary>
        [ProgrammableOperation("Door Lock Lock")]
        public void DoorLockLock()
        {
            onConsole($"Lock E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;

            DoorLockLocked?.Invoke();
        }

        [ProgrammableOperation("Door Lock UnLock Momentary")]
        public void DoorLockUMomentary()
        {
            onConsole($"Momentary E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;

            DoorLockMomentary?.Invoke();
        }

        [ProgrammableOperation("Door Lock UnLock Latched")]
        public void DoorLockULatch()
        {
            onConsole($"Latched  O:{_isLocked} E:{_isEnabled} L:{_license.isLicensed}");
            if (!_license.isLicensed || !_isEnabled) return;

            DoorLockLatched?.Invoke();
        }

        /// <summary>
        /// The events are raised from DoCommand, from the operations above and, through Enable and
        /// Disable, from Connect.
        /// </summary>
        [ProgrammableEvent("Door Lock Enabled")]
        public event Action DoorLockEnabled;

        [ProgrammableEvent("Door Lock Disabled")]
        public event Action DoorLockDisabled;

        [ProgrammableEvent("Door Lock Locked")]
        public event Action DoorLockLocked;

        [ProgrammableEvent("Door Lock Momentary")]
        public event Action DoorLockMomentary;

        [ProgrammableEvent("Door Lock Latched")]
        public event Action DoorLockLatched;

        #endregion

        #region Driver Interface
        /// <summary>
        /// Builds the helper transport and protocol, gives the protocol the driver data, and then
        /// subscribes to its change events, which fill the configuration fields.
        /// </summary>
        public void Initialize()
        {
            try
            {
                onConsole("*** INITIALIZE");
                ConnectionTransport = new SOLNOTEC.Extensions.Helper.Transport();

               // Both derived-type casts below depend on this assignment, so DeviceProtocol must
               // keep the helper Protocol type.
               DeviceProtocol = new SOLNOTEC.Extensions.Helper.Protocol(ConnectionTransport, 1);
                ((SOLNOTEC.Extensions.Helper.Protocol)DeviceProtocol).Initialize(DriverData);

                ((SOLNOTEC.Extensions.Helper.Protocol)DeviceProtocol).onStringChanged += handleStrings;
                ((SOLNOTEC.Extensions.Helper.Protocol)DeviceProtocol).onBoolChanged += handleBools;
                ((SOLNOTEC.Extensions.Helper.Protocol)DeviceProtocol).onUShortChanged += handleUShorts;
            }
            catch (Exception ex)
            {
                onException("Initializee", ex);
            }
        }

        /// <summary>
        /// Set from the licenseKey setting and passed to the license in Connect.
        /// </summary>
        private string _licenseKey { get; set; }
        /// <summary>
        /// Starts as the pinCode setting. Connect replaces it with the stored "currentPin" when one
        /// exists, and save replaces it while running.
        /// </summary>
        private string _currentPin { get; set; }

        /// <summary>
        /// Keys not listed are ignored.
        /// </summary>
        private void handleStrings(string key, string value)
        {
            onConsole($"handleStrings {key}");
            switch (key)
            {
                default: break;
                case "licenseKey": _licenseKey = value; break;
                case "pinCode": _currentPin = value; break;
            }
        }

        private bool _onHome { get; set; }
        private bool _onRoom { get; set; }
        private bool _isClickable { get; set; }
        /// <summary>
        /// Stored under "isEnabled" and read back in Connect.
        /// </summary>
        private bool _isEnabled { get; set; }

        private bool _isLocked { get; set; }
        private bool _isAutoOn { get; set; }

        /// <summary>
        /// True exactly when _currentPin is non-empty. Connect and save recompute it every time
        /// they change the PIN.
        /// </summary>
        private bool _enabledPin { get; set; }
        private bool _acceptedPin { get; set; }


        /// <summary>
        /// The four flags written together by displaySections and shown by handleUpdate.
        /// </summary>
        private bool _showPin { get; set; }
        private bool _showCheck { get; set; }
        private bool _showSave { get; set; }
        private bool _showControls { get; set; }

        /// <summary>
        /// Keeps the display choices that GetUiDefinition uses when it rewrites the UI file.
        /// </summary>
        private void handleBools(string key, bool value)
        {
            onConsole($"handleBools {key}:{value}");
            switch (key)
            {
                default: break;
                case "onHome": _onHome = value; break;
                case "onRoom": _onRoom = value; break;
                case "isClickable": _isClickable = value; break;

            }
        }

        private void handleUShorts(string key, ushort value)
        {
            onConsole($"handleUShorts {key}:{value}");
        }

        /// <summary>
        /// Order matters here: the license is linked before the operations it guards run, and the
        /// stored PIN is read before _enabledPin is computed from it.
        /// </summary>
        public override void Connect()
        {
            onConsole("*** CONNECT");

            try
            {
                Connected = true;

                // Links the key taken from the licenseKey setting.
                _license.Link(_licenseKey);

                // The PIN from the user setting serves as the default. On first run it is saved
                // under "currentPin", and after that any PIN stored by save takes precedence.
                _currentPin = getSetting(key: "currentPin", original: _currentPin);
                // _isEnabled is assigned before the Enable or Disable call, and each of those
                // returns early when the state already matches.
                _isEnabled = getSetting(key: "isEnabled", original: true);
                if (_isEnabled) DoorLockEnable(); else DoorLockDisable();

                // Sends the stored lock state through the sensor operation, which saves it again
                // and redraws.
                _isLocked = getSetting(key: "isLocked", original: false);
                if (_isLocked) DoorLockSensorLocked(); else DoorLockSensorUnlocked();

                onConsole($"E:{_isEnabled} O:{_isLocked} A:{_isAutoOn}");

                // Computed here from the PIN loaded above.
                _enabledPin = !string.IsNullOrEmpty(_currentPin);

                // Sets the first view: an enabled lock with a PIN shows the keypad and check, one
                // without a PIN shows the controls, and a disabled lock shows nothing.
                displaySections(_isEnabled && _enabledPin, _isEnabled && _enabledPin, false, _isEnabled && !_enabledPin);
                handleUpdate();
            }
            catch(Exception ex)
            {
                onException("Connect", ex);
            }
        }

        /// <summary>
        /// Reads a stored setting and converts it to T. When the setting is missing, it stores the
        /// given default and returns it, so later reads find it; for example, a first Connect saves
        /// isEnabled as true.
        /// </summary>
        private T getSetting<T>(string key, T original)
        {
            T v = original;

            object ov = GetSetting(key);
            if (ov != null)
            {
                // The invariant culture keeps parsing the same on every system locale.
                v = (T)Convert.ChangeType(ov, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // The default is saved in its own type, so the next read converts it back with
                // ChangeType.
                SaveSetting(key, original);
            }

            return v;
        }

        /// <summary>
        /// Loads UiDefinition.xml and edits it as text from the onHome, onRoom and isClickable
        /// settings. The replacements only match these exact attribute strings.
        /// </summary>
        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {
                string path = $"{uiFolderPath}/UiDefinition.xml";

                onConsole($"getUIDefinition H:{_onHome} R:{_onRoom} C:{_isClickable}:{path}");

                string xml = System.IO.File.ReadAllText(path);

                // Each step works on the result of the one before, so both the home and room flags
                // can apply to the same text.
                string _onHomeXml = _onHome ? xml.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"") : xml;
                string _onRoomXml = _onRoom ? _onHomeXml.Replace("showinroompage=\"#false\"", "showinroompage=\"#true\"") : _onHomeXml;

                // Removing the toggle action means a tap on the tile no longer sends the "toggle"
                // command.
                string _isClickableXml = !_isClickable ? _onRoomXml.Replace("action=\"command:toggle\"", "") : _onRoomXml;

                onConsole(_isClickableXml);

                return _isClickableXml;
            }
            catch(Exception ex)
            {
                onException("getUIDefinition", ex);
            }

            // Reached only when reading or editing the file throws.
            return "";
        }

        /// <summary>
        /// Only sets the flags. Nothing shows until handleUpdate commits them.
        /// </summary>
        private void displaySections(bool pin, bool check, bool save, bool controls)
        {
            _showPin = pin;
            _showCheck = check;
            _showSave = save;
            _showControls = controls;
        }

        /// <summary>
        /// Rebuilds every bound property from the state fields and commits them. The pinCode
        /// property shows the typed buffer while the keypad is up and the lock status otherwise.
        /// </summary>
        private void handleUpdate()
        {
            onConsole($"handleUpdate O:{_isLocked} A:{_isAutoOn} E:{_isEnabled} SP:{_showPin} SCK:{_showCheck} SS:{_showSave} SC:{_showControls}");
            ((PropertyValue<string>)_properties["mainIcon"]).Value = _isLocked ? "icLocksOn" : "icLocksOff";
            ((PropertyValue<string>)_properties["secIcon"]).Value = !_isEnabled ? "icRemoteButtonYellow" : "";

            ((PropertyValue<string>)_properties["mainStatus"]).Value = !_isEnabled ? "^Disabled" : (_isLocked ? "^MLocked" : "^MUnlocked");
            ((PropertyValue<string>)_properties["pinCode"]).Value = _showPin ? _pinCode : (_isLocked ? "^Locked" : "^Unlocked");

            ((PropertyValue<bool>)_properties["keypad"]).Value = _showPin;
            ((PropertyValue<bool>)_properties["pin"]).Value = _showCheck;
            ((PropertyValue<bool>)_properties["save"]).Value = _showSave;
            ((PropertyValue<bool>)_properties["controls"]).Value = _showControls;

            ((PropertyValue<bool>)_properties["open"]).Value = _isLocked;
            ((PropertyValue<bool>)_properties["close"]).Value = !_isLocked;

            ((PropertyValue<bool>)_properties["autoon"]).Value = !_isAutoOn;
            ((PropertyValue<bool>)_properties["autooff"]).Value = _isAutoOn;

            ((PropertyValue<string>)_properties["autoIconOn"]).Value = _isAutoOn ? "icCheckboxOn" :  "icCheckboxOff";
            ((PropertyValue<string>)_properties["autoIconOff"]).Value = !_isAutoOn ? "icCheckboxOn" : "icCheckboxOff";

            Commit();
        }
        /// <summary>
        /// Shows the license-expired error through onError, which latches it.
        /// </summary>
        private void handleLicenseExpired()
        {
            onError("^LicenseExpired", "icRemoteButtonRed", true);
        }

        #endregion
        /// <summary>
        /// Once set, further onError calls are ignored, so only the first error is shown.
        /// </summary>
        private bool _hasError {get; set;}
        /// <summary>
        /// Hides all four sections and puts the message and icon in place of the status. Passing
        /// false for hasError shows the error without latching it.
        /// </summary>
        private void onError(string message, string icon = "icRemoteButtonRed", bool hasError = true)
        {
            onConsole($"onError {message}:{icon} H:{_hasError}");
            // A latched error stops later errors but not later calls to handleUpdate, which can
            // still redraw the tile.
            if (_hasError) return;

            _hasError = hasError;

            ((PropertyValue<bool>)_properties["keypad"]).Value = false;
            ((PropertyValue<bool>)_properties["pin"]).Value = false;
            ((PropertyValue<bool>)_properties["save"]).Value = false;
            ((PropertyValue<bool>)_properties["controls"]).Value = false;

            ((PropertyValue<string>)_properties["mainIcon"]).Value = icon;
            ((PropertyValue<string>)_properties["mainStatus"]).Value = message;

            Commit();
        }
        /// <summary>
        /// Prints only while the license reports debugging. In the constructor, before
        /// establishLicense runs, the flag is still false.
        /// </summary>
        private void onConsole(string line)
        {
            if (_isDebugging) CrestronConsole.PrintLine(line);
        }
        /// <summary>
        /// Always prints, whatever the debug flag, and includes the stack trace.
        /// </summary>
        private void onException(string area, Exception ex)
        {
            CrestronConsole.PrintLine("Exception " + area + " : " + ex.Message);
            CrestronConsole.PrintLine("Exception " + area + " : " + ex.StackTrace);
        }
    }
}
