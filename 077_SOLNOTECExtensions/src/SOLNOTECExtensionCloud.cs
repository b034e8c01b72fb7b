/*
 * Supplies a shared base for cloud tile extensions: it ties a license object to the extension,
 * registers common user attributes and tile properties, and routes attribute values from Protocol
 * into fields. The constructor hooks the license callbacks. Initialize then builds an HTTP
 * transport and a Protocol, so attribute changes land in onStrings, onBools and onUShorts, and
 * GetUiDefinition rewrites the UI XML from those fields. Status moves through onBegin, onError and
 * onEnd, with _hasError latching the first real error until onEnd(true) resets it. onUpdate is the
 * hook subclasses override to repaint, and an optional PIN gate toggles screen sections and
 * relocks them after a timer.
 */
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.ExtensionBase;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SOLNOTEC.License;

namespace SOLNOTEC.Extensions
{
    public class SOLNOTECExtensionCloud : AExtensionDevice,
        ICloudConnected, ISerial
    {
        /// <summary>
        /// Help texts passed as descriptions to the license and tile user attributes registered
        /// below.
        /// </summary>
        private const string cObtain = "Clicking the link, on the right, takes you to vendor.example where license keys can be obtained.  A purchased license key is required to be entered into the License Manager extension for each installed SOLNOTEC extension/driver to authorize functioning past 2 hours.  For testing purposes, all extensions/drivers function 100% for two hours without the need for a license key.  Should additional time be needed, a simple reboot will extend the testing time for an additional 2 hours.\r\rThe License Manager must be installed along with this extension/driver.  The License Manager can be found at Drivers->License Manager->Sample Vendor->License Manager. \r\rSOLNOTEC does offer a site license that simplifies budgeting and license key management.  Once a site license is installed, the current catalog, as well as any future additions are automatically licensed.  No additional license keys are required.";
        private const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";
        private const string cManager = "This extension requires the SOLNOTEC License Manager to also be installed.\r\rThe License Manager extension can be installed within Crestron Home by going to: \r\rDrivers->License Manager->Sample Vendor->License Manager.\r\rOnly one copy of the License Manager needs to be installed per client site.\r\rThe License Manager does not require an additional license to be purchased.";
        private const string cClick = "If checked, pressing the room tile will toggle the state.  If unchecked, an additional page would  be displayed with discreet buttons to set state by pressing the \"...\" in the upper right handle corner.";
        private const string cFeedback = "If checked, feedback shown on the Tile would only come from the feedback Actions.  If unchecked, feedback displayed would be based on the last button pushed or sequence option executed.";
        private const string cTile = "If checked, only the Tile would be displayed in the room or home page.  If unchecked, there would be an additional page(s) of control.  The additional controls would be reached by presing the \"...\" in the upper right handle corner of the Tile.";
        private const string cPin = "Enter initial numeric PIN code.  Leave blank to disable PIN.";

        protected bool _isEnabled { get; set; }
        /// <summary>
        /// _en prefixes every console and exception line; _ei is the id handed to the license.
        /// </summary>
        protected string _en { get; set; }
        protected string _ei { get; set; }

        /// <summary>
        /// Tile properties keyed by name. onError, onUpdate and the PIN handler cast entries to
        /// PropertyValue&lt;string&gt;, so the matching establishProperties method must run before
        /// any of them touches a key, or the dictionary lookup throws.
        /// </summary>
        protected readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();
        protected LicenseKey _license { get; set; }
        protected FillIns _fillIns  { get; set; }
        /// <summary>
        /// Set only by onEnd; until then onLicense ignores license state changes.
        /// </summary>
        protected bool _isInitialized { get; set; } = false;
        protected bool _isDebugging { get; set; } = false;
        protected bool _isTesting { get; set; } = false;
        /// <summary>
        /// _pinCode holds the digits typed so far; _currentPin is the accepted PIN that check and
        /// change compare against, ignoring case.
        /// </summary>
        protected string _pinCode { get; set; } = "";
        protected string _currentPin { get; set; } = "";
        /// <summary>
        /// Passed to the relock timer in timerStart; a ushort attribute keyed pinTimeout overrides
        /// it through onUShorts.
        /// </summary>
        protected ushort _pinTimeout { get; set; } = 120;
        protected string _licenseKey { get; set; } = "";
        protected bool _onClick { get; set; } = true;
        protected bool _onlyTile { get; set; } = true;
        protected bool _initializing { get; set; } = false;

        /// <summary>
        /// The testing flag also serves as the initial debugging flag, so logging works from the
        /// start; establishLicense may then widen it from the license's own flags.
        /// </summary>
        protected SOLNOTECExtensionCloud(string id, string name, bool testing)
        {
            // The extension's own assembly names its licence and fill-ins: this base is built once, in 077, for every tile.
            _license = new LicenseKey(GetType().Assembly, 60);
            _fillIns = new FillIns(GetType().Assembly, "");
            _isTesting = testing;
            _isDebugging = testing;
            _ei = id;
            _en = name;
            _license.setID(id);
            establishLicense();
        }
        private void establishLicense()
        {
            onConsole("establishLicense");
            _license.onException += onException;
            _license.onLicensed += onLicense;
            _license.onDebugging += onDebugging;
            _license.onCommand += onCommand;
            _license.onDispose += onDispose;

            // Debug output is on if any of the three sources asks for it; onDebugging recomputes
            // it the same way when the license signals a change.
            _isDebugging = _isTesting || _license.isDebugging || _license.isTesting;
            onDebugStateChanged(_isDebugging);
        }
        /// <summary>
        /// Clears the delegate fields on the license when it signals disposal, so it holds no
        /// references back to this extension.
        /// </summary>
        private void onDispose()
        {
            onConsole("onDispose");
            _license.onConsole = null;
            _license.onLicensed = null;
            _license.onDebugging = null;
            _license.onCommand = null;
            _license.onDispose = null;
        }
        /// <summary>
        /// Ignored until onEnd has set _isInitialized. After that, a grant calls onLicensed, which
        /// resets the error latch, and a loss shows the expired error.
        /// </summary>
        private void onLicense()
        {
            onConsole($"onLicense {_license.isLicensed}:{_isInitialized}:{_hasError}");
            if (!_isInitialized) return;
            if (_license.isLicensed) onLicensed();
            else onLicenseExpired();
        }
        /// <summary>
        /// onEnd(true) clears _hasError, so a tile stuck on an earlier error repaints normally once
        /// licensed.
        /// </summary>
        protected virtual void onLicensed()
        {
            onEnd(true);
        }
        protected virtual void onLicenseExpired()
        {
            onError("^LicenseExpired");
        }
        protected virtual void onDebugging()
        {
            onConsole($"onDebugging {_license.isDebugging}");
            _isDebugging = _isTesting || _license.isDebugging || _license.isTesting;
            onDebugStateChanged(_isDebugging);
        }
        protected virtual void onDebugStateChanged(bool state) { }
        protected virtual void onCommand(string command) { }
        /// <summary>
        /// The link attribute carries the URL as its data with a fixed label; the licenseKey value
        /// arrives later through onStrings.
        /// </summary>
        protected void establishAttributesLicense(string url = "https://vendor.example/")
        {
            AddUserAttribute(UserAttributeType.OpenLink, "", "Obtain License Key", cObtain, true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.String2,  url, "vendor.example");

            AddUserAttribute(UserAttributeType.Number, "licenseKey", "Enter License Key", cLicense, true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.String2, "");

            AddUserAttribute(UserAttributeType.Display, "licenseManager", "SOLNOTEC License Manager", cManager, true, UserAttributeRequiredForConnectionType.EachConnection,
                UserAttributeDataType.String2, "");
        }
        /// <summary>
        /// Boolean defaults are passed as the strings "true" or "false"; the resulting values reach
        /// _onHome and _onRoom, which GetUiDefinition reads.
        /// </summary>
        protected void establishAttributesScreen(bool home = false, bool room = true)
        {
            AddUserAttribute(UserAttributeType.Number, "onHome", "Show in Home Screen", "Checked to show on Home screen", true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.Boolean, home ? "true" : "false");
            AddUserAttribute(UserAttributeType.Number, "onRoom", "Show on Room Screen", "Checked to show in Room screen", true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.Boolean, room ? "true" : "false");
        }
        protected void establishAttributesClick(bool click = true)
        {
            AddUserAttribute(UserAttributeType.Number, "onClick", "Tile Clickable", cClick, true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.Boolean, click ? "true" : "false");
        }
        protected void establishAttributesFeedback(bool click = false)
        {
            AddUserAttribute(UserAttributeType.Number, "onlyFeedback", "Only Display Feedback", cFeedback, true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.Boolean, click ? "true" : "false");
        }
        protected void establishAttributesTileOnly(bool click = false)
        {
            AddUserAttribute(UserAttributeType.Number, "onlyTile", "Only Display Tile", cTile, true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.Boolean, click ? "true" : "false");
        }
        /// <summary>
        /// The entered value reaches _initialPin through onStrings.
        /// </summary>
        protected void establishAttributesPinCode(string start = "")
        {
            AddUserAttribute(UserAttributeType.Number, "initialPin", "Starting PIN Code", cPin, true, UserAttributeRequiredForConnectionType.Initial,
                UserAttributeDataType.String2, start);
        }
        /// <summary>
        /// Creates the five properties that onError and onUpdate write; it must run before either
        /// of them is called.
        /// </summary>
        protected void establishPropertiesMain()
        {
            _properties["mainIcon"] = CreateProperty<string>(new PropertyDefinition("mainIcon", "", DevicePropertyType.String));
            _properties["secIcon"] = CreateProperty<string>(new PropertyDefinition("secIcon", "", DevicePropertyType.String));
            _properties["mainTitle"] = CreateProperty<string>(new PropertyDefinition("mainTitle", "", DevicePropertyType.String));
            _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "", DevicePropertyType.String));
            _properties["controls"] = CreateProperty<bool>(new PropertyDefinition("controls", "", DevicePropertyType.Boolean));
        }
        /// <summary>
        /// Properties used by the PIN screen; processUiInputsPinCode writes pinCode as digits are
        /// typed.
        /// </summary>
        protected void establishPropertiesPincode()
        {
            _properties["pinCode"] = CreateProperty<string>(new PropertyDefinition("pinCode", "", DevicePropertyType.String));
            _properties["keypad"] = CreateProperty<bool>(new PropertyDefinition("keypad", "", DevicePropertyType.Boolean));
            _properties["pin"] = CreateProperty<bool>(new PropertyDefinition("pin", "", DevicePropertyType.Boolean));
            _properties["save"] = CreateProperty<bool>(new PropertyDefinition("save", "", DevicePropertyType.Boolean));
        }
        /// <summary>
        /// The base version only logs and checks the license: unlicensed calls fail with "License
        /// Expired", and licensed ones report success without acting.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"DoCommand C:{command} P:{(parameters.Length > 0 ? parameters[0] : "")}");
            return !_license.isLicensed ? new OperationResult(OperationResultCode.Failure, "License Expired") : new OperationResult(OperationResultCode.Success);
        }
        /// <summary>
        /// Same license gate as DoCommand; the value is only logged.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SDPV {propertyKey}:{value}");
            return !_license.isLicensed ? new OperationResult(OperationResultCode.Failure, "License Expired") : new OperationResult(OperationResultCode.Success);
        }
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            onConsole($"SDPV Object {propertyKey}:{value}");
            return !_license.isLicensed ? new OperationResult(OperationResultCode.Failure, "License Expired") : new OperationResult(OperationResultCode.Success);
        }
        protected SOLNOTECTimer _timer { get; set; }
        protected bool _enabledPin { get; set; }
        protected bool _showPin { get; set; }
        protected bool _showCheck { get; set; }
        protected bool _showSave { get; set; }
        protected bool _showControls { get; set; }
        protected string _initialPin { get; set; }
        /// <summary>
        /// Drives the PIN keypad. It returns false only when check or change receives an entry that
        /// doesn't match _currentPin; every other command, including unknown ones, returns true.
        /// </summary>
        protected bool processUiInputsPinCode(string command, string[] parameters)
        {
            switch (command)
            {
                case "keypress":
                    // Key 10 clears the entry, key 11 deletes the last digit, and any other key
                    // text is appended; for example, entry "123" followed by key 11 gives "12".
                    switch (parameters[0])
                    {
                        case "10":
                            _pinCode = "";
                            break;
                        case "11":
                            _pinCode = string.IsNullOrEmpty(_pinCode) ? "" : _pinCode.Substring(0, _pinCode.Length - 1);
                            break;
                        default:
                            _pinCode += parameters[0];
                            break;
                    }
                    ((PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                    Commit();
                    break;
                case "check":
                    // A matching PIN clears the entry, shows only the controls and restarts the
                    // relock timer.
                    onConsole("BondBridge Device check");
                    if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase)) return false;
                    ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                    _pinCode = "";
                    displaySections(false, false, false, true);
                    onUpdate();
                    timerStart();
                    break;
                case "change":
                    // A matching PIN opens the entry and save sections, so a new PIN can be typed
                    // and stored.
                    onConsole("BondBridge Device change");
                    if (!string.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase)) return false;
                    ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                    _pinCode = "";
                    displaySections(true, false, true, false);
                    onUpdate();
                    timerStart();
                    break;
                // While the check section is showing, cancel only clears the entry. Otherwise it
                // returns to the controls view and restarts the timer.
                case "cancel":
                    ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                    _pinCode = "";
                    if (_showCheck) { Commit(); break; }
                    displaySections(false, false, false, true);
                    onUpdate();
                    Commit();
                    timerStart();
                    break;
                // Copies the typed entry into _currentPin before clearing it, and persists it
                // under the "currentPin" setting.
                case "save":
                    ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                    displaySections(false, false, false, true);
                    onUpdate();
                    _currentPin = _pinCode;
                    SaveSetting("currentPin", _pinCode);
                    _pinCode = "";
                    timerStart();
                    break;
            }
            return true;
        }
        /// <summary>
        /// Does nothing when the PIN is disabled. Otherwise it replaces any running timer, so only
        /// one countdown exists; on timeout it shows the pin and check sections again and hides the
        /// controls.
        /// </summary>
        protected void timerStart()
        {
            if (!_enabledPin) return;
            _timer?.Dispose();
            _timer = new SOLNOTECTimer(_pinTimeout, false);
            _timer.onTimedout += () =>
            {
                displaySections(true, true, false, false);
                onUpdate();
                timerStop();
            };
        }
        protected void timerStop()
        {
            _timer?.Dispose();
        }
        /// <summary>
        /// Only records which sections to show; nothing changes on screen until a subclass's
        /// onUpdate applies them.
        /// </summary>
        protected void displaySections(bool pin, bool check, bool save, bool controls)
        {
            _showPin = pin;
            _showCheck = check;
            _showSave = save;
            _showControls = controls;
        }
        /// <summary>
        /// Attribute values reach this class only after this wiring. A failure is logged and not
        /// rethrown, which leaves the callbacks unwired.
        /// </summary>
        public virtual void Initialize()
        {

            try
            {
                onConsole("Initialize");
                ConnectionTransport = new HttpTransport();
                // The casts below rely on DeviceProtocol being this Protocol instance.
                DeviceProtocol = new Protocol(ConnectionTransport, 0x01);
                DeviceProtocol.Initialize(DriverData);

                ((Protocol)DeviceProtocol).onStringChanged += onStrings;
                ((Protocol)DeviceProtocol).onBoolChanged += onBools;
                ((Protocol)DeviceProtocol).onUShortChanged += onUShorts;
            }
            catch (Exception e)
            {
                onException("Initialize", e);
            }
        }

        protected virtual void onStrings(string key, string value)
        {
            // The license key and initial PIN are masked as *** in the log. The key is stored
            // upper-cased, so "ab12" becomes "AB12".
            onConsole($"onStrings {key}:{(key == "licenseKey" || key == "initialPin" ? "***" : value)}");
            switch (key)
            {
                case "licenseKey": _licenseKey = value.ToUpper(); break;
                case "initialPin": _initialPin = value; break;
            }
        }
        protected bool _onHome { get; set; }
        protected bool _onRoom { get; set; }
        protected bool _onlyFeedback { get; set; }
        /// <summary>
        /// Unknown keys are ignored; subclasses add keys by overriding this method and calling
        /// base.
        /// </summary>
        protected virtual void onBools(string key, bool value)
        {
            onConsole($"onBools   {key}:{value}");
            switch (key)
            {
                case "onHome": _onHome = value; break;
                case "onRoom": _onRoom = value; break;
                case "onClick": _onClick = value; break;
                case "onlyFeedback": _onlyFeedback = value; break;
                case "onlyTile": _onlyTile = value; break;
            }

        }
        protected virtual void onUShorts(string key, ushort value)
        {
            onConsole($"onUshorts {key}:{value}");
            switch (key)
            {
                case "pinTimeout": _pinTimeout = value; break;
            }
        }
        /// <summary>
        /// Returns the stored setting converted to T using the invariant culture. When nothing is
        /// stored, it saves original and returns it, so the default is persisted on first read. A
        /// stored value that can't be converted to T throws.
        /// </summary>
        protected T getSetting<T>(string key, T original)
        {
            var rc = original;
            var obj = GetSetting(key);
            if (obj != null)
            {
                rc = (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                SaveSetting(key, original);
            }
            return rc;
        }
        public override void Dispose()
        {
            onConsole("Dispose");
            _license.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Applies the tile flags to the XML text in sequence. _onlyTile true removes the MainPage
        /// navigation. The toggle action is removed only when both _onClick and _onlyTile are
        /// false. _onHome and _onRoom switch the matching #false to #true. On any failure it logs
        /// and returns an empty string.
        /// </summary>
        protected override string GetUiDefinition(string uiFolderPath)
        {
            try
            {

                var fileName = uiFolderPath + @"/UiDefinition.xml";
                onConsole($"getUIDefinition C:{_onClick} H:{_onHome} R:{_onRoom} F:{fileName}");
                var text = System.IO.File.ReadAllText(fileName);

                var tileOnlyText = _onlyTile ? text.Replace("navigation=\"show:MainPage\"", "") : text;
                var clickText = (!_onClick && !_onlyTile) ? tileOnlyText.Replace("action=\"command:toggle\"", "") : tileOnlyText;
                var homeText = _onHome ? clickText.Replace("showinhomepage=\"#false\"", "showinhomepage=\"#true\"") : clickText;
                return _onRoom ? homeText.Replace("showinroompage=\"#false\"", "showinroompage=\"#true\"") : homeText;
            }
            catch (Exception e)
            {
                onException("getUIDefinition", e);
            }
            return "";
        }
        /// <summary>
        /// Writes to the console only while debugging, prefixed with _en.
        /// </summary>
        protected void onConsole(string line)
        {
            if (_isDebugging)
                CrestronConsole.PrintLine(_en + " " + line);
        }
        /// <summary>
        /// Always writes to both the console and the error log, whatever the debugging flag.
        /// </summary>
        protected void onException(string area, Exception ex)
        {
            CrestronConsole.PrintLine($"******** EXCEPTION {_en} {area} : {ex.Message}");
            CrestronConsole.PrintLine($"******** EXCEPTION {_en} {area} : {ex.StackTrace}");
            ErrorLog.Exception($"{_en} {area}", ex);
        }
        protected void onErrorLog(string message)
        {
            ErrorLog.Error(message);
            onError("Check Error Log");
        }
        protected bool _hasError { get; set; }
        /// <summary>
        /// The first call with hasError true latches _hasError, and later calls return early until
        /// onEnd(true) resets it. With hasError false, as onBegin uses, the status is shown but not
        /// latched. The message goes to mainStatus and to onClear.
        /// </summary>
        protected virtual void onError(string message, string icon = "icRemoteButtonRed", bool hasError = true)
        {
            onConsole($"onError {message}:{icon}:{hasError}");
            if (_hasError) return;
            _hasError = hasError;
            ((PropertyValue<string>)_properties["mainIcon"]).Value = icon;
            ((PropertyValue<string>)_properties["secIcon"]).Value = "";
            ((PropertyValue<string>)_properties["mainStatus"]).Value = message;
            onClear(message);
            Commit();
        }
        protected virtual void onClear() { onClear(""); }
        protected virtual void onClear(string message)
        {
            onConsole($"onClear");
        }
        /// <summary>
        /// Shows a spinner with "Initializing" without latching an error, and marks initialization
        /// as in progress so a subclass's onUpdate can hold off.
        /// </summary>
        protected virtual void onBegin()
        {
            onConsole($"onBegin");
            _initializing = true;
            onError("Initializing", "icSpinner", false);
        }
        protected virtual void onEnd() { onEnd(false); }
        /// <summary>
        /// reset true clears the error latch. Either way, initialization ends, license callbacks
        /// start being acted on, and onUpdate repaints.
        /// </summary>
        protected virtual void onEnd(bool reset)
        {
            onConsole($"onEnd {reset}");
            if (reset) _hasError = false;
            _initializing = false;
            _isInitialized = true;
            onUpdate();
        }
        protected virtual void onUpdate()
        {
            onConsole("onUpdate");
        }
    }
}
