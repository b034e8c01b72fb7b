/*
 * Provides a base class for Crestron Home extension devices that gates commands and property
 * writes on a license check, registers installer attributes and tile properties, and runs an
 * optional PIN lock over the controls. The constructor hooks the license events first, but
 * onLicense acts only after onEnd has set _isInitialized; it then routes to onLicensed or
 * onLicenseExpired. Initialize builds an HTTP transport and a Protocol whose typed
 * SetUserAttribute overloads forward installer values into onStrings, onBools and onUShorts. Those
 * handlers fill the fields that GetUiDefinition later uses to rewrite the UI XML. Error display
 * uses _hasError as a latch, so only the first error reaches the tile until onEnd(true) clears it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.SimplSharp;
using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.Extensions {
    /// <summary>
    /// The constructor is protected, so only a subclass can create the device, passing its id,
    /// display name and whether test mode is on.
    /// </summary>
    public class SOLNOTECExtensionCloud : AExtensionDevice, ICloudConnected, ISerial {
        /// <summary>
        /// Help texts shown beside the installer attributes that the establishAttributes methods
        /// register.
        /// </summary>
        private const string cObtain = "Clicking the link, on the right, takes you to SOLNOTEC.example where license keys can be obtained.  A purchased license key is required to be entered into the License Manager extension for each installed SOLNOTEC extension/driver to authorize functioning past 2 hours.  For testing purposes, all extensions/drivers function 100% for two hours without the need for a license key.  Should additional time be needed, a simple reboot will extend the testing time for an additional 2 hours.\r\rThe License Manager must be installed along with this extension/driver.  The License Manager can be found at Drivers->License Manager->Sample Vendor->License Manager. \r\rSOLNOTEC does offer a site license that simplifies budgeting and license key management.  Once a site license is installed, the current catalog, as well as any future additions are automatically licensed.  No additional license keys are required.";
        private const string cLicense = "A purchased license key must be obtained by clicking the above link and entered here. The extension will function 100% without a license key for 2 hours.";
        private const string cManager = "This extension requires the SOLNOTEC License Manager to also be installed.\r\rThe License Manager extension can be installed within Crestron Home by going to: \r\rDrivers->License Manager->Sample Vendor->License Manager.\r\rOnly one copy of the License Manager needs to be installed per client site.\r\rThe License Manager does not require an additional license to be purchased.";
        private const string cClick   = "If checked, pressing the room tile will toggle the state.  If unchecked, an additional page would  be displayed with discreet buttons to set state by pressing the \"...\" in the upper right handle corner.";
        private const string cFeedback = "If checked, feedback shown on the Tile would only come from the feedback Actions.  If unchecked, feedback displayed would be based on the last button pushed or sequence option executed.";
        private const string cTile = "If checked, only the Tile would be displayed in the room or home page.  If unchecked, there would be an additional page(s) of control.  The additional controls would be reached by presing the \"...\" in the upper right handle corner of the Tile.";
        private const string cPin = "Enter initial numeric PIN code.  Leave blank to disable PIN.";
        /// <summary>
        /// Set only by onEnd. Until then onLicense ignores license events, so a license change
        /// during startup cannot clear or set the error state.
        /// </summary>
        protected bool _isInitialized { get; set; }
        protected bool _isDebugging { get; set; }
        protected bool _isTesting { get; set; }

        protected bool _isEnabled { get; set; }
        /// <summary>
        /// _en prefixes every console and error-log line written by this class; _ei keeps the id
        /// given to the constructor.
        /// </summary>
        protected string _en { get; set; }
        protected string _ei { get; set; }
        /// <summary>
        /// Entries exist only after establishPropertiesMain or establishPropertiesPincode has run.
        /// onError and processUiInputsPinCode index by key, so calling them earlier throws
        /// KeyNotFoundException.
        /// </summary>
        protected readonly Dictionary<string, IPropertyValue> _properties = new Dictionary<string, IPropertyValue>();

        /// <summary>
        /// Built by the field initializer, so the license object already exists when the
        /// constructor body calls setID and establishLicense.
        /// </summary>
        protected LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 60);
        protected FillIns    _fillIns { get; set; } = new FillIns(Assembly.GetExecutingAssembly(), "");
 
        /// <summary>
        /// _isDebugging starts equal to the testing flag, and establishLicense then recomputes it
        /// from the license flags as well.
        /// </summary>
        protected SOLNOTECExtensionCloud(string id, string name, bool testing) : base() {
            _isTesting = testing;
            _isDebugging  = testing;
            _ei = id;
            _en = name;
            _license.setID(id);
            establishLicense();
        }

        /// <summary>
        /// Hooks the license callbacks and sets the starting debug state. Debugging is on when any
        /// of the three flags is true; for example, testing false with license debugging true turns
        /// console output on.
        /// </summary>
        private void establishLicense() {
            onConsole("establishLicense");
            _license.onException     += onException;
            _license.onLicensed      += onLicense;

            _license.onDebugging     += onDebugging;
            _license.onCommand       += onCommand;
            _license.onDispose       += onDispose;
            _isDebugging               = _isTesting || _license.isDebugging || _license.isTesting;
            onDebugStateChanged(_isDebugging);
        }
        /// <summary>
        /// Sets the license's callback fields to null so it stops calling back into this object
        /// after it signals disposal.
        /// </summary>
        private void onDispose() {
            onConsole("onDispose");
            _license.onConsole   = null;
            _license.onLicensed  = null;
            _license.onDebugging = null;
            _license.onCommand   = null;
            _license.onDispose   = null;
        }

        /// <summary>
        /// Ignored before initialization. Afterwards, each license change either restores normal
        /// operation or shows the expired error.
        /// </summary>
        private void onLicense() {
            onConsole(string.Format("onLicense {0}:{1}:{2}",_license.isLicensed,_isInitialized,_hasError));
            if (!_isInitialized) return;
            if (_license.isLicensed) onLicensed();
                               else  onLicenseExpired();
        }
        /// <summary>
        /// Calls onEnd(true), which clears the _hasError latch so later errors can show again, then
        /// calls onUpdate.
        /// </summary>
        protected virtual void onLicensed() {
            onEnd(true);
        }
        /// <summary>
        /// Goes through onError, so the message is not shown if another error is already latched.
        /// </summary>
        protected virtual void onLicenseExpired() {
            onError("^LicenseExpired");
        }
        /// <summary>
        /// Called by the license whenever its debugging flag changes; it applies the same
        /// three-flag rule as establishLicense.
        /// </summary>
        protected virtual void onDebugging() {
            onConsole(string.Format("onDebugging {0}",_license.isDebugging));
            _isDebugging = _isTesting || _license.isDebugging || _license.isTesting;
            onDebugStateChanged(_isDebugging);
        }
        /// <summary>
        /// Empty hooks for subclasses. The license calls onCommand with its command string.
        /// </summary>
        protected virtual void onDebugStateChanged(bool state) {}
        protected virtual void onCommand(string command) { }

        /// <summary>
        /// Registers three attributes: a link to the given url, the key entry field whose value
        /// reaches onStrings as "licenseKey", and an informational label.
        /// </summary>
        protected void establishAttributesLicense(string url = "https://solnotec.example/") {
            AddUserAttribute(UserAttributeType.FILE_BROWSER, "", "Obtain License Key", cObtain, true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.STRING, url, "SOLNOTEC.example");
            AddUserAttribute(UserAttributeType.STRING, "licenseKey", "Enter License Key", cLicense, true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.STRING, "");
            AddUserAttribute(UserAttributeType.LABEL, "licenseManager", "SOLNOTEC License Manager", cManager, true, UserAttributeRequiredForConnectionType.ON_UI_LOAD, UserAttributeDataType.STRING, "");
        }
        /// <summary>
        /// Boolean defaults are passed as the strings "true" and "false". They come back through
        /// onBools under the keys onHome and onRoom.
        /// </summary>
        protected void establishAttributesScreen(bool home = false, bool room = true) {
            AddUserAttribute(UserAttributeType.BOOLEAN, "onHome", "Show in Home Screen", "Checked to show on Home screen", true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.BOOLEAN, home ? "true" : "false");
            AddUserAttribute(UserAttributeType.BOOLEAN, "onRoom", "Show on Room Screen", "Checked to show in Room screen", true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.BOOLEAN, room ? "true" : "false");
        }
        protected void establishAttributesClick(bool click = true) {
            AddUserAttribute(UserAttributeType.BOOLEAN, "onClick", "Tile Clickable", cClick, true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.BOOLEAN, click ? "true" : "false");
        }
        protected void establishAttributesFeedback(bool click = false) {
            AddUserAttribute(UserAttributeType.BOOLEAN, "onlyFeedback", "Only Display Feedback", cFeedback, true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.BOOLEAN, click ? "true" : "false");
        }
        protected void establishAttributesTileOnly(bool click = false) {
            AddUserAttribute(UserAttributeType.BOOLEAN, "onlyTile", "Only Display Tile", cTile, true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.BOOLEAN, click ? "true" : "false");
        }
        protected void establishAttributesPinCode(string start = "") {
            AddUserAttribute(UserAttributeType.STRING, "initialPin", "Starting PIN Code", cPin, true, UserAttributeRequiredForConnectionType.ON_CONNECT, UserAttributeDataType.STRING, start);
        }
        /// <summary>
        /// Must run before any onError call, because onError writes mainIcon, secIcon and
        /// mainStatus.
        /// </summary>
        protected void establishPropertiesMain() {
            _properties["mainIcon"]   = CreateProperty<string>(new PropertyDefinition("mainIcon",   "",     DevicePropertyType.STRING));
            _properties["secIcon"]    = CreateProperty<string>(new PropertyDefinition("secIcon",    "",     DevicePropertyType.STRING));
            _properties["mainTitle"]  = CreateProperty<string>(new PropertyDefinition("mainTitle",  "",     DevicePropertyType.STRING));
            _properties["mainStatus"] = CreateProperty<string>(new PropertyDefinition("mainStatus", "",     DevicePropertyType.STRING));
            _properties["controls"]   = CreateProperty<bool>(new PropertyDefinition("controls",     "",     DevicePropertyType.BOOLEAN));
        }
        /// <summary>
        /// Must run before processUiInputsPinCode, which writes the pinCode property on every path
        /// that changes the typed PIN.
        /// </summary>
        protected void establishPropertiesPincode() {
            _properties["pinCode"]    = CreateProperty<string>(new PropertyDefinition("pinCode",    "",     DevicePropertyType.STRING));
            _properties["keypad"]     = CreateProperty<bool>(new PropertyDefinition("keypad",       "",     DevicePropertyType.BOOLEAN));
            _properties["pin"]        = CreateProperty<bool>(new PropertyDefinition("pin",          "",     DevicePropertyType.BOOLEAN));
            _properties["save"]       = CreateProperty<bool>(new PropertyDefinition("save",         "",     DevicePropertyType.BOOLEAN));
        }
        /// <summary>
        /// Only gates on the license: FAIL with "License Expired" when unlicensed, otherwise
        /// SUCCESS without doing anything. Overrides can call it as the license check.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters) {
            // The length test lets an empty parameter array be logged without an index error.
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));
            if (!_license.isLicensed) {
                return new OperationResult(OperationResultCode.FAIL, "License Expired");
            }
            return new OperationResult(OperationResultCode.SUCCESS);
        }
        /// <summary>
        /// Same license gate as DoCommand, for a property set on the device itself.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value) {
            onConsole(string.Format("SDPV {0}:{1}",propertyKey,value));
            if (!_license.isLicensed) {
                return new OperationResult(OperationResultCode.FAIL, "License Expired");
            }
            return new OperationResult(OperationResultCode.SUCCESS);
        }
        /// <summary>
        /// Same gate for a property set on an object inside the device.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value) {
            onConsole(string.Format("SDPV Object {0}:{1}",propertyKey,value));
            if (!_license.isLicensed) {
                return new OperationResult(OperationResultCode.FAIL, "License Expired");
            }
            return new OperationResult(OperationResultCode.SUCCESS);
        }

    //--- PinCode
        protected SOLNOTECTimer _timer { get; set; }
        /// <summary>
        /// When false, timerStart returns at once, so the view never relocks on a timer.
        /// </summary>
        protected bool _enabledPin  { get; set; } 
        /// <summary>
        /// The four show flags are written only through displaySections.
        /// </summary>
        protected bool _showPin     { get; set; } 
        protected bool _showCheck   { get; set; } 
        protected bool _showSave    { get; set; } 
        protected bool _showControls{ get; set; } 
        protected string _initialPin{ get; set; } 
        /// <summary>
        /// _pinCode holds the digits typed so far; _currentPin is the stored PIN that "check" and
        /// "change" compare against.
        /// </summary>
        protected string _pinCode   { get; set; } = "";
        protected string _currentPin{ get; set; } = "";
        /// <summary>
        /// Relock timeout passed to SOLNOTECTimer. The installer can override it through the
        /// "pinTimeout" attribute.
        /// </summary>
        protected ushort _pinTimeout { get; set; } = 120;
        /// <summary>
        /// Returns false only when "check" or "change" is given a typed PIN that does not match
        /// _currentPin. Unknown commands change nothing and return true. A "keypress" command reads
        /// parameters[0], so it needs at least one parameter.
        /// </summary>
        protected bool processUiInputsPinCode(string command, string[] parameters) {
            switch (command) {
                case "keypress":
                    // "10" clears the entry, "11" removes the last character, and any other value
                    // is appended. For example, "12" followed by "11" leaves "1".
                    switch (parameters[0]) {
                        case "10": _pinCode  = ""; break;
                        // The empty check keeps Substring from being called with a length of -1.
                        case "11": _pinCode  = string.IsNullOrEmpty(_pinCode) ? "" : _pinCode.Substring(0, _pinCode.Length - 1); break;
                        default:   _pinCode += parameters[0]; break;
                    }
                    ((PropertyValue<string>)_properties["pinCode"]).Value = _pinCode;
                    Commit();
                    break;
                case "check":
                    onConsole("BondBridge Device check");
                    // The comparison ignores case under the current culture. A mismatch returns
                    // false and leaves the typed digits in place.
                    if (String.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase)) {
                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";
                        // A correct PIN hides the entry sections, shows only the controls, and
                        // starts the relock countdown.
                        displaySections(false, false, false, true);
                        onUpdate();
                        timerStart();
                    }
                    else {
                        return false;
                    }
                    break;
                case "change":
                    onConsole("BondBridge Device change");
                    if (String.Equals(_pinCode, _currentPin, StringComparison.CurrentCultureIgnoreCase)) {
                        ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                        _pinCode = "";
                        // A correct PIN opens the entry and save sections, so the next digits
                        // typed become the new PIN.
                        displaySections(true, false, true, false);
                        onUpdate();
                        timerStart();
                    }
                    else {
                        return false;
                    }
                    break;
                // Discards the typed digits and returns to the controls without changing the
                // stored PIN.
                case "cancel":
                    ((PropertyValue<string>)_properties["pinCode"]).Value = "";
                    _pinCode = "";
                    displaySections(false, false, false, true);
                    onUpdate();
                    Commit();
                    timerStart();
                    break;
                // The typed PIN is copied to _currentPin and saved under "currentPin" before
                // _pinCode is cleared. Clearing it first would store an empty PIN.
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
        /// Disposes any earlier timer so only one relock countdown runs. When it times out, the
        /// view returns to PIN entry with the check button, and the timer is disposed.
        /// </summary>
        protected void timerStart() {
            if (!_enabledPin) return;
            _timer?.Dispose();
            _timer = new SOLNOTECTimer(_pinTimeout, false, false);
            _timer.onTimedout += () => {
                displaySections(true, true, false, false);
                onUpdate();
                timerStop();
            };
        }
        protected void timerStop() {
            _timer?.Dispose();
        }
        /// <summary>
        /// Argument order is pin, check, save, controls. Callers rely on this order when switching
        /// views.
        /// </summary>
        protected void displaySections(bool pin, bool check, bool save, bool controls) {
            _showPin       = pin;
            _showCheck     = check;
            _showSave      = save;
            _showControls  = controls;
        }
        /// <summary>
        /// Exceptions are logged, not rethrown. If a step fails, the remaining steps do not run,
        /// and installer values may never reach the onStrings, onBools and onUShorts handlers.
        /// </summary>
        public virtual void Initialize() {
            try {
                onConsole("Initialize");
                ConnectionTransport = new HttpTransport();
                DeviceProtocol = new Protocol(ConnectionTransport, 0x01);
                DeviceProtocol.Initialize(DriverData);
                ((Protocol)DeviceProtocol).onStringChanged  += onStrings;
                ((Protocol)DeviceProtocol).onBoolChanged    += onBools;
                ((Protocol)DeviceProtocol).onUShortChanged  += onUShorts;
            }
            catch(Exception ex) {
                onException("Initialize",ex);
            }
        }
        protected virtual void onStrings (string key, string value) {
            // The license key and initial PIN values are masked in the console log.
            onConsole("onStrings " + key + ":" + (key == "licenseKey" || key == "initialPin" ? "***" : value));
            switch (key) {
                // Stored upper-cased, so "ab12" is kept as "AB12".
                case "licenseKey":      _licenseKey = value.ToUpper();      return;
                case "initialPin":      _initialPin = value;                return;
            }
        }
        protected string _licenseKey { get; set; } = "";
        /// <summary>
        /// These defaults stay in effect until the matching attribute value arrives through
        /// onBools.
        /// </summary>
        protected bool   _onClick    { get; set; } = true; 
        protected bool   _onHome     { get; set; } = false;
        protected bool   _onRoom     { get; set; }
        protected bool   _onlyFeedback { get; set; } = false;
        protected bool   _onlyTile   { get; set; } = true; 
        /// <summary>
        /// Keys not listed are ignored, so a subclass override can handle them and still call this
        /// base.
        /// </summary>
        protected virtual void onBools  (string key, bool value) {
            onConsole(string.Format("onBools   {0}:{1}",key,value));
            switch (key) {
                case "onHome":          _onHome         = value;        return;
                case "onRoom":          _onRoom         = value;        return;
                case "onClick":         _onClick        = value;        return;
                case "onlyFeedback":    _onlyFeedback   = value;        return;
                case "onlyTile":        _onlyTile       = value;        return;
            }
        }
        protected virtual void onUShorts(string key, ushort value) {
            onConsole(string.Format("onUshorts {0}:{1}",key,value));
            switch (key) {
                // The new timeout takes effect at the next timerStart; a running timer keeps its
                // old value.
                case "pinTimeout":      _pinTimeout     = value;        return;
            }
        }
        /// <summary>
        /// Returns the stored setting converted with invariant culture, so a stored "5" read as int
        /// gives 5. A missing setting is saved as the given default so later reads find it. An
        /// unconvertible stored value makes Convert.ChangeType throw.
        /// </summary>
        protected T getSetting<T>(string key, T original) {
            T value = original;
            var setting = GetSetting(key);
            if (setting != null) {
                value = (T) Convert.ChangeType(setting, typeof (T), CultureInfo.InvariantCulture);
            }
            else {
                SaveSetting(key, original);
            }
            return value;
        }
        /// <summary>
        /// The license is disposed before the base device.
        /// </summary>
        public override void Dispose() {
            onConsole("Dispose");
            _license.Dispose();
            base.Dispose();
        }
    
        /// <summary>
        /// Reads UiDefinition.xml from the given folder and applies four text replacements in
        /// sequence, each working on the previous result. A read failure is logged, and an empty
        /// string is returned.
        /// </summary>
        protected override string GetUiDefinition(string uiFolderPath) {
            try {
                string defFilepath = uiFolderPath + "/UiDefinition.xml";
                onConsole(string.Format("getUIDefinition C:{0} H:{1} R:{2} F:{3}",_onClick,_onHome,_onRoom,defFilepath));
                string fileContents = System.IO.File.ReadAllText(defFilepath);
                // With _onlyTile on, the navigation to MainPage is removed, so the tile has no
                // further page. The toggle action is removed only when the tile is neither
                // clickable nor tile-only. The home and room flags then turn the false visibility
                // markers into true.
                string first  = _onlyTile   ? fileContents.Replace("navigation=\"show:MainPage\"",      "")                               : fileContents;
                string second =!_onClick && !_onlyTile ? first         .Replace("action=\"command:toggle\"",           "")                               : first;
                string third  = _onHome     ? second       .Replace("showinhomepage=\"#false\"",           "showinhomepage=\"#true\"")       : second;
                string fourth = _onRoom     ? third        .Replace("showinroompage=\"#false\"",           "showinroompage=\"#true\"")       : third;
                return fourth;
            }
            catch (Exception ex) {
                onException("getUIDefinition",ex);
            }
            return "";
        }
        /// <summary>
        /// Console output appears only while debugging is on.
        /// </summary>
        protected void onConsole(string line) {
            if (_isDebugging) CrestronConsole.PrintLine(_en + " " + line);
        }
        /// <summary>
        /// Written regardless of the debug flag: message and stack trace go to the console, and the
        /// exception goes to the Crestron error log.
        /// </summary>
        protected void onException(string area, Exception ex) {
            CrestronConsole.PrintLine("******** EXCEPTION " + _en + " " + area+" : "+ex.Message);
            CrestronConsole.PrintLine("******** EXCEPTION " + _en + " " + area+" : "+ex.StackTrace);
            ErrorLog.Exception(_en + " " + area, ex);
        }
        /// <summary>
        /// The full text goes to the error log, while the tile shows only a generic prompt.
        /// </summary>
        protected void onErrorLog(string message) {
            ErrorLog.Error(message);
            onError("Check Error Log");
        }
        protected bool   _hasError { get; set; } = false;
        /// <summary>
        /// Once an error is latched, later calls only log to the console. Passing hasError false
        /// shows the message without latching it; for example, onBegin's "Initializing" spinner
        /// still lets a later license-expired error replace it.
        /// </summary>
        protected virtual void onError(string message, string icon = "icRemoteButtonRed", bool hasError = true) {
            onConsole(string.Format("onError {0}:{1}:{2}",message,icon,hasError));
            if (_hasError) return;
            _hasError = hasError;
            ((PropertyValue<string>)_properties["mainIcon"]).Value = icon;
            ((PropertyValue<string>)_properties["secIcon"]).Value  = "";
            ((PropertyValue<string>)_properties["mainStatus"]).Value = message;
            // The subclass hook receives the message before Commit publishes the property changes.
            onClear(message);
            Commit();
        }
        protected virtual void onClear() {
            onClear("");
        }
        protected virtual void onClear(string message) {
            onConsole("onClear");
        }
        protected bool _initializing { get; set; } = false;

        /// <summary>
        /// Marks initialization in progress and shows a spinner status that does not latch the
        /// error flag.
        /// </summary>
        protected virtual void onBegin() {
            onConsole("onBegin");
            _initializing = true;
            onError("Initializing", "icSpinner", false);
        }
        protected virtual void onEnd() {
            onEnd(false);
        }
        /// <summary>
        /// With reset true the error latch is cleared; onEnd() keeps it, so an error shown during
        /// startup stays on the tile.
        /// </summary>
        protected virtual void onEnd(bool reset) {
            onConsole(string.Format("onEnd {0}",reset));
            if (reset) _hasError = false;
            _initializing = false;
            _isInitialized = true;
            onUpdate();
        }
        protected virtual void onUpdate() {
            onConsole("onUpdate");
        }
    
    }
    /// <summary>
    /// Connects the base driver protocol to plain callbacks. Each attribute value is forwarded by
    /// type, and raw received text goes to onReceived.
    /// </summary>
    public class Protocol : ABaseDriverProtocol {
        public Action<string, string>   onStringChanged;
        public Action<string, bool>     onBoolChanged;
        public Action<string, ushort>   onUShortChanged;
        public Action<string>                   onReceived;

        /// <summary>
        /// Marked connected at construction, and connection changes are ignored, since the
        /// transport is HTTP rather than a held connection.
        /// </summary>
        public Protocol(ISerialTransport transport, byte id) : base(transport, id) { IsConnected = true; }
        protected override void ConnectionChangedEvent(bool connection) {}
        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData){}
        public override void DataHandler(string rx) {
            onReceived?.Invoke(rx);
        }
        public override void SetUserAttribute(string attributeId, bool   attributeValue) {
            onBoolChanged?.Invoke  (attributeId, attributeValue);
        }
        public override void SetUserAttribute(string attributeId, string attributeValue) {
            onStringChanged?.Invoke(attributeId, attributeValue);
        }
        public override void SetUserAttribute(string attributeId, ushort attributeValue) {
            onUShortChanged?.Invoke(attributeId, attributeValue);
        }
    }
}
